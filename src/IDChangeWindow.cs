/*
 * Dialog for changing the picked joint's ID or mirror ID. Open reads the picked values from the ID
 * settings window, fills the previews, prepares each input sub-window and then installs an onOK
 * handler. On OK, the active tab decides which value is edited. The joints are then sorted by ID,
 * and the billboards and list are rebuilt from them. Finally the row holding the last accepted ID
 * is picked again, so the same joint stays focused after its row moves.
 */
using System.Collections.Generic;
using UnityEngine;
using System;

public class IDChangeWindow : SkeletonWindowBase
{
    public Window idWindow;
    public Window mirrorWindow;
    public UITabButtonGroup tab;

    public UILabel idView;
    public UINumericInput idInput;

    public UILabel mirrorView;
    public UINumericInput mirrorInput;

    public override void Open()
    {
        List<SkeletonJoint> joints = SkeletonGUI.robot.joints;
        IDSettingsWindow idSettings = SkeletonGUI.idSettingsWindow;
        // Both values come from the list's picked row and are -1 when no row is picked.
        int currentID = idSettings.GetPickedID();
        int currentMirrorID = idSettings.GetPickedMirrorID();


        // Preview 설정
        int lastPickedID = currentID;
        // lastPickedID starts at the current ID and changes only when an ID change is applied, so
        // OK re-picks either the old or the new ID.
        idView.text = currentID.ToString();
        mirrorView.text = currentMirrorID.ToString();
        // These run each time a sub-window opens: the old value shows only as placeholder text,
        // and the input starts empty and focused.
        idWindow.onOpen = () =>
        {
            idInput.defaultText = currentID.ToString();
            idInput.text = string.Empty;
            idInput.selected = true;
        };

        mirrorWindow.onOpen = () =>
        {
            mirrorInput.defaultText = currentMirrorID.ToString();
            mirrorInput.text = string.Empty;
            mirrorInput.selected = true;
        };

        // onOK is assigned after base.Open, replacing any handler left from an earlier opening.
        base.Open();

        onOK = () =>
        {
            // Set ID
            if (tab.GetCurrentTabIndex() == 0)
            {
                int newID = 0;
                // Only 0 to 25 is accepted; non-numeric text or a value outside that range keeps
                // the current ID and logs an error.
                if (!int.TryParse(idInput.label.text, out newID) || newID < 0 || newID > 25)
                {
                    newID = currentID;
                    GUIMainBase.Log(GUIMainBase.LogType.Error, "Invalid ID!");
                }
                else
                {
                    // ID 변경
                    int[] ids = idSettings.idList.GetColumns<int>((int)UI_IDSettingsList.Column.ID);
                    int idx = Array.IndexOf(ids, currentID);
                    // IDs are swapped rather than duplicated: a row already holding newID receives
                    // the old ID. Example: changing 3 to 7 while a joint 7 exists leaves the
                    // edited joint as 7 and the other as 3.
                    int idx2 = Array.IndexOf(ids, newID);
                    if (idx > -1)
                    {
                        _SetID(idx, newID);
                        lastPickedID = newID;
                        GUIMainBase.Log(GUIMainBase.LogType.Notice, "ID has been changed.");
                    }
                    else
                        GUIMainBase.Log(GUIMainBase.LogType.Error, "Invalid ID!");

                    if(idx2 > -1)
                        _SetID(idx2, currentID);


                }
            }

            // Set Mirror ID
            if (tab.GetCurrentTabIndex() == 1)
            {
                int newMirrorID = 0;
                // A mirror equal to the joint's own ID is rejected; no range check is made, and a
                // rejected value changes no joint.
                if (!int.TryParse(mirrorInput.label.text, out newMirrorID) || currentID == newMirrorID)
                {
                    newMirrorID = -1;
                    GUIMainBase.Log(GUIMainBase.LogType.Error, "Invalid Mirror ID!");
                }
                else
                {
                    // Mirror ID 변경
                    int[] ids = idSettings.idList.GetColumns<int>((int)UI_IDSettingsList.Column.ID);
                    int[] mirrorIds = idSettings.idList.GetColumns<int>((int)UI_IDSettingsList.Column.MIRROR);
                    int idx = Array.IndexOf(ids, currentID);
                    int mirrorIdx = Array.IndexOf(ids, newMirrorID);
                    if (idx > -1)
                    {
                        // Any row already mirroring newMirrorID is cleared to -1 first, so the
                        // target is not claimed by two rows.
                        int mirrorMirrorIndex = Array.IndexOf(mirrorIds, newMirrorID);
                        if(mirrorMirrorIndex > -1)
                        {
                            _SetMirrorID(mirrorMirrorIndex, -1);
                        }
                        _SetMirrorID(idx, newMirrorID);
                        GUIMainBase.Log(GUIMainBase.LogType.Notice, "Mirror ID has been changed.");
                    }
                    else
                        GUIMainBase.Log(GUIMainBase.LogType.Error, "Invalid Mirror ID!");

                    // The link is made two-way. Example: pairing 2 with 5 clears whatever pointed
                    // at 2, then sets 2→5 and 5→2.
                    if (mirrorIdx > -1)
                    {
                        int idxMirrorIdx = Array.IndexOf(mirrorIds, currentID);
                        if(idxMirrorIdx > -1)
                        {
                            _SetMirrorID(idxMirrorIdx, -1);
                        }
                        _SetMirrorID(mirrorIdx, currentID);
                    }
                }
            }

            // 정렬
            joints.Sort((j1, j2) => { return j1.ID.CompareTo(j2.ID); });

            // 빌보드 초기화
            idSettings.InitializeBillboard(false);
            // LoadUI rebuilds the rows from the sorted joints, so row indices change; the row is
            // found again by ID below.
            idSettings.LoadUI();

            // 데이터 새로고침
            int[] pickIds = idSettings.idList.GetColumns<int>((int)UI_IDSettingsList.Column.ID);
            int index = Array.IndexOf(pickIds, lastPickedID);
            if (index > -1)
            {
                idSettings.idList.Pick(index, SelectedState.Selected1);
            }
        };
    }

    /// <summary>
    /// The new ID is written onto the joint object in the row, and a mirror that would now point at
    /// itself is dropped. The row's ID column is left as is until LoadUI rebuilds it.
    /// </summary>
    private void _SetID(int idx, int newID)
    {
        UIItemBase item = SkeletonGUI.idSettingsWindow.idList.items[idx];
        SkeletonJoint joint = item.GetData<SkeletonJoint>((int)UI_IDSettingsList.Column.JOINT);
        joint.ID = newID;
        if(joint.MirrorID == newID)
            joint.MirrorID = -1;
    }

    /// <summary>
    /// Unlike _SetID, this also stores the joint back into the row's JOINT column.
    /// </summary>
    private void _SetMirrorID(int idx, int mirror)
    {
        UIItemBase item = SkeletonGUI.idSettingsWindow.idList.items[idx];
        SkeletonJoint joint = item.GetData<SkeletonJoint>((int)UI_IDSettingsList.Column.JOINT);
        joint.MirrorID = mirror;
        item.SetData((int)UI_IDSettingsList.Column.JOINT, joint);
    }
}
