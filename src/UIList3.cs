/*
 * Keeps an ordered list of list items under itemsRoot, where each item's ItemID equals its index
 * in items. Every sort, insert and delete reorders the list and renumbers IDs from zero. Name and
 * position sorts also reposition the items. Position sorting is the shared path: InsertEmptyItem
 * and Delete(int) place or remove an object, then let _SortByPosition rebuild the order from local
 * positions. Paste either inserts new items at the lowest picked ID, when the prefab carries
 * UIUniqueItem, or overwrites existing items; either way it then picks the pasted items. Column
 * methods read or write one attribute across all items.
 */
#region

using System;
using System.Collections.Generic;

using UnityEngine;

#endregion

/// <summary>
///     UIList를 화면에 배치, 보이게 할 수 있는 갯수를 제한.
///     각각의 항목이 가질 수 있는 Collider Component는 1개다.
/// </summary>
[ExecuteInEditMode]
public class UIList3 : UIItemsRootControl
{
    /// <summary>
    ///     sort item by name.
    /// </summary>
    protected void _SortByName()
    {
        Debug.Log("_SortByName");
        // Items are ordered by GameObject name with culture-sensitive string comparison. IDs are
        // then reassigned, and RepositeAll moves every item to the place for its new index.
        items.Sort(
            (item1, item2) =>
            {
                return item1.name.CompareTo(item2.name);
            });

        for (var index = 0; index < items.Count; ++index)
        {
            items[index].ItemID = index;
        }

        RepositeAll();
    }

    /// <summary>
    ///     sort item by position.
    /// </summary>
    protected override void _SortByPosition(List<UIItemBase> dragItems)
    {
        // drag item들은 down item의 위치를 기준으로 동일 line에 위치해야 한다.
        if (dragItems != null)
        {
            // Drag items are stacked starting at the down item's local position, each next one a
            // unit further right or down. After the sort below they therefore form a run, in
            // dragItems order, around the down item's slot.
            var tPos = _DownItem.transform.localPosition;
            foreach (var item in dragItems)
            {
                item.transform.localPosition = tPos;

                // line의 방향에 따라 다른 위치를 잡도록.
                switch (direction)
                {
                    case Direction.Horizontal:
                        tPos += Vector3.right;
                        break;
                    case Direction.Vertical:
                        tPos += Vector3.down;
                        break;
                }
            }
        }

        switch (direction)
        {
            case Direction.Horizontal:

                // x axis has high priority
                items.Sort(
                    (item1, item2) =>
                    {
                        // Horizontal order is x ascending, and equal x puts the higher y first.
                        // For example, (0,5) comes before (0,2), which comes before (1,9).
                        if (item1.transform.localPosition.x == item2.transform.localPosition.x)
                        {
                            return item2.transform.localPosition.y.CompareTo(item1.transform.localPosition.y);
                        }

                        return item1.transform.localPosition.x.CompareTo(item2.transform.localPosition.x);
                    });
                break;

            case Direction.Vertical:

                // y axis has high priority
                items.Sort(
                    (item1, item2) =>
                    {
                        // Vertical order is top to bottom (y descending), and equal y puts the
                        // lower x first. For example, (3,5) comes before (1,2), which comes before
                        // (4,2).
                        if (item1.transform.localPosition.y == item2.transform.localPosition.y)
                        {
                            return item1.transform.localPosition.x.CompareTo(item2.transform.localPosition.x);
                        }

                        return item2.transform.localPosition.y.CompareTo(item1.transform.localPosition.y);
                    });
                break;
        }

        // Renumbering after the sort keeps ItemID equal to the list index, which the ID-based
        // paste and delete code here relies on.
        for (var index = 0; index < items.Count; ++index)
        {
            items[index].ItemID = index;
        }

        RepositeAll();
        return;
    }

