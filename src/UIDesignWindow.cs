/*
 * Edits the robot's joint layout in a table whose rows hold a joint's id, name, enable flag and
 * the joint object itself. Adds and removes are staged in _addedJoints and _removedJoints together
 * with _doReload, while renumbering an id sets _doChangeID. The two kinds cannot be mixed before
 * applying: AddJoint and RemoveJoint refuse while id edits are pending, and EditJoint refuses
 * while adds or removes are pending. ApplyAndReload rewrites the collected motion data, reloads it
 * in a coroutine and rebuilds the table. It then pushes enable flags to the 3D models, the other
 * windows' lists and the compiler skeleton. Open and Close both drop staged changes.
 */
using UnityEngine;
using System.Collections.Generic;

using System;
using System.Collections;

public class UIDesignWindow : MotionWindowBase
{
    public UIList3 jointList;

    public UIJointSelectWindow enableSelector;
    public UIAddJointWindow addJointWindow;
    public UIEditJointWindow editJointWindow;

    /// <summary>
    /// Staged joints; both lists are cleared after each apply and whenever the window opens or
    /// closes.
    /// </summary>
    private List<Motion2.Joint> _addedJoints   = new List<Motion2.Joint>();
    private List<Motion2.Joint> _removedJoints = new List<Motion2.Joint>();

    /// <summary>
    /// Set when an add or remove is confirmed, and when an id edit is confirmed, in that order.
    /// </summary>
    private bool _doReload   = false;
    private bool _doChangeID = false;

    //------------------------------------------------------//

    public override void Open()
    {
        base.Open();

        // The table is rebuilt only at play time, and only once the model controller is ready.
        if (Application.isPlaying)
        {
            if (MotionGUI.modelController.IsReady)
                LoadJointList(MotionGUI.modelController.MainModel);
        }

        _addedJoints.Clear();
        _removedJoints.Clear();
        _doReload = false;
        _doChangeID = false;
    }

    public override void Close()
    {
        base.Close();

        _addedJoints.Clear();
        _removedJoints.Clear();
        _doReload = false;
        _doChangeID = false;
    }

    //------------------------------------------------------//

    public void ApplyAndReload()
    {
        // The Data column is snapshotted before any reload, so the enable flags survive the table
        // being rebuilt. Each flag is cleared before its coroutine starts.
        List<Motion2.Joint> designJoints = new List<Motion2.Joint>(jointList.GetColumns<Motion2.Joint>((int)ControlY3.ColumnLabel.Data));

        if(_doChangeID)
        {
            _doChangeID = false;
            StartCoroutine(_ApplyChangingIDAsync(designJoints));
        }
        else if (_doReload)
        {
            _doReload = false;
            StartCoroutine(_ApplyAddRemoveEnablesAsync(designJoints));
        }
        else
        {
            // When nothing is staged, only the enable flags are applied, and this happens at once.
            _ApplyEnables(designJoints);
        }
    }
    
    /// <summary>
    /// 신규 추가/제거된 관절이 없다는 전제입니다. (This.doReload == false)
    /// </summary>
    private void _ApplyChangedJointID(List<Motion2.Joint> designJoints, Motion2 originData)
    {
        // Matches by index, so designJoints must be in the same order as originData.jointData.
        // The new ids are read from the rows' Id column, in the same row order as designJoints.
        List<int> designIds = new List<int>(jointList.GetColumns<int>((int)ControlY3.ColumnLabel.Id));
        // For example, rows showing ids 1, 7, 3 after the second was renumbered set
        // jointData[1].id2 to 7.
        for(int i = 0; i < designJoints.Count; i++)
        {
            originData.jointData[i].id2 = designIds[i];
        }
    }

    private IEnumerator _ApplyChangingIDAsync(List<Motion2.Joint> designJoints)
    {
        Motion2 data = MotionGUI.CollectMotionData();
        _ApplyChangedJointID(designJoints, data);
        // A frame is yielded between steps. The table is rebuilt only after LoadAsync finishes,
        // and the enables come from the snapshot taken before the reload.
        yield return null;

        yield return MotionGUI.LoadAsync(data);
        LoadJointList(MotionGUI.modelController.MainModel);
        yield return null;

        _ApplyEnables(designJoints);
    }

