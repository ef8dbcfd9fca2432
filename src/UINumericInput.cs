/// <summary>
/// The NGUI input the number fields use (value controllers, sliders, the value and ID windows). It
/// is a UIInput, so GUIMainBase finds it as the focused input and it keeps UIInput's text,
/// defaultText, label, selected and onSubmit; its owners read the submitted text as a number
/// (int.TryParse, float.TryParse, RPlus.Math.Calculator) and write the value back as text.
/// </summary>
public class UINumericInput : UIInput
{
}
