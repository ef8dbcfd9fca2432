/*
 * Runs the offset window, where two joint lists hold an initial pose and an offset pose in
 * degrees; the per-joint difference between them is the offset sent to the robot. InitialPose and
 * OffsetPose read and write column 1 of their lists and push each pose onto its own 3D model,
 * while OffsetDelta derives the difference. The Register methods wire buttons, tabs and a shared
 * angle slider, so they must run before the window is used. Opening switches to the offset models
 * and rebuilds both poses from the pose window's virtual pose plus any offsets read from a
 * connected robot.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;

public class UIOffsetWindow : MotionWindowBase
{
    // Offset Configuration UI object references
    public UIList3 initialJointList;
    public UIList3 offsetJointList;

    public UIJointSelectWindow initialJointSelector;
    public UIJointSelectWindow offsetJointSelector;

    [SerializeField]
    private UITabButtonGroup _tabGroup;
    [SerializeField]
    private UIAngleSlider _angleSlider;

    public UICommonButton readRobotPoseButton;
    public UICommonButton resetOffsetPoseButton;
    public UICommonButton saveToFileButton;
    public UICommonButton loadFromButton;
    public UICommonButton downloadButton;

    /// <summary>
    /// Offset mode is on exactly while this window is open.
    /// </summary>
    public bool IsOffsetMode
    {
        get { return IsOpened; }
    }

    /// <summary>
    /// Column 1 of the initial list holds each joint's angle. Setting the property also redraws the
    /// initial 3D model, which keeps list and model in step.
    /// </summary>
    public float[] InitialPose
    {
        get { return initialJointList.GetColumns<float>(1); }
        set
        {
            initialJointList.SetColumns(1, value);
            MotionGUI.modelController.InitialModel.UpdatePose(value);
        }
    }

    public float[] OffsetPose
    {
        get { return offsetJointList.GetColumns<float>(1); }
        set
        {
            offsetJointList.SetColumns(1, value);
            MotionGUI.modelController.OffsetModel.UpdatePose(value);
        }
    }

    /// <summary>
    /// The getter returns offset minus initial for each joint; example: initial 10 and offset 12.5
    /// give 2.5. The setter adds the given delta to the current initial pose and stores the sum
    /// through OffsetPose, so value needs at least as many entries as the initial pose.
    /// </summary>
    public float[] OffsetDelta
    {
        get
        {
            float[] initialPose = InitialPose;
            float[] offsetPose = OffsetPose;
            float[] result = new float[initialPose.Length];
            for (int i = 0; i < offsetPose.Length; i++)
            {
                result[i] = offsetPose[i] - initialPose[i];
            }
            return result;
        }
        set
        {
            float[] initialPose = InitialPose;
            float[] result = new float[initialPose.Length];
            for (int i = 0; i < result.Length; i++)
            {
                result[i] = initialPose[i] + value[i];
            }
            OffsetPose = result;
        }
    }

    /// <summary>
    /// Builds one row per joint of the initial model, with its id2 at slot 0 and an angle of 0 at
    /// slot 1. It then zeroes the pose, which also updates the model.
    /// </summary>
    public void LoadInitialJointList()
    {
        initialJointList.Clear();

        int count = MotionGUI.modelController.InitialModel.JointCount;
        for (int i = 0; i < count; i++)
        {
            DataListItem item = new DataListItem(2);
            item.attributes[0] = MotionGUI.modelController.InitialModel.Joints[i].id2;
            item.attributes[1] = 0f;

            initialJointList.AddItem();
            initialJointList.Bind(i, item);
        }
        initialJointList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
        
        ResetInitialPose();
    }

    /// <summary>
    /// Does the same for the offset model. ResetOffsetPose then copies the current initial pose, so
    /// the result matches only if the initial list is loaded first.
    /// </summary>
    public void LoadOffsetJointList()
    {
        offsetJointList.Clear();

        int count = MotionGUI.modelController.OffsetModel.JointCount;
        for (int i = 0; i < count; i++)
        {
            DataListItem item = new DataListItem(2);
            item.attributes[0] = MotionGUI.modelController.OffsetModel.Joints[i].id2;
            item.attributes[1] = 0f;

            offsetJointList.AddItem();
            offsetJointList.Bind(i, item);
        }
        offsetJointList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);

        ResetOffsetPose();
    }

    /// <summary>
    /// Opens the selector only while it is cleared and rebuilt from the list and model, and leaves
    /// it closed afterwards.
    /// </summary>
    public void LoadInitialJointSelector()
    {
        initialJointSelector.Open();
        initialJointSelector.Clear();
        initialJointSelector.Initialize(initialJointList,MotionGUI.modelController.InitialModel);
        initialJointSelector.Close();
    }

    public void LoadOffsetJointSelector()
    {
        offsetJointSelector.Open();
        offsetJointSelector.Clear();
        offsetJointSelector.Initialize(offsetJointList,MotionGUI.modelController.OffsetModel);
        offsetJointSelector.Close();
    }

    /// <summary>
    /// Open and close handlers are added with +=, so repeated calls add the mode switches again.
    /// Button handlers are replaced with =.
    /// </summary>
    public void RegisterOnOpenCloseWindow()
    {
        onOpen += _OpenOffsetMode;
        onClose += _CloseOffsetMode;

        saveToFileButton.onClick = MotionGUI.OnClickSaveOffset;
        loadFromButton.onClick = MotionGUI.OnClickOpenOffset;
        readRobotPoseButton.onClick = OnClickReadRobotPose;
        resetOffsetPoseButton.onClick = ResetOffsetPose;
        downloadButton.onClick = DownloadOffset;
    }
    
    public void RegisterOnTab()
    {
        // Re-picks every picked row in the shown tab's list with its current state. The angle
        // slider is shared by both lists and is bound in each list's onPick.
        _tabGroup.onTab += idx =>
        {
            if (idx == 0)
            {
                for (int i = 0; i < initialJointList.PickedItems.Count; i++)
                {
                    var item = initialJointList.PickedItems[i];
                    initialJointList.Pick(item.ItemID, item.SelectedState);
                }
            }
            else if (idx == 1)
            {
                for (int i = 0; i < offsetJointList.PickedItems.Count; i++)
                {
                    var item = offsetJointList.PickedItems[i];
                    offsetJointList.Pick(item.ItemID, item.SelectedState);
                }
            }
        };
    }

    public void RegisterOnPickInitialJoint()
    {
        // Assigning with = replaces any earlier handler. The selector copies the list's items
        // before the early return, so it updates even when nothing is picked.
        initialJointList.onPick = item =>
        {
            initialJointSelector.CopyEvent(initialJointList.items);

            UIItemBase selectedItem = initialJointList.PickedItem;
            if (selectedItem == null)
            {
                return;
            }
            // Clearing first drops the handler bound for the previous pick or for the other list,
            // since the slider is shared. The new handler is added below.
            _angleSlider.onChangeAngle = null;
            // A row picked as Selected1 uses its angle as is, and any other picked state uses the
            // negated angle. This applies both to the slider display here and to the value the
            // slider writes back.
            var selectState = selectedItem.SelectedState == SelectedState.Selected1 ? 1f : -1f;

            // Set max and min value
            // min is negative value and equal to -maxAngle
            // max is positive value and equal to maxAngle
            var maxAngles = new float[initialJointList.PickedItems.Count];

            for (int i = 0; i < initialJointList.PickedItems.Count; i++)
            {
                maxAngles[i] = MotionGUI.modelController.MainModel.MaxAngles[initialJointList.PickedItems[i].ItemIndex];
            }

            // The slider range is capped by the smallest maximum angle among the picked joints,
            // read through ItemIndex from the main model's MaxAngles.
            _angleSlider.HalfMaxDegree = Mathf.Min(maxAngles);

            _angleSlider.Degree = selectedItem.GetData<float>(1) * selectState;
            _angleSlider.UpdateLabel();
            
            _angleSlider.onChangeAngle += degree =>
            {
                // Slider changes are ignored while the initial list is inactive, for example while
                // the offset tab is shown.
                if (initialJointList.gameObject.activeInHierarchy == false)
                {
                    return;
                }

                // The delta is captured before the initial angles change, so the offset pose is
                // rebuilt with the same per-joint offset on the new initial pose. Example: initial
                // 10 and offset 12 give a delta of 2; sliding the initial angle to 20 sets the
                // offset to 22.
                float[] offsetDelta = OffsetDelta;

                for (int i = 0, count = (int)initialJointList.PickedItems.Count; i < count; i++)
                {
                    var item = initialJointList.PickedItems[i];

                    float state = item.SelectedState == SelectedState.Selected1 ? 1f : -1f;
                    // The slider value is rounded to two decimal places before the sign is
                    // applied.
                    item.SetData(1, (float)Math.Round(degree, 2) * state);
                }

                float[] initialPose = InitialPose;
                MotionGUI.modelController.InitialModel.UpdatePose(initialPose);

                for (int i = 0; i < offsetDelta.Length; i++)
                {
                    offsetDelta[i] += initialPose[i];
                }
                OffsetPose = offsetDelta;
                MotionGUI.modelController.OffsetModel.UpdatePose(OffsetPose);
            };

            // The camera depth mode follows the last picked joint. A joint the main model reports
            // as removable gets Orthographic_Perspective; any other gets Perspective_Orthographic.
            int selectedID = initialJointList.PickedItems[initialJointList.PickedItems.Count - 1].GetData<int>(0);
            if (MotionGUI.modelController.MainModel.IsRemovableID(selectedID))
            {
                MotionGUI.root3D.Switch3DDepth(Root3D.CameraDepthMode.Orthographic_Perspective);
            }
            else
            {
                MotionGUI.root3D.Switch3DDepth(Root3D.CameraDepthMode.Perspective_Orthographic);
            }
        };
    }

    public void RegisterOnPickOffsetJoint()
    {
        // Binds the slider the same way as the initial list, except that slider changes edit only
        // the offset pose. That changes the delta and leaves the initial pose alone.
        offsetJointList.onPick = item =>
        {
            offsetJointSelector.CopyEvent(offsetJointList.items);
            
            UIItemBase selectedItem = offsetJointList.PickedItem;

            if (selectedItem == null)
            {
                return;
            }

            _angleSlider.onChangeAngle = null;
            var selectState = selectedItem.SelectedState == SelectedState.Selected1 ? 1f : -1f;

            // Set max and min value
            // min is negative value and equal to -maxAngle
            // max is positive value and equal to maxAngle
            var maxAngles = new float[offsetJointList.PickedItems.Count];

            for (int i = 0; i < offsetJointList.PickedItems.Count; i++)
            {
                maxAngles[i] = MotionGUI.modelController.MainModel.MaxAngles[offsetJointList.PickedItems[i].ItemIndex];
            }

            _angleSlider.HalfMaxDegree = Mathf.Min(maxAngles);
            
            _angleSlider.Degree = selectedItem.GetData<float>(1) * selectState;
            
            _angleSlider.UpdateLabel();
            _angleSlider.onChangeAngle += degree =>
            {
                if (offsetJointList.gameObject.activeInHierarchy == false)
                {
                    return;
                }
               
                for (int i = 0, count = (int)offsetJointList.PickedItems.Count; i < count; i++)
                {
                    var item = offsetJointList.PickedItems[i];

                    float state = item.SelectedState == SelectedState.Selected1 ? 1f : -1f;
                    item.SetData(1, (float)Math.Round(degree, 2) * state);
                }

                // Column 1 was written directly through SetData, so the model is updated here from
                // a fresh read of OffsetPose.
                MotionGUI.modelController.OffsetModel.UpdatePose(OffsetPose);
            };

            int selectedID = offsetJointList.PickedItems[offsetJointList.PickedItems.Count - 1].GetData<int>(0);
            if (MotionGUI.modelController.MainModel.IsRemovableID(selectedID))
            {
                MotionGUI.root3D.Switch3DDepth(Root3D.CameraDepthMode.Orthographic_Perspective);
            }
            else
            {
                MotionGUI.root3D.Switch3DDepth(Root3D.CameraDepthMode.Perspective_Orthographic);
            }
        };
    }

    public override void Close()
    {
        // Only while open, the initial pose is handed to the pose window as its virtual pose
        // before the base close runs.
        if (IsOpened)
        {
            Debug.Log("InitPose => VirtualPose");
            MotionGUI.poseWindow.VirtualPose = InitialPose;
        }
        base.Close();
    }

    /// <summary>
    /// Resets the initial pose to use no offset, or the zero pose for each joint.
    /// </summary>
    public void ResetInitialPose()
    {
        // Initialize all Initial Pose joint values to zero
        InitialPose = new float[initialJointList.ItemCount];
    }

    /// <summary>
    /// Resets the offset pose to use no offset, or the zero pose for each joint.
    /// </summary>
    public void ResetOffsetPose()
    {
        // Copy Initial Pose joint values to each value in Offset Pose
        OffsetPose = InitialPose;
    }

    // Click to read current robot pose on serial robot than add it to the offset joint list
    public void OnClickReadRobotPose()
    {
        // Nothing happens beyond an error log unless the commander is ready.
        if (!MotionGUI.CommanderIsReady)
        {
            GUIMainBase.Log(GUIMainBase.LogType.Error, "Please try again after connecting the robot.");
            return;
        }
        StartCoroutine(_OnClickReadRobotPose());
    }

    /// <summary>
    /// Waits for any running auto synchronization to finish, then sets IsAutoSynchronizing itself
    /// and clears it only after the offset pose is rebuilt. This keeps the two from talking to the
    /// robot at the same time.
    /// </summary>
    protected IEnumerator _OnClickReadRobotPose()
    {
        MotionGUI.progressWindow.titleText.text = "Waiting...";
        MotionGUI.progressWindow.Open();

        while (GUIMain.IsAutoSynchronizing)
        {
            yield return null;
        }

        GUIMain.IsAutoSynchronizing = true;

        // get IDs
        int[] ids = MotionGUI.modelController.MainModel.ChangedIDs;           

        // get in-sync torques
        var ItemList = MotionGUI.poseWindow.jointList.items;
        List<int> torques = new List<int>();
        for (int i = 0; i < ItemList.Count; i++)
        {
            // The array from ChangedIDs is overwritten, position by position, with the pose
            // window's joint IDs from slot 0. Joints whose slot 3 reads "X" are collected so their
            // torque can be switched on before the pose is read.
            ids[i] = ItemList[i].GetData<int>(0);
            if (ItemList[i].GetData<string>(3) == "X")
            {
                torques.Add(ids[i]);
            }
        }

        // turn on in-sync torques
        if (torques.Count > 0)
        {
            CoroutineIntArray retVal = new CoroutineIntArray(torques.Count);
            // The torque change is awaited through MotionGUI's coroutine runner before the pose is
            // requested.
            yield return MotionGUI.StartCoroutine(MotionGUI.Commander.TorqueOnOff(torques.ToArray(), true, retVal));
        }

        // get binary pose
        CoroutineIntArray pose = new CoroutineIntArray(ids.Length);
        yield return StartCoroutine(MotionGUI.Commander.GetPose(ids, pose));

        // get initial pose
        float[] initialPose = MotionCompiler.Instance.ConvertPose(pose.data);

        // get virtual pose
        float[] virtualPose = MotionGUI.poseWindow.GetPose().angleList.ToArray();
        
        // get initial pose from robot pose
        for (int i = 0; i < initialPose.Length; i++)
        {
            // Any converted angle below -8000 is replaced by the virtual pose's angle for that
            // joint.
            if (initialPose[i] < -8000)
            {
                initialPose[i] = virtualPose[i];
            }
        }

        // get updated offset pose
        yield return StartCoroutine(_UpdateOffsetPose(initialPose));
                              
        MotionGUI.progressWindow.Close();
        GUIMain.IsAutoSynchronizing = false;
    }

    public void DownloadOffset()
    {
        if (!MotionGUI.CommanderIsReady)
        {
            GUIMainBase.Log(GUIMainBase.LogType.Error, "Please try again after connecting the robot.");
            return;
        }
        StartCoroutine(_DownloadOffset());
    }

    /// <summary>
    /// Sends the offsets and then the initial pose to the robot while Commander.IsBusy is held, and
    /// caches the offsets in MotionGUI between the two steps. DownloadOffset runs only after IsBusy
    /// is cleared and the progress window is closed.
    /// </summary>
    protected IEnumerator _DownloadOffset()
    {
        if (MotionGUI.CommanderIsReady)
        {
            MotionGUI.Commander.IsBusy = true;

            MotionGUI.progressWindow.titleText.text = "Waiting...";
            MotionGUI.progressWindow.Open();
            
            while (GUIMain.IsAutoSynchronizing)
            {
                yield return null;
            }

            var ids = MotionGUI.modelController.MainModel.ChangedIDs;

            // OffsetDelta is converted from degrees into the integer offset values that SetOffset
            // and MakeOffsetStream take.
            int[] offsetPose = MotionCompiler.Instance.ConvertOffsetPose(OffsetDelta);
            yield return StartCoroutine(MotionGUI.Commander.SetOffset(ids, offsetPose));
            MotionGUI.CacheOffsets(ids, offsetPose);

            int[] binaryPose = MotionCompiler.Instance.ConvertPose(InitialPose);
            var returnPose = new CoroutineIntArray(ids.Length);
            yield return StartCoroutine(MotionGUI.Commander.SetPose(ids, binaryPose, returnPose));

            MotionGUI.progressWindow.Close();
            MotionGUI.Commander.IsBusy = false;

            // Save the offset data on the remote device
            MotionGUI.Commander.DownloadOffset(MotionCompiler.Instance.MakeOffsetStream(ids, offsetPose));
        }
        else
        {
            GUIMainBase.Log(GUIMainBase.LogType.Error, "Please try again after connecting the robot.");
        }
    }

    /// <summary>
    /// Opening swaps in the offset model and the background, then rebuilds both poses in a
    /// coroutine from the pose window's virtual pose.
    /// </summary>
    private void _OpenOffsetMode()
    {
        MotionGUI.modelController.SwitchOffsetModel();
        MotionGUI.root3D.OpenBackground();

        StartCoroutine(_SynchronizeOffsetTable());
    }

    private void _CloseOffsetMode()
    {
        MotionGUI.modelController.SwitchMainModel();
        MotionGUI.root3D.CloseBackground();
    }

    IEnumerator _SynchronizeOffsetTable()
    {
        Debug.Log("SynchronizeOffsetTable");
        MotionGUI.progressWindow.titleText.text = "Waiting...";
		MotionGUI.progressWindow.Open();
        yield return StartCoroutine(_UpdateOffsetPose(MotionGUI.poseWindow.VirtualPose));
        MotionGUI.progressWindow.Close();
    }

    /// <summary>
    /// Sets the initial pose first. If a robot is connected, it reads the robot's stored offsets,
    /// converts them to degrees and adds them to each joint, passing each sum and the joint index
    /// to ConvertZeroBaseAngle. The passed array is overwritten with these sums and becomes the
    /// offset pose. Without a robot the offset pose equals the initial pose, which gives a zero
    /// delta.
    /// </summary>
    private IEnumerator _UpdateOffsetPose(float[] initialPose)
    {
        InitialPose = initialPose;

        if (MotionGUI.CommanderIsReady)
        {
            // get IDs
            int[] ids = MotionGUI.modelController.MainModel.ChangedIDs;

            // get offsets
            CoroutineIntArray offset = new CoroutineIntArray(ids.Length);
            yield return StartCoroutine(MotionGUI.Commander.GetOffset(ids, offset));

            // invalid readings count as no offset
            for (int i = 0; i < offset.data.Length; i++)
            {
                // A reading equal to MotorInvalidState would otherwise convert to a real offset,
                // so it is zeroed first.
                if (offset.data[i] == MotionCompiler.MotorInvalidState)
                {
                    offset.data[i] = 0;
                }
            }

            // from offset pose to get degree pose
            float[] degreeOffset = MotionCompiler.Instance.ConvertOffsetPose(offset.data);
            BluetoothBase.PrintData(offset.data);

            // get initial pose from offset pose
            for (int i = 0; i < initialPose.Length; i++)
            {           
                initialPose[i] = MotionCompiler.Instance.ConvertZeroBaseAngle(i,initialPose[i] + degreeOffset[i]);
            }
        }
        OffsetPose = initialPose;
    }
}