    private void _ApplyAddRemove(Motion2 originData)
    {
        // enables keeps the original joint order and serves as the position map for the removals
        // below.
        List<Motion2.Joint> enables = new List<Motion2.Joint>();
        foreach (Motion2.Joint joint in originData.jointData)
        {
            enables.Add(joint);
        }

        SortByID1(_addedJoints);
        SortByID1(_removedJoints);

        // Added joints are appended, removed ones are dropped by id2, and the list is then
        // re-sorted by id.
        foreach (Motion2.Joint addedJoint in _addedJoints)
        {
            originData.jointData.Add(addedJoint);
        }

        foreach (Motion2.Joint removedJoint in _removedJoints)
        {
            Motion2.Joint checkedJoint = Find(originData.jointData, removedJoint.id2);

            if (checkedJoint != null)
            {
                originData.jointData.Remove(checkedJoint);
            }
            else
            {
                Debug.LogWarning("REMOVE Fail : " + removedJoint);
            }
        }
        SortByID1(originData.jointData);

        // Removals go from the highest sorted id down, so earlier positions stay valid. With
        // original ids 1, 2, 3, 4 and removals 2 and 4, position 3 is removed first, then position
        // 1. The same position is passed to originData.RemoveAt, and a joint not found in the
        // original list is skipped.
        for (int i = _removedJoints.Count - 1; i >= 0; i--)
        {
            Motion2.Joint removedJoint = _removedJoints[i];

            int checkedId = enables.IndexOf(Find(enables, removedJoint.id2));
            if (checkedId < 0) continue;
            else
            {
                enables.RemoveAt(checkedId);
                originData.RemoveAt(checkedId);
            }
        }

        // Additions go in ascending id, each at its index in the final sorted jointData. With
        // original ids 1 and 4 and additions 2 and 3, AddAt receives 1 and then 2.
        foreach (Motion2.Joint addedJoint in _addedJoints)
        {
            int checkedId = originData.jointData.IndexOf(addedJoint);
            originData.AddAt(checkedId);
        }

        _addedJoints.Clear();
        _removedJoints.Clear();
    }

    private void _ApplyEnables(List<Motion2.Joint> designJoints)
    {
        // Sorting by id puts flag i in joint id order. After the flags are pushed out, the table's
        // Enable column is refreshed from the main model's own Enables.
        SortByID1(designJoints);

        bool[] enables;
        enables = new bool[designJoints.Count];
        for (int i = 0; i < designJoints.Count; i++)
        {
            enables[i] = designJoints[i].enable;
        }
        UpdateModel(enables);
        UpdateUITable(enables);
        UpdateUISelector();

        SingletonBase<MotionCompiler>.Instance.UpdateSkeletion(MotionGUI.CollectJointData());
        jointList.SetColumns<bool>((int)ControlY3.ColumnLabel.Enable, MotionGUI.modelController.MainModel.Enables);

        GUIMain.Log(GUIMain.LogType.Notice, "Succeed to apply the changed 3D robot.");
    }

    private IEnumerator _ApplyAddRemoveEnablesAsync(List<Motion2.Joint> designJoints)
    {
        Motion2 data = MotionGUI.CollectMotionData();
        _ApplyAddRemove(data);
        yield return null;

        yield return MotionGUI.LoadAsync(data);
        LoadJointList(MotionGUI.modelController.MainModel);
        yield return null;

        _ApplyEnables(designJoints);
    }

    public void UpdateUITable(bool[] jointEnables)
    {
        MotionGUI.poseWindow.jointList.ResetPickedItems();
        // Offset lists are touched only on computer platforms. Every list is indexed up to the
        // pose list's row count, so each needs at least that many rows and jointEnables needs at
        // least that many flags.
        if(PlatformPluginsManager.IsComputer)
        {
            MotionGUI.offsetWindow.initialJointList.ResetPickedItems();
            MotionGUI.offsetWindow.offsetJointList.ResetPickedItems();
        }
        MotionGUI.weightGroupWindow.jointList.ResetPickedItems();
        MotionGUI.controlParamWindow.complianceList.ResetPickedItems();
        for (int i = 0; i < MotionGUI.poseWindow.jointList.ItemCount; ++i)
        {
            MotionGUI.poseWindow.jointList.items[i].IsEnabled = jointEnables[i];
            if (PlatformPluginsManager.IsComputer)
            {
                MotionGUI.offsetWindow.initialJointList.items[i].IsEnabled = jointEnables[i];
                MotionGUI.offsetWindow.offsetJointList.items[i].IsEnabled = jointEnables[i];
            }
            MotionGUI.weightGroupWindow.jointList.items[i].IsEnabled = jointEnables[i];
            MotionGUI.controlParamWindow.complianceList.items[i].IsEnabled = jointEnables[i];
        }
    }

