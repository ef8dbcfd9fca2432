using System;

/// <summary>
/// Modifier keys held this frame (Command counts as Ctrl), built with |= and tested with &amp;.
/// </summary>
[Flags]
public enum KeyCombine
{
	None = 0,
	Ctrl = 1,
	Shift = 2,
	Alt = 4,
	Ctrl_Shift = Ctrl | Shift
}

/// <summary>
/// When a shortcut fires: on key down, while held, or on key up.
/// </summary>
public enum KeyOption
{
	None = 0,
	Down,
	Press,
	Up
}
