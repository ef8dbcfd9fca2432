/*
 * Shows the picked pose joint's angle on a slider, copying it from that joint item's second
 * attribute whenever the window opens or RefreshValue is called.
 */
using UnityEngine;

public class UIAngleAssignmentWindow : MotionWindowBase
{
	#region INSPECTOR

	public UIAngleSlider angleSlider;

	#endregion

	#region GETTER

	public bool IsSelected
	{
		get
		{
			return angleSlider != null ? angleSlider.Selected : false;
		}
	}

	#endregion

	#region EVENT

	public override void Open()
	{
		base.Open();
		RefreshValue();
	}

	#endregion

	#region REFRESH

	public void RefreshValue()
	{
		// Leaves the slider untouched when no joint is picked.
		if (MotionGUI.poseWindow.jointList.PickedItem != null)
		{
			angleSlider.ignoreChangeCallback = true;

			angleSlider.Degree = MotionGUI.poseWindow.jointList.PickedItem.GetData<float>(1);
			angleSlider.UpdateLabel();

			angleSlider.ignoreChangeCallback = false;
		}
	}

	#endregion

	#region UNITY FUNCTION

	protected void OnEnable()
	{

	}

	#endregion
}
