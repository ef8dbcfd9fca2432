/*
 * Edits a motion page's per-joint softness values and its acceleration level. Each row pairs a
 * joint id with a softness value. Picking a row points one shared value controller at that row and
 * opens a small editor at the row's position. RegisterEvent wires this up, and LoadComplianceTable
 * builds rows with default values. ReadTo and WriteTo copy row i to and from
 * pageParam.compliances[i].
 */
using UnityEngine;

public class UIControlParamWindow : MotionWindowBase
{
    public UIList3 complianceList;
    [SerializeField]
    private Window _softnessControlWindow;
    [SerializeField]
    private UIValueController _softnessController;
    [SerializeField]
    private UIValueController _accelerationLevelController;

    public int defaultJointSoftness = 5;
    public int defaultAccelerationLevel = 32;

    public void RegisterEvent()
    {
        _softnessControlWindow.onOpen += () =>
        {
            RNguiIncreaseDecrease.keyFocusedStack.Current = _softnessController;
        };

        // The change handler is replaced on every pick, so edits reach only the row picked last.
        // The controller then starts from that row's stored softness.
        complianceList.onPick += (UIItemBase item) =>
        {
            if (complianceList.PickedItems.Count == 0) return;

            RNguiIncreaseDecrease.keyFocusedStack.Current = _softnessController;

            UIItemBase pickedItem = complianceList.PickedItems[0];
            _softnessController.CtrlValue.onChangeValue = (float value) =>
            {
                pickedItem.SetData(1, (int)value);
            };
            _softnessController.CtrlValue.Value = pickedItem.GetData<int>(1);

            _OpenSoftnessControlWindow(pickedItem.transform.position);
        };

        // The editor sits at the row's position, so dragging or scrolling the list closes it
        // rather than leaving it apart from its row.
        complianceList.onDrag += _CloseSoftnessControlWindow;
        complianceList.onScroll += _CloseSoftnessControlWindow;
    }

    public void LoadComplianceTable(int[] ids)
    {
        complianceList.Clear();
        for (int i = 0; i < ids.Length; i++)
        {
            DataListItem item = new DataListItem(2);

            item.attributes[(int)ControlY3.ColumnLabel.Type1] = ids[i];
            // The other methods read and write softness at attribute index 1.
            item.attributes[(int)ControlY3.ColumnLabel.Type2] = defaultJointSoftness;

            complianceList.AddItem();
            complianceList.Bind(i, item);
        }
        complianceList.UpdateItems(0);

        _accelerationLevelController.CtrlValue.Value = defaultAccelerationLevel;
    }

    public void ReadTo(Motion2.PageParam pageParam)
    {
        // pageParam.compliances needs at least one entry for each row.
        for (int i = 0, count = complianceList.ItemCount; i < count; ++i)
        {
            complianceList.items[i].SetData(1, pageParam.compliances[i]);
        }
        _accelerationLevelController.CtrlValue.Value = pageParam.accelerationLevel;
        complianceList.ResetPickedItems();
        complianceList.Pick(0, SelectedState.Selected1);
    }

    public void WriteTo(Motion2.PageParam pageParam)
    {
        for (int i = 0, count = complianceList.ItemCount; i < count; ++i)
        {
            pageParam.compliances[i] = complianceList.items[i].GetData<int>(1);
        }
        // The controller's float value is truncated to an int.
        pageParam.accelerationLevel = (int)_accelerationLevelController.CtrlValue.Value;
    }

    private void _OpenSoftnessControlWindow(Vector3 position)
    {
        _softnessControlWindow.transform.position = position;
        if (_softnessControlWindow.IsOpened == false) _softnessControlWindow.Open();
    }

    private void _CloseSoftnessControlWindow()
    {
        if (_softnessControlWindow.IsOpened) _softnessControlWindow.Close();
    }
}
