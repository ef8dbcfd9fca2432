/*
 * Edits motion flows through three widgets: a flow list holding Flow objects, a diagram of the
 * picked flow's units, and two page lists that supply main and exit pages. Each row is a
 * DataListItem whose attributes carry display values plus the underlying object: the Flow or Page
 * at slot 1, and the FlowUnit at slot 6. Each unit edit changes the FlowUnit, mirrors its display
 * slots, refreshes the diagram and pushes an undo entry. RegisterOnPickFlow and
 * RegisterOnUpdateFlowData wire the widget events, and the diagram's update and drop events copy
 * its units back into the picked flow.
 */
using System.Collections.Generic;
using UnityEngine;
using static Motion2;

public class UIFlowWindow : MotionWindowBase
{
	public Window flowEditWindow;
	public UIToggleButton customSortButton;

	public UIPageFlowWindow currentFlowEditWindow;
	public UIPageFlowWindow exitFlowEditWindow;

	[SerializeField] UILabel _selectedFlowLabel;
	public UIFlowDiagram flowDiagram;
	public UIList3 flowList;
	public UIList3 pageList;
	public UIList3 pageList2;

	/// <summary>Main flow의 Page를 삭제시킵니다.</summary>
	public UICommonButton removeMainUnit;
	/// <summary>Main Page를 수정시킵니다.</summary>
	public UICommonButton editMainUnit;

	/// <summary>Exit flow의 Page를 삽입시킵니다.</summary>
	public UICommonButton insertExitUnit;
	/// <summary>Exit flow의 Page를 삭제시킵니다.</summary>
	public UICommonButton removeExitUnit;
	/// <summary>Exit Page를 수정시킵니다.</summary>
	public UICommonButton editExitUnit;

	/// <summary>
	/// Holds the flow last loaded into the diagram, so picking the same flow again neither reloads
	/// it nor clears undo history; Clear resets it so the next pick reloads.
	/// </summary>
	Motion2.Flow _prevFlowData;

	/// <summary>
	/// Flow 상태를 초기화시킵니다.
	/// </summary>
	public void Clear()
	{
		flowList.Clear();
		pageList.Clear();
		pageList2.Clear();
		flowDiagram.Clear();
		_selectedFlowLabel.text = string.Empty;
		_prevFlowData = null;
	}

	/// <summary>
	/// 새로운 Flow를 추가합니다.
	/// </summary>
	/// <param name="newName">Flow 이름</param>
	public void NewFlow(string newName)
	{
		var flow = new Motion2.Flow ();
		flow.name = newName;
		// Flow row layout: slot 0 is the displayed name and slot 1 is the Flow object that the
		// other methods read back with GetData<Flow>(1).
		var data = new DataListItem(2);
		data.attributes [0] = flow.name;
		data.attributes [1] = flow;
		GUIMain.AddFlow (flowList, data);
	}

	/// <summary>
	/// 선택한 Flow의 이름을 변경합니다.
	/// </summary>
	/// <param name="newName">새로운 이름</param>
	public void RenameFlow(string newName)
	{
		var data = flowList.PickedItem.GetData ();
		var flowIndex = flowList.PickedItem.ItemID;
		GUIMain.RenameFlow (flowList, flowIndex, data, newName);
		_selectedFlowLabel.text = newName;
	}

	/// <summary>
	/// 선택한 Flow를 삭제합니다.
	/// </summary>
	/// <param name="idx">아이템 인덱스</param>
	public void DeleteFlow(int idx)
	{
		GUIMain.RemoveFlow (flowList, idx);
		if (flowList.ItemCount == 0)
		{
			_selectedFlowLabel.text = string.Empty;
		}
	}

	/// <summary>
	/// 선택한 Flow를 복사합니다.
	/// </summary>
	/// <param name="newName">새 이름</param>
	/// <param name="data">복사할 원본의 데이터</param>
	/// <param name="idx">복사할 원본의 아이템 번호</param>
	public void DuplicateFlow(string newName, DataListItem data, int idx)
	{
		var newData = new DataListItem (2);
		// The copy is built from the source row's Flow at slot 1 and inserted at position idx.
		var newFlow = new Motion2.Flow (newName, data.attributes[1] as Motion2.Flow);
		newData.attributes [0] = newName;
		newData.attributes [1] = newFlow;
		GUIMain.InsertFlow (flowList, newData, idx);
	}

