/*
 * Gives every motion window a shortcut to the shared GUIMain.Main instance.
 */
using UnityEngine;

public class MotionWindowBase : Window
{
	public GUIMain MotionGUI
	{
		get
		{
			return GUIMain.Main;
		}
	}
}