    public void UpdateModel(bool[] jointEnables)
    {
        MotionGUI.modelController.MainModel.SetEnables(jointEnables);
        // The initial and offset models are optional; the main model is required.
        if(MotionGUI.modelController.InitialModel != null)
            MotionGUI.modelController.InitialModel.SetEnables(jointEnables);

        if(MotionGUI.modelController.OffsetModel != null)
            MotionGUI.modelController.OffsetModel.SetEnables(jointEnables);
    }

    public void UpdateUISelector()
    {
        // Each selector takes its events from the rows of one joint list.
        MotionGUI.weightGroupWindow.jointSelector.CopyEvent(MotionGUI.poseWindow.jointList.items);
        MotionGUI.offsetWindow.initialJointSelector.CopyEvent(MotionGUI.offsetWindow.initialJointList.items);
        MotionGUI.offsetWindow.offsetJointSelector.CopyEvent(MotionGUI.offsetWindow.offsetJointList.items);
        MotionGUI.weightGroupWindow.jointWeightViewer.CopyEvent(MotionGUI.weightGroupWindow.jointList.items);
    }

    public void LoadJointList(Motion3DModel model)
    {
        jointList.Clear();
        for (int i = 0; i < model.Joints.Count; i++)
        {
            Motion2.Joint joint = model.Joints[i];

            DataListItem item = new DataListItem((int)ControlY3.ColumnLabel.EnumCount);

            item.attributes[(int)ControlY3.ColumnLabel.Id] = joint.id2;
            item.attributes[(int)ControlY3.ColumnLabel.Name] = joint.partName;
            item.attributes[(int)ControlY3.ColumnLabel.Enable] = joint.enable;
            item.attributes[(int)ControlY3.ColumnLabel.Data] = joint;

            jointList.AddItem();
            jointList.Bind(i, item);
        }
        jointList.UpdateItems(0);

        enableSelector.Initialize(jointList, model);

        // The handler is assigned rather than added, so reloading does not stack handlers. The
        // last picked joint sets the camera depth mode: one mode for removable ids, the other for
        // the rest.
        jointList.onPick = (UIItemBase item) =>
        {
            enableSelector.CopyEvent(jointList.items);

            if (jointList.PickedItem == null) return;

            jointList.AutoScroll();

            int id2 = jointList.PickedItems[jointList.PickedItems.Count-1].GetData<int>((int)ControlY3.ColumnLabel.Id);
            if(MotionGUI.modelController.MainModel.IsRemovableID(id2))
            {
                MotionGUI.root3D.Switch3DDepth(Root3D.CameraDepthMode.Orthographic_Perspective);
            }
            else
            {
                MotionGUI.root3D.Switch3DDepth(Root3D.CameraDepthMode.Perspective_Orthographic);
            }
        };
        jointList.Pick(0);

        /// addJointWindow clear
        UIPopupList motorType = addJointWindow.motorType;
        // The add dialog's motor choices come from the current controller's device list, and the
        // first is selected when any exist.
        MotionDeviceCategory current = MotionGUI.DesignDB.FindController(MotionGUI.ControllerName);

        motorType.items.Clear();

        foreach (MotionMotorDesign itr in current.deviceList)
        {
            motorType.items.Add(itr.uiName);
        }

        if (motorType.items.Count > 0)
            motorType.selection = motorType.items[0];
    }

    //------------------------------------------------------//