	/// <summary>
	/// Flow Unit을 추가합니다.
	/// </summary>
	public void InsertFlowUnit()
	{
		// Requires a picked row in pageList; the main page comes from it, and speed, loop and call
		// site come from currentFlowEditWindow.
		Motion2.FlowUnit flowUnit = new Motion2.FlowUnit ();
		flowUnit.main = pageList.PickedItem.GetData<Motion2.Page> (1);
		flowUnit.mainSpeed = currentFlowEditWindow.Speed;
		flowUnit.loop = currentFlowEditWindow.LoopCount;
		flowUnit.exitSpeed = 1f;
		flowUnit.callSite = currentFlowEditWindow.CallSite;

		// Unit row layout: 0 main page name, 1 main speed, 2 loop count, 3 exit page name, 4 exit
		// speed, 5 call site, 6 the FlowUnit itself; slots 3 and 4 are filled only when the unit
		// has an exit page.
		var data = new DataListItem (7);
		data.attributes [0] = flowUnit.main.name;
		data.attributes [1] = flowUnit.mainSpeed;
		data.attributes [5] = flowUnit.callSite;
		data.attributes [2] = flowUnit.loop;
		if (flowUnit.exit != null)
		{
			data.attributes [3] = flowUnit.exit.name;
			data.attributes [4] = flowUnit.exitSpeed;
		}
		data.attributes [6] = flowUnit;

		int pickedItemIndex;
		// With a unit picked, the new data is bound at its ID plus one after an empty item is
		// inserted at the picked ID; for example, picked ID 2 gives an empty item at 2 and the new
		// unit bound at 3. With nothing picked, an item is added and the data is bound at index 0.
		if (flowDiagram.PickedItems.Count > 0) {
			pickedItemIndex = flowDiagram.PickedItem.ItemID + 1;
			flowDiagram.InsertEmptyItem (pickedItemIndex-1);
		} else {
			pickedItemIndex = 0;
			flowDiagram.AddItem ();
		}
		// The new unit is then refreshed, picked, scrolled into view and recorded for undo.
		flowDiagram.Bind (pickedItemIndex, data);
		flowDiagram.UpdateItems (0, UIItemsRootControl.AutoFocus.None);
		flowDiagram.Pick (pickedItemIndex, SelectedState.Selected1);
		flowDiagram.AutoScroll ();
		flowDiagram.PushUndoBuffer ();
	}

	/// <summary>
	/// Flow Unit을 삭제합니다.
	/// </summary>
	public void RemoveFlowUnit()
	{
		flowDiagram.RemovePickedItems ();
	}

	/// <summary>
	/// Flow Unit을 수정합니다.
	/// </summary>
	/// <param name="pickedFlowUnit">수정하려는 flow unit</param>
	public void EditFlowUnit(UIItemBase pickedFlowUnit)
	{
		// Changes the FlowUnit at slot 6, then rewrites display slots 0, 1, 2 and 5 to match; the
		// exit page and exit speed are left as they are. Requires a picked row in pageList.
		Motion2.FlowUnit data = pickedFlowUnit.GetData<Motion2.FlowUnit> (6);
		data.main = pageList.PickedItem.GetData<Motion2.Page> (1);
		data.mainSpeed = currentFlowEditWindow.Speed;
		data.loop = currentFlowEditWindow.LoopCount;
		data.callSite = currentFlowEditWindow.CallSite;
		pickedFlowUnit.SetData(6, data);
		pickedFlowUnit.SetData(0, data.main.name);
		pickedFlowUnit.SetData(1, data.mainSpeed);
		pickedFlowUnit.SetData(2, data.loop);
		pickedFlowUnit.SetData(5, data.callSite);
		flowDiagram.UpdateItems (0, UIItemsRootControl.AutoFocus.None);
		flowDiagram.PushUndoBuffer ();
	}

