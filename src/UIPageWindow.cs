/*
 * Manages the page list and the keyframe timeline: picking a page loads its steps into the
 * timeline, and timeline drops or item updates write the steps back into the picked page and
 * precompile it. Page list items carry the name in attribute 0 and the Motion2.Page in attribute
 * 1, while each timeline item carries one Motion2.Step whose frame is the item ID. Moving the
 * cursor sets the pose window to the key at that frame or to a pose interpolated from neighbouring
 * keys. The Register methods wire these events, and _prevPageData marks the page whose undo
 * history the timeline holds.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIPageWindow : MotionWindowBase
{
    public Window pageEditWindow;
    public UIValueInputWindow valueEditWindow;

    [SerializeField]
    private UICommonButton _editFrameButton, _editTimeButton;
    public UIToggleButton customSortButton;

    public UIList3 pageList3;

    [SerializeField]
    private UILabel _selectedPageLabel;

    [SerializeField]
    private UITimeline _timeline;
    [SerializeField]
    private UIToggleButton _insertKeyButton;
    [SerializeField]
    private UICommonButton _removeKeyButton;

    /// <summary>
    /// Set by UpdateEditedPage; the pick handler compares it by reference, so picking the same page
    /// again keeps its undo history.
    /// </summary>
    private Motion2.Page _prevPageData;

    // Properties
    public float SecondPerFrame
    {
        get
        {
            return UITimeline.secondPerFrame;
        }
    }

    // Methods
    public void Clear()
    {
        // Clearing _prevPageData too means ReturnToEditedPage does nothing and the next picked
        // page counts as a new one.
        pageList3.Clear(); _timeline.Clear(); _SetPageLabel(string.Empty); _prevPageData = null;
    }
    public void LoadPageList(List<Motion2.Page> pageList)
    {
        GUIMain.LoadPageList(pageList3, pageList);
    }
    public void NewPage(string newName)
    {
        // Attribute 0 holds the display name and attribute 1 the page, which is built from the
        // main model's joints.
        DataListItem data = new DataListItem(2);
        Motion2.Page page = new Motion2.Page(newName, MotionGUI.modelController.MainModel.Joints);

        data.attributes[0] = newName;
        data.attributes[1] = page;

        GUIMain.AddPage(pageList3, data);
    }
    public void RenamePage(string newName, DataListItem data, int idx)
    {
        // The name is kept in both the list item and the page, so both change before the row is
        // refreshed.
        data.attributes[0] = newName;
        (data.attributes[1] as Motion2.Page).name = newName;

        GUIMain.UpdatePage(pageList3, data, idx);

        _SetPageLabel(newName);
    }
    public void DeletePage(int idx)
    {
        GUIMain.RemovePage(pageList3, idx);

        // The label is cleared only when the last page is gone.
        if (pageList3.ItemCount == 0)
        {
            _SetPageLabel(string.Empty);
        }
    }
    public void DuplicatePage(string newName, DataListItem data, int idx)
    {
        DataListItem newPageData = new DataListItem(2);
        // The copy is built from the source page in attribute 1 and inserted at idx, not appended.
        Motion2.Page page = new Motion2.Page(newName, data.attributes[1] as Motion2.Page);

        newPageData.attributes[0] = newName;
        newPageData.attributes[1] = page;

        GUIMain.InsertPage(pageList3, newPageData, idx);
    }
    public void ReturnToEditedPage()
    {
        // Does nothing until UpdateEditedPage has recorded a page, which is then found again by
        // its name.
        if(_prevPageData != null)
        {
            UIItemBase item = MotionGUI.FindPage(_prevPageData.name);
            pageList3.Pick(item, SelectedState.Selected1);
        }
    }

    public void RegisterOnPickPage()
    {
        pageList3.onPick += (item =>
        {
            if(pageList3.PickedItems.Count == 0)
            {
                return;
            }

            Motion2.Page pickedPage = pageList3.PickedItem.GetData<Motion2.Page>(1);

            // With the timeline hidden the steps are only loaded; undo history and _prevPageData
            // stay as they are. With it shown, a different page gets a fresh undo history starting
            // from its loaded steps, and picking the same page again changes nothing.
            if (!_timeline.gameObject.activeInHierarchy)
            {
                _SetPageLabel(pickedPage.name);
                LoadStepList(pickedPage.stepList);
                _timeline.ResetCursor();
            }
            else if (pickedPage != _prevPageData)
            {
                _SetPageLabel(pickedPage.name);
                _timeline.ClearUndoBuffer();
                LoadStepList(pickedPage.stepList);
                _timeline.PushUndoBuffer();
                _timeline.ResetCursor();
                UpdateEditedPage();
            }
        });
        pageList3.onDoublePick += (item =>
        {
            pageEditWindow.Close();
        });
    }

    public void LoadStepList(List<Motion2.Step> stepList)
    {
        // Each step becomes a one-attribute item; its item ID is later read back as the step's
        // frame.
        List<DataListItem> timelineItems = new List<DataListItem>();
        foreach (Motion2.Step step in stepList)
        {
            DataListItem data = new DataListItem(1);
            data.attributes[0] = step;
            timelineItems.Add(data);
        }

        _timeline.Load(timelineItems);
    }
    public void InsertStep()
    {
        int cursor = _timeline.CursorFrame;
        // A key may sit at MaxFrame itself but not past it.
        if (cursor > _timeline.MaxFrame)
        {
            GUIMainBase.Log(GUIMainBase.LogType.Error, "Timeline length has been exceeded.");
            return;
        }

        Motion2.Step step;

        #region 스텝을 생성한다.
        step = new Motion2.Step();
        #endregion

        DataListItem data;
        UIItemBase item;

        #region 스텝을 입력한다.
        // The key takes the cursor frame and the pose window's angles, copied into a new list by
        // GetPose.
        step = new Motion2.Step {
            frame = cursor,
            pose = MotionGUI.poseWindow.GetPose()
        };
        #endregion

        data = new DataListItem(1);
        data.attributes[0] = step;

        item = _timeline.Insert(cursor, data);

        // The cursor is set back to the insert frame and the new key picked, so the buttons and
        // the frame and time edits, which read the picked key, act on it.
        _timeline.CursorFrame = cursor;
        _timeline.Pick(item, SelectedState.Selected1);
    }
    public void RemoveStep()
    {
        _timeline.RemovePickedItems();
    }
    public void ForceEnableInsertKeyButton()
    {
        _insertKeyButton.IsEnabled = true;
    }
    public void UpdateInsertButton()
    {
        if (MotionGUI.player.IsPressedPlayButton)
            return;

        // Item IDs are frames, so this finds a key exactly at the cursor; such a frame cannot take
        // another key, so the button shows checked and disabled.
        UITimelineItem item = _timeline.FindItemByID(_timeline.CursorFrame) as UITimelineItem;
        if(item != null)
        {
            _insertKeyButton.IsChecked = true;
            _insertKeyButton.IsEnabled = false;
        }
        else
        {
            _insertKeyButton.IsChecked = false;
            _insertKeyButton.IsEnabled = true;
        }

        // Remove is possible only while at least one key is picked.
        _removeKeyButton.IsEnabled = _timeline.PickedItems.Count > 0;
    }
    public void UpdateEditedPage()
    {
        // With no page picked the previous target stays, but the undo history is still reset to
        // one entry holding the current timeline.
        UIItemBase item = pageList3.PickedItem;
        if (item != null)
        {
            _prevPageData = item.GetData<Motion2.Page>(1);
        }
        _timeline.ClearUndoBuffer();
        _timeline.PushUndoBuffer();
    }

    public void RegisterOnOpenPageEditor()
    {
        onOpen += () =>
        {
            // The joint selector opens in both cases; the weight viewer also opens when a weight
            // group is picked.
            if (MotionGUI.weightGroupWindow.IsNotPickedGroup)
            {
                MotionGUI.weightGroupWindow.jointSelector.Open();
            }
            else
            {
                MotionGUI.weightGroupWindow.jointSelector.Open();
                MotionGUI.weightGroupWindow.jointWeightViewer.Open();
            }
        };
    }
    public void RegisterOnUpdatePageData()
    {
        _timeline.RegisterArrowEvent();

        // Both dragging keys and item updates rewrite the picked page's steps from the timeline.
        _timeline.onDrop += _UpdateCurrentPageData;
        _timeline.onUpdateItems += _UpdateCurrentPageData;
    }
    public void RegisterOnChangeTimelineCursor()
    {
        foreach(UITimelineBackground timelineBackground in _timeline.timelineBackgrounds)
        {
            // Double-clicking the timeline background inserts a key the same way as the insert
            // button.
            timelineBackground.onDoubleClick += () =>
            {
                MotionGUI.OnClickInsertStep();
            };
        }

        _timeline.onChangeCursor += (frame, time) =>
        {
            // Cursor moves during a drag leave the pose alone.
            if (_timeline.IsGrabbing)
                return;

            Motion2.Pose pose;

            UIItemBase item = _timeline.FindItemByID(frame) as UIItemBase;
            if (item != null)
            {
                Motion2.Step step = item.GetData<Motion2.Step>(0);
                pose = step.pose;
            }
            else
            {
                UIItemBase[] neighborhood = _timeline.FindNeighborhoodByID(frame);

                // With no keys at all the pose window keeps its own pose.
                if(neighborhood[0] == null && neighborhood[1] == null)
                {
                    pose = MotionGUI.poseWindow.GetPose();
                }
                else
                {
                    if(neighborhood[0] == null && neighborhood[1] != null)
                    {
                        // Before the first key: unless the pose is being synchronized, the current
                        // pose is blended toward the next key as if it were a key at the frame a
                        // new Step starts with; while synchronizing, the next key's pose is used
                        // as is.
                        if (!MotionGUI.player.IsSynchronizingPose)
                        {
                            Motion2.Step dest_prevStep = new Motion2.Step { pose = MotionGUI.poseWindow.GetPose() };
                            Motion2.Step dest_nextStep = neighborhood[1].GetData<Motion2.Step>(0);

                            float rate = (float)(frame - dest_prevStep.frame) / (dest_nextStep.frame - dest_prevStep.frame);

                            pose = MotionGUI.poseWindow.GetPose();

                            int count = pose.angleList.Count;
                            for (int i = 0; i < count; i++)
                            {
                                float prevAngle = dest_prevStep.pose.angleList[i];
                                float nextAngle = dest_nextStep.pose.angleList[i];
                                float interpolAngle = prevAngle + rate * (nextAngle - prevAngle);

                                pose.angleList[i] = interpolAngle;
                            }
                        }
                        else
                        {
                            Motion2.Step nextStep = neighborhood[1].GetData<Motion2.Step>(0);
                            pose = nextStep.pose;
                        }
                    }
                    else if(neighborhood[0] != null && neighborhood[1] == null)
                    {
                        // After the last key, that key's pose is held.
                        Motion2.Step prevStep = neighborhood[0].GetData<Motion2.Step>(0);
                        pose = prevStep.pose;
                    }
                    else
                    {
                        Motion2.Step prevStep = neighborhood[0].GetData<Motion2.Step>(0);
                        Motion2.Step nextStep = neighborhood[1].GetData<Motion2.Step>(0);

                        // Between two keys each angle is linear in the frame. Example: keys at
                        // frames 10 and 30 with angles 20 and 60, cursor at 15: rate = 5 / 20 =
                        // 0.25, angle = 20 + 0.25 * 40 = 30. The loop runs over the pose window's
                        // angle count, so both keys need at least that many angles.
                        float rate = (float)(frame - prevStep.frame) / (nextStep.frame - prevStep.frame);

                        pose = MotionGUI.poseWindow.GetPose();

                        int count = pose.angleList.Count;
                        for (int i = 0; i < count; i++)
                        {
                            float prevAngle = prevStep.pose.angleList[i];
                            float nextAngle = nextStep.pose.angleList[i];
                            float interpolAngle = prevAngle + rate * (nextAngle - prevAngle);

                            pose.angleList[i] = interpolAngle;
                        }
                    }
                }
            }

            MotionGUI.poseWindow.SetPose(pose);
        };

        _insertKeyButton.onClick += MotionGUI.OnClickInsertStep;
        _removeKeyButton.onClick += MotionGUI.OnClickRemoveStep;

        _editFrameButton.onClick += MotionGUI.OnClickEditFrame;
        _editTimeButton.onClick += MotionGUI.OnClickEditTime;

        // One of several onChangeCursor handlers; this one refreshes the insert and remove
        // buttons, as drops, item updates and picks also do.
        _timeline.onChangeCursor += (frame, time) =>
        {
            UpdateInsertButton();
        };
        _timeline.onDrop += UpdateInsertButton;
        _timeline.onUpdateItems += UpdateInsertButton;
        _timeline.onPick += (UIItemBase item) =>
        {
            UpdateInsertButton();
        };

        // After a joint angle edit, a key under the cursor leaves the insert button checked but
        // enabled, unlike UpdateInsertButton, so it can be clicked again.
        MotionGUI.poseWindow.jointList.onUpdateItems += () =>
        {
            if (MotionGUI.player.IsPressedPlayButton)
                return;

            UITimelineItem item = _timeline.FindItemByID(_timeline.CursorFrame) as UITimelineItem;
            if (item != null)
            {
                _insertKeyButton.IsChecked = true;
                _insertKeyButton.IsEnabled = true;
            }

            _removeKeyButton.IsEnabled = _timeline.PickedItems.Count > 0;
        };
        _timeline.onChangeCursor += (frame, time) =>
        {
            if (MotionGUI.poseWindow.angleAssignmentWindow.angleSlider != null)
                MotionGUI.poseWindow.angleAssignmentWindow.RefreshValue();
        };
    }
    private void _UpdateCurrentPageData()
    {
        if(pageList3.PickedItem == null)
        {
            return;
        }

        // Dragged keys still hold their old frame, so each picked step takes its item ID before
        // the steps are collected.
        foreach (UITimelineItem item in _timeline.PickedItems)
        {
            Motion2.Step step = item.GetData<Motion2.Step>(0);
            step.frame = item.ItemID;

            item.SetData(0, step);
        }

        Motion2.Page page = pageList3.PickedItem.GetData<Motion2.Page>(1);

        // Read before rebuilding, so a change from exitable to not exitable can be detected.
        bool beforeExitableState = page.IsExitable;

        // Steps are rebuilt in the order of _timeline.items, and the precompiled size is stored on
        // the page parameters.
        page.stepList.Clear();
        foreach (UIItemBase item in _timeline.items)
        {
            page.stepList.Add(item.GetData<Motion2.Step>(0));
        }
        page.parameter.compileSize = MotionCompiler.Instance.PreCompile(page);

        if (!page.IsExitable && beforeExitableState)
        {
            // Any open confirmation is closed and its handlers dropped before reuse; OK then has
            // no handler and keeps the edit, while Cancel undoes it through the timeline.
            if(MotionGUI.confirmWindow.IsOpened)
            {
                MotionGUI.confirmWindow.Close();
            }

            MotionGUI.confirmWindow.textViewer.Text = "This motion unit is no longer able to be used as the exit motion. Do you want to continue?";
            MotionGUI.confirmWindow.onOK = null;
            MotionGUI.confirmWindow.onCancel = null;

            MotionGUI.confirmWindow.onCancel += _timeline.OnUndo;
            MotionGUI.confirmWindow.Open();
        }
    }
    private void _SetPageLabel(string pageName)
    {
        _selectedPageLabel.text = pageName;
    }

    public void EditFrameNumber()
    {
        // Needs a picked key; with none, an error is logged.
        UITimelineItem item = _timeline.PickedItem as UITimelineItem;
        if (item == null)
        {
            GUIMainBase.Log(GUIMainBase.LogType.Error, "Please try again after selecting the keyframe.");
            return;
        }

        // The input starts at the key's frame and, on submit, moves the key to the entered frame;
        // the window goes to the button's x and y and keeps its own z.
        valueEditWindow.Initialize(item.ItemID);
        valueEditWindow.numericInput.onSubmit = (input) =>
        {
            valueEditWindow.defaultValue = 0;
            _timeline.MoveKey(item, valueEditWindow.Value);
        };
        valueEditWindow.transform.position = new Vector3(_editFrameButton.transform.position.x, _editFrameButton.transform.position.y, valueEditWindow.transform.position.z);
        valueEditWindow.Open();
    }
    public void EditTimeNumber()
    {
        UITimelineItem item = _timeline.PickedItem as UITimelineItem;
        if (item == null)
        {
            GUIMainBase.Log(GUIMainBase.LogType.Error, "Please try again after selecting the keyframe.");
            return;
        }

        // The starting value is milliseconds derived from the key's x position, and the submitted
        // milliseconds are converted back to a frame before the move.
        valueEditWindow.Initialize(_timeline.GetMillisecondsByPixels(item.transform.localPosition.x));
        valueEditWindow.numericInput.onSubmit = (input) =>
        {
            valueEditWindow.defaultValue = 0;
            _timeline.MoveKey(item, _timeline.GetFrameByMilliseconds(valueEditWindow.Value));
        };
        valueEditWindow.transform.position = new Vector3(_editTimeButton.transform.position.x, _editTimeButton.transform.position.y, valueEditWindow.transform.position.z);
        valueEditWindow.Open();
    }
}