    public void AddJoint()
    {
        // Adds are refused while id edits are pending, because applying ids matches joints by row
        // position.
        if (_doChangeID)
        {
            GUIMain.Log(GUIMain.LogType.Error, "Please try again after applying the changed 3D robot.");
            return;
        }

        addJointWindow.onOK = () =>
        {
            _doReload = true;

            // Both ids take the chosen value, and the motor key is looked up from the selected
            // motor name.
            Motion2.Joint newJoint = new Motion2.Joint((int)addJointWindow.jointId.CtrlValue.Value, (int)addJointWindow.jointId.CtrlValue.Value, MotionGUI.DesignDB.FindMotorDesignKey(addJointWindow.motorType.selection), true, -1);
            
            Motion2.Joint removedJoint = Find(_removedJoints, newJoint.id2);
            // Re-adding an id whose removal is still staged cancels that removal instead of
            // staging an add.
            if (removedJoint != null)
            {
                _removedJoints.Remove(removedJoint);
            }
            else
            {
                _addedJoints.Add(newJoint);
            }

            // Add Uitable
            DataListItem item = new DataListItem((int)ControlY3.ColumnLabel.EnumCount);
            item.attributes[(int)ControlY3.ColumnLabel.Id]     = newJoint.id2;
            item.attributes[(int)ControlY3.ColumnLabel.Name]   = newJoint.partName;
            item.attributes[(int)ControlY3.ColumnLabel.Enable] = newJoint.enable;
            item.attributes[(int)ControlY3.ColumnLabel.Data]   = newJoint;

            jointList.AddItem();
            jointList.Bind(jointList.ItemCount - 1, item);
            jointList.PickLastItem();
            jointList.UpdateItems(0);
        };

        addJointWindow.jointId.CtrlValue.onChangeValue = (float value) =>
        {
            // An id that is out of range or taken is skipped in the direction the user moved. With
            // only 3 taken, stepping up from 2 to 3 lands on 4, and stepping down from 4 to 3
            // lands on 2.
            int newValue = (int)addJointWindow.jointId.CtrlValue.Value;
            int oldValue = (int)addJointWindow.jointId.CtrlValue.PrevValue;

            if(_IsCorrectID(newValue) == false || _IsExistID(newValue))
            {
                newValue = (newValue < oldValue) ? _NewPrevID(newValue): _NewNextID(newValue);
                addJointWindow.jointId.CtrlValue.Value = newValue;
            }
        };

        // If no id in range is free, the dialog stays closed.
        int newId = _NewID();
        if (newId < 0) return;

        addJointWindow.jointId.CtrlValue.Value = newId;
        // The motor popup must have at least one entry.
        addJointWindow.motorType.selection = addJointWindow.motorType.items[0];

        addJointWindow.Open();
    }

    public void RemoveJoint()
    {
        if (_doChangeID)
        {
            GUIMain.Log(GUIMain.LogType.Error, "Please try again after applying the changed 3D robot.");
            return;
        }

        if (jointList.PickedItem == null) return;

        int removedId = jointList.PickedItem.GetData<int>((int)ControlY3.ColumnLabel.Id);
        // Removal is allowed for ids the model reports as removable, or for joints staged as adds
        // in this session.
        if (!MotionGUI.modelController.MainModel.IsRemovableID(removedId) && _addedJoints.IndexOf(Find(_addedJoints, removedId)) < 0)
        {
            GUIMain.Log(GUIMain.LogType.Error, "Can not remove this joint.");
            return;
        }

        MotionGUI.confirmWindow.onOK = () =>
        {
            _doReload = true;

            // Removing a staged add only un-stages it. Otherwise a placeholder joint carrying just
            // the id is staged for removal.
            Motion2.Joint newJoint = Find(_addedJoints, removedId);
            if (newJoint != null)
            {
                _addedJoints.Remove(newJoint);
            }
            else
            {
                _removedJoints.Add(new Motion2.Joint(removedId, removedId, null, true, -1));
            }

            // The selector entry is removed first, while PickedItem still names the row being
            // deleted.
            enableSelector.RemoveAt(jointList.PickedItem.ItemIndex);
            jointList.Delete();
            jointList.PickLastItem();
        };

        MotionGUI.confirmWindow.textViewer.Text = "Remove this joint?";
        MotionGUI.confirmWindow.Open();
    }