	/// <summary>
	/// Exit flow unit에 Page를 삽입합니다.
	/// </summary>
	/// <param name="pickedFlowUnit">삽입하려는 flow unit</param>
	public void InsertExitPage(UIItemBase pickedFlowUnit)
	{
		Motion2.FlowUnit data = pickedFlowUnit.GetData<Motion2.FlowUnit>(6);
		// Requires a picked row in pageList2, which ReloadExitPageList fills only with exitable
		// pages.
		data.exit = pageList2.PickedItem.GetData<Motion2.Page> (1);
		data.exitSpeed = exitFlowEditWindow.Speed;
		pickedFlowUnit.SetData(6, data);
		pickedFlowUnit.SetData(3, data.exit.name);
		pickedFlowUnit.SetData(4, data.exitSpeed);
		flowDiagram.UpdateItems (0, UIItemsRootControl.AutoFocus.None);
		flowDiagram.PushUndoBuffer ();
	}

	/// <summary>
	/// Exit flow unit에 Page를 삭제합니다.
	/// </summary>
	/// <param name="pickedFlowUnit">삭제하려는 flow unit</param>
	public void DeleteExitPage(UIItemBase pickedFlowUnit)
	{
		Motion2.FlowUnit data = pickedFlowUnit.GetData<Motion2.FlowUnit>(6);
		// Removing the exit resets its speed to 1, the same value a new unit gets, and clears the
		// displayed exit name.
		data.exit = null;
		data.exitSpeed = 1f;
		pickedFlowUnit.SetData(6, data);
		pickedFlowUnit.SetData(3, null);
		pickedFlowUnit.SetData(4, data.exitSpeed);
		flowDiagram.UpdateItems (0, UIItemsRootControl.AutoFocus.None);
		flowDiagram.PushUndoBuffer ();
	}

	/// <summary>
	/// Exit flow unit에 Page를 수정합니다.
	/// </summary>
	/// <param name="pickedFlowUnit">수정하려는 flow unit</param>
	public void EditExitPage(UIItemBase pickedFlowUnit)
	{
		Motion2.FlowUnit data = pickedFlowUnit.GetData<Motion2.FlowUnit>(6);
		data.exit = pageList2.PickedItem.GetData<Motion2.Page>(1);
		data.exitSpeed = exitFlowEditWindow.Speed;
		pickedFlowUnit.SetData(6, data);
		pickedFlowUnit.SetData(4, data.exitSpeed);
		pickedFlowUnit.SetData(3, data.exit.name);
		flowDiagram.UpdateItems (0, UIItemsRootControl.AutoFocus.None);
		flowDiagram.PushUndoBuffer ();
	}

	/// <summary>
	/// FlowList 위젯 OnPick, OnDoublePick에서 사용될 메서드
	/// </summary>
	public void RegisterOnPickFlow()
	{
		// The diagram is reloaded only when a different flow is picked. Undo history is cleared
		// first so that undo cannot step back into the previous flow's units, and afterwards the
		// first unit is picked.
		flowList.onPick += (UIItemBase item) =>
		{
			if (flowList.PickedItems.Count == 0){
				return;
			}
			Motion2.Flow flow = flowList.PickedItem.GetData<Motion2.Flow>(1);
			if (flow != _prevFlowData){
				flowDiagram.ClearUndoBuffer();
				LoadFlowUnit();
				flowDiagram.Pick(0, SelectedState.Selected1, false);
				_prevFlowData = flow;
			}
		};

		flowList.onDoublePick += (UIItemBase item) =>
		{
			flowEditWindow.Close();
		};

		// Button states are refreshed even when nothing is picked. Picking a unit previews its
		// main page in the player unless the play button is pressed.
		flowDiagram.onPick += (UIItemBase item) =>
		{
			_CheckButtonEnable();

			if (flowDiagram.PickedItems.Count == 0){
				return;
			}

			if (MotionGUI.player.IsPressedPlayButton){
				return;
			}

			Motion2.FlowUnit unit = flowDiagram.PickedItems[0].GetData<Motion2.FlowUnit>(6);
			Motion2.Page page = unit.main;
			MotionGUI.player.SetPage(page);
		};

		// Double-clicking a page acts like pressing OK in the matching edit window, but only when
		// that button has a handler.
		pageList.onDoublePick += (UIItemBase item) =>
		{
			if (currentFlowEditWindow.okButton.onClick != null)
			{
				currentFlowEditWindow.okButton.onClick ();
			}
		};

		pageList2.onDoublePick += (UIItemBase item) =>
		{
			if (exitFlowEditWindow.okButton.onClick != null)
			{
				exitFlowEditWindow.okButton.onClick ();
			}
		};
	}

