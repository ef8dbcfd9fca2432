/*
 * A weight slider whose +/- steps do nothing unless the page window, the weight group window and
 * this window are open and MotionGUI.IgnoredKey2 is false.
 */
using RPlus;
using UnityEngine;

public class UIWeightControlWindow : UISliderWindow
{
	#region GETTER

	public bool IgnoredPageEvent
	{
		get
		{
			return MotionGUI.IgnoredKey2
				|| !MotionGUI.pageWindow.IsOpened
				|| !MotionGUI.weightGroupWindow.IsOpened
				|| !IsOpened;
		}
	}

	#endregion

	#region EVENT

	public override void Increase()
	{
		if (IgnoredPageEvent)
			return;

		base.Increase();
	}

	public override void Decrease()
	{
		if (IgnoredPageEvent)
			return;

		base.Decrease();
	}

	#endregion
}
