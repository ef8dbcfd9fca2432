/*
 * Abstract base for a clipped, scrollable list or grid whose items sit in lines of columsCount
 * along one scroll direction, with picking and clipboard copy and paste. A float focus index
 * drives the view: FocusByFloatIndex clamps it, moves itemsRoot and activates only the items
 * inside the visible window, and OnLateUpdate feeds it drag and wheel motion that decays each
 * frame. Refresh sizes the clip and boundaries from the background and must run while the object
 * is active, or it is deferred to OnEnable. Picks go through normal, shift, control or mobile
 * cycling modes into _pickedItems, and copied items travel as 'TypeName|value' lines, one
 * blank-line-ended block per item.
 */
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

[RequireComponent(typeof(UIPanel))]
public abstract class UIItemsRootControl : UIItemsRootBase
{
    #region Member variables
    public static bool focuserStop = false;

    /// <summary>
    /// Refresh puts boundary1 at the left edge (horizontal) or top edge (vertical) of the
    /// background and boundary2 at the opposite edge; their distance sets the visible span and
    /// their midpoint the layout centre.
    /// </summary>
    public Transform boundary1;
    public Transform boundary2;
    /// <summary>
    /// Extra objects that Open reactivates besides the direct children.
    /// </summary>
    public Transform[] exceptionItem;

    /// <summary>
    /// Items per line across the scroll axis: per row when vertical, per column when horizontal. It
    /// is used as a divisor, and _CalcPos divides an int by it, so 0 throws.
    /// </summary>
    public int columsCount = 1;


    /// <summary>
    /// Multiplies the background's scale to give the panel clip size; (1, 1) clips exactly to the
    /// background.
    /// </summary>
    public Vector2 clipScale = Vector2.one;

    /// <summary>
    /// With useMultiPicker also set, left clicks cycle an item through Deselected, Selected1,
    /// Selected2 and back, and go through _ControlPick without needing Ctrl.
    /// </summary>
    public bool useMobileMultiPicker = false;

    /// <summary>
    /// Only controls with this set can be returned by GetCopiedFocus.
    /// </summary>
    public bool useCopyPaste = false;
    public bool useCut = false;

    /// <summary>
    /// When set, ResetPickedItems and _ShiftPick use ForceMultiPick, which fires onPick only for
    /// the call marked last: never during a reset and once per shift range.
    /// </summary>
    public bool useLastPickEvent = false;

    /// <summary>
    /// Header line written first on copy; GetCopiedFocus matches the clipboard's format against it.
    /// </summary>
    public string copiedFormat = string.Empty;

    /// <summary>
    /// Set when Refresh runs on an inactive object; OnEnable clears it and refreshes then.
    /// </summary>
    protected bool _shouldRefresh;

    /// <summary>
    /// Invoked by UpdateItems after sorting and refocusing, before any auto-pick.
    /// </summary>
    public Action onUpdateItems;
    #endregion

    /// <summary>
    /// Chooses what UpdateItems does afterwards: None picks nothing, PickAndNotFocused picks
    /// without key focus, PickAndFocused picks and asks Pick to take key focus.
    /// </summary>
    public enum AutoFocus
    {
        None,
        PickAndNotFocused,
        PickAndFocused,
    }

    #region Properties
    /// <summary>
    /// Builds a new list on each read, holding ItemID values in PickedItems order; PickedStates
    /// gives the matching states at the same positions.
    /// </summary>
    public List<int> PickedIndexes
    {
        get
        {
            List<int> pickedIndexes = new List<int>();
            for (int i = 0; i < PickedItems.Count; i++)
            {
                pickedIndexes.Add(PickedItems[i].ItemID);
            }
            return pickedIndexes;
        }
    }

    public List<SelectedState> PickedStates
    {
        get
        {
            List<SelectedState> pickedIndexes = new List<SelectedState>();
            for (int i = 0; i < PickedItems.Count; i++)
            {
                pickedIndexes.Add(PickedItems[i].SelectedState);
            }
            return pickedIndexes;
        }
    }

    /// <summary>
    /// Lazily cached, with NaN meaning not yet computed. Horizontal lists take the prefab collider
    /// width; vertical lists split the background width across columns, so 600 wide with 3 columns
    /// gives 200. Any other direction leaves it NaN.
    /// </summary>
    protected override float _ItemWidth
    {
        get
        {
            if (float.IsNaN(_itemWidth))
            {
                switch (direction)
                {
                    case Direction.Horizontal:
                        _itemWidth = (listItemPrefab.collider as BoxCollider).size.x;
                        break;
                    case Direction.Vertical:
                        _itemWidth = background.transform.localScale.x / columsCount;
                        break;
                }
            }

            return _itemWidth;
        }
    }

