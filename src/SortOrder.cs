/// <summary>
/// Sort direction and how UIList3.Sort compares a column.
/// </summary>
public enum SortOrder
{
	AscendingInt,
	DesendingInt,
	AscendingFloat,
	DesendingFloat,
	AscendingString,
	DesendingString
}
