/// <summary>
/// Holds inspector references for a joint id input and a motor type popup list.
/// </summary>
public class UIAddJointWindow : MotionWindowBase
{
	#region INSPECTOR

	public UIValueController jointId;
	public UIPopupList motorType;

	#endregion
}
