/*
 * A joint button in the skeleton editor that links joints by dragging. A press starts the shared
 * mouse line at this button, dragging moves the line's end and hovers the joint button under the
 * pointer, and a release over another joint asks the link window to confirm a link. A click
 * refreshes the link window instead. FixedBody is true exactly when the selection state is
 * Deselected.
 */
using UnityEngine;

public class UIJointButton : UISelectButton {
	/// <summary>
	/// Being static, this lets only one button across all instances stay hovered; the previous one
	/// is unhovered on each drag step.
	/// </summary>
	private static UIJointButton highLighted;
	public UIJointBilboard bilboard;
	private SkeletonEditorGUI _main;

	public bool FixedBody {
		get { return SelectedState == SelectedState.Deselected; }
		set {
			if(value) {
				SelectedState = SelectedState.Deselected;
			} else {
				SelectedState = SelectedState.Selected1;
			}
		}
	}
	#region Unity API
	protected override void OnAwake() {
		base.OnAwake();
		_main = SingletonBase<GUIMainBase>.Instance as SkeletonEditorGUI;
		if(bilboard == null) {
			bilboard = GetComponent<UIJointBilboard>();
		}
		FixedBody = true;
	}
	protected override void OnClick() {
		base.OnClick();
		_main.jointLinkWindow.RefreshLink(this);
	}
	protected override void OnDrag(Vector2 dragMount) {
		base.OnDrag(dragMount);
		if(Input.GetMouseButton(0) == false) {
			return;
		}
		if(highLighted != null) {
			highLighted.SendMessage("OnHover", false, SendMessageOptions.DontRequireReceiver);
		}
		UIJointButton hovered = _GetHovered();
		if(hovered != null) {
			highLighted = hovered;
			highLighted.SendMessage("OnHover", true, SendMessageOptions.DontRequireReceiver);
		}
		_main.line.UpdateMousePosition();
	}
	protected override void OnPress(bool pressed) {
		base.OnPress(pressed);
		// Only the frame where the left button goes down or up is handled.
		if(Input.GetMouseButtonDown(0) == false && Input.GetMouseButtonUp(0) == false) {
			return;
		}
		if(pressed) {
			_main.line.SetStart(transform);
			_main.line.UpdateMousePosition();
		} else {
			UIJointButton target = _GetHovered();
			if(target != null) {
				UIJointButton hovered = target;
				// Releasing over the same button makes no link.
				if(hovered != null && hovered != this) {
					_main.jointLinkWindow.ConfirmLink(this, hovered);
				}
			}
			// Passing null hides the line after release.
			_main.line.SetStart(null);
		}
	}
	#endregion
	protected UIJointButton _GetHovered() {
		Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
		RaycastHit hit;
		// The raycast checks all layers and takes the first hit; a hit without a UIJointButton
		// gives null.
		if(Physics.Raycast(ray, out hit)) {
			return hit.collider.GetComponent<UIJointButton>();
		}
		return null;
	}
}
