/*
 * Base for a scrolling list of item rows that owns the rows, their pick set, drag-and-drop
 * reordering, scrollbar sync, keyboard navigation, undo/redo and an optional object pool. Rows
 * forward their input here. PressDownItem records pointer and root positions and turns picked rows
 * into drag items. Drag moves those rows by the pointer delta, corrected for root movement and
 * zoom. PressUpItem lets subclasses reorder the rows through _SortByPosition and pushes an undo
 * entry when the order changed. Subclasses supply positions, focusing, picking and sorting through
 * abstract members, and a static focus stack shared by all roots decides which list receives arrow
 * and Tab keys.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public abstract class UIItemsRootBase : UIControlBase
{
	public enum Direction
	{
		Horizontal,
		Vertical
	}

	protected const float PressingThresholdTime = 0.2f;

	public static Action onChangeKeyFocus;

	public GameObject listItemPrefab;

	public Transform itemsRoot;

	public UIScrollBar scrollbar;

	public UIPanel panel;

	public Direction direction = Direction.Vertical;

	public List<UIItemBase> items = new List<UIItemBase>();

	public Action<UIItemBase> onPick;

	public Action onScroll;

	public Action onDrag;

	public Action onDrop;

	public Action onUpdateFrame;

	public Action onClear;

	public Action<int> onFocusByIndex;

	public Action<UIItemBase> onDoublePick;

	protected List<UIItemBase> _pickedItems = new List<UIItemBase>();

	/// <summary>
	/// NaN marks a value that has not been computed yet; the matching properties fill these fields
	/// from the prefab's BoxCollider on first read.
	/// </summary>
	protected float _itemWidth = float.NaN;

	protected float _itemHeight = float.NaN;

	protected float _itemScale = float.NaN;

	protected float _itemXYRatio = float.NaN;

	public bool useDragdropOrScroll;

	protected Vector3 _downRootPosition;

	/// <summary>
	/// Seconds a press must be held in drag-drop mode before the rows are grabbed.
	/// </summary>
	public float dragThreshold = 0.2f;

	/// <summary>
	/// Added to widget depth and subtracted from local z for dragged rows, so they sort above the
	/// others while dragging.
	/// </summary>
	public int itemZOffset = 5;

	public float scrollSpeed = 1f;

	public float toleranceCountOffset;

	/// <summary>
	/// Raised while the code itself writes the scrollbar, so _DoScroll does not turn those writes
	/// back into a focus change.
	/// </summary>
	protected bool _ignoreScrollCallbacks;

	protected bool _isDragging;

	protected float _scrollValue;

	protected float _scrollMount;

	protected float _accumulationDragDelta;

	protected RealDeltaTime _realDeltaTime;

	protected List<UIItemBase> _dragItems = new List<UIItemBase>();

	protected Vector2 _downScreenPostion;

	[SerializeField]
	protected UICommonButton _undoButton;

	[SerializeField]
	protected UICommonButton _redoButton;

	protected UndoRedoBuffer _undoRedoBuffer = new UndoRedoBuffer();

	public bool useArrowKey = true;

	public Direction keyDirection = Direction.Vertical;

	public bool useMultiPicker;

	public Action onPressUpArrow;

	public Action onPressDownArrow;

	public Action onPressLeftArrow;

	public Action onPressRightArrow;

	private float upwardPressingTime;

	private float downwardPressingTime;

	private float leftwardPressingTime;

	private float rightwardPressingTime;

	/// <summary>
	/// Shared by every list; its current entry is the root that handles keyboard input.
	/// </summary>
	public static DontOverlapStack<UIItemsRootBase> keyFocusedStack = new DontOverlapStack<UIItemsRootBase>();

	public UIItemsRootBase next;

	public UIItemsRootBase prev;

	private static float tabPressingTime;

	/// <summary>
	/// OnUpdate adds at most one pooled row per frame until the pool holds this many.
	/// </summary>
	public int poolingCount;

	public Transform poolRoot;

	protected Queue<UIItemBase> _itemPool = new Queue<UIItemBase>();

	public static UIItemsRootBase HoveredRoot { get; protected set; }

	public static void KeyFocus(UIItemsRootBase rootBase)
	{
		UIItemsRootBase.keyFocusedStack.Current = rootBase;
		if (UIItemsRootBase.onChangeKeyFocus != null)
		{
			UIItemsRootBase.onChangeKeyFocus();
		}
	}

	public static void KeyDefocus(UIItemsRootBase rootBase)
	{
		UIItemsRootBase.keyFocusedStack.Remove(rootBase);
	}

	/// <summary>
	/// Drops entries that are destroyed, disabled or closed until a usable root is current. It
	/// returns null when the stack runs empty; if RemoveCurrent returns false, the loop stops and
	/// that root is returned unchanged.
	/// </summary>
	public static UIItemsRootBase GetActiveFocused()
	{
		DontOverlapStack<UIItemsRootBase> dontOverlapStack = UIItemsRootBase.keyFocusedStack;
		UIItemsRootBase uiitemsRootBase;
		while (true)
		{
			uiitemsRootBase = dontOverlapStack.Current;
			if (!(uiitemsRootBase != null))
			{
				break;
			}
			if (uiitemsRootBase.enabled && uiitemsRootBase.IsOpened)
			{
				break;
			}
			if (!dontOverlapStack.RemoveCurrent())
			{
				break;
			}
		}
		return uiitemsRootBase;
	}

	public int ItemCount
	{
		get
		{
			return this.items.Count;
		}
	}

	public virtual void Clear()
	{
		// With a pool, rows are deselected, reparented under poolRoot, reset and deactivated for
		// reuse by _AddItemBase; without a pool they are destroyed.
		if (this.poolRoot != null)
		{
			int i = 0;
			while (i < this.items.Count)
			{
				this.items[i].SelectedState = SelectedState.Deselected;
				Transform transform = this.items[i].transform;
				transform.parent = this.poolRoot;
				transform.localPosition = Vector3.zero;
				transform.localRotation = Quaternion.identity;
				// DontRequireReceiver lets rows without any ResetKey handler pass silently.
				transform.BroadcastMessage("ResetKey", SendMessageOptions.DontRequireReceiver);
				UIItemBase item = this.items[i];
				if (item != null)
				{
					for (int j = 0; j < item.AttributeCount; j++)
					{
						UILabel label = item.GetRowWidget(j) as UILabel;
						if (label != null)
						{
							UIChangableLocalize localize = label.GetComponent<UIChangableLocalize>();
							if (localize != null)
							{
								localize.ResetKey();
							}
						}
					}
				}
				this._itemPool.Enqueue(this.items[i]);
				transform.gameObject.SetActive(false);
				i++;
			}
		}
		else
		{
			int k = 0;
			while (k < this.items.Count)
			{
				UnityEngine.Object.Destroy(this.items[k].gameObject);
				k++;
			}
		}
		// Picks are cleared together with the rows, then the scrollbar is refreshed against the
		// now empty list.
		this._pickedItems.Clear();
		this.items.Clear();
		this._RefreshScrollbar();
		if (this.onClear != null)
		{
			this.onClear();
		}
	}

	protected void _SortByItemID()
	{
		// Orders the list by ItemID, then moves every row to the position _CalcPos gives for its
		// ID.
		this.items.Sort((UIItemBase item1, UIItemBase item2) => item1.ItemID.CompareTo(item2.ItemID));
		this.RepositeAll();
	}

	protected virtual float _ItemWidth
	{
		get
		{
			if (float.IsNaN(this._itemWidth))
			{
				this._itemWidth = (this.listItemPrefab.collider as BoxCollider).size.x;
			}
			return this._itemWidth;
		}
	}

	protected virtual float _ItemHeight
	{
		get
		{
			if (float.IsNaN(this._itemHeight))
			{
				// Height comes from width and ratio; with the base getters width/ratio equals the
				// collider's size.y, e.g. 200 / (200/50) = 50.
				this._itemHeight = this._ItemWidth / this._ItemXYRatio;
			}
			return this._itemHeight;
		}
	}

	protected virtual float _ItemScale
	{
		get
		{
			if (float.IsNaN(this._itemScale))
			{
				// With the base width getter this is 1; an overridden _ItemWidth gives a scale
				// relative to the prefab, e.g. width 100 on a 200-wide collider gives 0.5.
				this._itemScale = this._ItemWidth / (this.listItemPrefab.collider as BoxCollider).size.x;
			}
			return this._itemScale;
		}
	}

	protected virtual float _ItemXYRatio
	{
		get
		{
			if (float.IsNaN(this._itemXYRatio))
			{
				this._itemXYRatio = (this.listItemPrefab.collider as BoxCollider).size.x / (this.listItemPrefab.collider as BoxCollider).size.y;
			}
			return this._itemXYRatio;
		}
	}

	protected virtual float _ZoomScale
	{
		get
		{
			return this.itemsRoot.localScale.y;
		}
		set
		{
			this.itemsRoot.localScale = new Vector3(this.itemsRoot.localScale.x, value, this.itemsRoot.localScale.z);
			// Refocuses at the same float index so positions and the visible range follow the new
			// zoom.
			this.FocusByFloatIndex(this._FocusedFloatIndex);
		}
	}

	protected virtual float _ItemGapsize
	{
		get
		{
			// Row spacing scaled by the root's y scale, e.g. height 50 at zoom 1.5 gives 75.
			return this._ItemHeight * this._ZoomScale;
		}
	}

	protected virtual float _ToleranceFloatCount { get; private set; }

	public int ToleranceCount
	{
		get
		{
			// Rounds up so a partly visible row counts, e.g. 4.3 visible rows gives 5.
			return Mathf.CeilToInt(this._ToleranceFloatCount);
		}
	}

	protected abstract Vector3 _CalcPos(int idx);

	protected void _RepositeItem(UIItemBase item)
	{
		// _CalcPos receives the row's ItemID, not its position in the items list.
		item.transform.localPosition = this._CalcPos(item.ItemID);
	}

	public void RepositeByID(int idx)
	{
		// idx is a position in items; the row is then placed by its own ItemID.
		this._RepositeItem(this.items[idx]);
	}

	public void RepositeAll()
	{
		for (int i = 0; i < this.items.Count; i++)
		{
			this.RepositeByID(i);
		}
	}

	protected UIItemBase _DownItem { get; set; }

	protected int _FocusedIndex
	{
		get
		{
			return Mathf.FloorToInt(this._FocusedFloatIndex);
		}
	}

	protected float _FocusedFloatIndex { get; set; }

	public abstract void FocusByFloatIndex(float floatIndex);

	protected virtual float _ScrollbarSize
	{
		get
		{
			return (float)this.ToleranceCount - this.toleranceCountOffset;
		}
	}

	protected virtual float _ScrollbarMax { get; private set; }

	public bool IsScrolling { get; protected set; }

	public bool IsGrabbing { get; set; }

	public float downTime { get; set; }

	protected void _UpdateScrollbar(float floatIndex, float size, float max)
	{
		if (this.scrollbar != null)
		{
			this._ignoreScrollCallbacks = true;
			// When everything fits (max equals size) the bar is set to 0 to avoid dividing by
			// zero; otherwise value = index / (max - size), e.g. 3 / (20 - 5) = 0.2.
			if (max == size)
			{
				this.scrollbar.scrollValue = 0f;
			}
			else
			{
				this.scrollbar.scrollValue = floatIndex / (max - size);
			}
			// Bar size is the visible fraction capped at 0.999, e.g. 5 / 20 = 0.25; it is left
			// unchanged when max is 0 or less.
			if (max > 0f)
			{
				float visibleRatio = size / max;
				this.scrollbar.barSize = ((visibleRatio <= 0.999f) ? visibleRatio : 0.999f);
			}
			this._ignoreScrollCallbacks = false;
		}
	}

	public void HoverFocus()
	{
		// Selects the window only when hover moves to a different root, so repeated hovers over
		// the same list do nothing.
		if (UIItemsRootBase.HoveredRoot != this)
		{
			this.window.Select();
			UIItemsRootBase.HoveredRoot = this;
		}
	}

	protected void _RefreshScrollbar()
	{
		this._UpdateScrollbar(this._FocusedFloatIndex, this._ScrollbarSize, this._ScrollbarMax);
	}

	protected abstract void _SortByPosition(List<UIItemBase> dragItems);

	protected void _DoScroll(UIScrollBar scrollbar)
	{
		if (this._ignoreScrollCallbacks)
		{
			return;
		}
		// Values outside 0..1 are logged and ignored; otherwise the value maps back to a float
		// index, e.g. 0.2 * (20 - 5) = 3.
		if (scrollbar.scrollValue < 0f || scrollbar.scrollValue > 1f)
		{
			UnityEngine.Debug.LogError("Scrollbar의 scrollvalue 값의 범위는 0~1이어야 합니다.");
		}
		else
		{
			float focusedFloatIndex = (this._ScrollbarMax - this._ScrollbarSize) * scrollbar.scrollValue;
			this.FocusByFloatIndex(focusedFloatIndex);
		}
	}

	protected virtual int _ConvertFloatIndexToIntIndex(float focusedIndex)
	{
		return Mathf.FloorToInt(focusedIndex);
	}

	public void StopScrolling()
	{
		this._scrollValue = 0f;
		this._scrollMount = 0f;
		this.IsScrolling = false;
	}

	public void Scroll(float delta)
	{
		this._scrollValue = delta;
		this.IsScrolling = true;
		if (this.onScroll != null)
		{
			this.onScroll();
		}
	}

	protected void _FocusByDeltaFloatIndex(float deltaFloatIndex)
	{
		// A zero delta returns early; a result at or below 0 focuses 0, e.g. 1.5 - 3 focuses 0.
		if (deltaFloatIndex == 0f)
		{
			return;
		}
		if (this._FocusedFloatIndex + deltaFloatIndex <= 0f)
		{
			this.FocusByFloatIndex(0f);
		}
		else
		{
			this.FocusByFloatIndex(this._FocusedFloatIndex + deltaFloatIndex);
		}
	}

	protected bool _IsFocusedItem(UIItemBase item)
	{
		int itemID = item.ItemID;
		int focusedIndex = this._FocusedIndex;
		// The visible range spans ToleranceCount IDs from the floored focus, e.g. focus 3.7 with
		// tolerance 5 gives IDs 3..7.
		int lastFocusedIndex = focusedIndex + this.ToleranceCount - 1;
		return itemID >= focusedIndex && itemID <= lastFocusedIndex;
	}

	public virtual void AutoScroll()
	{
		UIItemBase pickedItem = this.PickedItem;
		// Scrolls only when the last-picked row is inactive or outside the panel's visible area.
		if (pickedItem != null && (!pickedItem.Active || !this.panel.IsVisible(pickedItem.transform.position)))
		{
			// Places the row near the middle of the view, e.g. ID 10 with tolerance 5 gives 10 - 2
			// + 1 = 9.
			int focusedIndex = pickedItem.ItemID - (int)(this.ToleranceCount * 0.5f) + 1;
			this.FocusByFloatIndex(focusedIndex);
		}
	}

	public void Drag()
	{
		// Marks a drag so that PressUpItem reorders on release.
		this._isDragging = true;
		if (this.onDrag != null)
		{
			this.onDrag();
		}
		if (this.useDragdropOrScroll)
		{
			if (!this.IsGrabbing)
			{
				return;
			}
			Vector2 rootMove = this.itemsRoot.transform.localPosition - this._downRootPosition;
			Vector2 pointerMove = (UICamera.lastTouchPosition - this._downScreenPostion) / ScreenResolution.HeightScale;
			// Pointer travel in UI units, minus how far the root itself moved since the press,
			// divided by zoom, gives the row offset. E.g. pointer 100, root 20, zoom 2 gives 40.
			Vector2 dragMount = (pointerMove - rootMove) / this._ZoomScale;
			foreach (UIItemBase dragItem in this._dragItems)
			{
				dragItem.DragPosition(dragMount);
			}
		}
	}

	public void PressDownItem(UIItemBase item)
	{
		this._downScreenPostion = UICamera.lastTouchPosition;
		this._downRootPosition = this.itemsRoot.transform.localPosition;
		this.downTime = Time.time;
		this._DownItem = item;
		// In non-drag mode only the press data is recorded and no drag items are collected.
		if (!this.useDragdropOrScroll)
		{
			return;
		}
		foreach (UIItemBase pickedItem in this._pickedItems)
		{
			this._AddDragItem(pickedItem);
			pickedItem.UpdateDownPosition();
		}
	}

	public void PressUpItem()
	{
		if (!this.useDragdropOrScroll)
		{
			return;
		}
		// The flag is read and cleared first, so a release without any Drag call skips reordering.
		bool isDragging = this._isDragging;
		this._isDragging = false;
		if (isDragging)
		{
			// Compares the first drag item's ID before and after _SortByPosition; an undo entry is
			// pushed only when that ID changed.
			this._dragItems.Sort((UIItemBase item1, UIItemBase item2) => item1.ItemID.CompareTo(item2.ItemID));
			int itemID = this._dragItems[0].ItemID;
			this._SortByPosition(this._dragItems);
			this._RefreshActive();
			if (this.onDrop != null)
			{
				this.onDrop();
			}
			if (this._dragItems[0].ItemID != itemID)
			{
				this.PushUndoBuffer();
			}
		}
		// Removes from the end; each removal restores idle state and depth and sets z to -1.
		while (this._dragItems.Count > 0)
		{
			this._RemoveDragItem(this._dragItems[this._dragItems.Count - 1]);
		}
		this._RefreshScrollbar();
	}

	private void _AddDragItem(UIItemBase dragItem)
	{
		this._dragItems.Add(dragItem);
		dragItem.EventState = ButtonState.Pressed;
		dragItem.AddWidgetDepth(this.itemZOffset);
		// Lowers local z by itemZOffset; _RemoveDragItem sets z to -1 instead of adding the offset
		// back.
		dragItem.transform.localPosition -= new Vector3(0f, 0f, this.itemZOffset);
	}

	private void _RemoveDragItem(UIItemBase dragItem)
	{
		if (this._dragItems.Contains(dragItem))
		{
			this._dragItems.Remove(dragItem);
			dragItem.EventState = ButtonState.Idle;
			dragItem.AddWidgetDepth(-this.itemZOffset);
			dragItem.transform.localPosition = new Vector3(dragItem.transform.localPosition.x, dragItem.transform.localPosition.y, -1f);
		}
	}

	private void _RefreshActive()
	{
		foreach (UIItemBase item in this.items)
		{
			// Rows in the visible ID range are activated and all others deactivated, touching only
			// those whose state differs.
			if (this._IsFocusedItem(item))
			{
				if (!item.Active)
				{
					item.SetActive(true);
				}
			}
			else if (item.Active)
			{
				item.SetActive(false);
			}
		}
	}

	public void PickProcess(int idx)
	{
		this.PickProcess(this.items[idx]);
	}

	public void ForcePick(int idx, SelectedState selectedState)
	{
		// Only the upper bound is checked here; an exception from the inner call is caught and idx
		// is logged.
		if (this.items.Count <= idx)
		{
			UnityEngine.Debug.LogWarning("idx out of range!");
			return;
		}
		try
		{
			this.ForcePick(this.items[idx], selectedState);
		}
		catch (Exception)
		{
			Debug.LogError(idx);
		}
	}

	public void ForcePick(UIItemBase item, SelectedState state = SelectedState.Selected1)
	{
		// Disabled items are ignored, except that they can still be deselected.
		if (!item.IsEnabled && state != SelectedState.Deselected)
		{
			return;
		}
		// The state is set before the pick list changes, and onPick fires for every state,
		// Deselected included.
		item.SelectedState = state;
		switch (state)
		{
		case SelectedState.Deselected:
			this._pickedItems.Remove(item);
			break;
		case SelectedState.Selected1:
			// The Contains check keeps each row in the pick list only once.
			if (!this._pickedItems.Contains(item))
			{
				this._pickedItems.Add(item);
			}
			break;
		case SelectedState.Selected2:
			if (!this._pickedItems.Contains(item))
			{
				this._pickedItems.Add(item);
			}
			break;
		}
		if (this.onPick != null)
		{
			this.onPick(item);
		}
	}

	public List<UIItemBase> PickedItems
	{
		get
		{
			return this._pickedItems;
		}
	}

	public UIItemBase PickedItem
	{
		get
		{
			if (this.PickedItems.Count == 0)
			{
				return null;
			}
			// The most recently added pick counts as the current one.
			return this.PickedItems[this.PickedItems.Count - 1];
		}
	}

	public void Pick(int itemIndex, SelectedState state = SelectedState.Selected1)
	{
		this.Pick(itemIndex, state, false);
	}

	public void Pick(UIItemBase item, SelectedState state = SelectedState.Selected1)
	{
		this.Pick(item, state, false);
	}

	public void Pick(int itemIndex, SelectedState state, bool changeCursor)
	{
		// Indexes at or past the end return without picking.
		if (itemIndex >= this.items.Count)
		{
			return;
		}
		UIItemBase item = this.items[itemIndex];
		this.Pick(item, state, changeCursor);
	}

	public abstract void ResetPickedItems();

	public abstract void PickProcess(UIItemBase item);

	public abstract void Pick(UIItemBase item, SelectedState state, bool changeCursor);

	public void PickNone()
	{
		this.ResetPickedItems();
		UIItemsRootBase.KeyFocus(this);
	}

	public void PickAll()
	{
		if (this.ItemCount > 0)
		{
			// Toggles the state: if the first row is Selected1 every row becomes Selected2,
			// otherwise every row becomes Selected1.
			SelectedState state = (this.items[0].SelectedState != SelectedState.Selected1) ? SelectedState.Selected1 : SelectedState.Selected2;
			for (int i = 0; i < this.ItemCount; i++)
			{
				this.ForcePick(i, state);
			}
		}
		UIItemsRootBase.KeyFocus(this);
	}

	public bool IsUpdateFrame { get; set; }

	public void ClearUndoBuffer()
	{
		this._undoRedoBuffer.Clear();
		this._CheckUndoRedo();
	}

	public void PushUndoBuffer()
	{
		// The base _CollectUndoData returns null, so subclasses override it along with
		// _UndoProcess and _RedoProcess.
		this._undoRedoBuffer.Add(this._CollectUndoData());
		this._CheckUndoRedo();
	}

	public void OnUndo()
	{
		if (this._undoRedoBuffer.CanUndo)
		{
			this._UndoProcess(this._undoRedoBuffer.Undo());
		}
		this._CheckUndoRedo();
	}

	public void OnRedo()
	{
		if (this._undoRedoBuffer.CanRedo)
		{
			this._RedoProcess(this._undoRedoBuffer.Redo());
		}
		this._CheckUndoRedo();
	}

	protected virtual void _CheckUndoRedo()
	{
		if (this._undoButton != null)
		{
			// Buttons mirror the buffer, so they are re-checked after every buffer change.
			this._undoButton.IsEnabled = this._undoRedoBuffer.CanUndo;
		}
		if (this._redoButton != null)
		{
			this._redoButton.IsEnabled = this._undoRedoBuffer.CanRedo;
		}
	}

	protected virtual void _UndoProcess(object data)
	{
	}

	protected virtual void _RedoProcess(object data)
	{
	}

	protected virtual object _CollectUndoData()
	{
		return null;
	}

	public void CheckPressArrowKey()
	{
		bool upPressed = Input.GetKeyDown(KeyCode.UpArrow);
		bool downPressed = Input.GetKeyDown(KeyCode.DownArrow);
		bool leftPressed = Input.GetKeyDown(KeyCode.LeftArrow);
		bool rightPressed = Input.GetKeyDown(KeyCode.RightArrow);
		// Held time builds up per key. A fresh press, or more than 0.2s of holding, fires the
		// handler and resets the timer, so a held key repeats about every 0.2s. Timers reset only
		// when a handler is set.
		if (Input.GetKey(KeyCode.UpArrow))
		{
			this.upwardPressingTime += Time.deltaTime;
		}
		if (Input.GetKey(KeyCode.DownArrow))
		{
			this.downwardPressingTime += Time.deltaTime;
		}
		if (Input.GetKey(KeyCode.LeftArrow))
		{
			this.leftwardPressingTime += Time.deltaTime;
		}
		if (Input.GetKey(KeyCode.RightArrow))
		{
			this.rightwardPressingTime += Time.deltaTime;
		}
		if (this.onPressUpArrow != null && (upPressed || this.upwardPressingTime > 0.2f))
		{
			this.upwardPressingTime = 0f;
			this.onPressUpArrow();
		}
		if (this.onPressDownArrow != null && (downPressed || this.downwardPressingTime > 0.2f))
		{
			this.downwardPressingTime = 0f;
			this.onPressDownArrow();
		}
		if (this.onPressLeftArrow != null && (leftPressed || this.leftwardPressingTime > 0.2f))
		{
			this.leftwardPressingTime = 0f;
			this.onPressLeftArrow();
		}
		if (this.onPressRightArrow != null && (rightPressed || this.rightwardPressingTime > 0.2f))
		{
			this.rightwardPressingTime = 0f;
			this.onPressRightArrow();
		}
	}

	public virtual void PickNext()
	{
		if (this.PickedItems.Count > 0)
		{
			SelectedState selectedState = this.PickedItem.SelectedState;
			// Starts one past the last pick, clamped, and skips disabled rows forward; running off
			// the end falls back to the current row. E.g. 5 rows, pick at 3, row 4 disabled: the
			// pick stays at 3. ItemIndex is used as a list position here.
			int index = this.GetBoundIndex(this.PickedItems[this.PickedItems.Count - 1].ItemIndex + 1);
			while (!this.items[index].IsEnabled)
			{
				index++;
				if (this.items.Count <= index)
				{
					index = this.PickedItem.ItemIndex;
					break;
				}
			}
			// Picks are reset and the old selection state is carried to the new row, which is then
			// scrolled into view.
			this.ResetPickedItems();
			this.Pick(index, selectedState);
			this.AutoScroll();
		}
	}

	public virtual void PickPrev()
	{
		if (this.PickedItems.Count > 0)
		{
			SelectedState selectedState = this.PickedItem.SelectedState;
			// Mirrors PickNext: skips disabled rows backward and falls back to the current row
			// once the index drops below 0.
			int index = this.GetBoundIndex(this.PickedItem.ItemIndex - 1);
			while (!this.items[index].IsEnabled)
			{
				index--;
				if (index < 0)
				{
					index = this.PickedItem.ItemIndex;
					break;
				}
			}
			this.ResetPickedItems();
			this.Pick(index, selectedState);
			this.AutoScroll();
		}
	}

	public void CheckPressTabKey()
	{
		DontOverlapStack<UIItemsRootBase> dontOverlapStack = UIItemsRootBase.keyFocusedStack;
		bool keyDown = Input.GetKeyDown(KeyCode.Tab);
		bool keyHeld = Input.GetKey(KeyCode.Tab);
		if (keyHeld)
		{
			// Static, so the repeat timer is shared by all lists.
			UIItemsRootBase.tabPressingTime += Time.deltaTime;
		}
		if (keyDown || UIItemsRootBase.tabPressingTime > 0.2f)
		{
			UIItemsRootBase.tabPressingTime = 0f;
			// With a next link, the current root is passed to MoveLast and next becomes current;
			// otherwise the stack's Next is used. Shift mirrors this with prev, MoveFirst and
			// Prev.
			if (!GUIMainBase.IsPressShift)
			{
				if (this.next != null)
				{
					dontOverlapStack.MoveLast(dontOverlapStack.Current);
					dontOverlapStack.Current = this.next;
				}
				else
				{
					dontOverlapStack.Next();
				}
			}
			else if (this.prev != null)
			{
				dontOverlapStack.MoveFirst(dontOverlapStack.Current);
				dontOverlapStack.Current = this.prev;
			}
			else
			{
				dontOverlapStack.Prev();
			}
			// If the newly focused list is a UIItemsRootControl with nothing picked, its first row
			// is picked with changeCursor set.
			UIItemsRootControl uiitemsRootControl = UIItemsRootBase.GetActiveFocused() as UIItemsRootControl;
			if (uiitemsRootControl != null && uiitemsRootControl.PickedItems.Count == 0)
			{
				uiitemsRootControl.ResetPickedItems();
				uiitemsRootControl.Pick(0, SelectedState.Selected1, true);
			}
		}
	}

	public int GetBoundIndex(int idx)
	{
		// A single-row list maps to 0; otherwise idx is clamped to 0..Count-1, e.g. 7 in 5 rows
		// gives 4. An empty list gives -1 for any idx of 0 or more.
		if (this.items.Count == 1)
		{
			return 0;
		}
		if (idx < 0)
		{
			return 0;
		}
		if (idx >= this.items.Count)
		{
			return this.items.Count - 1;
		}
		return idx;
	}

	protected UIItemBase _AddItemPool()
	{
		// Pooled rows are created under poolRoot with the same scale as live rows.
		GameObject gameObject = NGUITools.AddChild(this.poolRoot.gameObject, this.listItemPrefab);
		UIItemBase item = gameObject.GetComponent<UIItemBase>();
		item.transform.localScale = new Vector3(this._ItemScale, this._ItemScale, 1f);
		return item;
	}

	protected UIItemBase _AddItemBase()
	{
		GameObject gameObject;
		// Reuses a pooled row if one exists, reparenting it under itemsRoot and resetting its
		// pose; otherwise it instantiates the prefab. The scale is applied in both cases.
		if (this._itemPool.Count > 0)
		{
			gameObject = this._itemPool.Dequeue().gameObject;
			Transform transform = gameObject.transform;
			transform.parent = this.itemsRoot;
			transform.localPosition = Vector3.zero;
			transform.localRotation = Quaternion.identity;
		}
		else
		{
			gameObject = NGUITools.AddChild(this.itemsRoot.gameObject, this.listItemPrefab);
		}
		UIItemBase item = gameObject.GetComponent<UIItemBase>();
		item.transform.localScale = new Vector3(this._ItemScale, this._ItemScale, 1f);
		return item;
	}

	protected override void OnAwake()
	{
		if (this._undoButton != null)
		{
			this._undoButton.onClick = new Action(this.OnUndo);
		}
		if (this._redoButton != null)
		{
			this._redoButton.onClick = new Action(this.OnRedo);
		}
		// Reuses an existing RealDeltaTime component or adds one.
		this._realDeltaTime = base.GetComponent<RealDeltaTime>();
		if (this._realDeltaTime == null)
		{
			this._realDeltaTime = base.gameObject.AddComponent<RealDeltaTime>();
		}
		// Arrow keys call PickPrev/PickNext along keyDirection: up/down for Vertical, left/right
		// for Horizontal.
		if (this.useArrowKey)
		{
			Direction direction = this.keyDirection;
			if (direction != Direction.Horizontal)
			{
				if (direction == Direction.Vertical)
				{
					this.onPressUpArrow = new Action(this.PickPrev);
					this.onPressDownArrow = new Action(this.PickNext);
				}
			}
			else
			{
				this.onPressLeftArrow = new Action(this.PickPrev);
				this.onPressRightArrow = new Action(this.PickNext);
			}
		}
	}

	protected override void OnUpdate()
	{
		// During play, fills the pool one row per frame until poolingCount is reached.
		if (Application.isPlaying && this.poolRoot != null && this._itemPool.Count < this.poolingCount)
		{
			this._itemPool.Enqueue(this._AddItemPool());
		}
	}
}