    /// <summary>
    ///     얻어낸 UIDataListItem 정보를 가지고 아이템을 생성 또는 인서트 한다.
    /// </summary>
    protected override void _PasteProcess()
    {
        var clipBoard = _GetCopiedData();
        // An empty clipboard leaves items and picks untouched.
        if (clipBoard.Count == 0)
        {
            return;
        }

        // 인서트 하는 위치는 선택된 아이템 중 가장 적은 ItemID 인덱스.
        // 유니크 아이템이라면 강제로 인서트 시킴.
        List<UIItemBase> resultItems;
        // A prefab carrying UIUniqueItem always inserts new items; any other prefab overwrites
        // existing items in place.
        if (listItemPrefab.GetComponent<UIUniqueItem>() != null)
        {
            // Takes the smallest picked ID. For example, picks 4, 2 and 7 give 2. With nothing
            // picked it falls back to -1.
            var insertItemID = int.MaxValue;
            foreach (var itemKeyValue in PickedItems)
            {
                insertItemID = itemKeyValue.ItemID < insertItemID ? itemKeyValue.ItemID : insertItemID;
            }

            if (insertItemID == int.MaxValue)
            {
                insertItemID = -1;
            }

            resultItems = _PasteInsert(insertItemID, clipBoard); // -1을 넘기면 가장 마지막 인덱스에 삽입
        }
        else
        {
            List<int> removeIndexes;

            // 오버라이트 인덱스를 계산
            // 1. 복사해온 개수와 선택한 갯수가 같을 경우 : 선택한 아이템들에 오버라이트
            if (clipBoard.Count == PickedItems.Count)
            {
                removeIndexes = PickedIndexes;
            }
            else
            {
                // 2. 복사해온 개수가 선택한 갯수와 다를 경우 : 복사한 개수만큼 선택한 인덱스를 계산
                var minPickedIndex = int.MaxValue;
                foreach (var itemKeyValue in PickedItems)
                {
                    // For example, with ItemCount 10, lowest pick 8 and 5 copied entries, the end
                    // is min(10, 13) = 10. Only indexes 8 and 9 are overwritten, using the first
                    // two entries. With nothing picked, int.MaxValue plus the count wraps negative
                    // in the default unchecked context, so no index is produced.
                    minPickedIndex = itemKeyValue.ItemID < minPickedIndex ? itemKeyValue.ItemID : minPickedIndex;
                }

                // 오버라이트 마지막 인덱스는 현재 아이템 카운트와 붙인 횟수중 최소값이어야 한다.
                var removeEndIndex = ItemCount < clipBoard.Count + minPickedIndex
                    ? ItemCount
                    : clipBoard.Count + minPickedIndex;

                removeIndexes = new List<int>();
                for (var time = minPickedIndex; time < removeEndIndex; ++time)
                {
                    removeIndexes.Add(time);
                }
            }

            resultItems = _PasteOverwrite(removeIndexes, clipBoard);
        }

        // 복사해왔던 아이템을 픽한다.
        ResetPickedItems();
        for (var index = 0; index < resultItems.Count; ++index)
        {
            // Picks are cleared first so that afterwards only the pasted items are selected.
            ForcePick(resultItems[index], SelectedState.Selected1);
        }

        // 각 아이템을 선택하고 나면, 포커싱을 리프레시.
        AutoScroll();
        return;
    }

    private List<UIItemBase> _PasteOverwrite(List<int> indexes, List<DataListItem> copiedData)
    {
        var resultList = new List<UIItemBase>();
        for (var index = 0; index < indexes.Count; ++index)
        {
            // indexes[i] is paired with copiedData[i]. Clipboard entries beyond the index count
            // are not used.
            var item = items[indexes[index]];
            item.Paste(copiedData[index]);
            resultList.Add(item);
        }

        // undo buffer push는 이곳에서
        UpdateItems(0, AutoFocus.None);
        PushUndoBuffer();
        return resultList;
    }

    private List<UIItemBase> _PasteInsert(int insertIndex, List<DataListItem> dataList)
    {
        var resultList = new List<UIItemBase>();
        // Data is walked from last to first while every item goes in at the same insertIndex. Each
        // newer insert therefore sits ahead of the earlier ones, and the run ends in clipboard
        // order.
        for (var index = dataList.Count - 1; index >= 0; --index)
        {
            var data = dataList[index];
            var item = InsertEmptyItem(insertIndex);
            item.Paste(data);
            resultList.Add(item);
        }

        // undo buffer push는 이곳에서
        UpdateItems(0, AutoFocus.None);
        PushUndoBuffer();
        return resultList;
    }

