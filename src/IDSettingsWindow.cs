/*
 * Lists each joint's ID and mirror ID and keeps the list in step with the 3D billboard buttons,
 * which share the joints' order. Picking a row sets the matching billboard's state and passes all
 * selected billboards to the selector. Selecting a billboard picks the row at its index. A double
 * pick or double click opens the ID change dialog. GetPickedID and GetPickedMirrorID supply that
 * dialog's starting values.
 */
using System.Collections.Generic;

using UnityEngine;

/// <summary>
/// ID 설정을 위한 윈도우 (IDs setup window)
/// </summary>
public class IDSettingsWindow : SkeletonBilboardWindowBase
{
    public UIList3 idList;
    public IDChangeWindow idChangeWindow;

    #region UNITY API

    private BilboardSelector _selector;
    protected override void Awake()
    {
        base.Awake();
        // Outside play mode only the base setup runs and no selector handler is attached.
        if (!Application.isPlaying)
            return;

        if(_selector == null)
        {
            _selector = GetComponent<BilboardSelector>();
        }

        // 선택된 버튼이 바뀔 때 리스트처리하는 이벤트
        // Events that are listed when a selected button changes.
        _selector.onSelected = (List<UI3DButton> selected) =>
        {
            idList.ResetPickedItems();
            if(selected.Count > 0)
            {
                // The last selected billboard decides the row, since billboard and row indices
                // match when no root billboard is added.
                int index = _bilboardButtons.IndexOf(selected[selected.Count - 1]);
                idList.ForcePick(index, SelectedState.Selected1);
            }
        };
    }
    #endregion

    #region VIRTUQAL FUNCTIONS
    public override void LoadUI()
    {
        base.LoadUI();

        List<SkeletonJoint> joints = SkeletonGUI.robot.joints;
        idList.Clear();
        for (int i = 0; i < joints.Count; i++)
        {
            // ID and MIRROR are copies taken at load time; JOINT holds the joint itself for later
            // edits.
            DataListItem idItem = new DataListItem(3);

            idItem.attributes[(int)UI_IDSettingsList.Column.ID] = joints[i].ID;
            idItem.attributes[(int)UI_IDSettingsList.Column.MIRROR] = joints[i].MirrorID;
            idItem.attributes[(int)UI_IDSettingsList.Column.JOINT] = joints[i];

            idList.AddItem();
            idList.Bind(i, idItem);
        }

        idList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
        // Row 0 is picked after each load so the ID dialog has a starting joint.
        idList.Pick(0, SelectedState.Selected1);
    }

    protected override void _RegisterUIEvent()
    {
        // IDList_Picked 리스너
        idList.onPick = (UIItemBase item) =>
        {
            int index = idList.items.IndexOf(item);
            // The billboard copies the row's state, then every billboard not deselected is
            // gathered so the selector's set matches the list.
            _bilboardButtons[index].button.SelectedState = item.SelectedState;

            List<UI3DButton> selected = new List<UI3DButton>();
            for(int i=0; i<_bilboardButtons.Count; i++)
            {
                if(_bilboardButtons[i].button.SelectedState != SelectedState.Deselected)
                {
                    selected.Add(_bilboardButtons[i]);
                }
            }
            
            _selector.UpdateSelectedComponents(selected);
        };
        idList.onDoublePick = (UIItemBase item) => { idChangeWindow.Open(); };
    }

    public override void RefreshUI()
    {
    }
    #endregion

    #region BILBOARD FUNCTIONS
    // 이벤트 리스너 등록 (Register event listener)
    protected override void _RegisterBillboardEvent()
    {

        foreach(UI3DButton button3D in _bilboardButtons)
        {
            #region 특정 ID Bilboard 버튼 클릭 이벤트 등록
            // A per-iteration local makes each lambda refer to its own button.
            UI3DButton button = button3D;
            UISelectButton castControl = button.button as UISelectButton;
            castControl.onSelect = (SelectedState state) =>
            {
                // The index is looked up at click time and used as the row index.
                int index = _bilboardButtons.IndexOf(button);
                idList.PickProcess(index);
            };

            #endregion

            #region 특정 ID 버튼 더블 클릭 이벤트 등록
            castControl.onDoubleClick = idChangeWindow.Open;
            #endregion
        }
    }
    #endregion

    public override void Open()
    {
        base.Open();

        SkeletonGUI.subTitle.text = "ID Setup";
    }

    public int GetPickedID()
    {
        // -1 signals that no row is picked.
        if (idList.PickedItem == null)
            return -1;

        return idList.PickedItem.GetData<int>((int)UI_IDSettingsList.Column.ID);
    }

    public int GetPickedMirrorID()
    {
        if (idList.PickedItem == null)
            return -1;

        return idList.PickedItem.GetData<int>((int)UI_IDSettingsList.Column.MIRROR);
    }
}
