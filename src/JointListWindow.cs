using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 스킨 파트에 링크하기 위한 관절을 대상으로 하는 리스트 등록 창을 관리하는 윈도우 클래스입니다.
/// Window class to manage registration window for joint targeted link to skin part.
/// </summary>
public class JointListWindow : SkeletonWindowBase
{
    public UIList3 jointList;
    public UICommonButton confirmButton;

    public UIRadioButtonWindow jointTypeWindow;

    #region UI ACTIVITY FUNCTIONS
    public override void Open()
    {
        base.Open();

        _CheckSelectedJoint();
    }

    public void LoadUI()
    {
        List<SkeletonJoint> joints = SkeletonGUI.robot.joints;

        // With no joints the existing list is left as it is.
        if(joints.Count == 0)
        {
            return;
        }

        jointList.Clear();

        // ROOT가 Attach가 없지만 UI의 Dynamic Size 확인용 때문에 추가 (See MSW_MainWindow.cs)
        // Root is added to check UI's dynamic size because there is no Attach. (See MSW_MainWindow.cs)
        int id = 255;
        // The root is always item 0, so joint i is bound at i + 1.
        DataListItem jointData = new DataListItem(3);
        jointData.attributes[(int)UI_ConnectJointList.Column.INDEX] = string.Format("[{0}]", id);
        jointData.attributes[(int)UI_ConnectJointList.Column.NAME] = "Root";
        jointData.attributes[(int)UI_ConnectJointList.Column.ID] = id;

        SkinToggleListItem rootItem = jointList.AddItem() as SkinToggleListItem;
        rootItem.togglebutton.IsChecked = false;
        jointList.Bind(0, jointData);

        for (int i = 0; i < joints.Count; i++)
        {
            id = joints[i].ID;
            jointData = new DataListItem(3);
            jointData.attributes[(int)UI_ConnectJointList.Column.INDEX] = string.Format("[{0}]", id);
            jointData.attributes[(int)UI_ConnectJointList.Column.NAME] = "Joint";
            jointData.attributes[(int)UI_ConnectJointList.Column.ID] = id;

            SkinToggleListItem toggle = jointList.AddItem() as SkinToggleListItem;
            toggle.togglebutton.IsChecked = false;
            jointList.Bind(i + 1, jointData);
        }

        jointList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
    }

    public void RegisterUIEvent()
    {
        jointList.onPick = (UIItemBase pickedItem) =>
        {
            // 관절 체크 이벤트
            SkinToggleListItem item = pickedItem as SkinToggleListItem;
            bool result = item.SelectedState != SelectedState.Deselected;
            item.togglebutton.IsChecked = result;
            if (result)
            {
                int id = item.GetData<int>((int)UI_ConnectJointList.Column.ID);
                // The attach type choice only applies to joints, never to the root.
                if (id != 255)
                {
                    jointTypeWindow.Open();
                }
                else
                {
                    jointTypeWindow.Close();
                }
            }
        };

        // Confirm 버튼 클릭 이벤트.
        // Click event of confirm button.
        // 1. skinningWindow.ConfirmLink (SkeletonRobot.cs)
        // 2. skinningWindow.LinkTo.
        confirmButton.onClick = SkeletonGUI.skinningWindow.ConfirmLink;
    }

    #endregion

    private void _CheckSelectedJoint()
    {
        // 리스트 전체 초기화
        jointList.ResetPickedItems();

        // 선택된 스킨 체크
        int parentID = -1, targetIndex = -1;
        AttachType parentType = AttachType.None;
        for(int i=0; i<SkeletonGUI.skinningWindow.PickedSkins.Count; i++)
        {
            SkeletonSkin skin = SkeletonGUI.skinningWindow.PickedSkins[i];
            // The first picked skin sets the reference parent and attach type.
            if(i == 0) // 항상 0번째를 기준으로 삼는다.
            {
                parentID = skin.ParentID;
                parentType = skin.ParentType;
            }

            // 두개의 스킨이 서로 연결 정보가 다르다면 팝업을 닫고 조깅함.
            if (parentID != skin.ParentID || parentType != skin.ParentType)
            {
                jointTypeWindow.Close();
                return;
            }
            else
            {
                // Root parent ID 255 maps to item 0, and each joint to its index plus one.
                targetIndex = parentID == 255 ? 0 : SkeletonGUI.robot.joints.IndexOf(skin.Parent as SkeletonJoint) + 1;
            }
        }
        // No picked skins, or an unattached skin, means nothing to focus.
        if (parentID == -1 || parentType == AttachType.None)
        {
            jointTypeWindow.Close();
            return;
        }

        // 대상 관절 포커싱
        jointList.Pick(targetIndex, SelectedState.Selected1);

        // Joint Radio button이 열리면 라디오 버튼 설정.
        if (parentID != 255)
        {
            jointTypeWindow.Open();
            // The radio index is the attach type minus one, so AttachType values after None must
            // follow the radio button order.
            jointTypeWindow.SetValue((int)parentType - 1);
        }
        else
            jointTypeWindow.Close();
    }
}
