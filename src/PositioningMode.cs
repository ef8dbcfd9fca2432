/// <summary>
/// Tab indexes of the pose window's positioning tabs, passed to UIPoseWindow.SwitchPositioningMode
/// (an int). Angle is the tab that moves several joints together, as two or more picked joints
/// switch to it.
/// </summary>
public static class PositioningMode
{
	public const int Angle = 1;
}
