/*
 * Fills a list control with 100 two-column rows when data is loaded, and shows the row the user
 * picks in a text viewer. The list is cleared and fully bound before UpdateItems is called. Every
 * other lifecycle override is empty.
 */
using System.Collections;

public class GUIExample : GUIMainBase
{
    public UIList3 list1;
    public UITextViewer textViewer1;

    protected override void OnAwakeData()
    {
        // Starts with an empty viewer so that nothing shows until the first pick.
        this.textViewer1.Text = string.Empty;

        this.list1.Clear();

        for (int i = 0; i < 100; i++)
        {
            // Each row holds two attribute slots: slot 0 is the 1-based row number and slot 1 is a
            // fixed text.
            var item = new DataListItem(2);
            item.attributes[0] = i + 1;
            item.attributes[1] = "�\u05FD�Ʈ";
            // AddItem creates the slot and Bind then fills it at the same index i, so the two
            // calls must stay in this order.
            this.list1.AddItem();
            this.list1.Bind(i, item);
        }

        // Runs once after all 100 rows are bound, starting at index 0 without moving focus.
        this.list1.UpdateItems(0, UIItemsRootControl.AutoFocus.None);

    }

    protected override void OnAwakeEvent()
    {
        this.list1.onPick = item =>
                                {
                                    // The handler can fire when nothing is picked, for example
                                    // after a deselect, so an empty selection is ignored.
                                    if (this.list1.PickedItems.Count == 0)
                                        return;

                                    // Only the first picked item is shown. For the third row the
                                    // viewer reads "3  :  " followed by the fixed text.
                                    var data = this.list1.PickedItems[0].GetData();
                                    this.textViewer1.Text = data.attributes[0] + "  :  " + data.attributes[1];
                                };
    }

    protected override void OnLoadUI()
    {
        
    }


    protected override IEnumerator OnLoadUIAsync()
    {
        yield return null;
    }

    protected override void OnStartUI()
    {

    }

    protected override void OnUpdateUI()
    {

    }

    protected override void OnClickQuit() { }
    protected override void OnQuitUI() { }
}
