/*
 * Shows the robot's joints as list rows and turns picks and slider moves into angles written to
 * the rows and pushed to the 3D model. One slider sets every picked joint to a common angle,
 * negated for joints not in Selected1; the addition slider shifts them by a weighted delta kept
 * within every joint's limits. VirtualPose reads and writes the angle column as an array, and
 * GetPose and SetPose convert between it and Motion2.Pose. Changing the auto-sync toggle enables
 * the manual robot buttons only while connected with auto-sync off.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class UIPoseWindow : MotionWindowBase
{
    public UIList3 jointList;
    public UIToggleButton autoSyncModeButton;
    public UICommonButton getPoseButton, setPoseButton, torqueOffButton, torqueOnButton;
    public Window jointContolWindow;

    /// <summary>
    /// Column 1 of the joint list, one angle per row in row order.
    /// </summary>
    public float[] VirtualPose
    {
        get
        {
            return jointList.GetColumns<float>(1);
        }
        set
        {
            jointList.SetColumns<float>(1, value);
        }
    }

    [SerializeField]
    private UITabButtonGroup _positioningTab;
    public UIAngleAssignmentWindow angleAssignmentWindow;
    [SerializeField]
    private UIAngleAdditionWindow _angleAdditionWindow;

    // Methods
    #region 유니티 메시지
    protected override void Awake()
    {
        base.Awake();

        torqueOffButton.onClick += MotionGUI.OnClickTorqueOff;
        setPoseButton.onClick += MotionGUI.OnClickSetPose;

        // Without a separate get-pose button, the torque-on button also reads the pose.
        if (getPoseButton != null)
        {
            getPoseButton.onClick += MotionGUI.OnClickGetPose;
            torqueOnButton.onClick += MotionGUI.OnClickTorqueOn;
        }
        else
        {
            torqueOnButton.onClick += MotionGUI.OnClickTorqueOnAndGetPose;
        }
    }
    #endregion
    public void Clear()
    {
        jointList.Clear();
    }
    public void LoadJointTable(int[] ids)
    {
        jointList.Clear();

        for (int i = 0; i < ids.Length; i++)
        {
            // Column 0 holds the joint ID and column 1 the angle, starting at 0; columns 2 and 3
            // start as "?", and rows whose column 3 reads "X" are the ones auto-sync turns torque
            // on for.
            DataListItem data = new DataListItem(4);

            data.attributes[0] = ids[i];
            data.attributes[1] = 0f;
            data.attributes[0] = ids[i];
            data.attributes[2] = "?";
            data.attributes[3] = "?";

            jointList.AddItem();
            jointList.Bind(i, data);
        }
        // Rows are bound first and drawn once; robot syncing starts only when both the commander
        // and the model are ready.
        jointList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);

        if(MotionGUI.CommanderIsReady && MotionGUI.modelController.IsReady)
        {
            MotionGUI.StartCoroutine(MotionGUI.SynchronizeRobotTable());
        }
        
    }
    public bool IsSelected
    {
        get
        {
            return angleAssignmentWindow.IsSelected || _angleAdditionWindow.IsSelected;
        }
    }
    public void RegisterOnPickJoint()
    {
        jointList.onPick += (UIItemBase item) =>
        {
            MotionGUI.weightGroupWindow.jointSelector.CopyEvent(jointList.items);

            // Two or more picked joints switch to positioning tab 1, otherwise tab 0.
            if(jointList.PickedItems.Count >= 2)
            {
                SwitchPositioningMode(1);
            }
            else
            {
                SwitchPositioningMode(0);
            }

            // Unless the weight group window set IgnorePickJointCallback, a pick leaves group
            // mode, and with a joint picked the addition slider is rebuilt.
            if(MotionGUI.weightGroupWindow.IgnorePickJointCallback == false && jointList.PickedItem != null)
            {
                MotionGUI.weightGroupWindow.ResetGroupMode();
            }

            UIItemBase tempUIItem = jointList.PickedItem;
             
            if (tempUIItem == null)
            {
                return;
            }

            if (MotionGUI.weightGroupWindow.IgnorePickJointCallback == false)
            {
                InitializeAdditionMode();
            }
            UIAngleSlider angleSlider = angleAssignmentWindow.angleSlider;
            if(angleSlider != null)
            {
                // The old handler is dropped first so repeated picks do not stack handlers.
                angleSlider.onChangeAngle = null;

                // The slider shows the last-picked joint's angle, negated if it is not in
                // Selected1, and its half range is the smallest max angle among the picked joints.
                float dir = tempUIItem.SelectedState == SelectedState.Selected1 ? 1f : -1f;

                float[] maxAngles = new float[jointList.PickedItems.Count];
                for(int i =0;i<jointList.PickedItems.Count;i++)
                {
                    maxAngles[i] = MotionGUI.modelController.MainModel.MaxAngles[jointList.PickedItems[i].ItemIndex];
                }
                angleSlider.HalfMaxDegree = Mathf.Min(maxAngles);

                angleSlider.Degree = tempUIItem.GetData<float>(1) * dir;
                angleSlider.UpdateLabel();

                angleSlider.onChangeAngle += (degree) =>
                {
                    if (jointList.gameObject.activeInHierarchy == false)
                        return;

                    // Each picked joint gets the degree rounded to two decimals, negated when not
                    // in Selected1: 30.456 gives 30.46 or -30.46. The model, the addition origins
                    // and the list's update listeners then follow.
                    int count = jointList.PickedItems.Count;
                    for (int i = 0; i < count; i++)
                    {
                        UIItemBase item = jointList.PickedItems[i];
                        float seletedStateWeight = item.SelectedState == SelectedState.Selected1 ? 1f : -1f;
                        item.SetData(1, (float)Math.Round(degree, 2) * seletedStateWeight);
                    }

                    MotionGUI.modelController.MainModel.UpdatePose(VirtualPose);

                    _ProcessAddtionModeValue();

                    if (jointList.onUpdateItems != null)
                    {
                        jointList.onUpdateItems();
                    }
                };
            }

            // The camera depth mode follows whether the last picked joint's ID is removable on the
            // model.
            int id = jointList.PickedItems[jointList.PickedItems.Count - 1].GetData<int>(0);
            if(MotionGUI.modelController.MainModel.IsRemovableID(id))
            {
                MotionGUI.root3D.Switch3DDepth(Root3D.CameraDepthMode.Orthographic_Perspective);
            }
            else
            {
                MotionGUI.root3D.Switch3DDepth(Root3D.CameraDepthMode.Perspective_Orthographic);
            }
        };
    }
    public void RegisterOnCheckSyncMode()
    {
        autoSyncModeButton.onCheck = (isChecked) =>
        {
            MotionGUI.StartCoroutine(_ChangedAutoSyncButton(isChecked));           
        };
    }
    protected IEnumerator _ChangedAutoSyncButton(bool isChecked)
    {
        // Turning auto-sync on first turns torque on for every joint whose torque column reads
        // "X", waiting for the command to finish.
        if(isChecked)
        {
            int[] ids = jointList.GetColumns<int>(0);
            var torques = jointList.GetColumns<string>(3);
            List<int> targets = new List<int>();
            for (int i = 0; i < jointList.items.Count; i++)
            {
                if (torques[i] == "X")
                {
                    targets.Add(ids[i]);
                }
            }
            if (targets.Count > 0)
            {
                CoroutineIntArray retVal = new CoroutineIntArray(targets.Count);
                yield return MotionGUI.StartCoroutine(MotionGUI.Commander.TorqueOnOff(targets.ToArray(), true, retVal));
            }
        }
        
        // Manual buttons work only while connected and auto-sync is off; the get and set pose
        // buttons may be absent.
        var manualState = MotionGUI.connectionStateButton.IsChecked && !isChecked;
        if(getPoseButton)
        {
            getPoseButton.IsEnabled = manualState;
        }
        if(setPoseButton)
        {
            setPoseButton.IsEnabled = manualState;
        }
        torqueOffButton.IsEnabled = manualState;
        torqueOnButton.IsEnabled = manualState;
        MotionGUI.offsetWindow.readRobotPoseButton.IsEnabled = manualState;

        // Running page or flow playback, judged by its enabled stop buttons, is stopped.
        if(MotionGUI.player.stopPageButton.IsEnabled || MotionGUI.player.stopFlowButton.IsEnabled)
        {
            MotionGUI.player.StopAll();
        }
    }
    public void SwitchPositioningMode(int mode)
    {
        if (_positioningTab != null)
        {
            _positioningTab.Tab(mode);
            _positioningTab.defaultTabIndex = mode;
        }
    }
    public void InitializeAdditionMode()
    {
        _ProcessAddtionModeValue();

        _angleAdditionWindow.slider.onValueChange = (value) =>
        {
            if (jointList.PickedItems.Count == 0)
            {
                return;
            }

            // The slider value maps linearly to a delta from MinStep over SliderLength; each
            // picked joint becomes origin + delta * weight, rounded to two decimals.
            float delta = _angleAdditionWindow.SliderLength * value + _angleAdditionWindow.MinStep;

            int count = jointList.PickedItems.Count;
            for (int i = 0; i < count; i++)
            {
                UIItemBase item = jointList.PickedItems[i];
                float weight = _angleAdditionWindow.weightList[i];

                float angle = (float)Math.Round(_angleAdditionWindow.originAngleList[i] + delta * weight, 2);

                item.SetData(1, angle);
            }
            _angleAdditionWindow.Angle = jointList.PickedItem.GetData<float>(1);

            MotionGUI.modelController.MainModel.UpdatePose(VirtualPose);

            // Origins are re-read from the new angles, so the next move is measured from here.
            _ProcessAddtionModeValue();

            if (jointList.onUpdateItems != null)
            {
                jointList.onUpdateItems();
            }
        };
    }
    protected void _ProcessAddtionModeValue()
    {
        // Records, per picked joint, its current angle as origin and its weight, then the step
        // range keeping origin + step * weight within the joint's limits.
        int count = jointList.PickedItems.Count;

        _angleAdditionWindow.originAngleList = new float[count];
        _angleAdditionWindow.weightList = new float[count];

        float[] minDirStepList = new float[count];
        float[] maxDirStepList = new float[count];

        // load group data
        Motion2.WeightGroup weightGroup = null;
        if(MotionGUI.weightGroupWindow.IsNotPickedGroup == false)
        {
            weightGroup = MotionGUI.weightGroupWindow.SelectedGroupData;
        }

        // collect minStep and maxStep
        for (int i = 0; i < count; i++)
        {
            UIItemBase item = jointList.PickedItems[i];

            int itemID = item.ItemID;

            float minAngle = MotionGUI.modelController.MainModel.MinAngles[itemID];
            float maxAngle = MotionGUI.modelController.MainModel.MaxAngles[itemID];

            if (weightGroup == null)
            {
                // Without a picked group, Selected1 adds the step, Selected2 subtracts it and
                // other states ignore it; a group gives a weight per joint ID.
                _angleAdditionWindow.weightList[i] = (item.SelectedState == SelectedState.Selected1) ? 1f : (item.SelectedState == SelectedState.Selected2) ? -1f : 0f;
            }
            else
            {
                _angleAdditionWindow.weightList[i] = weightGroup[item.ItemID];
            }

            _angleAdditionWindow.originAngleList[i] = item.GetData<float>(1);

            // A negative weight swaps the bounds, hence the ordering. Example: limits -90 and 90,
            // origin 30, weight -1 give 120 and -60, so the range is -60 to 120.
            float minDirStep = (minAngle - _angleAdditionWindow.originAngleList[i]) / _angleAdditionWindow.weightList[i];
            float maxDirStep = (maxAngle - _angleAdditionWindow.originAngleList[i]) / _angleAdditionWindow.weightList[i];

            minDirStepList[i] = (minDirStep < maxDirStep) ? minDirStep : maxDirStep;
            maxDirStepList[i] = (minDirStep > maxDirStep) ? minDirStep : maxDirStep;
        }

        // set boundary to adtion window
        _angleAdditionWindow.SetBoundary(Mathf.Min(maxDirStepList), Mathf.Max(minDirStepList));
    }
    public void SetPose(Motion2.Pose poseData)
    {
        // Angles are rounded to two decimals before being shown and sent to the model, and the
        // addition origins are refreshed to match.
        float[] newPose = new float[poseData.angleList.Count];

        for (int i = 0; i < poseData.angleList.Count; i++)
        {
            newPose[i] = (float)Math.Round(poseData.angleList[i], 2);
        }

        VirtualPose = newPose;
        MotionGUI.modelController.MainModel.UpdatePose(VirtualPose);

        _ProcessAddtionModeValue();
    }
    public Motion2.Pose GetPose()
    {
        // A new list, so changing the returned pose leaves the rows alone until SetPose.
        return new Motion2.Pose() { angleList = new List<float>(VirtualPose) };
    }
}
