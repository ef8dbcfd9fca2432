/*
 * Shows an NTree of DataListItem as a scrolled, indented list of UITreeItem rows under a clipping
 * panel. Load walks the tree and creates one row per visible node, since folded subtrees are
 * skipped. Toggling a row's fold flag calls Redraw, which clears the rows, reloads them and
 * restores the selection. FocusByFloatIndex moves the items root and turns rows on or off so that
 * only the visible window is active. LateUpdate turns mouse drags and wheel input into
 * spring-damped changes of that index.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(UIPanel))]
public class UITree : UIItemsRootBase {
    /// <summary>
    /// Horizontal indent per depth level. At 15, a depth 2 row sits 30 units to the right.
    /// </summary>
    public float tabSpace = 15;
    
    public NTree<DataListItem> RootNode { get; private set; }

    private Vector3 _viewSize;

    /// <summary>
    /// Compares an old picked node with a new row to decide whether the selection should be
    /// restored after Redraw. When it is null, the selection is not kept.
    /// </summary>
    protected System.Func<NTree<DataListItem>, UITreeItem, bool> _existData;


    public UITree() : base()
    {
        
    }

    /// <summary>
    /// Number of rows that fit in the view. For example, a view 300 high with a gap of 30 gives 10.
    /// </summary>
    protected override float _ToleranceFloatCount
    {
        get
        {
            return _viewSize.y / this._ItemGapsize;
        }
    }
    /// <summary>
    /// One past the last row's ItemID, so 20 rows give 20. An empty tree gives 1, which keeps the
    /// scrollbar range non-zero.
    /// </summary>
    protected override float _ScrollbarMax
    {
        get
        {
            return ItemCount == 0 ? 1 : this.items[ItemCount - 1].ItemID + 1;
        }
    }

    /// <summary>
    /// Returns the tree node behind each picked row, in pick order. Every picked item is expected
    /// to be a UITreeItem.
    /// </summary>
    public List<NTree<DataListItem>> PickedNodes
    {
        get
        {
            List<NTree<DataListItem>> nodes = new List<NTree<DataListItem>>();
            for (int i = 0; i < this.PickedItems.Count; i++)
            {
                UITreeItem item = this.PickedItems[i] as UITreeItem;
                nodes.Add(item.Node);
            }

            return nodes;
        }
    }

    /// <summary>
    /// Refresh only runs on its own at play time; in the editor, Refresh runs through the base
    /// class.
    /// </summary>
    protected override void OnAwake()
    {
        base.OnAwake();
        if (Application.isPlaying)
            this.Refresh();
    }

    /// <summary>
    /// The scrollbar is synced before the change handler is attached, so the initial sync does not
    /// scroll the list.
    /// </summary>
    protected override void OnStart()
    {
        if (this.scrollbar != null)
        {
            this._RefreshScrollbar();

            this.scrollbar.onChange = this._DoScroll;
        }
    }

    /// <summary>
    /// Registers this tree for keyboard focus while it is enabled, and OnDisable unregisters it.
    /// </summary>
    protected override void OnEnable()
    {
        base.OnEnable();
        UIItemsRootBase.KeyFocus(this);
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        UIItemsRootBase.KeyDefocus(this);
    }

    /// <summary>
    /// The frame callback runs even when the tree is disabled; the input handling below is skipped
    /// when it is disabled.
    /// </summary>
    protected override void OnLateUpdate()
    {
        if (IsUpdateFrame)
        {
            IsUpdateFrame = false;
            if (onUpdateFrame != null)
                onUpdateFrame();
        }
        if (enabled == false)
            return;

        var deltaTime = _realDeltaTime.UpdateRealTimeDelta();
        
        // A drag ends once the pointer leaves this root or both mouse buttons are released.
        if (_isDragging)
        {
            if (HoveredRoot != this || !GUIMainBase.IsPressMouseLeft && !GUIMainBase.IsPressMouseRight)
                _isDragging = false;
        }
        // Dragging moves the list only when drag-and-drop of items is not enabled.
        if (this.useDragdropOrScroll == false)
        {
            if (_isDragging)
            {
                // Pixel movement becomes movement in rows. A 60 px drag with a gap of 30 and a
                // height scale of 1 moves 2 rows.
                var delta = (UICamera.lastTouchPosition.y - this._downScreenPostion.y);
                delta /= (this._ItemGapsize * ScreenResolution.HeightScale);

                this._downScreenPostion = UICamera.lastTouchPosition;

                if (delta != 0.0f)
                {
                    this._FocusByDeltaFloatIndex(delta);

                    this._accumulationDragDelta += delta;
                }
            }
            else
            {
                // After release, the leftover accumulated delta keeps moving the list as momentum
                // until it decays below the threshold.
                if (Mathf.Abs(this._accumulationDragDelta) < 0.0001f)
                    this._isDragging = false;

                this._FocusByDeltaFloatIndex(this._accumulationDragDelta);
            }

            // Damps the accumulated drag toward zero every frame, with a spring strength of 20.
            this._accumulationDragDelta = NGUIMath.SpringLerp(this._accumulationDragDelta, 0, 20f, deltaTime);
        }

        // Wheel input is folded into _scrollMount and cleared, so each wheel value counts once.
        // With a value of 0.1 and a speed of 1 the mount changes by -0.5 rows and then springs
        // back to zero.
        if (IsScrolling)
        {
            _scrollMount += -5.0f * this._scrollValue * this.scrollSpeed;

            _scrollValue = 0.0f;

            if (Mathf.Abs(this._scrollMount) < 0.0001f)
                IsScrolling = false;

            this._FocusByDeltaFloatIndex(this._scrollMount);
        }

        _scrollMount = NGUIMath.SpringLerp(_scrollMount, 0, 10f, deltaTime);
    }

    /// <summary>
    /// Makes sure the items root exists and is placed, then sizes the panel's clip area to the
    /// background scale while keeping its current center.
    /// </summary>
    public override void Refresh()
    {
        base.Refresh();

        this._ResetRootObject();

        this._viewSize = this.background.transform.localScale;

        this.panel.clipRange = new Vector4(panel.clipRange.x, panel.clipRange.y, _viewSize.x, _viewSize.y);
    }

    /// <summary>
    /// Destroys the whole item root with its rows and builds a fresh, empty one, so Load starts
    /// from an empty hierarchy.
    /// </summary>
    public override void Clear()
    {
        base.Clear();

        GameObject.Destroy(this.itemsRoot.gameObject);

        this.itemsRoot = null;
        this._ResetRootObject();
    }

    /// <summary>
    /// Expects an empty root; Redraw calls Clear before it. Rows are created in visit order, so the
    /// ItemIDs match the pre-order position of the visible nodes.
    /// </summary>
    public void Load(NTree<DataListItem> root, System.Func<NTree<DataListItem>, UITreeItem, bool> ExistData = null)
    {
        this.RootNode = root;
        this._existData = ExistData;

        // The root is visited too, at depth 0, so it becomes row 0.
        this.RootNode.Traverse(this.RootNode, new TreeVisitor<DataListItem>(_Visitor), 0);
        this.RepositeAll();

        // Reapplies the last scroll position, clamped to the new row count.
        this.FocusByFloatIndex(this._FocusedFloatIndex);
    }

    /// <summary>
    /// Rebuilds every row from RootNode and, when a matcher was given, picks the rows that match
    /// the previously picked nodes.
    /// </summary>
    public void Redraw()
    {
        // The picked nodes must be read before Clear destroys the rows that hold them.
        List<NTree<DataListItem>> oldedPickedNodes = _existData != null ? this.PickedNodes : null;

        this.Clear();
        this.Load(this.RootNode, _existData);

        // For each old node only the first matching row is selected, and nodes with no match are
        // dropped.
        if (_existData != null)
        {
            List<UITreeItem> targetToReProcessFold = new List<UITreeItem>();
            foreach (var picekdNode in oldedPickedNodes)
            {
                for (int i = 0; i < this.ItemCount; i++)
                {
                    UITreeItem curItem = this.items[i] as UITreeItem;
                    if (_existData(picekdNode, curItem))
                    {
                        targetToReProcessFold.Add(curItem);
                        break;
                    }
                }
            }
            // The restored picks use Selected1, whatever state they had before.
            for (int i = 0; i < targetToReProcessFold.Count; i++)
                this.ForcePick(SelectedState.Selected1, targetToReProcessFold[i]);
        }
    }

    /// <summary>
    /// Row idx is indented by depth and stacked downward. Depth 1 at index 3 with tabSpace 15 and a
    /// height of 20 gives (15, -60, -1).
    /// </summary>
    protected override Vector3 _CalcPos(int idx)
    {
        return new Vector3(((UITreeItem)this.items[idx]).Depth * this.tabSpace, -idx * _ItemHeight, -1);
    }

    /// <summary>
    /// Called by Traverse for each visible node; it gives the new row the next ItemID and wires its
    /// fold toggle.
    /// </summary>
    void _Visitor(NTree<DataListItem> node, int depth)
    {
        UITreeItem item = _AddItemBase() as UITreeItem;
        item.itemsRootControl = this;
        // The row's fold toggle sets the node's fold flag and rebuilds the whole tree, so children
        // appear or disappear on the next Load.
        item.Initialize(node, depth, this.items.Count, 
            isChecked =>
            {
                node.IsFolding = isChecked;
                this.Redraw();
            }
        );
        this.items.Add(item);
    }

    /// <summary>
    /// Creates the items root on first use with neutral local transform values, then anchors it at
    /// the top-left of the background.
    /// </summary>
    void _ResetRootObject()
    {
        if (this.itemsRoot == null)
        {
            this.itemsRoot = new GameObject("_Items").transform;
            this.itemsRoot.gameObject.layer = this.gameObject.layer;
            this.itemsRoot.transform.parent = this.transform;
            this.itemsRoot.transform.localPosition = Vector3.zero;
            this.itemsRoot.transform.localRotation = Quaternion.identity;
            this.itemsRoot.transform.localScale = Vector3.one;
        }

        // With a background of 200×300 and a row height of 20, the root sits at (-100, 140, -1),
        // half a row below the top edge.
        itemsRoot.localPosition = new Vector3(-0.5f * this.background.transform.localScale.x, 0.5f * (this.background.transform.localScale.y - _ItemHeight), -1);
    }

    public virtual void Open()
    {
        for (int i = 0; i < this.transform.childCount; i++)
        {
            Transform child = this.transform.GetChild(i);
            
            if (child.gameObject.activeSelf == false)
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

        this.enabled = true;

        this.FocusByFloatIndex(_FocusedFloatIndex);
    }

    /// <summary>
    /// Does nothing while disabled or while its window is closed. The stored index then stays
    /// unchanged.
    /// </summary>
    public override void FocusByFloatIndex(float floatIndex)
    {
        if (enabled == false)
            return;

        if (this.window != null && !this.window.IsOpened)
            return;

        // The index is clamped to 0..(scrollMax - scrollSize).
        float scrollMin = 0;
        if (floatIndex < scrollMin) floatIndex = scrollMin;
        
        float floatTolerance = this._ToleranceFloatCount;
        int tolerance = this.ToleranceCount;
        
        float scrollMax = this._ScrollbarMax;

        float scrollSize = this._ScrollbarSize;
        
        // If the content is shorter than the view, the maximum collapses to 0 and the list cannot
        // scroll.
        float scrollMaximum = scrollMax - scrollSize;
        if (scrollMaximum < scrollMin) scrollMaximum = scrollMin;
        if (floatIndex > scrollMaximum) floatIndex = scrollMaximum;

        _UpdateScrollbar(floatIndex, scrollSize, scrollMax);

        // Moves the items root up by whole and fractional rows, so the scroll is smooth between
        // rows.
        float floatClimax = floatTolerance / 2 + floatIndex;
        var itemsRootPos = this.itemsRoot.localPosition;
        this.itemsRoot.localPosition = new Vector3(itemsRootPos.x,
                                                _ItemGapsize * (floatClimax - 0.5f), //0.5f 왼쪽 아이템이 겹치는 현상 방지
                                                itemsRootPos.z);

        // Only rows from the first visible index up to one view's worth of rows stay active, and
        // the others are turned off to save drawing.
        int climax = _ConvertFloatIndexToIntIndex(floatIndex);
        int min = climax;
        int max = climax + tolerance;
       
        foreach (UITreeItem item in this.items)
        {
            if (item.ItemIndex >= min && item.ItemID < max)
            {
                if (item.Active == false)
                    item.SetActive(true);
            }
            else
            {
                if (item.Active)
                    item.SetActive(false);
            }
        }

        // Listeners get the truncated whole index, while the stored index keeps the fraction.
        if (this.onFocusByIndex != null)
            this.onFocusByIndex((int)floatIndex);

        this._FocusedFloatIndex = floatIndex;
    }

    /// <summary>
    /// Deselects a copy of the picked list, because ForcePick removes entries from it during the
    /// loop.
    /// </summary>
    public override void ResetPickedItems()
    {
        this.ForcePick(SelectedState.Deselected, this._pickedItems.ToArray());
    }

    /// <summary>
    /// When changeCursor is true, an open tree also takes keyboard focus.
    /// </summary>
    public override void Pick(UIItemBase item, SelectedState state, bool changeCursor)
    {
        _NormalPick(state, item);
        if (this.IsOpened && changeCursor)
        {
            UIItemsRootBase.KeyFocus(this);
        }
    }

    /// <summary>
    /// Applies one state to the target row and to the rows of all its visible descendants. Each row
    /// is added to or removed from the picked list at most once, and onPick is raised for each row.
    /// </summary>
    public void ForcePickHierarchy(SelectedState state, UITreeItem target)
    {
        if (target == null)
            return;

        List<UITreeItem> childrenWithParent = new List<UITreeItem>();
        childrenWithParent.Add(target);
        this._FindChildrenRecursively(target.Node, childrenWithParent);

        // Selected1 and Selected2 both add the row without duplicates, and Deselected removes it.
        for (int i = 0; i < childrenWithParent.Count; i++)
        {
            var item = childrenWithParent[i];

            if (item.IsEnabled == false) return;

            item.SelectedState = state;
            switch (state)
            {
                case SelectedState.Deselected: this._pickedItems.Remove(item); break;
                case SelectedState.Selected1: if (!this._pickedItems.Contains(item)) this._pickedItems.Add(item); break;
                case SelectedState.Selected2: if (!this._pickedItems.Contains(item)) this._pickedItems.Add(item); break;
            }

            if (this.onPick != null)
                this.onPick(item);
        }
    }

    /// <summary>
    /// Turns row indexes into rows and forwards them; each index must be within the item list.
    /// </summary>
    public void ForcePick(SelectedState state, params int[] indexes)
    {
        UITreeItem[] items = new UITreeItem[indexes.Length];
        for (int i = 0; i < indexes.Length; i++)
            items[i] = this.items[indexes[i]] as UITreeItem;

        this.ForcePick(state, items);
    }

    public void ForcePick(SelectedState state, params UIItemBase[] targets)
    {
        if (targets.Length == 0) return;

        for (int i = 0; i < targets.Length; i++)
        {
            var item = targets[i] as UITreeItem;

            if (item.IsEnabled == false) return;

            item.SelectedState = state;
            switch (state)
            {
                case SelectedState.Deselected: this._pickedItems.Remove(item); break;
                case SelectedState.Selected1: if (!this._pickedItems.Contains(item)) this._pickedItems.Add(item); break;
                case SelectedState.Selected2: if (!this._pickedItems.Contains(item)) this._pickedItems.Add(item); break;
            }

            if (this.onPick != null)
                this.onPick(item);
        }
    }
    
    /// <summary>
    /// A held or released left or right mouse button selects the row; without either button the row
    /// is deselected.
    /// </summary>
    public override void PickProcess(UIItemBase item)
    {
        // The right and left checks both lead to Selected1, so their order has no effect.
        var state = SelectedState.Deselected;
        state = Input.GetMouseButtonUp(1) || Input.GetMouseButton(1) ? SelectedState.Selected1 : state;
        state = Input.GetMouseButtonUp(0) || Input.GetMouseButton(0) ? SelectedState.Selected1 : state;

        if (state != SelectedState.Deselected)
            UIItemsRootBase.KeyFocus(this);

        // Without drag-and-drop this is a single pick. With it, the selection is replaced by the
        // row together with its subtree.
        if (this.useDragdropOrScroll == false)
            _NormalPick(state, item);
        else
        {
            this.ResetPickedItems();
            this.ForcePickHierarchy(SelectedState.Selected1, item as UITreeItem);
        }
    }

    /// <summary>
    /// Adds rows whose node is a direct child of this node, then recurses into every child node.
    /// This collects the visible descendants in breadth-by-level order per subtree.
    /// </summary>
    void _FindChildrenRecursively(NTree<DataListItem> node, List<UITreeItem> output)
    {
        for (int i = 0; i < this.items.Count; i++)
            if (node.Children.Contains((this.items[i] as UITreeItem).Node))
                output.Add(this.items[i] as UITreeItem);

        foreach (var item in node.Children)
            this._FindChildrenRecursively(item, output);
    }

    /// <summary>
    /// Selecting a row in a new state clears every other pick, so only one row stays picked.
    /// </summary>
    protected virtual void _NormalPick(SelectedState state, UIItemBase target)
    {
        if (target.IsEnabled == false) return;

        // Picking a row again in the state it already has raises onPick without changing the
        // selection.
        if (target.SelectedState != state)
        {
            this.ResetPickedItems();
            ForcePick(state, target);
        }
        else
        {
            if (this.onPick != null)
                this.onPick(target);
        }
    }

    /// <summary>
    /// After a drop, lays the dragged rows out one unit apart starting at the pressed row's
    /// position. It then re-sorts all rows by position and renumbers their ItemIDs to match.
    /// </summary>
    protected override void _SortByPosition(List<UIItemBase> dragItems)
    {
        if (dragItems != null)
        {
            // The dragged rows take consecutive positions from the pressed row, so sorting puts
            // them together at that spot.
            Vector3 pos = _DownItem.transform.localPosition;
            
            foreach (var item in dragItems)
            {
                item.transform.localPosition = pos;

                switch (this.direction)
                {
                    case UIItemsRootBase.Direction.Horizontal:
                        pos += Vector3.right * 1;
                        break;
                    case UIItemsRootBase.Direction.Vertical:
                        pos += Vector3.down * 1;
                        break;
                }
            }
        }

        // Horizontal sorts by x and breaks ties with higher y first. Vertical sorts by higher y
        // first and breaks ties with smaller x.
        switch (this.direction)
        {
            case UIItemsRootBase.Direction.Horizontal:
                this.items.Sort((item1, item2) =>
                {
                    if (item1.transform.localPosition.x == item2.transform.localPosition.x)
                    {
                        return item2.transform.localPosition.y.CompareTo(item1.transform.localPosition.y);
                    }
                    else
                        return item1.transform.localPosition.x.CompareTo(item2.transform.localPosition.x);
                });
                break;
            case UIItemsRootBase.Direction.Vertical:
                this.items.Sort((item1, item2) =>
                {
                    if (item1.transform.localPosition.y == item2.transform.localPosition.y)
                    {
                        return item1.transform.localPosition.x.CompareTo(item2.transform.localPosition.x);
                    }
                    else
                        return item2.transform.localPosition.y.CompareTo(item1.transform.localPosition.y);
                });
                break;
        }


        // ItemIDs follow the new sorted order, and RepositeAll lays the rows out again from them.
        for (int i = 0; i < this.items.Count; i++)
            this.items[i].ItemID = i;

        this.RepositeAll();
    }
}
