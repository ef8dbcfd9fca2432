/*
 * Starts the camera height and distance sliders and the object roll and pitch sliders at their
 * centre, and wires the two reset buttons.
 */
using RPlus;
using UnityEngine;

public class UIOnThe3DWindow : MotionWindowBase
{
	#region INSPECTOR

	public UISlider cameraHeight;
	public UISlider cameraDistance;
	public UICommonButton resetCamera;

	public UISlider objectRoll;
	public UISlider objectPitch;
	public UICommonButton resetObject;

	#endregion

	#region UNITY FUNCTION

	protected override void Awake()
	{
		base.Awake();

		cameraHeight.sliderValue = 0.5f;
		cameraHeight.ForceUpdate();
		cameraDistance.sliderValue = 0.5f;
		cameraDistance.ForceUpdate();
		objectRoll.sliderValue = 0.5f;
		objectRoll.ForceUpdate();
		objectPitch.sliderValue = 0.5f;
		objectPitch.ForceUpdate();

		resetCamera.onClick = MotionGUI.Reset3DCamera;
		// Only roll and pitch are re-centred here; the camera reset goes to
		// MotionGUI.Reset3DCamera.
		resetObject.onClick = () =>
		{
			objectRoll.sliderValue = 0.5f;
			objectPitch.sliderValue = 0.5f;
		};
	}

	#endregion
}