    /// <summary>
    ///     all items의  look up by index, and then we return the instance
    /// </summary>
    public override UIItemBase FindItemByDirectionPosition(float directionPostion)
    {
        var itemGapsize = _ItemGapsize;
        // Rounds to the nearest slot. With a gap of 100, position 140 gives floor(190/100) = 1,
        // 149 gives 1 and 150 gives 2. Negative results and results at or past ItemCount give
        // null.
        var id = Mathf.FloorToInt((directionPostion + itemGapsize * 0.5f) / itemGapsize);
        return id < 0 || id >= ItemCount ? null : items[id];
    }

    protected override void _InitializeDataList()
    {
        items = new List<UIItemBase>();
        for (var index = 0; index < itemsRoot.childCount; ++index)
        {
            var child = itemsRoot.GetChild(index);
            var item = child.GetComponent<UIListItem3>();
            if (item == null)
            {
                continue;
            }

            // Items are registered without repositioning because _SortByName then renumbers and
            // repositions all of them once, in name order.
            RegisterItem(item, false);
        }

        _SortByName();
    }

    #region Initialize

    public UIListItem3 AddItem()
    {
        var item = _AddItemBase() as UIListItem3;
        RegisterItem(item, true);
        return item;
    }

    public UIListItem3 RegisterItem(UIListItem3 item, bool repositeNow)
    {
        // The ID is set from ItemCount before the add, so a new item takes the count as it stood
        // beforehand.
        item.ItemID = ItemCount;
        item.itemsRootControl = this;
        items.Add(item);
        item.SetActive(false);
        if (repositeNow)
        {
            _RepositeItem(item);
        }

        _RefreshScrollbar();
        return item;
    }

    /// <summary>
    ///     Insert 될 부분의 위치 이후의 모든 아이템들을 한칸씩 밀어낸다.
    /// </summary>
    public UIListItem3 InsertEmptyItem(int itemIndex)
    {
        var newItem = _AddItemBase() as UIListItem3;
        newItem.itemsRootControl = this;

        //// position adjustment
        var newPos = _CalcPos(itemIndex);
        switch (direction)
        {
            case Direction.Horizontal:
                newPos += Vector3.right;
                break;
            case Direction.Vertical:
                newPos += Vector3.down;
                break;
        }

        newItem.transform.localPosition = newPos;

        // Appended at the end first; the sort below moves it to its position slot and renumbers
        // everything.
        items.Add(newItem);

        newItem.SetActive(false);
        _SortByPosition(null);
        _RefreshScrollbar();
        return newItem;
    }

    #endregion

    #region 데이터 바인딩 및 정렬

    /// <summary>
    ///     DataListItem의 어트리뷰트를 셋팅한다.
    /// </summary>
    public void Bind(int itemIndex, DataListItem data)
    {
        // An index past the item count only logs an error and binds nothing.
        if (itemIndex >= ItemCount)
        {
            Debug.LogError("UIListItem이 적게 존재하네요. index : " + itemIndex + ", itemsCount :" + ItemCount);
            return;
        }

        items[itemIndex].SetData(data);
    }

    /// <summary>
    ///     정렬할 속성
    /// </summary>
    public void Sort(SortOrder sortOrder, int attributeIndex)
    {
        Sort(sortOrder, attributeIndex, true);
    }

    /// <summary>
    ///     정렬할 속성
    /// </summary>
    public void Sort(SortOrder sortOrder, int attributeIndex, bool updateUI)
    {
        switch (sortOrder)
        {
            case SortOrder.AscendingString:
                _AscendingSortBy<string>(attributeIndex);
                break;
            case SortOrder.DesendingString:
                _DescendingSortBy<string>(attributeIndex);
                break;
            case SortOrder.AscendingInt:
                _AscendingSortBy<int>(attributeIndex);
                break;
            case SortOrder.DesendingInt:
                _DescendingSortBy<int>(attributeIndex);
                break;
            case SortOrder.AscendingFloat:
                _AscendingSortBy<float>(attributeIndex);
                break;
            case SortOrder.DesendingFloat:
                _DescendingSortBy<float>(attributeIndex);
                break;
        }

        // Reordering by attribute leaves IDs stale, so they are renumbered. Unlike the position
        // and name sorts, nothing is repositioned here; with updateUI false the caller must
        // refresh later.
        for (var index = 0; index < items.Count; ++index)
        {
            items[index].ItemID = index;
        }

        if (updateUI)
        {
            Refresh();
        }
    }

