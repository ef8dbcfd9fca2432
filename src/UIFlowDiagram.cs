/*
 * Shows a list of FlowUnits together with a start marker and an indicator, and overrides cut,
 * paste and undo/redo. Each row is a seven-attribute DataListItem whose attribute 6 holds the
 * FlowUnit itself. An undo snapshot stores every item's FlowUnit plus the indicator's target
 * index. Restoring a snapshot rebuilds the rows through Load, sets the indicator target with its
 * callback suppressed and picks the first item.
 */
using static Motion2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIFlowDiagram : UIList3 {

	public UIDiagramStart start;
	public UIDiagramIndicator indicator;

	public override void Open() {
		base.Open();
		start.gameObject.SetActive(true);
		indicator.gameObject.SetActive(true);
	}

	protected override void _CutProcess() {
		base._CutProcess();
		RemovePickedItems();
	}

	public void RemovePickedItems() {
		// The index is read before Delete removes the picked item; afterwards the previous row is
		// picked, or the first row when the deleted row was at index 0.
		var focusIndex = PickedItem.ItemIndex;
		Delete();
		UpdateItems(0, UIItemsRootControl.AutoFocus.None);
		if (ItemCount > 0) {
			if (focusIndex > 0) {
				Pick(focusIndex - 1);
			}
			else {
				Pick(0);
			}
			AutoScroll();
		}
		PushUndoBuffer();
	}

	protected override void _PasteProcess() {
		List<DataListItem> dataList = _GetCopiedData();
		if (dataList.Count == 0) { return; }

		// Uses the smallest ItemID among the picked items, or -1 when nothing is picked.
		int insertIndex = int.MaxValue;

		foreach (UIItemBase item in PickedItems) {
			insertIndex = item.ItemID < insertIndex ? item.ItemID : insertIndex;
		}

		if (insertIndex == int.MaxValue) {
			insertIndex = -1;
		}

		List<UIItemBase> itemList = _Insert(insertIndex, dataList);

		ResetPickedItems();

		foreach (UIItemBase item in itemList) {
			ForcePick(item);
		}
	}

	#region undo & redo
	protected override object _CollectUndoData() {
		GUIMain.CheckChangedState(this.gameObject);
		var list = new System.Collections.ArrayList();
		var flowUnits = new List<FlowUnit>();

		foreach (UIItemBase item in items) {
			flowUnits.Add(item.GetData<FlowUnit>(6));
		}

		list.Add(flowUnits);
		list.Add(indicator.GetTargetIndex());

		// The first snapshot, taken while the buffer is empty, does not trigger an autosave.
		if (_undoRedoBuffer.Count > 0) {
			GUIMain.Main.AutoSave();
		}

		return list;
	}

	protected override void _UndoProcess(object data) {
		GUIMain.CheckChangedState(this.gameObject);
		var list = data as System.Collections.ArrayList;
		Load(list[0] as List<FlowUnit>);
		// Set before the target changes, so the change caused by the restore does not fire
		// onChangePoint.
		indicator.ignoreCallback = true;
		indicator.SetTrackingItem((int)list[1]);
		if (ItemCount > 0) {
			Pick(0);
		}
		GUIMain.Main.AutoSave();
	}

	protected override void _RedoProcess(object data) {
		GUIMain.CheckChangedState(this.gameObject);
		var list = data as System.Collections.ArrayList;
		Load(list[0] as List<FlowUnit>);
		indicator.ignoreCallback = true;
		indicator.SetTrackingItem((int)list[1]);
		if (ItemCount > 0) {
			Pick(0);
		}
		GUIMain.Main.AutoSave();
	}
	#endregion

	public void Load(List<FlowUnit> unitList) {
		Clear();
		for (int i = 0; i < unitList.Count; i++) {
			var unit = unitList[i];
			var data = new DataListItem(7);
			// Layout: 0 main name, 1 main speed, 2 loop, 3 exit name, 4 exit speed, 5 call site, 6
			// the unit. Attributes 3 and 4 stay unset when the unit has no exit.
			data.attributes[0] = unit.main.name;
			data.attributes[1] = unit.mainSpeed;
			data.attributes[5] = unit.callSite;
			data.attributes[2] = unit.loop;
			if (unit.exit != null) {
				data.attributes[3] = unit.exit.name;
				data.attributes[4] = unit.exitSpeed;
			}
			data.attributes[6] = unit;
			AddItem();
			Bind(i, data);
		}
		UpdateItems(0, UIItemsRootControl.AutoFocus.None);
	}

	public void Reload() {
		// Only the first picked row is picked again after the reload.
		var focusIndex = PickedItems.Count == 0 ? -1 : PickedItems[0].ItemIndex;
		Load(new List<FlowUnit>(GetColumns<FlowUnit>(6)));
		if (focusIndex > -1) {
			Pick(focusIndex);
		}
	}

	private List<UIItemBase> _Insert(int insertIndex, List<DataListItem> dataList) {
		List<UIItemBase> itemList = new List<UIItemBase>();
		// Walks dataList backwards and inserts each entry at the same insertIndex, binding it at
		// insertIndex + 1.
		for (int i = dataList.Count - 1; 0 <= i; i--) {
			var data = dataList[i];
			var flowUnit = (FlowUnit)data.attributes[6];
			var forceData = new DataListItem(data);
			// Attribute 6 is set again to the FlowUnit taken from the source entry.
			forceData.attributes[6] = flowUnit;
			UIItemBase item = InsertEmptyItem(insertIndex);
			Bind(insertIndex + 1, forceData);
			itemList.Add(item);
		}
		UpdateItems(0, UIItemsRootControl.AutoFocus.None);
		PushUndoBuffer();
		return itemList;
	}
}
