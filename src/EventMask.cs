using System;

/// <summary>
/// Which pointer events a UILocalButton passes on; each is one bit and All is every bit.
/// </summary>
[Flags]
public enum EventMask
{
	Press = 1,
	Hover = 2,
	Drag = 4,
	Scroll = 8,
	All = Press | Hover | Drag | Scroll
}