    protected void _AscendingSortBy<T>(int attributeIndex) where T : IComparable
    {
        items.Sort(
            (a, b) =>
            {
                // Uses the attribute's own CompareTo, so every item must hold a value of type T at
                // attributeIndex.
                return a.GetData<T>(attributeIndex).CompareTo(b.GetData<T>(attributeIndex));
            });
    }

    protected void _DescendingSortBy<T>(int attributeIndex) where T : IComparable
    {
        items.Sort(
            (a, b) =>
            {
                // Operands are swapped relative to the ascending sort to reverse the order.
                return b.GetData<T>(attributeIndex).CompareTo(a.GetData<T>(attributeIndex));
            });
    }

    #endregion

    #region Delete

    public void Delete()
    {
        Delete(PickedItems);
    }

    public void Delete(int itemIndex)
    {
        var removeItem = FindItemByID(itemIndex);
        // The item is dropped from the picked set before it is destroyed.
        if (_pickedItems.Contains(removeItem))
        {
            _pickedItems.Remove(removeItem);
        }

        items.Remove(removeItem);
        Destroy(removeItem.gameObject);
        // Re-sorting closes the gap: items after the removed one shift down one ID and are
        // repositioned.
        _SortByPosition(null);
        FocusByFloatIndex(0);
    }

    public void Delete(List<UIItemBase> removeList)
    {
        var removeIndex = new List<int>();
        for (int index = 0, count = removeList.Count; index < count; ++index)
        {
            removeIndex.Add(removeList[index].ItemID);
        }

        if (removeIndex.Count > 1)
        {
            removeIndex.Sort();
        }

        // Deleting from the highest ID down works because each delete only renumbers items after
        // it, so the IDs still waiting to be deleted stay valid.
        for (var index = removeIndex.Count - 1; index >= 0; --index)
        {
            Delete(removeIndex[index]);
        }
    }

    #endregion

    #region GetSet Columns

    public object[] GetColumns(int columnsIndex)
    {
        var columns = new object[ItemCount];
        for (var index = 0; index < ItemCount; ++index)
        {
            columns[index] = items[index].GetData().attributes[columnsIndex];
        }

        return columns;
    }

    public T[] GetColumns<T>(int columnsIndex)
    {
        var columns = new T[ItemCount];
        for (var index = 0; index < ItemCount; ++index)
        {
            // The cast throws if an item's attribute is not of type T.
            columns[index] = (T)items[index].GetData().attributes[columnsIndex];
        }

        return columns;
    }

    public void SetColumns(int columnsIndex, object[] dataArray)
    {
        try
        {
            for (var index = 0; index < ItemCount; ++index)
            {
                // Disabled items are skipped and keep their old value. dataArray is indexed by
                // item index, so it needs at least ItemCount entries.
                if (!items[index].IsEnabled)
                {
                    continue;
                }

                items[index].SetData(columnsIndex, dataArray[index]);
            }
        }
        catch (Exception)
        {
            // Any exception, such as a too-short array, stops the loop partway. Items already set
            // keep their new values, and only the column index is logged.
            Debug.LogError(columnsIndex);
        }
    }

    public void SetColumns<T>(int columnsIndex, T[] dataArray)
    {
        try
        {
            for (var index = 0; index < ItemCount; ++index)
            {
                if (!items[index].IsEnabled)
                {
                    continue;
                }

                items[index].SetData(columnsIndex, dataArray[index]);
            }
        }
        catch (Exception)
        {
            Debug.LogError(columnsIndex);
        }
    }

    #endregion
}
