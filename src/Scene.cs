/// <summary>
/// Build indexes of the scenes. Level 0 is the motion editor (SkeletonEditorGUI goes back to it
/// with LoadLevelAsync(0)).
/// </summary>
public enum Scene
{
	SkeletonEditor = 1
}
