/*
 * Drives a keyframe timeline in which each item is a key whose ItemID is its frame, and a cursor
 * frame is kept in the range 0 to MaxFrame. ResetTimeGrid sets MaxFrame and builds two rows of
 * grid marks, and the zoom setter rescales them; frames and pixels are converted both ways through
 * framePerPixel. Cursor changes pass through _UpdateCursorFrame to onChangeCursor, which moves the
 * cursor object and updates the labels. Insert, RemovePickedItems and MoveKey change items, call
 * UpdateItems and push an undo snapshot, which _UndoProcess and _RedoProcess later restore through
 * Load.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class UITimeline : UIItemsRootControl
{
	public UISprite arrow;
	public UILabel frameLabel;
	public UILabel timeLabel;
	public GameObject cursorObject;
	/// <summary>
	/// Cached in OnAwake so the onChangeCursor handler can move the cursor without fetching its
	/// transform each time.
	/// </summary>
	Transform _cursorTransform;
	public UIGrid timeGridRoot;
	public UIGrid timeGridRoot2;
	public GameObject timeGridPrefab;
	public GameObject timeGridPrefab2;

	public UICommonButton zoomInButton;
	public UICommonButton zoomOutButton;

	/// <summary>
	/// Local scale given to each major grid mark; _ResizeTimeGrid divides it by the zoom so marks
	/// keep this size as the root is stretched.
	/// </summary>
	public Vector3 gridSize = new Vector3(20f, 20f, 1f);
	public Vector3 gridSize2 = new Vector3(3f, 10f, 1f);
	/// <summary>
	/// Seconds between major labelled marks and between minor marks; a 60-second timeline gets
	/// about 300 and 1500 marks.
	/// </summary>
	public float gridTimeInterval = 0.2f;
	public float gridTimeInterval2 = 0.04f;

	/// <summary>
	/// One frame spans 1 / 0.1 = 10 pixels; GetFrameByPixels, the cursor handler and DragPosition
	/// all convert with this value.
	/// </summary>
	public float framePerPixel = 0.1f;

	/// <summary>
	/// Bounds the _ZoomScale setter clamps to; reaching either bound disables the matching zoom
	/// button.
	/// </summary>
	public float zoomMax = 2f;
	public float zoomMin = 0.5f;

	public UITimelineBackground[] timelineBackgrounds;

	/// <summary>
	/// Raised with the clamped frame and its time in seconds; OnAwake adds the handler that moves
	/// the cursor and updates the labels.
	/// </summary>
	public Action<int, float> onChangeCursor;

	/// <summary>
	/// 128 frames per second, so milliPerFrame is 1000 / 128 = 7.8125 ms.
	/// </summary>
	public static float secondPerFrame = 1f / 128;
	public static float milliPerFrame { get { return secondPerFrame * 1000; } }

	int _cachedCusorFrame = 0;
	/// <summary>
	/// Cursor frame from before the last TrackMouse call, used by ShiftPickBackground as the anchor
	/// when nothing is picked.
	/// </summary>
	int prevCursorFrame = 0;

	/// <summary>
	/// Setting runs the clamp in _UpdateCursorFrame, so reading back may differ: setting 9000 with
	/// MaxFrame 7680 yields 7680, and setting the current frame again raises no event.
	/// </summary>
	public int CursorFrame
	{
		get
		{
			return _cachedCusorFrame;
		}
		set
		{
			_UpdateCursorFrame(value);
		}
	}

	/// <summary>
	/// Frame times secondPerFrame, e.g. frame 256 gives 2 seconds.
	/// </summary>
	public float CursorTime { get { return CursorFrame * secondPerFrame; } }


	public int MaxFrame { get; private set; }

	/// <summary>
	/// Allows scrolling over twice the base range but never past MaxFrame.
	/// </summary>
	protected override float _ScrollbarMax
	{
		get
		{
			return Mathf.Min(base._ScrollbarMax * 2, MaxFrame);
		}
	}

	protected override float _ZoomScale
	{
		get
		{
			return base._ZoomScale;
		}
		set
		{
			// Clamps into zoomMin..zoomMax and enables each zoom button only while it can still
			// move, then rescales the grid marks for the stored value.
			if (value >= zoomMax)
			{
				value = zoomMax;
				zoomInButton.IsEnabled = false;
			}
			else
			{
				zoomInButton.IsEnabled = true;
			}

			if (value <= zoomMin)
			{
				value = zoomMin;
				zoomOutButton.IsEnabled = false;
			}
			else
			{
				zoomOutButton.IsEnabled = true;
			}

			base._ZoomScale = value;

			_ResizeTimeGrid();
		}
	}

	protected override void OnAwake()
	{
		base.OnAwake();

		_cursorTransform = cursorObject.transform;

		dragThreshold = 0.1f;

		zoomInButton.onClick = ZoomIn;
		zoomOutButton.onClick = ZoomOut;

		// Grid rows, cursor and arrow are shown again whenever an item gets focus.
		onFocusByIndex += delegate (int focusedIndex)
		{
			if (timeGridRoot.gameObject.activeSelf == false)
			{
				timeGridRoot.gameObject.SetActive(true);
			}

			if (timeGridRoot2.gameObject.activeSelf == false)
			{
				timeGridRoot2.gameObject.SetActive(true);
			}

			if (cursorObject.activeSelf == false)
			{
				cursorObject.SetActive(true);
			}

			if (arrow.gameObject.activeSelf == false)
			{
				arrow.gameObject.SetActive(true);
			}
		};

		onChangeCursor += delegate (int frame, float time)
		{
			if (cursorObject != null)
			{
				// Converts frames to pixels along the timeline axis, e.g. frame 5 lands at 5 / 0.1
				// = 50.
				float cursorPosX = frame / framePerPixel;

				switch (direction)
				{
					case Direction.Horizontal:
						_cursorTransform.localPosition = new Vector3(cursorPosX, 0.0f, _cursorTransform.localPosition.z);
						break;

					case Direction.Vertical:
						_cursorTransform.localPosition = new Vector3(0.0f, cursorPosX, _cursorTransform.localPosition.z);
						break;
				}
			}

			if (frameLabel != null)
			{
				frameLabel.text = frame.ToString();
			}
			if (timeLabel != null)
			{
				// Shows whole milliseconds, e.g. 2 seconds reads 2000.
				timeLabel.text = Mathf.FloorToInt(time * 1000).ToString();
			}

		};

		// Runs the handler once so the cursor and labels match the starting frame before any
		// change.
		onChangeCursor(CursorFrame, CursorTime);
		
		// Grid marks are built only in play mode, for 60 seconds, which gives MaxFrame 7680.
		if (Application.isPlaying == true)
		{
			ResetTimeGrid(60);
		}
	}

	
	/// <summary>
	/// Clamps to 0..MaxFrame, stores the frame and notifies listeners; an unchanged frame raises
	/// nothing unless forcedUpdate is true, which callers pass after changing the keys under an
	/// unmoved cursor.
	/// </summary>
	void _UpdateCursorFrame(int value, bool forcedUpdate = false)
	{
		if (value < 0)
		{
			value = 0;
		}
		else if (value > MaxFrame)
		{
			value = MaxFrame;
		}

		if (_cachedCusorFrame != value || forcedUpdate == true)
		{
			_cachedCusorFrame = value;

			if (onChangeCursor != null)
			{
				onChangeCursor(CursorFrame, CursorTime);
			}
		}
	}

	/// <summary>
	/// Stretches the arrow along x from 0 to the x position of the last element of items; with no
	/// items its x scale becomes zero.
	/// </summary>
	public void UpdateArrow()
	{
		Transform arrowTransform = arrow.transform;

		if (items.Count > 0)
		{
			float start = 0;
			float end = items[ItemCount - 1].transform.localPosition.x;

			arrowTransform.localScale = new Vector3(end - start, arrowTransform.localScale.y, arrowTransform.localScale.z);
			arrowTransform.localPosition = new Vector3(start - 1, arrowTransform.localPosition.y, arrowTransform.localPosition.z);
		}
		else
			arrowTransform.localScale = new Vector3(0, arrowTransform.localScale.y, arrowTransform.localScale.z);
	}

	/// <summary>
	/// Keeps the arrow in step after item updates and drops; OnAwake does not call this, so it must
	/// be called separately.
	/// </summary>
	public void RegisterArrowEvent()
	{
		onUpdateItems += UpdateArrow;
		onDrop += UpdateArrow;
	}

	protected override void OnLateUpdate()
	{
		base.OnLateUpdate();

		// While picked keys are dragged, the cursor follows the pressed item so the labels show
		// the frame it would land on.
		if (IsGrabbing == true && PickedItems.Count > 0)
		{
			FollowCursor(_DownItem);
		}
	}

	protected override void _CutProcess()
	{
		base._CutProcess();

		// After the base cut step the picked keys are removed, which also pushes an undo snapshot.
		RemovePickedItems();
	}
	
	/// <summary>
	/// Pastes copied keys at the cursor: a single key is retimed to the cursor frame, while several
	/// go through the list Insert, which keeps their spacing and shifts later keys. Pasted keys
	/// become the selection and listeners are refreshed at the cursor.
	/// </summary>
	protected override void _PasteProcess()
	{
		var dataList = _GetCopiedData();

		if (dataList.Count == 0)
		{
			return;
		}


		List<UIItemBase> insertedItems = null;

		if( dataList.Count == 1 )
		{
			// The first attribute holds the Motion2.Step; putting it in a new DataListItem leaves
			// the copied entry itself untouched.
			Motion2.Step step = (Motion2.Step)dataList[0].attributes[0] ;
			step.frame =  CursorFrame ;

			DataListItem data = new DataListItem(1) ;
			data.attributes[0] = step;

			UIItemBase insertedItem = Insert(CursorFrame, data) ;
			insertedItems = new List<UIItemBase>() ;
			insertedItems.Add(insertedItem);
		}
		else
		{
			insertedItems = Insert(CursorFrame, dataList);
		}

		if (insertedItems != null)
		{
			ResetPickedItems();

			foreach (var i in insertedItems)
			{
				ForcePick(i, SelectedState.Selected1);
			}
			_UpdateCursorFrame(CursorFrame, true);
		}
		else
		{
			// The list Insert returns null when the paste would run past MaxFrame.
			GUIMainBase.Log(GUIMainBase.LogType.Error, "Timeline length has been exceeded.");
		}
	}

	/// <summary>
	/// The undo snapshot is one DataListItem per key in list order; an autosave happens only once
	/// the undo buffer already holds something.
	/// </summary>
	protected override object _CollectUndoData()
	{
		GUIMain.CheckChangedState(this.gameObject);

		List<DataListItem> dataList = new List<DataListItem>();
		foreach (var i in items)
		{
			dataList.Add(i.GetData());
		}

		if( _undoRedoBuffer.Count > 0 ) 
		{
			GUIMain.Main.AutoSave() ;
		}

		return dataList;
	}

	/// <summary>
	/// Restores a snapshot by rebuilding all keys from it.
	/// </summary>
	protected override void _UndoProcess(object data)
	{
		GUIMain.CheckChangedState(this.gameObject);

		var dataList = data as List<DataListItem>;
		Load(dataList);
		// Load clears every item, so the cursor is set again to pick the key under it once more,
		// and forced so that listeners show the restored pose at the same frame.
		SetCursor(CursorFrame);
		_UpdateCursorFrame(CursorFrame, true);
		
		GUIMain.Main.AutoSave() ;
	}

	/// <summary>
	/// Same steps as undo, applied to the redo snapshot.
	/// </summary>
	protected override void _RedoProcess(object data)
	{
		GUIMain.CheckChangedState(this.gameObject);

		var dataList = data as List<DataListItem>;
		Load(dataList);
		SetCursor(CursorFrame);
		_UpdateCursorFrame(CursorFrame, true);
		
		GUIMain.Main.AutoSave() ;
	}

	/// <summary>
	/// Takes the last touch position relative to the items root, divides it by the zoom and moves
	/// the cursor to that frame; 370 pixels past the root at zoom 1 gives frame 37.
	/// </summary>
	public void TrackMouse(Vector2 mount)
	{
		Vector2 itemRootPosition = itemsRoot.transform.localPosition;

		// Saved before moving, so ShiftPickBackground can anchor on the frame the press started
		// from.
		prevCursorFrame = CursorFrame;

		switch (direction)
		{
			case Direction.Horizontal:
				CursorFrame = GetFrameByPixels((ScreenResolution.LastTouchPosition.x - itemRootPosition.x) / _ZoomScale);
				break;

			case Direction.Vertical:
				CursorFrame = GetFrameByPixels((ScreenResolution.LastTouchPosition.y - itemRootPosition.y) / _ZoomScale);
				break;
		}
	}

	/// <summary>
	/// Linear search; ItemID is the key's frame, so this returns the key at a frame or null.
	/// </summary>
	public override UIItemBase FindItemByID(int id)
	{
		return items.Find(item => item.ItemID == id);
	}

	public override UIItemBase FindItemByDirectionPosition(float directionPostion)
	{
		return null;
	}

	/// <summary>
	/// Picks every item between firstIndex and lastIndex inclusive, looping from the lastIndex end
	/// so firstIndex is picked last; first 2 and last 5 picks 5, 4, 3, 2. _CalcFirstIndex reads the
	/// last entry of PickedItems as the next anchor.
	/// </summary>
	void _PickList( SelectedState state, int lastIndex, int firstIndex )
	{
		//! 커서 앞쪽은 Selected1, 뒤쪽은 Selected2가 된다.
		int minID = firstIndex > lastIndex ? lastIndex : firstIndex;
		int maxID = firstIndex > lastIndex ? firstIndex : lastIndex;

		ResetPickedItems();

		if (lastIndex == minID)
		{
			for (int i = minID; i <= maxID; ++i)
			{
				ForcePick(i, state);
			}
		}
		else
		{
			for (int i = maxID; i >= minID; --i)
			{
				ForcePick(i, state);
			}
		}
	}

	/// <summary>
	/// Finds the anchor of a range pick: with a selection, the last picked item; otherwise the key
	/// at cursorFrame, or its nearest neighbour on the side of lastItemID, e.g. cursor 100, keys at
	/// 90 and 120, target 200 gives the key at 120.
	/// </summary>
	int _CalcFirstIndex(int cursorFrame, int lastItemID)
	{
		int firstIndex;

		if (PickedItems.Count == 0)
		{
			int id = cursorFrame;
			UIItemBase item = FindItemByID(id);
			if (item == null)
			{
				var neighborhood = this.FindNeighborhoodByID(id);
				if (lastItemID > id)
				{
					item = neighborhood[1] != null ? neighborhood[1] : neighborhood[0];
				}
				else if (lastItemID < id)
				{
					item = neighborhood[0] != null ? neighborhood[0] : neighborhood[1];
				}
			}

			firstIndex = item.ItemIndex;
		}
		else
		{
			firstIndex = PickedItems[PickedItems.Count - 1].ItemIndex;
		}

		return firstIndex;
	}

	/// <summary>
	/// Shift-press on the background selects from the anchor to the key at frame, or to the nearest
	/// key on the anchor's side of frame; nothing is picked when no key lies between the anchor
	/// frame and frame.
	/// </summary>
	public void ShiftPickBackground(int frame)
	{
		SelectedState mouseKey = SelectedState.Deselected;
		// A held or just-released left button wins over the right and gives Selected1; the right
		// button alone gives Selected2.
		mouseKey = (Input.GetMouseButtonUp(1) || Input.GetMouseButton(1)) ? SelectedState.Selected2 : mouseKey;
		mouseKey = (Input.GetMouseButtonUp(0) || Input.GetMouseButton(0)) ? SelectedState.Selected1 : mouseKey;

		UIItemBase item = FindItemByID(frame);
		if (item == null)
		{
			var neighborhood = this.FindNeighborhoodByID(frame);
			// The anchor frame is the last picked key or, with no selection, the cursor frame
			// before the press.
			int lastFrame = PickedItems.Count == 0 ? prevCursorFrame : PickedItems[PickedItems.Count - 1].ItemID;
			// Example: anchor 100, click 150, keys at 90 and 200: the left neighbour 90 lies
			// before the anchor, so nothing is picked.
			if (frame > lastFrame)
			{
				if (neighborhood[0] == null)
				{
					return;
				}
				if (neighborhood[0].ItemID < lastFrame)
				{
					return;
				}

				item = neighborhood[0];
			}
			else
			{
				if (neighborhood[1] == null)
				{
					return;
				}
				if (neighborhood[1].ItemID > lastFrame)
				{
					return;
				}

				item = neighborhood[1];
			}
		}

		if (item == null)
		{
			return;
		}

		int lastIndex = item.ItemIndex;
		int firstIndex = _CalcFirstIndex(prevCursorFrame, item.ItemID);

		_PickList(mouseKey, lastIndex, firstIndex);
	}

	/// <summary>
	/// Shift-click on a key selects from the anchor to that key, anchoring on the current cursor
	/// frame when nothing is picked.
	/// </summary>
	protected override void _ShiftPick(UIItemBase item, SelectedState state)
	{
		int lastIndex = item.ItemIndex;
		int firstIndex = _CalcFirstIndex(CursorFrame, item.ItemID);

		_PickList(state, lastIndex, firstIndex);
	}

	/// <summary>
	/// Sets MaxFrame from the length, e.g. floor(60 × 128) = 7680, then rebuilds both mark rows and
	/// spaces them to the frame scale. The saved zoom is applied last, which also resizes the new
	/// marks.
	/// </summary>
	public void ResetTimeGrid(float maxSeconds)
	{
		MaxFrame = Mathf.FloorToInt(maxSeconds / secondPerFrame);

		// Children are collected first and destroyed afterwards, so child indices stay valid while
		// collecting.
		List<GameObject> childrenList = new List<GameObject>();

		for (int i = 0; i < timeGridRoot.transform.childCount; ++i)
		{
			childrenList.Add(timeGridRoot.transform.GetChild(i).gameObject);
		}

		for (int i = 0; i < timeGridRoot2.transform.childCount; ++i)
		{
			childrenList.Add(timeGridRoot2.transform.GetChild(i).gameObject);
		}

		foreach (GameObject child in childrenList)
		{
			DestroyImmediate(child);
		}

		int count = Mathf.CeilToInt(maxSeconds / gridTimeInterval);

		for (int i = 0; i < count; ++i)
		{
			GameObject gridObject = NGUITools.AddChild(timeGridRoot.gameObject, timeGridPrefab);
			UILabel text = gridObject.GetComponent<UILabel>();

			float seconds = i * gridTimeInterval;

			// Labels read seconds with one decimal, e.g. mark 7 reads "1.4s".
			text.text = seconds.ToString("0.0s");
			gridObject.name = seconds.ToString("0000.0");
			gridObject.transform.localScale = gridSize;
		}

		count = Mathf.CeilToInt(maxSeconds / gridTimeInterval2);

		for (int i = 0; i < count; ++i)
		{
			GameObject gridObject = NGUITools.AddChild(timeGridRoot2.gameObject, timeGridPrefab2);
			gridObject.name = i.ToString("00000");
			gridObject.transform.localScale = gridSize2;
		}

		// Pixels per second is 128 / 0.1 = 1280, so major cells are about 256 pixels and minor
		// cells about 51.2 along the timeline axis.
		float framePerSecond = 1f / secondPerFrame;
		float pixelPerSecond = framePerSecond / framePerPixel;

		switch (direction)
		{
			case Direction.Horizontal:
				timeGridRoot.cellWidth = pixelPerSecond * gridTimeInterval;
				break;

			case Direction.Vertical:
				timeGridRoot.cellHeight = pixelPerSecond * gridTimeInterval;
				break;
		}

		switch (direction)
		{
			case Direction.Horizontal:
				timeGridRoot2.cellWidth = pixelPerSecond * gridTimeInterval2;
				break;

			case Direction.Vertical:
				timeGridRoot2.cellHeight = pixelPerSecond * gridTimeInterval2;
				break;
		}

		timeGridRoot.Reposition();
		timeGridRoot2.Reposition();

		string zoomString = Configuration.GetValue("TimelineZoom");
		// With no saved zoom it uses 0.1, which the setter clamps up to zoomMin.
		_ZoomScale = string.IsNullOrEmpty(zoomString) ? 0.1f : float.Parse(zoomString);
	}

	/// <summary>
	/// Half the scroll delta is added, e.g. 0.2 becomes 0.1; the clamped value is saved with at
	/// most two decimals.
	/// </summary>
	public void Zoom(float mount)
	{
		mount *= 0.5f;

		_ZoomScale += mount;

		Configuration.SetValue("TimelineZoom", _ZoomScale.ToString("##.##"));

	}

	/// <summary>
	/// One button step is 0.1, saved the same way as Zoom; ZoomOut takes the same step down.
	/// </summary>
	public void ZoomIn()
	{
		_ZoomScale += 0.1f;
		Configuration.SetValue("TimelineZoom", _ZoomScale.ToString("##.##"));
	}

	public void ZoomOut()
	{
		_ZoomScale -= 0.1f;
		Configuration.SetValue("TimelineZoom", _ZoomScale.ToString("##.##"));
	}

	/// <summary>
	/// Focuses the index half of ToleranceCount before the cursor frame, e.g. cursor 500 with
	/// ToleranceCount 40 focuses 480.
	/// </summary>
	public override void AutoScroll()
	{
		int autoScrollFrame = CursorFrame - (int)(ToleranceCount * 0.5f);
		FocusByFloatIndex(autoScrollFrame);
	}

	/// <summary>
	/// Stretches both grid roots across the timeline axis by the zoom and divides each mark's scale
	/// by it, so a mark keeps its gridSize there: at zoom 2, root 2 times child 10 is 20.
	/// </summary>
	void _ResizeTimeGrid()
	{
		float zoom = _ZoomScale;

		switch (direction)
		{
			case Direction.Horizontal:
				timeGridRoot.transform.localScale = new Vector3(1.0f, zoom, 1.0f);
				timeGridRoot2.transform.localScale = new Vector3(1.0f, zoom, 1.0f);
				break;

			case Direction.Vertical:
				timeGridRoot.transform.localScale = new Vector3(zoom, 1.0f, 1.0f);
				timeGridRoot2.transform.localScale = new Vector3(zoom, 1.0f, 1.0f);
				break;
		}

		Vector3 gridSubSize = gridSize / zoom;

		for (int i = 0; i < timeGridRoot.transform.childCount; ++i)
		{
			timeGridRoot.transform.GetChild(i).localScale = gridSubSize;
		}

		Vector3 gridSubSize2 = gridSize2 / zoom;

		for (int i = 0; i < timeGridRoot2.transform.childCount; ++i)
		{
			timeGridRoot2.transform.GetChild(i).localScale = gridSubSize2;
		}

	}

	/// <summary>
	/// Assigns data to the key already at frame; a missing key only logs an error.
	/// </summary>
	protected void _Bind(int frame, DataListItem data)
	{
		UIItemBase item = FindItemByID(frame);

		if (item == null)
		{
			Debug.LogError("해당 frame의 UITimelineItem이 존재하지 않습니다. : " + frame);
			return;
		}

		item.SetData(data);
	}

	/// <summary>
	/// Returns the key at frame or appends a new inactive one to items; Load and Insert call this
	/// before _Bind so a key exists.
	/// </summary>
	protected UIItemBase _AddOrFindItem(int frame)
	{
		// 아이템을 찾는다.
		UIItemBase item = FindItemByID(frame);
		if (item != null)
		{
			return item;
		}

		// 아이템을 새로 만들어서 ngui에 등록한다.
		item = _AddItemBase();
		item.ItemID = frame;
		item.itemsRootControl = this;
		items.Add(item);
		item.SetActive(false); // Deactive Status는 UpdateFocus()에서 처리된다.

		_RefreshScrollbar();

		return item;
	}

	/// <summary>
	/// Rebuilds all keys after Clear; two entries with the same frame share one key, which keeps
	/// the later data.
	/// </summary>
	public void Load(List<DataListItem> dataList)
	{
		Clear();

		for (int i = 0; i < dataList.Count; ++i)
		{
			Motion2.Step step = (Motion2.Step)dataList[i].attributes[0] ;

			_AddOrFindItem(step.frame);
			_Bind(step.frame, dataList[i]);
		}

		UpdateItems(0, UIItemsRootControl.AutoFocus.None);
	}

	/// <summary>
	/// Removes from index 0 until none remain, then refreshes once and pushes one undo snapshot for
	/// the whole removal.
	/// </summary>
	public void RemovePickedItems()
	{
		if (PickedItems.Count == 0)
		{
			GUIMainBase.Log(GUIMainBase.LogType.Error, "Please try again after selecting the keyframe.");
			return;
		}

		//! Remove에서 pickedItem이 수정되기 때문에 while문을 이용한다.
		while (PickedItems.Count > 0)
		{
			Remove(PickedItems[0]);
		}

		UpdateItems(0, UIItemsRootControl.AutoFocus.None);
		PushUndoBuffer();
	}

	/// <summary>
	/// Detaches the item from the drag, pick and item lists before destroying it; it neither
	/// refreshes nor pushes undo.
	/// </summary>
	public void Remove(UIItemBase item)
	{
		if (_dragItems.Contains(item))
		{
			_dragItems.Remove(item);
		}
		if (_pickedItems.Contains(item))
		{
			_pickedItems.Remove(item);
		}
		if (items.Contains(item))
		{
			items.Remove(item);
		}

		Destroy(item.gameObject);
	}

	/// <summary>
	/// Adds or overwrites the key at frame, then refreshes and pushes undo.
	/// </summary>
	public UIItemBase Insert(int frame, DataListItem data)
	{
		UIItemBase item = _AddOrFindItem(frame);
		_Bind(frame, data);

		UpdateItems(0, UIItemsRootControl.AutoFocus.None);
		PushUndoBuffer();

		return item;
	}

	/// <summary>
	/// Pastes a block keeping its spacing, moved so its first frame lands on frame: steps 10, 20,
	/// 30 pasted at 100 become 100, 110, 120. If a key sits at or after frame, it and every later
	/// entry of items move by the block span first. Returns null without changes when the result
	/// would pass MaxFrame.
	/// </summary>
	public List<UIItemBase> Insert(int frame, List<DataListItem> dataList)
	{
		int paramMinFrame = int.MaxValue;
		int paramMaxFrame = 0;

		foreach (DataListItem data in dataList)
		{
			Motion2.Step step = (Motion2.Step)data.attributes[0] ;

			paramMinFrame = step.frame < paramMinFrame ? step.frame : paramMinFrame;
			paramMaxFrame = step.frame > paramMaxFrame ? step.frame : paramMaxFrame;
		}

		// Span including both ends: 10 to 30 gives 21.
		int paramPeriod = paramMaxFrame - paramMinFrame + 1;

		// 기존에 존재하는 키프레임이라면 그것을 찾는다.
		UIItemBase passedItem = FindItemByID(frame);

		// 기존에 존재하지 않는 키프레임이라면, 제일 근접한 것을 찾는다.
		if (passedItem == null)
		{
			var neighborhood = this.FindNeighborhoodByID(frame);
			passedItem = neighborhood[1];
		}

		// Refuses the paste when the pasted block itself would end beyond MaxFrame.
		if (passedItem == null && frame + paramPeriod - 1 > MaxFrame)
		{
			return null;
		}

		// 찾는 키프레임이 리스트에 위를 지났다면 리스트 조정이 필요하다.
		if (passedItem != null)
		{
			// Refuses when the last key moved by the span would pass MaxFrame, e.g. 7670 + 21
			// exceeds 7680.
			int maxFrame = ItemCount > 0 ? items[ItemCount - 1].ItemID : 0;
			if (maxFrame + paramPeriod > MaxFrame)
			{
				return null;
			}

			int passedItemIndex = passedItem.ItemIndex;
			// Each moved key gets its new frame in both ItemID and step data so the two stay
			// equal.
			for (int i = passedItemIndex; i < ItemCount; ++i)
			{
				Motion2.Step step = items[i].GetData<Motion2.Step>(0) ;
				step.frame += paramPeriod;
				items[i].ItemID = step.frame;
				items[i].SetData(0, step);
			}

			UpdateItems(0, UIItemsRootControl.AutoFocus.None);
		}

		// 실제 Insert를 수행한다.
		List<UIItemBase> pastedItems = new List<UIItemBase>();
		// Offset from the block's first frame to the target: 100 − 10 = 90 in the example.
		int framePeriod = frame - paramMinFrame;
		foreach (DataListItem data in dataList)
		{
			Motion2.Step step = (Motion2.Step)data.attributes[0] ;
			Motion2.Step newStep = new Motion2.Step() ;
			newStep.frame = step.frame + framePeriod ;
			newStep.pose = step.pose ;

			DataListItem dataLib = new DataListItem(data) ;
			dataLib.attributes[0] = newStep ;

			UIItemBase insertedItem = _AddOrFindItem(newStep.frame);
			_Bind(newStep.frame, dataLib);
			pastedItems.Add(insertedItem);
		}

		UpdateItems(0, UIItemsRootControl.AutoFocus.None);
		PushUndoBuffer();

		return pastedItems;
	}

	/// <summary>
	/// Moves one key to an empty frame within 0..MaxFrame, logging and leaving it in place
	/// otherwise; then picks it through SetCursor and scrolls to it.
	/// </summary>
	public void MoveKey(UITimelineItem keyframe, int frame)
	{
		if (frame < 0 || frame > MaxFrame)
		{
			GUIMainBase.Log(GUIMainBase.LogType.Error, "Can not move to that position.");
			return;
		}

		if (FindItemByID(frame) != null)
		{
			GUIMainBase.Log(GUIMainBase.LogType.Error, "Can not move to that position.");
			return;
		}

		keyframe.ItemID = frame;

		UpdateItems(0, UIItemsRootControl.AutoFocus.None);
		PushUndoBuffer();

		SetCursor(frame);
		AutoScroll();
	}

	/// <summary>
	/// Checks every dragged key before moving any: if one lands outside 0..MaxFrame or on a key not
	/// being dragged, all snap back. Otherwise each takes the frame under its position and items is
	/// re-sorted by frame.
	/// </summary>
	protected override void _SortByPosition(List<UIItemBase> dragItems)
	{
		foreach (UIItemBase item in dragItems)
		{
			int paramFrame = GetIdByKeyItem(item);

			// 리스트를 벗어난 경우 고정
			if (paramFrame < 0 || paramFrame > MaxFrame)
			{
				GUIMainBase.Log(GUIMainBase.LogType.Error, "Can not move to that position.");
				foreach (UIItemBase resetItem in dragItems)
				{
					_RepositeItem(resetItem);
				}
				return;
			}

			// 이동 하려는 위치에 선택되지 않은 키가 존재하는 경우 고정
			foreach (UIItemBase checkItem in items)
			{
				if (dragItems.Contains(checkItem))
				{
					continue;
				}

				if (paramFrame == checkItem.ItemID)
				{
					Debug.Log("Existed Frame Position : " + paramFrame + ":" + checkItem.ItemID + ":" + item.ItemID);
					GUIMainBase.Log(GUIMainBase.LogType.Error, "Can not move to that position.");

					foreach (UIItemBase resetItem in dragItems)
					{
						_RepositeItem(resetItem);
					}
					return;
				}
			}
		}

		foreach (UIItemBase dragItem in dragItems)
		{
			dragItem.ItemID = GetIdByKeyItem(dragItem);
			_RepositeItem(dragItem);
		}

		// Sorting
		items.Sort(delegate(UIItemBase item1, UIItemBase item2)
		{
			return item1.ItemID.CompareTo(item2.ItemID);
		});

	}

	public int GetIdByKeyItem(UIItemBase dragItem)
	{
		switch (direction)
		{
			case Direction.Horizontal:
				return GetFrameByPixels(dragItem.transform.localPosition.x);
			case Direction.Vertical:
				return GetFrameByPixels(dragItem.transform.localPosition.y);
			default:
				return -1;
		}
	}

	/// <summary>
	/// Rounds to the nearest frame, e.g. 37 pixels is 3.7, giving 4.
	/// </summary>
	public int GetFrameByPixels(float pixels)
	{
		return Mathf.RoundToInt(framePerPixel * pixels);
	}

	/// <summary>
	/// Floors to whole milliseconds: 100 pixels is 10 frames, 78.125 ms, giving 78.
	/// </summary>
	public int GetMillisecondsByPixels(float pixels)
	{
		return Mathf.FloorToInt(framePerPixel * pixels * milliPerFrame);
	}

	/// <summary>
	/// Rounds to the nearest frame, e.g. 1000 ms gives 128.
	/// </summary>
	public int GetFrameByMilliseconds(int milliseconds)
	{
		return Mathf.RoundToInt(milliseconds / milliPerFrame);
	}

	/// <summary>
	/// Notifies again because the setter stays silent when the cursor was already at 0.
	/// </summary>
	public void ResetCursor()
	{
		SetCursor(0);

		if (onChangeCursor != null)
			onChangeCursor(CursorFrame, CursorTime);
	}

	/// <summary>
	/// Picks the key at frame, if any, before moving the cursor there.
	/// </summary>
	public void SetCursor(int frame)
	{
		if (items.Count > 0)
		{
			UIItemBase item = FindItemByID(frame);
			if (item != null)
			{
				Pick(item, SelectedState.Selected1);
			}
		}

		CursorFrame = frame;
	}

	/// <summary>
	/// Moves the cursor to the frame under the item's current position.
	/// </summary>
	public void FollowCursor(UIItemBase item)
	{
		CursorFrame = GetIdByKeyItem(item);
	}

	/// <summary>
	/// Moves the cursor to the previous enabled key before PickedItem or, with no selection, to the
	/// nearest key before the cursor, then scrolls to it.
	/// </summary>
	public override void PickPrev()
	{
		if (PickedItems.Count > 0)
		{
			int index = GetBoundIndex(PickedItem.ItemIndex - 1);

			while (!items[index].IsEnabled)
			{
				--index;
				if (index < 0)
				{
					index = PickedItem.ItemIndex;
					break;
				}
			}

			SetCursor(items[index].ItemID);
			AutoScroll();
		}
		else
		{
			var neighborhood = this.FindNeighborhoodByID(CursorFrame);

			if (neighborhood[0] != null)
			{
				int index = GetBoundIndex(neighborhood[0].ItemIndex);

				while (!items[index].IsEnabled)
				{
					--index;
					if (index < 0)
					{
						index = PickedItem.ItemIndex;
						break;
					}
				}

				SetCursor(items[index].ItemID);
				AutoScroll();
			}
		}
	}

	/// <summary>
	/// Mirror of PickPrev, starting after the last picked key or at the nearest key after the
	/// cursor.
	/// </summary>
	public override void PickNext()
	{
		if (PickedItems.Count > 0)
		{
			int index = GetBoundIndex(PickedItems[PickedItems.Count - 1].ItemIndex + 1);

			while (!items[index].IsEnabled)
			{
				++index;
				if (items.Count <= index)
				{
					index = PickedItem.ItemIndex;
					break;
				}
			}

			SetCursor(items[index].ItemID);
			AutoScroll();
		}
		else
		{
			var neighborhood = this.FindNeighborhoodByID(CursorFrame);

			if (neighborhood[1] != null)
			{
				int index = GetBoundIndex(neighborhood[1].ItemIndex);

				while (!items[index].IsEnabled)
				{
					++index;
					if (items.Count <= index)
					{
						index = PickedItem.ItemIndex;
						break;
					}
				}

				SetCursor(items[index].ItemID);
				AutoScroll();
			}
		}
	}

	/// <summary>
	/// Scans all items for the nearest key strictly before id and strictly after it; a slot is null
	/// when none exists, and a key exactly at id lands in neither.
	/// </summary>
	public UIItemBase[] FindNeighborhoodByID(int id)
	{
		UIItemBase leftItem = null;
		UIItemBase rightItem = null;

		foreach (UIItemBase item in items)
		{
			if (item.ItemID < id)
			{
				if (leftItem == null)
				{
					leftItem = item;
				}
				else if (item.ItemID > leftItem.ItemID)
				{
					leftItem = item;
				}
			}

			if (item.ItemID > id)
			{
				if (rightItem == null)
				{
					rightItem = item;
				}
				else if (item.ItemID < rightItem.ItemID)
				{
					rightItem = item;
				}
			}
		}

		return new UIItemBase[] { leftItem, rightItem };
	}

	/// <summary>
	/// Same search over steps; an empty slot keeps frame −1, e.g. steps 10 and 20 searched at 5
	/// give frames −1 and 10.
	/// </summary>
	public static Motion2.Step[] FindNeighborhoodByID(List<Motion2.Step> steps, int id)
	{
		Motion2.Step leftStep = new Motion2.Step() ;
		leftStep.frame = -1 ;
		
		Motion2.Step rightStep = new Motion2.Step() ;
		rightStep.frame = -1 ;

		foreach (Motion2.Step step in steps)
		{
			if (step.frame < id)
			{
				if (leftStep.frame == -1)
				{
					leftStep = step;
				}
				else if (step.frame > leftStep.frame)
				{
					leftStep = step;
				}
			}

			if (step.frame > id)
			{
				if (rightStep.frame == -1)
				{
					rightStep = step;
				}
				else if (step.frame < rightStep.frame)
				{
					rightStep = step;
				}
			}
		}

		return new Motion2.Step[] { leftStep, rightStep };
	}
}
