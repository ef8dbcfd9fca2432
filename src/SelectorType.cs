/// <summary>
/// Which layer (and camera) a MouseSelector picks in.
/// </summary>
public enum SelectorType
{
	Layer3D,
	LayerUI
}
