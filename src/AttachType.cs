/// <summary>
/// What a skin is attached to. None means not attached. The values after None follow the radio
/// buttons of JointListWindow.jointTypeWindow (radio index = value - 1): a joint's body, its horn,
/// and Absolute, which only the robot body takes and which is stored as Default.
/// </summary>
public enum AttachType
{
	None = 0,
	Body,
	Horn,
	Absolute,
	Default
}