	private void _CheckButtonEnable()
	{
		// Buttons are adjusted only on mobile builds running on Android or iOS. With no unit
		// picked, all five buttons are disabled. Insert exit needs an exitable main page with no
		// exit, while delete and edit exit need an exitable main page that already has one.
		if(PlatformPluginsManager.IsMobile)
		{
			RuntimePlatform platform = Application.platform;
			if(platform == RuntimePlatform.Android || platform == RuntimePlatform.IPhonePlayer)
			{
				bool isEnable = false;
				bool canInsertExit = false;
				bool canDeleteExit = false;
				UIFlowDiagramItem diagramItem = flowDiagram.PickedItem as UIFlowDiagramItem;
				if(diagramItem != null)
				{
					isEnable = true;
					DataListItem data = diagramItem.GetData();
					Motion2.FlowUnit flowUnit = (Motion2.FlowUnit)data.attributes[6];

					canInsertExit = (flowUnit.exit == null  && flowUnit.main.IsExitable);
					canDeleteExit = (flowUnit.exit != null  && flowUnit.main.IsExitable);
				}
				removeMainUnit.IsEnabled = isEnable;
				editMainUnit.IsEnabled = isEnable;
				insertExitUnit.IsEnabled = canInsertExit;
				removeExitUnit.IsEnabled = canDeleteExit;
				editExitUnit.IsEnabled = canDeleteExit;
			}
		}
	}

	/// <summary>
	/// Flow의 Unit을 다시 불러옵니다. 선택한 flowList의 아이템을 이용합니다.
	/// </summary>
	public void LoadFlowUnit()
	{
		// Requires a picked flow; the diagram's indicator is pointed at the flow's return index,
		// and the loaded state becomes the first undo entry.
		Motion2.Flow flow = flowList.PickedItem.GetData<Motion2.Flow>(1);
		flowDiagram.Load (flow.unitList);
		_selectedFlowLabel.text = flow.name;
		flowDiagram.indicator.SetTrackingItem (flow.returnIndex);
		flowDiagram.PushUndoBuffer ();
	}

	/// <summary>
	/// Flow의 Unit을 다시 불러옵니다. 현재 file에 로드된 최신의 데이터로 초기화합니다.
	/// </summary>
	public void ReloadFlowUnit()
	{
		Motion2.Flow flow = flowList.PickedItem.GetData<Motion2.Flow> (1);
		flowDiagram.Reload ();
		flowDiagram.indicator.ignoreCallback = true;
		flowDiagram.indicator.SetTrackingItem (flow.returnIndex);
	}

	/// <summary>
	/// 현재 flowList의 선택한 아이템의 데이터를 갱신합니다.
	/// </summary>
	private void _UpdateCurrentFlowData()
	{
		UIItemBase pickedItem = flowList.PickedItem;
		if (pickedItem == null){
			return;
		}
		Motion2.Flow flow = pickedItem.GetData<Motion2.Flow> (1);
		// Rebuilds the unit list from the diagram's current row order, so reordering by drop
		// carries into the flow; with no flow picked, nothing changes.
		flow.unitList.Clear ();
		foreach (UIItemBase item in flowDiagram.items) {
			Motion2.FlowUnit flowUnit = item.GetData<Motion2.FlowUnit> (6);
			flow.unitList.Add (flowUnit);
		}
	}

	private void _UpdateReturnIndex(int returnIndex)
	{
		if (flowList.PickedItems.Count == 0){
			return;
		}
		Motion2.Flow flow = flowList.PickedItem.GetData<Motion2.Flow>(1);
		// Only a changed return index is stored and pushed to undo; reporting the same point again
		// does nothing.
		if (flow.returnIndex != returnIndex){
			flow.returnIndex = returnIndex;
			flowDiagram.PushUndoBuffer();

			Debug.Log("_UpdateReturnIndex");
		}
	}

	/// <summary>
	/// FlowDiagram 위젯 onUpdateItems, onDrop에서 사용될 메서드
	/// </summary>
	public void RegisterOnUpdateFlowData()
	{
		// Drops and item updates sync the picked flow; item updates also reset the indicator's
		// last item and refresh button states, and indicator moves update the return index.
		flowDiagram.onDrop += _UpdateCurrentFlowData;
		flowDiagram.onUpdateItems += _UpdateCurrentFlowData;
		flowDiagram.onUpdateItems += flowDiagram.indicator.ResetLastItem;
		flowDiagram.onUpdateItems += _CheckButtonEnable;

		flowDiagram.indicator.onChangePoint += _UpdateReturnIndex;
	}