    /// <summary>
    /// Cached like _ItemWidth. Horizontal lists split the background height across columns;
    /// vertical lists derive height from the width and _ItemXYRatio.
    /// </summary>
    protected override float _ItemHeight
    {
        get
        {
            if (float.IsNaN(_itemHeight))
            {
                switch (direction)
                {
                    case Direction.Horizontal:
                        _itemHeight = background.transform.localScale.y / columsCount;
                        break;
                    case Direction.Vertical:
                        _itemHeight = _ItemWidth / _ItemXYRatio;
                        break;
                }
            }

            return _itemHeight;
        }
    }

    /// <summary>
    /// Scale that makes the prefab's collider fill the computed cell across the scroll axis; a
    /// vertical cell 200 wide with a collider 100 wide gives 2.
    /// </summary>
    protected override float _ItemScale
    {
        get
        {
            if (float.IsNaN(_itemScale))
            {
                switch (direction)
                {
                    case Direction.Horizontal:
                        _itemScale = _ItemHeight / (listItemPrefab.collider as BoxCollider).size.y;
                        break;
                    case Direction.Vertical:
                        _itemScale = _ItemWidth / (listItemPrefab.collider as BoxCollider).size.x;
                        break;
                }
            }

            return _itemScale;
        }
    }

    /// <summary>
    /// Item slots between the boundaries plus one extra line: boundaries at y 300 and -300 with gap
    /// 100 and 2 columns give (600 / 100) * 2 + 2 = 14. A zero gap returns -1 instead of dividing
    /// by zero.
    /// </summary>
    protected override float _ToleranceFloatCount
    {
        get
        {
            if (_ItemGapsize == 0f)
            {
                return -1f;
            }
            switch (direction)
            {
                case Direction.Horizontal:
                    return ((boundary2.localPosition.x - boundary1.localPosition.x) / _ItemGapsize) * columsCount + columsCount;
                case Direction.Vertical:
                    return ((boundary1.localPosition.y - boundary2.localPosition.y) / _ItemGapsize) * columsCount + columsCount;
                default:
                    return -1f;
            }
        }
    }

    /// <summary>
    /// One past the last item's ItemID, so it relies on items being sorted by ItemID, which Refresh
    /// and UpdateItems do; an empty list gives 1.
    /// </summary>
    protected override float _ScrollbarMax
    {
        get
        {
            if (ItemCount == 0)
            {
                return 1;
            }
            else
            {
                return items[ItemCount - 1].ItemID + 1;
            }
        }
    }

    /// <summary>
    /// Visible count minus two lines of columns and toleranceCountOffset; FocusByFloatIndex
    /// subtracts it from _ScrollbarMax to get the largest focus index.
    /// </summary>
    protected override float _ScrollbarSize
    {
        get { return ToleranceCount - columsCount * 2 - toleranceCountOffset; }
    }

    protected float _XPositionOffset
    {
        get { return _ItemWidth * -0.5f; }
    }

    protected float _YPositionOffset
    {
        get { return _ItemHeight * -0.5f; }
    }

    /// <summary>
    /// Midpoint of the two boundaries shifted back by half a cell; FocusByFloatIndex scales it by
    /// the zoom when placing itemsRoot.
    /// </summary>
    protected float _BoundaryCenterX
    {
        get
        {
            return (boundary1.localPosition.x + boundary2.localPosition.x) * 0.5f + _XPositionOffset;
        }
    }

    protected float _BoundaryCenterY
    {
        get
        {
            return (boundary1.localPosition.y + boundary2.localPosition.y) * 0.5f + _YPositionOffset;
        }
    }

    /// <summary>
    /// Distance along the scroll axis between consecutive lines after zoom: cell size times the
    /// itemsRoot scale on that axis.
    /// </summary>
    protected override float _ItemGapsize
    {
        get
        {
            switch (direction)
            {
                case Direction.Horizontal:
                    return _ItemWidth * _ZoomScale;
                case Direction.Vertical:
                    return _ItemHeight * _ZoomScale;
                default:
                    return -1f;
            }
        }
    }

