/// <summary>
/// Mouse selector for UI3DButton targets that sets its selection layer to UI when it wakes.
/// </summary>
public class BilboardSelector : MouseSelector<UI3DButton> {
	#region Unity API
	protected override void OnAwake() {
		base.OnAwake();
		selectType = SelectorType.LayerUI;
	}
	#endregion
}
