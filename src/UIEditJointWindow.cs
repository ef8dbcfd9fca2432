/// <summary>
/// Holds inspector references for a joint's current id label and its new id input.
/// </summary>
public class UIEditJointWindow : MotionWindowBase
{
	#region INSPECTOR

	public UILabel oldId;
	public UIValueController newId;

	#endregion
}
