/*
 * Shows a list of strings under a name, picks the current one and reports the picked row.
 */
using UnityEngine;

public class UISelectionWindow : Window
{
    public UILabel listName;
    public UIList3 list;

    /// <summary>
    /// ## 선택된 목록의 인덱스를 반환합니다.
    /// </summary>
    /// <returns>아무것도 선택되지 않았을 때 -1을 반환합니다.</returns>
    public int PickedIndex
    {
        get
        {
            return list.PickedItem == null
                ? -1 
                : list.PickedItem.ItemIndex;
        }
    }

    public virtual void SetItems(string current, params string[] items)
    {
        _SetItems(items);

        // A current value missing from items picks the first row: current x with items a and b
        // gives -1, so row 0 is picked, and the list then scrolls to the pick.
        int idx = System.Array.IndexOf(items, current);

        list.Pick(idx >= 0 ? idx : 0, SelectedState.Selected1, true);

        list.AutoScroll();
    }

    protected void _SetItems(string[] items)//텍스트를 바꾸는 것. 그런데 보통 list로 대치함.
    {
        list.Clear();

        for(int i = 0 ; i < items.Length ; i++)
        {
            DataListItem itemData = new DataListItem(1);
            itemData.attributes[0] = items[i];

            list.AddItem();
            list.Bind(i, itemData);
        }

        list.UpdateItems(0);
    }
}
