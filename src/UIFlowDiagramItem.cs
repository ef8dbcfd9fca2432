/*
 * Shows or hides a flow-diagram row's buttons and call-site icon by scaling them, based on the
 * FlowUnit in attribute 6 and on attributes 5 and 2. The full SetData refreshes every part. The
 * single-attribute SetData refreshes only the part tied to the changed index: 0 or 3 for the exit
 * buttons, 5 for the call-site icon and 2 for the loop.
 */
using static Motion2;
using UnityEngine;

public class UIFlowDiagramItem : UIListItem3 {
	public UICommonButton loopButton;
	public UICommonButton exitButton;
	public UICommonButton exitPageButton;
	public UICommonButton exitParametersButton;
	public UIWidget callCheckIcon;
	public int callCheckIconSize = 15;

	public override void SetData(DataListItem data) {
		base.SetData(data);
		_CheckExitable((FlowUnit)_data.attributes[6]);
		_CheckCallSite(System.Convert.ToBoolean(_data.attributes[5]));
		_CheckLoop((int)_data.attributes[2]);
	}

	public override void SetData(int attributeIndex, object attributeData) {
		base.SetData(attributeIndex, attributeData);
		if (attributeIndex == 0) {
			_CheckExitable((FlowUnit)_data.attributes[6]);
		}
		else if (attributeIndex == 5) {
			_CheckCallSite(System.Convert.ToBoolean(_data.attributes[5]));
		}
		else if (attributeIndex == 2) {
			_CheckLoop((int)_data.attributes[2]);
		}
		else if (attributeIndex == 3) {
			_CheckExitable((FlowUnit)_data.attributes[6]);
		}
	}

	private void _CheckCallSite(bool check) {
		if (check == false) {
			callCheckIcon.transform.localScale = Vector3.zero;
		}
		else {
			// With callCheckIconSize 15, the icon is scaled to 15 on every axis; unchecked, it is
			// scaled to zero.
			callCheckIcon.transform.localScale = Vector3.one * callCheckIconSize;
		}
	}

	private void _CheckLoop(int loop) {
	}

	private void _CheckExitPage(FlowUnit flowUnit) {
		// The page and parameter buttons show only when the unit has an exit whose IsExitable is
		// true.
		if (flowUnit.exit != null && flowUnit.exit.IsExitable) {
			exitPageButton.transform.localScale = Vector3.one;
			exitParametersButton.transform.localScale = Vector3.one;
		}
		else {
			exitPageButton.transform.localScale = Vector3.zero;
			exitParametersButton.transform.localScale = Vector3.zero;
		}
	}

	private void _CheckExitable(FlowUnit flowUnit) {
		// A main part that is not exitable hides every exit button regardless of the unit's exit.
		if (flowUnit.main.IsExitable) {
			if (exitButton != null) { exitButton.transform.localScale = Vector3.one; }
			_CheckExitPage(flowUnit);
		}
		else {
			if (exitButton != null) { exitButton.transform.localScale = Vector3.zero; }
			exitParametersButton.transform.localScale = Vector3.zero;
			exitPageButton.transform.localScale = Vector3.zero;
		}
	}
}