    /// <summary>
    /// Zoom is the itemsRoot scale on the scroll axis only.
    /// </summary>
    protected override float _ZoomScale
    {
        get
        {
            switch (direction)
            {
                case Direction.Horizontal:
                    return itemsRoot.localScale.x;
                case Direction.Vertical:
                    return itemsRoot.localScale.y;
                default:
                    return -1f;
            }
        }

        set
        {
            switch (direction)
            {
                case Direction.Horizontal:
                    itemsRoot.localScale = new Vector3(value, itemsRoot.localScale.y, itemsRoot.localScale.z);
                    break;
                case Direction.Vertical:
                    itemsRoot.localScale = new Vector3(itemsRoot.localScale.x, value, itemsRoot.localScale.z);
                    break;
            }
            // Re-applies the current focus because the gap, and with it the root position, changed
            // with the scale.
            FocusByFloatIndex(_FocusedFloatIndex);
        }
    }

    #endregion Properties

    #region Methods
    public abstract UIItemBase FindItemByDirectionPosition(float directionPostion);

    /// <summary>
    /// Refreshes only in play mode, so Awake in the editor leaves the layout untouched.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        if (Application.isPlaying)
        {
            Refresh();
        }
    }

    /// <summary>
    /// Syncs the scrollbar to the current state, then routes its changes to _DoScroll.
    /// </summary>
    protected override void OnStart()
    {
        if (scrollbar != null)
        {
            _RefreshScrollbar();
            scrollbar.onChange = _DoScroll;
        }
    }

    protected override void OnRefresh()
    {
        Debug.Log("OnRefresh : " + name);
        // Data is initialised before the base refresh runs; this class's _InitializeDataList does
        // nothing.
        _InitializeDataList();

        base.OnRefresh();
    }

    /// <summary>
    /// The pending onUpdateFrame callback runs even when disabled; drag and wheel motion below it
    /// are skipped then.
    /// </summary>
    protected override void OnLateUpdate()
    {
        //update check
        if (IsUpdateFrame)
        {
            IsUpdateFrame = false;
            if (onUpdateFrame != null)
            {
                onUpdateFrame();
            }
        }

        if (!enabled)
        {
            return;
        }

        float realDeltaTime = _realDeltaTime.UpdateRealTimeDelta();

        //drag
        if (_isDragging)
        {

            // A drag ends once the pointer leaves this root or neither mouse button is held (&&
            // binds tighter than ||).
            if (HoveredRoot != this || !GUIMainBase.IsPressMouseLeft && !GUIMainBase.IsPressMouseRight)
            {
                _isDragging = false;
            }
        }

        // With useDragdropOrScroll false, dragging scrolls the list.
        if (!useDragdropOrScroll)
        {
            if (_isDragging)
            {
                float delta = 0f;
                switch (direction)
                {
                    case Direction.Horizontal:
                        // The horizontal delta is negated so dragging left advances the focus
                        // index.
                        delta = -UICamera.lastTouchPosition.x + _downScreenPostion.x;
                        break;
                    case Direction.Vertical:
                        delta = UICamera.lastTouchPosition.y - _downScreenPostion.y;
                        break;
                }

                // Converts pixels to focus-index units, which count items: 50 px with gap 100,
                // HeightScale 1 and 2 columns gives 1, half a row.
                delta = delta * columsCount / (_ItemGapsize * ScreenResolution.HeightScale);

                // Moves the reference point so the next frame measures only new motion.
                _downScreenPostion = UICamera.lastTouchPosition;

                if (delta != 0f)
                {
                    _FocusByDeltaFloatIndex(delta);
                    _accumulationDragDelta += delta;
                }
            }
            else
            {
                // After release the accumulated drag keeps being applied as inertia while
                // SpringLerp below decays it toward zero.
                if (Mathf.Abs(_accumulationDragDelta) < 0.0001f)
                {
                    _isDragging = false;
                }

                _FocusByDeltaFloatIndex(_accumulationDragDelta);
            }
            _accumulationDragDelta = NGUIMath.SpringLerp(_accumulationDragDelta, 0f, 20f, realDeltaTime);
        }

        // scroll
        if (IsScrolling)
        {
            // Wheel input is folded into _scrollMount at -5 times scrollSpeed and consumed, so a
            // positive wheel delta moves toward lower indexes.
            _scrollMount += -5f * _scrollValue * scrollSpeed;
            _scrollValue = 0f;

            //update check
            if (Mathf.Abs(_scrollMount) < 0.0001f)
            {
                IsScrolling = false;
            }

            _FocusByDeltaFloatIndex(_scrollMount);
        }
        // Decays every frame, even when not scrolling, with spring strength 10 against 20 for drag
        // inertia.
        _scrollMount = NGUIMath.SpringLerp(_scrollMount, 0f, 10f, realDeltaTime);
    }

    /// <summary>
    /// Runs a refresh that Refresh deferred while inactive, then takes key focus; OnDisable
    /// releases it.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        if (_shouldRefresh)
        {
            _shouldRefresh = false;
            Refresh();
        }
        KeyFocus(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        KeyDefocus(this);
    }

    /// <summary>
    /// Rebuilds the layout from the background and jumps back to index 0.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();
        // An inactive object only marks _shouldRefresh; OnEnable repeats the refresh later.
        if (!gameObject.activeInHierarchy)
        {
            _shouldRefresh = true;
            return;
        }

        // The clip keeps its centre and takes background scale times clipScale as its size.
        Vector2 backgroundScale = background.transform.localScale;

        //update clip
        panel.clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, backgroundScale.x * clipScale.x, backgroundScale.y * clipScale.y);

        // update item root transform
        itemsRoot.transform.localScale = Vector3.one;
        // Together with the itemsRoot reset above, this sets zoom back to 1 before the boundaries
        // are placed.
        boundary1.transform.localScale = Vector3.one;
        boundary2.transform.localScale = Vector3.one;

        switch (direction)
        {
            case Direction.Horizontal:
                boundary1.transform.localPosition = new Vector3(backgroundScale.x * -0.5f, 0f, -1f);
                boundary2.transform.localPosition = new Vector3(backgroundScale.x * 0.5f, 0f, -1f);
                break;
            case Direction.Vertical:
                boundary1.transform.localPosition = new Vector3(0f, backgroundScale.y * 0.5f, -1f);
                boundary2.transform.localPosition = new Vector3(0f, backgroundScale.y * -0.5f, -1f);
                break;
        }

        // Sorting by ItemID first lets _ScrollbarMax read the highest ID from the last item.
        _SortByItemID();

        // Every item is hidden and rescaled here; FocusByFloatIndex(0) below reactivates the
        // visible ones.
        if (Application.isPlaying)
        {
            foreach (UIItemBase item in items)
            {
                item.SetActive(false);
                item.transform.localScale = new Vector3(_ItemScale, _ItemScale, 1f);
            }
        }

        FocusByFloatIndex(0f);
    }
    /// <summary>
    /// Re-sorts and re-applies the current focus so the clamp and visible window follow the new
    /// item count, then notifies and optionally picks pickIndex and auto-scrolls.
    /// </summary>
    public virtual void UpdateItems(int pickIndex = 0, AutoFocus autoPick = AutoFocus.None)
    {
        _SortByItemID();

        FocusByFloatIndex(_FocusedFloatIndex);

        if (onUpdateItems != null)
        {
            onUpdateItems();
        }

        if (autoPick != AutoFocus.None && ItemCount > 0)
        {
            Pick(pickIndex, SelectedState.Selected1, autoPick == AutoFocus.PickAndFocused);
            AutoScroll();
        }
    }

    /// <summary>
    /// Moves the list to a focus index counted in items: clamps it, updates the scrollbar, places
    /// itemsRoot, toggles item visibility and stores the result.
    /// </summary>
    public override void FocusByFloatIndex(float floatIndex)
    {
        if (!enabled)
        {
            return;
        }

        // Returning early when disabled or when the window is closed leaves _FocusedFloatIndex
        // unchanged.
        if (window != null && !window.IsOpened)
        {
            return;
        }

        float minimumIndex = 0f;
        if (floatIndex < minimumIndex)
        {
            floatIndex = minimumIndex;
        }

        float toleranceFloatCount = _ToleranceFloatCount;
        int toleranceCount = ToleranceCount;

        float scrollBarMax = _ScrollbarMax;
        float scrollBarSize = _ScrollbarSize;

        // The upper bound is max minus visible size, never below 0: last ID 19 gives max 20, and
        // size 10 makes 10 the highest index.
        float maximumIndex = scrollBarMax - scrollBarSize;
        if (maximumIndex < minimumIndex)
        {
            maximumIndex = minimumIndex;
        }
        if (floatIndex > maximumIndex)
        {
            floatIndex = maximumIndex;
        }

        _UpdateScrollbar(floatIndex, scrollBarSize, scrollBarMax);

        // Lines from the root origin to the line shown at the scroll start: tolerance 14, index 0
        // and 2 columns give 3.5. With height 100, zoom 1 and boundaries at 300 and -300, the
        // vertical case sets y to 100 * 3 + (-50) = 250, putting row 0 against the top boundary.
        float calculatedFloatIndex = (toleranceFloatCount / 2 + floatIndex) / columsCount;

        // update item root position
        Vector3 abPostion = itemsRoot.localPosition;
        // The horizontal case mirrors this with the sign flipped, moving the root left as the
        // index grows.
        switch (direction)
        {
            case Direction.Horizontal:
                itemsRoot.localPosition = new Vector3(_ItemGapsize * (-calculatedFloatIndex + 0.5f) - _ZoomScale * _BoundaryCenterX, abPostion.y, abPostion.z);
                break;
            case Direction.Vertical:
                itemsRoot.localPosition = new Vector3(abPostion.x, _ItemGapsize * (calculatedFloatIndex - 0.5f) + _ZoomScale * _BoundaryCenterY, abPostion.z);
                break;
        }

        int focusedIntIndex = _ConvertFloatIndexToIntIndex(floatIndex);

        int i1 = focusedIntIndex;
        int i2 = focusedIntIndex + toleranceCount;

        // The visible window runs from the line start of the index for ToleranceCount IDs; dragged
        // items stay active even outside it.
        foreach (UIItemBase item in items)
        {
            if (_dragItems.Contains(item) || (item.ItemID >= i1 && item.ItemID < i2))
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

        // Listeners get the clamped index truncated to int.
        if (onFocusByIndex != null)
        {
            onFocusByIndex((int)floatIndex);
        }

        _FocusedFloatIndex = floatIndex;
    }

    protected override int _ConvertFloatIndexToIntIndex(float focusedIndex)
    {
        return Mathf.FloorToInt(Mathf.FloorToInt(focusedIndex) / (float)columsCount) * columsCount;
    }

    protected override Vector3 _CalcPos(int idx)
    {
        Vector3 pos = Vector3.zero;


        int frontIdx = idx / columsCount;
        int backIdx = idx % columsCount;


        switch (direction)
        {
            case Direction.Horizontal:
                pos.x = (_ItemWidth * frontIdx);
                pos.y = ((-_ItemHeight * backIdx) + (_ItemHeight * (columsCount - 1) * 0.5f));
                pos.z = -1f;
                break;
            case Direction.Vertical:
                pos.x = (_ItemWidth * backIdx) - (_ItemWidth * (columsCount - 1) * 0.5f);
                pos.y = (-_ItemHeight * frontIdx);
                pos.z = - 1f;
                break;
            default:
                Debug.LogError("Not Implement");
                break;
        }

        return pos;
    }

    /// <summary>
    /// Reactivates inactive direct children and the exceptionItem objects, then enables the
    /// component before refocusing, because FocusByFloatIndex does nothing while disabled.
    /// </summary>
    public virtual void Open()
    {
        for (int i = 0; i < this.transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (!child.gameObject.activeSelf)
            {
                if (child == this.itemsRoot)
                {
                    child.gameObject.SetActive(true);
                }
                else
                {
                    child.gameObject.SetActive(true);
                }
            }
        }

        for (int i = 0; i < this.exceptionItem.Length; i++)
        {
            exceptionItem[i].gameObject.SetActive(true);
        }

        enabled = true;
        FocusByFloatIndex(_FocusedIndex);

    }

    /// <summary>
    /// Deactivates the direct children and disables the component, which makes FocusByFloatIndex
    /// return early until Open runs.
    /// </summary>
    public virtual void Close()
    {
        for (int i = 0; i < this.transform.childCount; i++)
        {
            Transform child = transform.GetChild(i);
            if (child.gameObject.activeSelf)
            {
                child.gameObject.SetActive(false);
            }
        }

        enabled = false;
    }

    protected virtual void _InitializeDataList()
    {

    }

    /// <summary>
    /// Linear search that returns null when no item has that ID.
    /// </summary>
    public virtual UIItemBase FindItemByID(int id)
    {
        return items.Find(item => item.ItemID == id);
    }

    /// <summary>
    /// A single pick through _NormalPick whatever the multi-pick settings; key focus is taken only
    /// when opened and changeCursor is true.
    /// </summary>
    public override void Pick(UIItemBase item, SelectedState state, bool changeCursor)
    {
        _NormalPick(item, state);

        if (IsOpened && changeCursor)
        {
            KeyFocus(this);
        }
    }

    /// <summary>
    /// Deselects from the end of the list; the loop ends only because each deselect removes the
    /// item from _pickedItems, as ForceMultiPick does. With useLastPickEvent, isLast is false, so
    /// no onPick fires.
    /// </summary>
    public override void ResetPickedItems()
    {
        while (_pickedItems.Count > 0)
        {
            if (!useLastPickEvent)
            {
                ForcePick(_pickedItems[_pickedItems.Count - 1], SelectedState.Deselected);
            }
            else
            {
                ForceMultiPick(_pickedItems[_pickedItems.Count - 1], SelectedState.Deselected, false);
            }
        }
    }

    /// <summary>
    /// Turns a click into a state and routes it: plain clicks clear other picks first unless
    /// useDragdropOrScroll is set, Shift picks a range and Ctrl toggles.
    /// </summary>
    public override void PickProcess(UIItemBase item)
    {
        var selectState = SelectedState.Deselected;
        // This mapping applies unless both useMultiPicker and useMobileMultiPicker are set: right
        // gives Selected2, left gives Selected1 and wins when both are down, and with no button
        // read the state stays Deselected.
        if (!useMultiPicker || !useMobileMultiPicker)//normal pick
        {
            selectState = (Input.GetMouseButtonUp(1) || Input.GetMouseButton(1)) ? SelectedState.Selected2 : selectState;
            selectState = (Input.GetMouseButtonUp(0) || Input.GetMouseButton(0)) ? SelectedState.Selected1 : selectState;
        }
        else if (Input.GetMouseButtonUp(0) || Input.GetMouseButton(0))//mobile multi pick
        {
            switch (item.SelectedState)
            {
                case SelectedState.Deselected:
                    selectState = SelectedState.Selected1;
                    break;
                case SelectedState.Selected1:
                    selectState = SelectedState.Selected2;
                    break;
                case SelectedState.Selected2:
                    selectState = SelectedState.Deselected;
                    break;
                default:
                    Debug.LogWarning("Undefined selectState!!");
                    break;
            }
        }

        // Key focus is taken only for a selecting result.
        if (selectState != SelectedState.Deselected)
        {
            KeyFocus(this);
        }

        if (!useMultiPicker)
        {
            _NormalPick(item, selectState);
        }
        else
        {
            if (useMobileMultiPicker)
            {
                _ControlPick(item, selectState);
            }
            else
            {
                bool isControlDown = GUIMainBase.IsPressCtrl;
                bool isShiftDown = GUIMainBase.IsPressShift;

                if (isShiftDown)
                {
                    _ShiftPick(item, selectState);
                }
                else if (isControlDown)
                {
                    _ControlPick(item, selectState);
                }
                else
                {
                    if (!useDragdropOrScroll)
                    {
                        ResetPickedItems();
                    }
                    _NormalPick(item, selectState);
                }
            }
        }
    }

    /// <summary>
    /// Picks the range between an anchor and the clicked item by ItemIndex. The anchor is the last
    /// picked item, or the first item when none is picked, and is read before ResetPickedItems
    /// clears the list.
    /// </summary>
    protected virtual void _ShiftPick(UIItemBase item, SelectedState state)
    {
        int pickedIndex = item.ItemIndex;
        int minPickedIndex = PickedItems.Count > 0 ? PickedItems[PickedItems.Count - 1].ItemIndex : items[0].ItemIndex;

        int startIndex = minPickedIndex > pickedIndex ? pickedIndex : minPickedIndex;
        int endIndex = minPickedIndex > pickedIndex ? minPickedIndex : pickedIndex;

        ResetPickedItems();

        // Walks toward the clicked item so it is picked last and, with useLastPickEvent, is the
        // one that fires onPick: anchor 2 and click 0 picks 2, 1, 0; click 5 picks 2 to 5.
        if (pickedIndex == startIndex)
        {
            for (int i = endIndex; i >= startIndex; i--)
            {
                if (!useLastPickEvent)
                {
                    ForcePick(i, state);
                }
                else
                {
                    if (i == startIndex)
                    {
                        ForceMultiPick(i, state, true);
                    }
                    else
                    {
                        ForceMultiPick(i, state, false);
                    }
                }
            }
        }
        else
        {
            for (int i = startIndex; i <= endIndex; i++)
            {
                if (!useLastPickEvent)
                {
                    ForcePick(i, state);
                }
                else
                {
                    if (i == endIndex)
                    {
                        ForceMultiPick(i, state, true);
                    }
                    else
                    {
                        ForceMultiPick(i, state, false);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Toggles: an unpicked item gets the state, a picked item with the same state is deselected,
    /// and one with the other state switches.
    /// </summary>
    protected virtual void _ControlPick(UIItemBase item, SelectedState state)
    {
        if (!_pickedItems.Contains(item))
        {
            ForcePick(item, state);
        }
        else
        {
            if (item.SelectedState == state)
            {
                ForcePick(item, SelectedState.Deselected);
            }
            else
            {
                ForcePick(item, state);
            }
        }
    }

    /// <summary>
    /// Disabled items are ignored. A changed state clears all picks and picks this item alone; an
    /// unchanged state keeps the selection and only raises onPick again.
    /// </summary>
    protected virtual void _NormalPick(UIItemBase item, SelectedState state)
    {
        if (!item.IsEnabled)
        {
            return;
        }

        if (item.SelectedState != state)
        {
            ResetPickedItems();
            ForcePick(item, state);
        }
        else
        {
            if (onPick != null)
            {
                onPick(item);
            }
        }
    }

    /// <summary>
    /// idx indexes the items list directly.
    /// </summary>
    public void ForceMultiPick(int idx, SelectedState selectedState, bool isLast)
    {
        ForceMultiPick(items[idx], selectedState, isLast);
    }

    /// <summary>
    /// Disabled items can be deselected but not selected. Selected1 and Selected2 both add the item
    /// once; onPick fires only when isLast is true.
    /// </summary>
    public void ForceMultiPick(UIItemBase item, SelectedState state, bool isLast)
    {
        if (!item.IsEnabled && state != SelectedState.Deselected)
        {
            return;
        }

        item.SelectedState = state;
        switch (state)
        {
            case SelectedState.Deselected:
                _pickedItems.Remove(item);
                break;
            case SelectedState.Selected1:
                if (!_pickedItems.Contains(item))
                {
                    _pickedItems.Add(item);
                }
                break;
            case SelectedState.Selected2:
                if (!_pickedItems.Contains(item))
                {
                    _pickedItems.Add(item);
                }
                break;
        }

        if (onPick != null && isLast)
        {
            onPick(item);
        }
    }


    /// <summary>
    /// Acts when items exist and the call is forced or the control is open, then aims the focus
    /// near the last item: last ID 19 with ToleranceCount 14 gives 19 - 7 + 1 = 13, which
    /// FocusByFloatIndex then clamps.
    /// </summary>
    public void PickLastItem(SelectedState state, bool isForced)
    {
        if (isForced && ItemCount > 0 || ItemCount > 0 && IsOpened)
        {
            Pick(ItemCount -1, state);
            int focusedIndex = items[ItemCount - 1].ItemID - (int)(ToleranceCount * 0.5f) + 1;
            FocusByFloatIndex(focusedIndex);
        }
    }

    public void PickLastItem(SelectedState state = SelectedState.Selected1)
    {
        PickLastItem(state, false);
    }
    #endregion

    #region Action Process
    #region CopyPaste
    /// <summary>
    /// Get the opened control whose format matches the copied format.
    /// </summary>
    /// <returns>null == Did not exist matching format</returns>
    public static UIItemsRootControl GetCopiedFocus(bool useAlert = true)
    {
        // Find Uibuffer
        UIItemsRootControl[] buffers = FindObjectsOfType(typeof(UIItemsRootControl)) as UIItemsRootControl[];

        // find copied format
        string format = ClipboardHelper.GetFormat();
        // An empty clipboard format returns null at once, logging only when useAlert is set.
        if (string.IsNullOrEmpty(format))
        {
            if (useAlert)
            {
                GUIMainBase.Log(GUIMainBase.LogType.Error, "Does not match copied format.");
            }

            return null;
        }

        // Controls come from FindObjectsOfType, so only active ones are considered; the first that
        // allows copy-paste, is opened and has an equal copiedFormat wins.
        foreach (var copyPasteable in buffers)
        {
            if (!copyPasteable.useCopyPaste)
            {
                continue;
            }

            if (!copyPasteable.IsOpened)
            {
                continue;
            }
            if (copyPasteable.copiedFormat == format)
            {
                return copyPasteable;
            }
        }

        if (useAlert)
        {
            GUIMainBase.Log(GUIMainBase.LogType.Error, "Does not match copied format.");
        }

        return null;
    }

    /// <summary>
    /// Cut and copy do nothing without picked items; paste always runs.
    /// </summary>
    public void OnCut()
    {
        if (PickedItems.Count == 0)
        {
            return;
        }

        _CutProcess();
    }

    public void OnCopy()
    {
        if (PickedItems.Count == 0)
        {
            return;
        }

        _CopyProcess();

    }

    public void OnPaste()
    {
        _PasteProcess();
    }

    /// <summary>
    /// Don't call this Method directly.
    /// Call OnCut Method
    /// </summary>
    protected virtual void _CutProcess()
    {
        // Here cutting only copies; no items are removed.
        _CopyProcess();
    }


    /// <summary>
    /// Don't call this Method directly.
    /// Call OnCopy Method
    /// </summary>
    protected virtual void _CopyProcess()
    {
        // Clipboard text is the format line, then one block per item with one 'FullTypeName|value'
        // line per attribute and a blank line after the block; an int 3 and a string a give
        // 'System.Int32|3' and 'System.String|a', then the blank line.
        StringBuilder clipboardStringBuilder = new StringBuilder(copiedFormat + "\n");

        // Sorting a copy puts blocks in ItemIndex order without reordering PickedItems.
        List<UIItemBase> pickedItems = new List<UIItemBase>(PickedItems);
        pickedItems.Sort((item1, item2) => item1.ItemIndex.CompareTo(item2.ItemIndex));
        foreach (UIItemBase item in pickedItems)
        {
            DataListItem itemData = item.GetData();
            int idx = 0;
            for (idx = 0; idx < itemData.attributes.Count - 1; idx++)
            {
                var parameter = itemData.attributes[idx];
                // A null attribute writes an empty type and value, which _GetCopiedData turns back
                // into null when the part after the bar is empty.
                clipboardStringBuilder.AppendFormat("{0}|{1}\n", parameter == null ? string.Empty : parameter.GetType().FullName, parameter);
            }
            // The last attribute is written after the loop so it can add the extra newline that
            // ends the block.
            var param = itemData.attributes[idx];
            clipboardStringBuilder.AppendFormat("{0}|{1}\n\n", param == null ? string.Empty : param.GetType().FullName, param);
        }

        ClipboardHelper.SetText(clipboardStringBuilder.ToString());
    }

    /// <summary>
    /// Don't call this Method directly.
    /// Call OnPaste Method
    /// </summary>
    protected virtual void _PasteProcess()
    {
        // This version only reads the clipboard; UIInsertList overrides it to insert the data.
        List<DataListItem> copiedDataList = _GetCopiedData();
        if (copiedDataList.Count == 0)
        {
            return;
        }
    }

    /// <summary>
    /// Parses clipboard content back into DataListItems, one per block of non-empty lines ended by
    /// an empty line; lines after the last empty line are dropped.
    /// </summary>
    protected List<DataListItem> _GetCopiedData()
    {
        List<DataListItem> dataList = new List<DataListItem>();

        string copiedText = ClipboardHelper.GetContent();
        List<string> lineList = new List<string>();

        string[] stringList = Tool.SplitNewline(copiedText);

        try
        {
            for (int j = 0; j < stringList.Length; j++)
            {
                var line = stringList[j];

                if (!string.IsNullOrEmpty(line))
                {
                    lineList.Add(line);
                }
                else if (lineList.Count > 0)
                {
                    // One attribute per line, in line order.
                    DataListItem data = new DataListItem(lineList.Count);
                    for (int i = 0; i < lineList.Count; i++)
                    {
                        string[] values = Tool.SplitBar(lineList[i]);

                        try
                        {
                            // Each line splits into a type name and a value; an empty value
                            // becomes null, otherwise Convert.ChangeType converts the string to
                            // the named type.
                            data.attributes[i] = string.IsNullOrEmpty(values[1]) ? null : Convert.ChangeType(values[1], Type.GetType(values[0]));
                        }
                        catch (InvalidCastException)
                        {
                            // When Convert cannot cast, the type's static ConvertStringToType
                            // method is invoked with the string.
                            data.attributes[i] = Type.GetType(values[0]).GetMethod("ConvertStringToType").Invoke(null, new object[] { values[1] });
                        }
                    }
                    dataList.Add(data);

                    lineList.Clear();
                }
            }
        }
        catch (Exception e)
        {
            // Any other failure discards every block parsed so far, so a paste is all or nothing.
            dataList.Clear();
            // Reflection wraps exceptions thrown inside ConvertStringToType in a
            // TargetInvocationException, so the inner message is logged when present.
            if (e.InnerException == null)
            {
                GUIMainBase.Log(GUIMainBase.LogType.Error, e.Message);
            }
            else
            {
                GUIMainBase.Log(GUIMainBase.LogType.Error, e.InnerException.Message);
            }
        }

        return dataList;
    }
    #endregion
    #endregion
}
