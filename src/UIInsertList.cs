/*
 * Pastes clipboard rows into the list at the position of the earliest picked item, then selects
 * the pasted items. _PasteProcess chooses the index, and _Insert adds and binds one item per row,
 * refreshes the list and pushes an undo entry.
 */
using System.Collections.Generic;

public class UIInsertList : UIList3
{
    #region Methods
    #region CopyPaste
    protected override void _PasteProcess()
    {
        List<DataListItem> copiedDataList = _GetCopiedData();
        if (copiedDataList.Count == 0)
        {
            return;
        }

        // The smallest ItemID among the picked items wins, so with IDs 5 and 3 picked the paste
        // goes at 3.
        int insertIndex = int.MaxValue;
        foreach (UIItemBase pickedItem in PickedItems)
        {
            insertIndex = pickedItem.ItemID < insertIndex ? pickedItem.ItemID : insertIndex;
        }

        // With nothing picked the index stays at int.MaxValue and becomes -1, so Bind targets 0.
        if (insertIndex == int.MaxValue)
        {
            insertIndex = -1;
        }

        List<UIItemBase> pasteResults = _Insert(insertIndex, copiedDataList);

        ResetPickedItems();

        foreach (UIItemBase item in pasteResults)
        {
            ForcePick(item, SelectedState.Selected1);
        }
    }

    private List<UIItemBase> _Insert(int insertIndex, List<DataListItem> dataList)
    {
        List<UIItemBase> insertResults = new List<UIItemBase>();

        // Rows are taken last to first at one fixed index, each bound at insertIndex + 1.
        for (int i = dataList.Count - 1; i >= 0; i--)
        {
            DataListItem item = dataList[i];
            UIItemBase emptyItem = InsertEmptyItem(insertIndex);
            Bind(insertIndex + 1, item);
            insertResults.Add(emptyItem);
        }
        UpdateItems(0, AutoFocus.None);

        PushUndoBuffer();

        return insertResults;
    }
    #endregion
    #endregion
}
