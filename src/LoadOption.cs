/// <summary>
/// How much of a part, cable or fixer asset Load and Change build.
/// </summary>
public enum LoadOption
{
	Full,
	Skeleton
}
