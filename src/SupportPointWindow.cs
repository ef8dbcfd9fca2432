/*
 * Lets the user assign robot parts to support slots of a gait grid and test joint poses. GaitMap
 * subclasses set the grid dimensions, and the base class maps between slot indexes and normalized
 * positions centered on zero, which SupportPointWindow scales by Size to place grid points and
 * marks. Dragging a part from the 3D view, or dragging an existing mark, moves a floating point
 * window with the cursor; releasing it over the grid snaps the part to the nearest slot. Every
 * mark change reloads the saved pose and passes the slot-ordered parts to robot.SetGait, while a
 * joint list, billboard buttons and a value window stay in step for picking and editing joint goal
 * positions.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public abstract class GaitMap {
	public enum GaitType {
		Default,
		Biped,
		Quadruped,
		Hexapod,
	}
	public abstract string Name { get; }
	public abstract int HorizontalCount { get; }
	public abstract int VerticalCount { get; }
	/// <summary>
	/// Slots are numbered row by row as row * HorizontalCount + column, so the Count slots run from
	/// 0 to MaxIndex. Width and Height are spans in grid steps, zero for a single column or row.
	/// </summary>
	public int Count { get { return HorizontalCount * VerticalCount; } }
	public float Width { get { return HorizontalCount - 1; } }
	public float Height { get { return VerticalCount - 1; } }
	public int MaxIndex { get { return Count - 1; } }

	protected GaitMap() {
	}
	
	// position to index
	public int GetIndex(Vector2 normal) {
		// Turns a normalized position, each axis in -0.5 to 0.5, into the nearest slot index. For
		// the 2 by 3 hexapod grid (Width 1, Height 2), (0.5, -0.5) gives x = 0.5 + 0.5 = 1 and y =
		// -1 + 1 = 0, so the index is 0 * 2 + 1 = 1.
		float width = Width;
		float height = Height;
		float x = normal.x;
		float y = normal.y;
		// A zero span skips the scaling and its offset adds nothing, so on that axis every
		// position lands on column or row 0.
		if(width > 0) {
			x *= width;
		}
		x += 0.5f * width;
		if(height > 0) {
			y *= height;
		}
		y += 0.5f * height;
		x = Mathf.RoundToInt(x);
		y = Mathf.RoundToInt(y);
		// Clamping snaps positions beyond the grid edges to the outermost slot instead of
		// producing an out-of-range index.
		x = (x > width ? width : (x < 0 ? 0 : x));
		y = (y > height ? height : (y < 0 ? 0 : y));
		return (int)(y * HorizontalCount + x);
	}
	
	// index to normal position
	public Vector2 GetNormal(int idx) {
		// Indexes past MaxIndex give the grid center rather than a slot position.
		if(MaxIndex < idx) {
			return Vector2.zero;
		}

		float width = Width;		
		// Inverse of GetIndex: the column (and, by integer division, the row) is shifted by half
		// the span and divided by it. For the hexapod grid, index 1 is column 1, row 0, giving (1
		// - 0.5) / 1 = 0.5 and (0 - 1) / 2 = -0.5.
		float x = idx % HorizontalCount - 0.5f * width;
		if(width > 0) {
			x /= width;
		}

		float height = Height;
		float y = idx / HorizontalCount - 0.5f * height;
		if(height > 0) {
			y /= height;
		}
		
		return new Vector2(x, y);
	}
}

public class DefaultGaitMap : GaitMap {
	public override string Name {
		get {
			return "Default Robot";
		}
	}
	public override int HorizontalCount {
		get {
			return 1;
		}
	}
	public override int VerticalCount {
		get {
			return 1;
		}
	}
}

public class BipedGaitMap : GaitMap {
	public override string Name {
		get {
			return "Biped Robot";
		}
	}
	public override int HorizontalCount {
		get {
			return 2;
		}
	}
	public override int VerticalCount {
		get {
			return 1;
		}
	}
}

public class QuadrupedGaitMap : GaitMap {
	public override string Name {
		get {
			return "Quadruped Robot";
		}
	}
	public override int HorizontalCount {
		get {
			return 2;
		}
	}
	public override int VerticalCount {
		get {
			return 2;
		}
	}
}

public class HexapodGaitMap : GaitMap {
	public override string Name {
		get {
			return "Hexapod Robot";
		}
	}
	public override int HorizontalCount {
		get {
			return 2;
		}
	}
	public override int VerticalCount {
		get {
			return 3;
		}
	}
}

/// <summary>
/// Holds the current GaitMap, the grid point objects and the marks that tie parts to slots,
/// alongside the joint pose controls.
/// </summary>
public class SupportPointWindow : SkeletonBilboardWindowBase {
	public UIList3 jointList;
	public PoseValueInputWindow valueWindow;
	public UICommonButton savePoseButton;
	public UICommonButton loadPoseButton;
	public UICommonButton resetButton;
	public UIToggleButton testToggleButton;
	public UICommonButton gaitTypeButton;

	public GameObject markPrefab;
	public GameObject pointPrefab;
	public Window gridWindow;
	public Window pointWindow;
	
	/// <summary>
	/// The part being dragged, set on mouse down and cleared on release.
	/// </summary>
	private SkeletonSkin _focused;	
	/// <summary>
	/// Kept as inverses: skin to its mark button here, slot index to skin below. Each skin has at
	/// most one mark and each slot at most one skin; the slot index is also kept as the mark's
	/// label text and parsed back when the mark moves or is removed.
	/// </summary>
	private Dictionary<SkeletonSkin, UICommonButton> _markDictionary = new Dictionary<SkeletonSkin, UICommonButton>();
	/// <summary>
	/// Sorted by slot, so the Values passed to SetGait come in slot order.
	/// </summary>
	private SortedDictionary<int, SkeletonSkin> _indexDictionary = new SortedDictionary<int, SkeletonSkin>();
	private GaitMap map;
	private List<GameObject> pointList = new List<GameObject>();
	private Bounds _bound;
	private BilboardSelector _selector;
	
	/// <summary>
	/// Grid points sit at their normal times Size; since normals span -0.5 to 0.5, the grid covers
	/// 60 percent of the background along each axis.
	/// </summary>
	public Vector2 Size {
		get {		
			return _bound.size * 0.6f; 
		}
	}

	protected override void Awake() {
		base.Awake();
		
		// Outside play mode nothing below runs, so the drop bounds and selector callback exist
		// only at runtime.
		if(!Application.isPlaying) { return; }
		// The drop area is centered on the grid window's local origin with the background's scale
		// as its size; _MarkProcess tests the point window's local position against it.
		_bound = new Bounds(Vector3.zero, gridWindow.background.transform.localScale);
		
		// Register callbacks
		if(_selector == null) {
			_selector = GetComponent<BilboardSelector>();
		}
		// Billboard selections are mirrored into the joint list, using each button's index in
		// _bilboardButtons as the matching list index.
		_selector.onSelected = (selected) => {
			jointList.ResetPickedItems();
			for(int i = 0; i < selected.Count; i++) {
				int idx = _bilboardButtons.IndexOf(selected[i]);
				jointList.ForcePick(idx, SelectedState.Selected1);
			}
		};
	}
	
	/// <summary>
	/// Mouse handling runs every frame but does nothing while the window is closed.
	/// </summary>
	protected void LateUpdate () {
		OnMouse();
	}
	
	protected void OnMouse() {
		if(!IsOpened) { return; }
		
		
		if(Input.GetMouseButtonDown(0)) {
			RaycastHit hit;
			int mask;
			
			Ray uiRay = SkeletonGUI.root3D.cameraUI.ScreenPointToRay(Input.mousePosition);
			mask = 1 << LayerMask.NameToLayer("2D GUI");
			// A click that hits the 2D GUI layer is left to the UI, so pressing on-screen controls
			// over the scene never starts a drag.
			if(Physics.Raycast(uiRay, out hit, Mathf.Infinity, mask)) {
				// Clicks on the UI are ignored
			}else{
				Ray ray = SkeletonGUI.root3D.camera3D.ScreenPointToRay(Input.mousePosition);
				mask = 1 << LayerMask.NameToLayer("3D");
				// Only non-horn parts under the cursor on the 3D layer can start a drag.
				if(Physics.Raycast(ray, out hit, Mathf.Infinity, mask)) {
					SkeletonSkin skin = hit.collider.transform.GetComponent<SkeletonSkin>();
					if(skin != null && !skin.isHorn) {
						_BeganMouse(skin);
					}
				}
			}
		}
		// Release ends any drag, including one started from a mark button whose press-up handler
		// also calls _EndMouse; whichever call comes second finds _focused null and does nothing.
		if(Input.GetMouseButtonUp(0)) {
			_EndMouse();
		}
		// While dragging, the point window follows the cursor in the UI camera's world space and
		// keeps its own depth.
		if(_focused != null && _focused.IsSelect) {
			Vector3 screenPoint = SkeletonGUI.root3D.cameraUI.ScreenToWorldPoint(Input.mousePosition);
			pointWindow.transform.position = new Vector3(screenPoint.x, screenPoint.y, pointWindow.transform.position.z);
		}
	}
	
	/// <summary>
	/// Open this instance.
	/// </summary>
	public override void Open() {
		base.Open();

		SkeletonGUI.subTitle.text = "Pose Test";
	}
	
	/// <summary>
	/// Close this instance.
	/// </summary>
	public override void Close() {
		// Closing also unchecks the test toggle, which ends _TestRoutine at its next loop check,
		// and returns every joint to its assembly position.
		base.Close();
		// UI part
		if(testToggleButton.IsChecked) { 
			testToggleButton.IsChecked = false;
		}
		valueWindow.Close();
		// robot does assemble all
		AssemblyPose();
	}
	
	/// <summary>
	/// Loads the UI.
	/// </summary>
	public override void LoadUI() {
		base.LoadUI();
		
		List<SkeletonJoint> joints = SkeletonGUI.robot.joints;
		// Picked indexes are captured before Clear so the selection survives the rebuild; if none
		// were picked, the first row is picked. Row i is bound to joints[i], with ID, goal
		// position and the joint itself in columns 0 to 2.
		int[] indexes = jointList.PickedIndexes.ToArray();
		jointList.Clear();
		DataListItem data = new DataListItem(3);
		for(int i = 0; i < joints.Count; i++) {
			int id = joints[i].ID;
			int position = joints[i].GoalPosition;
			data.attributes[0] = id;
			data.attributes[1] = position;
			data.attributes[2] = joints[i];
			jointList.AddItem();
			jointList.Bind(i, data);
		}
		jointList.UpdateItems();
		for(int i = 0; i < indexes.Length; i++) {
			jointList.ForcePick(indexes[i], SelectedState.Selected1);
		}
		if(indexes.Length == 0) {
			jointList.Pick(0, SelectedState.Selected1);
		}
	}
	
	protected override void _RegisterUIEvent() {
		// Edits made in the value window refresh the displayed goal position in every row.
		valueWindow.OnChange = _RefreshValue;
		savePoseButton.onClick = () => {
			SavePose();
			GUIMainBase.Log(GUIMainBase.LogType.Notice, "Succeed to save pose.");
		};
		loadPoseButton.onClick = () => {
			LoadPose();
			GUIMainBase.Log(GUIMainBase.LogType.Notice, "Succeed to load pose.");
		};
		resetButton.onClick = () => {
			ResetPose();
			GUIMainBase.Log(GUIMainBase.LogType.Notice, "Succeed to reset pose.");
		};
		testToggleButton.onCheck = (isChecked) => {
			if(isChecked) {
				GUIMainBase.Log(GUIMainBase.LogType.Notice, "Start the test.");
				// The coroutine checks the toggle each frame, so unchecking it stops the test.
				StartCoroutine(_TestRoutine());
			}else{
				GUIMainBase.Log(GUIMainBase.LogType.Notice, "Stop the test.");
			}
		};
		// A list pick is copied to the billboard at the same index, and the selector gets every
		// billboard that is not deselected. The value window appears only when exactly one joint
		// is picked, anchored at that row's control position; it is retargeted if already open,
		// otherwise opened.
		jointList.onPick = (item) => { 
			int idx = jointList.items.IndexOf(item);
			_bilboardButtons[idx].button.SelectedState = item.SelectedState;
			List<UI3DButton> selected = new List<UI3DButton>();
			for(int i = 0; i < _bilboardButtons.Count; i++) {
				if(_bilboardButtons[i].button.SelectedState != SelectedState.Deselected) {
					selected.Add(_bilboardButtons[i]);
				}
			}			
			_selector.UpdateSelectedComponents(selected);
			if(jointList.PickedItems.Count == 1) {
				int idx1 = jointList.PickedItem.ItemIndex;
				Transform t = (jointList.items[idx1] as ValueControlListItem).controlWindowPosition;
				if(valueWindow.IsOpened) {
					valueWindow.ChangeJoint(idx1, t);
				} else {
					valueWindow.Open(idx1, t);
				}
			} else {
				valueWindow.Close();
			}
		};	
	}
	
	/// <summary>
	/// Refreshs the user interface.
	/// </summary>
	public override void RefreshUI() {
		LoadUI();
	}
	
	protected override void _RegisterBillboardEvent() {
		foreach(UI3DButton button in _bilboardButtons) {
			// Clicking a billboard picks the list row at the same index, and the list's onPick
			// then syncs the billboards and the value window.
			UI3DButton button3D = button;
			UISelectButton innerButton = button.button as UISelectButton;
			innerButton.onSelect = (SelectedState state) => {
				// Determine which node was picked
				int selectedIdx = _bilboardButtons.IndexOf(button3D);
				jointList.PickProcess(selectedIdx);
			};
		}
	}
	
	public void LoadGaitMap(List<SkeletonSkin> gaitSkins) {
		GaitMap.GaitType gaitType;
		// Determine gait type by the number of skins which is able to check collision
		if(gaitSkins.Count > 4) {
			gaitType = GaitMap.GaitType.Hexapod;
		}
		else if(gaitSkins.Count > 2) {
			gaitType = GaitMap.GaitType.Quadruped;
		}
		else if(gaitSkins.Count > 1) {
			gaitType = GaitMap.GaitType.Biped;
		}
		else {
			gaitType = GaitMap.GaitType.Default;
		}

		// Load gaitmap
		InitializeGaitMap(gaitType);
		// Add a mark for each skin
		for(int i = 0; i < gaitSkins.Count; i++) {
			_AddMark(i, gaitSkins[i]);
		}
	}
	
	public void InitializeGaitMap(GaitMap.GaitType gaitType) {
		// Old marks are removed before the map changes so none stays on a slot of the previous
		// grid.
		_ClearMark();
		// Associate GaitMap with GaitType
		switch(gaitType) {
		case GaitMap.GaitType.Default:
			map = new DefaultGaitMap();
			break;
		case GaitMap.GaitType.Biped:
			map = new BipedGaitMap();
			break;
		case GaitMap.GaitType.Quadruped:
			map = new QuadrupedGaitMap();
			break;
		case GaitMap.GaitType.Hexapod:
			map = new HexapodGaitMap();
			break;
		}
		// Reset GUI
		_ResetMap();
		// Register callback
		gaitTypeButton.onClick =() => {
			if(map is DefaultGaitMap) {
				map = new BipedGaitMap();
			}else if(map is BipedGaitMap) {
				map = new QuadrupedGaitMap();
			}else if(map is QuadrupedGaitMap) {
				map = new HexapodGaitMap();
			}else if(map is HexapodGaitMap) {
				map = new DefaultGaitMap();
			}
			_ResetMap();
			_ClearMark();
		};
	}
	
	private void _ResetMap() {
		gaitTypeButton.label.text = map.Name;
		// Previous grid points are destroyed, then one point of scale 15 is placed per slot at its
		// normal scaled by Size.
		for(int i = 0; i < pointList.Count; i++) {
			GameObject.Destroy(pointList[i]);
		}
		pointList.Clear();
		for(int i = 0; i < map.Count; i++) {
			Vector2 pos = map.GetNormal(i);
			Vector2 size = Size;
			Vector2 p = new Vector2(pos.x * size.x, pos.y * size.y);
			GameObject point = NGUITools.AddChild(gridWindow.gameObject, pointPrefab);
			point.transform.localScale = new Vector3(15, 15, 1);
			point.transform.localPosition = p;
			pointList.Add(point);
		}
	}
	
	private void _BeganMouse(SkeletonSkin skin) {
		_focused = skin;
		_focused.IsSelect = true;
		pointWindow.Open();
	}
	
	private void _EndMouse() {
		if(_focused != null) {
			// The drop is evaluated before the point window closes and before _focused is cleared,
			// since _MarkProcess reads both.
			_MarkProcess();
			_focused.IsSelect = false;
			_focused = null;
			pointWindow.Close();
		}
	}
	
	private void _MarkProcess() {
		Vector2 localPosition = pointWindow.transform.localPosition;
		// Drops outside the drop area leave marks unchanged; inside it, the local position divided
		// by Size gives the normal that GetIndex snaps to a slot.
		if(_bound.Contains(localPosition)) {
			SkeletonSkin skin = _focused;
			int idx = map.GetIndex(new Vector3(localPosition.x / Size.x, localPosition.y / Size.y));
			// Dropping a part onto its own slot changes nothing; dropping onto a slot held by
			// another part removes that part's mark first.
			if(_indexDictionary.ContainsKey(idx)) {
				if(_indexDictionary[idx] == skin) {
					return;
				}
				_RemoveMark(idx);
			}
			_AddMark(idx, skin);
		}
	}
	
	private void _AddMark(int idx, SkeletonSkin key) {
		Vector2 pos = map.GetNormal(idx);
		pos.x *= Size.x;
		pos.y *= Size.y;
		UICommonButton button;
		// A part that already has a mark reuses its button: the old slot read from the label is
		// freed and the label is set to the new slot. Otherwise a new mark is created whose press
		// and release drag that part again and whose double click removes it from its current
		// slot.
		if(_markDictionary.ContainsKey(key)) {
			button = _markDictionary[key];
			int prevIdx = int.Parse(_markDictionary[key].label.text);
			_indexDictionary.Remove(prevIdx);
			_markDictionary.Remove(key);
			button.label.text = idx.ToString();
		} else {
			GameObject markGameObject = NGUITools.AddChild(gridWindow.gameObject, markPrefab);
			button = markGameObject.GetComponent<UICommonButton>();
			button.label.text = idx.ToString();
			button.tooltipText = key.GetComponent<BaseComponent>().name;
			button.onPressDown = () => {
				_BeganMouse(key);
			};
			button.onPressUp = () => {
				_EndMouse();
			};
			button.onDoubleClick = () => {
				_RemoveMark(int.Parse(_markDictionary[key].label.text));
			};
		}
		// Both maps are filled here for either branch, which keeps the inverse pair consistent.
		_indexDictionary.Add(idx, key);
		_markDictionary.Add(key, button);
		_markDictionary[key].transform.localPosition = pos;
		
		// Each mark change restores the saved pose and then hands the robot the parts ordered by
		// slot.
		LoadPose();

		// Update robot's support index list
		SkeletonGUI.robot.SetGait(_indexDictionary.Values);
	}
	
	private void _RemoveMark(int idx) {
		// Drops the mark button and both map entries for the slot, which must be occupied.
		GameObject.Destroy(_markDictionary[_indexDictionary[idx]].gameObject);
		_markDictionary.Remove(_indexDictionary[idx]);
		_indexDictionary.Remove(idx);
		LoadPose();
		
		// Update robot's support index list
		SkeletonGUI.robot.SetGait(_indexDictionary.Values);
	}	
	
	private void _ClearMark() {
		foreach(UICommonButton button in _markDictionary.Values) {
			GameObject.Destroy(button.gameObject);
		}
		_markDictionary.Clear();
		_indexDictionary.Clear();
		LoadPose();

		// Update robot's support index list
		SkeletonGUI.robot.SetGait(_indexDictionary.Values);
	}
	
	/// <summary>
	/// Saves the pose.
	/// </summary>
	/// <remarks>
	/// ControllerWindow calls ChangeValue for update the controller.
	/// </remarks>
	public void SavePose() {
		// Each pose command copies one stored position into every joint's goal, then refreshes the
		// list rows and the value window.
		foreach(SkeletonJoint obj in SkeletonGUI.robot.joints) {
			obj.SavedPosition = obj.GoalPosition;
		}
		// update GUI
		_RefreshValue();
	}
	
	/// <summary>
	/// Loads the pose.
	/// </summary>
	/// <remarks>
	/// ControllerWindow calls ChangeValue for update the controller.
	/// </remarks>
	public void LoadPose() {
		foreach(SkeletonJoint obj in SkeletonGUI.robot.joints) {
			obj.GoalPosition = obj.SavedPosition;
		}
		// update GUI
		_RefreshValue();
	}
	
	/// <summary>
	/// Reset the pose to default.
	/// </summary>
	/// <remarks>
	/// ControllerWindow calls ChangeValue for update the controller.
	/// </remarks>
	public void ResetPose() {
		foreach(SkeletonJoint obj in SkeletonGUI.robot.joints) {
			obj.GoalPosition = obj.CenterPosition;
		}
		// update GUI
		_RefreshValue();
	}	
	
	/// <summary>
	/// Assembly the pose.
	/// </summary>
	public void AssemblyPose() {
		foreach(SkeletonJoint obj in SkeletonGUI.robot.joints) {
			obj.GoalPosition = obj.AssemblyPosition;
		}
		// update GUI
		_RefreshValue();		
	}
	
	private IEnumerator _TestRoutine() {
		// Tests joints one at a time in list order, one step per frame. stepSequence is 10 of the
		// 40 frames: frames 0 to 9 lower the goal by stepValue, 10 to 29 raise it, 30 to 39 lower
		// it again, so the joint swings 10 steps down, 10 above its start and back. With
		// MaxPosition 1023, integer division gives stepValue 10 and a swing of 100 each way.
		int testIndex = 0;
		UIItemBase testItem = null;
		SkeletonJoint testJoint = null;
		int stepValue = 0;
		int sequence = 0;
		int maxSequence = 40;
		int stepSequence = maxSequence / 4;
		// Initialize
		if(jointList.ItemCount > 0) {
			// Testing begins from the assembly pose; each joint is set to its saved position once
			// its swing ends.
			AssemblyPose();
			testItem = jointList.items[testIndex];
			jointList.ResetPickedItems();
			jointList.Pick(testItem, SelectedState.Selected1);
			testJoint = testItem.GetData<SkeletonJoint>(2);
			stepValue = testJoint.MaxPosition / 100;
		}
		while(jointList.ItemCount > 0 && testToggleButton.IsChecked) {
			if(sequence < maxSequence) {
				// animate
				if(sequence < stepSequence * 1) {
					testJoint.GoalPosition -= stepValue;
				}else if(sequence < stepSequence * 2) {
					testJoint.GoalPosition += stepValue;
				}else if(sequence < stepSequence * 3) {
					testJoint.GoalPosition += stepValue;
				}else {
					testJoint.GoalPosition -= stepValue;
				}
				_RefreshItem(testItem);
				valueWindow.UpdateValue();
				// next sequence
				sequence++;
			}else{
				// back to saved position
				testJoint.GoalPosition = testJoint.SavedPosition;
				_RefreshItem(testItem);
				valueWindow.UpdateValue();
				// next joint's test
				sequence = 0;
				testIndex++;
				// After the last joint the toggle is unchecked, which ends the loop on its next
				// check.
				if(testIndex >= SkeletonGUI.robot.joints.Count) {
					testToggleButton.IsChecked = false;
				}else{
					testItem = jointList.items[testIndex];
					jointList.ResetPickedItems();
					jointList.Pick(testItem, SelectedState.Selected1);
					testJoint = testItem.GetData<SkeletonJoint>(2);
					stepValue = testJoint.MaxPosition / 100;
				}
			}
			// delay
			yield return null;
		}
	}

	private void _RefreshValue() {
		foreach(UIItemBase item in jointList.items) {
			_RefreshItem(item);
		}
		if(valueWindow.IsOpened) {
			valueWindow.UpdateValue();
		}
	}
	
	/// <summary>
	/// Only column 1, the displayed goal position, is rewritten from the joint held in column 2.
	/// </summary>
	private void _RefreshItem(UIItemBase item) {
		DataListItem data = item.GetData();
		SkeletonJoint joint = data.attributes[2] as SkeletonJoint;
		data.attributes[1] = joint.GoalPosition;
		item.SetData(data);
	}	
}