	public void LoadFlowList(List<Motion2.Flow> motionFlowList)
	{
		GUIMain.LoadFlowList (flowList, motionFlowList);
	}

	public void PickFlowUnitMainPage()
	{
		// Requires a picked unit. The current unit is picked again on its own, then the pageList
		// row holding the same Page object is selected, falling back to the first row when no row
		// matches.
		int pickedItemIndex = flowDiagram.PickedItem.ItemIndex;
		flowDiagram.ResetPickedItems();
		flowDiagram.Pick (pickedItemIndex, SelectedState.Selected1);
		Motion2.Page page = flowDiagram.PickedItem.GetData<Motion2.FlowUnit>(6).main;
		foreach (var item in pageList.items)
		{
			if (item.GetData<Motion2.Page>(1) == page){
				pageList.Pick(item, SelectedState.Selected1);
				return;
			}
		}
		pageList.Pick(0, SelectedState.Selected1);
	}

	public void PickFlowUnitExitPage()
	{
		int pickedItemIndex = flowDiagram.PickedItem.ItemIndex;
		flowDiagram.ResetPickedItems();
		flowDiagram.Pick (pickedItemIndex, SelectedState.Selected1);
		// The exit page may be null when the unit has no exit, in which case no row is expected to
		// match and the first row is picked.
		Motion2.Page page = flowDiagram.PickedItem.GetData<Motion2.FlowUnit>(6).exit;
		foreach (var item in pageList2.items)
		{
			if (item.GetData<Motion2.Page>(1) == page)
			{
				pageList2.Pick(item, SelectedState.Selected1);
				pageList2.AutoScroll();
				return;
			}
		}
		pageList2.AutoScroll();
		pageList2.Pick(0, SelectedState.Selected1);
	}

	public void ReloadMainPageList()
	{
		Page[] currentPages = pageList.GetColumns<Motion2.Page>(1);
		Page[] newPages = MotionGUI.pageWindow.pageList3.GetColumns<Motion2.Page>(1);
		string[] currentNames = pageList.GetColumns<string>(0);
		string[] newNames = MotionGUI.pageWindow.pageList3.GetColumns<string>(0);
		// The list reloads when its count, any Page reference or any name differs from the page
		// window's list; for example, a rename alone triggers a reload.
		bool needReload = currentPages.Length != newPages.Length;
		if (needReload == false)
		{
			for (int i = 0; i < currentPages.Length; i++)
			{
				if (currentPages[i] != newPages[i] || currentNames[i] != newNames[i])
				{
					needReload = true;
					break;
				}
			}
		}
		if (needReload)
		{
			List<Motion2.Page> newPagesList = new List<Motion2.Page>(newPages);
			GUIMain.LoadPageList(pageList, newPagesList);
		}
	}

	public void ReloadExitPageList()
	{
		Page[] currentPages = pageList2.GetColumns<Motion2.Page>(1);
		Page[] newPages = MotionGUI.pageWindow.pageList3.GetColumns<Motion2.Page>(1);
		string[] currentNames = pageList2.GetColumns<string>(0);
		string[] newNames = MotionGUI.pageWindow.pageList3.GetColumns<string>(0);

		// The exit list holds only exitable pages, so it is compared against the filtered list,
		// with its names checked against each page's own name.
		List<Motion2.Page> filteredExitPages = new List<Motion2.Page>();
		for (int i = 0; i < newPages.Length; ++i)
		{
			if (newPages[i].IsExitable)
				filteredExitPages.Add(newPages[i]);
		}


		bool needReload = currentPages.Length != filteredExitPages.Count;
		if (needReload == false)
		{
			for (int i = 0; i < currentPages.Length; i++)
			{
				if (currentPages[i] != filteredExitPages[i] || currentNames[i] != filteredExitPages[i].name)
				{
					needReload = true;
					break;
				}
			}
		}
		if (needReload)
		{
			GUIMain.LoadPageList(pageList2, filteredExitPages);
		}
	}
}
