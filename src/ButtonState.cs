/// <summary>
/// Pointer state of a button or 3D object; Idle is the zero value fields start with.
/// </summary>
public enum ButtonState
{
	Idle = 0,
	MouseOvered,
	Pressed
}

/// <summary>
/// Whether a button or 3D object takes input; Enabled is the zero value fields start with.
/// </summary>
public enum EnableState
{
	Enabled = 0,
	Disabled
}
