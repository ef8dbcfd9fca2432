/// <summary>
/// Selection state of buttons, list items and 3D objects. None is the state before any
/// selection; Selected2 is the second (mirrored) selection.
/// </summary>
public enum SelectedState
{
	None,
	Deselected,
	Selected1,
	Selected2
}