    public void EditJoint()
    {
        // Id edits are refused while adds or removes are pending, because _ApplyChangedJointID
        // matches joints by position.
        if (_doReload)
        {
            GUIMain.Log(GUIMain.LogType.Error, "Please try again after applying the changed 3D robot.");
            return;
        }

        UIItemBase editedItem = jointList.PickedItem;
        if (editedItem == null) return;

        // The proposed new id is the lowest free one. A result of -1 means none is free, so the
        // dialog does not open.
        int newId = _NewID();
        if (newId < 0) return;

        editJointWindow.onOK = () =>
        {
            _doChangeID = true;

            Motion2.Joint alteredJoint = editedItem.GetData<Motion2.Joint>((int)ControlY3.ColumnLabel.Data);
            // The new id is kept on the row only; the joint object is left as it is until apply.
            int alteredId2 = (int)editJointWindow.newId.CtrlValue.Value;

            editedItem.SetData((int)ControlY3.ColumnLabel.Id, alteredId2);
            editedItem.SetData((int)ControlY3.ColumnLabel.Data, alteredJoint);
        };

        editJointWindow.newId.CtrlValue.onChangeValue = (float value) =>
        {
            int newValue = (int)editJointWindow.newId.CtrlValue.Value;
            int oldValue = (int)editJointWindow.newId.CtrlValue.PrevValue;
            if (_IsCorrectID(newValue) == false || _IsExistID(newValue))
            {
                newValue = (newValue < oldValue) ? _NewPrevID(newValue) : _NewNextID(newValue);
                editJointWindow.newId.CtrlValue.Value = newValue;
            }
        };

        editJointWindow.oldId.text = editedItem.GetData<int>((int)ControlY3.ColumnLabel.Id).ToString();
        editJointWindow.newId.CtrlValue.Value = newId;
        editJointWindow.Open();
    }

    //------------------------------------------------------//

    private static void SortByID1(List<Motion2.Joint> joints)
    {
        joints.Sort((Motion2.Joint j1, Motion2.Joint j2) =>
        {
            // Sorts by id, while Find and the table match on id2.
            return j1.id.CompareTo(j2.id);
        });
    }

    private static Motion2.Joint Find(List<Motion2.Joint> jointList, int id2)
    {
        // Returns the first joint whose id2 matches, or null.
        int index = jointList.FindIndex((Motion2.Joint j1) =>
        {
            return j1.id2 == id2;
        });
        return (index >= 0) ? jointList[index] : null;
    }

    /// <summary>
    /// The bounds come from IdChecker for the current controller and are read again on every
    /// access.
    /// </summary>
    private int _IdMin
    {
        get
        {
            return IdChecker.GetMin(MotionGUI.ControllerName);
        }
    }

    private int _IdMax
    {
        get
        {
            return IdChecker.GetMax(MotionGUI.ControllerName);
        }
    }

    private int _NewID()
    {
        // Scans upward from the minimum and returns -1 once it passes the maximum.
        int id = _IdMin;

        while (_IsExistID(id))
        {
            id++;
            if (id > _IdMax)
            {
                return -1;
            }
        }

        return id;
    }

    private int _NewNextID(int startId)
    {
        int id = startId;

        // Steps upward and wraps from max to min. With min 1, max 5 and ids 4 and 5 taken,
        // starting at 4 gives 5, then 6 wraps to 1, which is returned.
        while(_IsCorrectID(id) == false || _IsExistID(id))
        {
            id++;
            if (id == startId) return -1; // no infinite loop

            if(id > this._IdMax)  
                id = this._IdMin;
        }
        return id;
    }

    private int _NewPrevID(int startId)
    {
        int id = startId;

        // Works like _NewNextID but steps downward, wrapping from min to max.
        while(_IsCorrectID(id) == false || _IsExistID(id))
        {
            id--;
            if (id == startId) return -1; // no infinite loop

            if(id < this._IdMin)
                id = this._IdMax;
        }
        return id;
    }

    private bool _IsCorrectID(int id)
    {
        // Both bounds are inclusive.
        if (id < _IdMin)
        {
            return false;
        }

        if (id > _IdMax)
        {
            return false;
        }

        return true;
    }

    private bool _IsExistID(int checkedId)
    {
        // Reads the table's Id column, so staged adds and edited ids count as taken while removed
        // rows do not.
        foreach (UIItemBase item in jointList.items)
        {
            int id = item.GetData<int>((int)ControlY3.ColumnLabel.Id);
            if (id == checkedId)
            {
                return true;
            }
        }
        return false;
    }
}
