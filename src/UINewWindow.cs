/*
 * Drives the new-motion window, which builds the robot description for a new project in one of
 * three modes picked by newMotionModeTab. Tab 0 takes a 3D design from a category list and a model
 * list. Tab 1 takes a controller and a hand-built joint list. Tab 2 loads a skeleton XML file.
 * LoadDesignCategoryList and LoadControllerList fill the lists, and RegisterOnPick wires their
 * handlers so that each pick refills the dependent list. Select3DDesignData then reads the current
 * tab into a Motion2. Manual joint IDs are kept unique and inside the range IdChecker gives for
 * the picked controller.
 */
using UnityEngine;
using System;
using System.IO;
using System.Xml;
using System.Collections.Generic;
using DarkLauncher;

public class UINewWindow : MotionWindowBase
{
    public UICommonButton applyButton;
    public UICommonButton returnButton;
    public Window returnWindow;
    public UITabButtonGroup newMotionModeTab;
    public UICommonButton gettingConnectedRobotButton;

    //
    // 3D Design
    //
    public UITexturePoller previewTexture;
    public UIList3 designCategoryList;
    public UIList3 designModelList;
    public UIList3 controllerList;

    //
    // Joint
    //
    public UIList3 motorList;

    public UICommonButton addJointButton;
    public UICommonButton removeJointButton;
    public UIAddJointWindow addJointWindow;

    //
    // SKN Files
    //
    public UILabel sknPathLabel;
    public UIList3 sknJointList;
    public UITexturePoller sknPreviewTexture;

    /// <summary>
    /// Backing field for SknFileName. Empty means no skeleton file is chosen, and
    /// Select3DDesignData rejects that case in tab 2.
    /// </summary>
    private string _sknFileName = string.Empty;
    public string SknFileName
    {
        get { return _sknFileName; }
        set
        {
            _sknFileName = value;
            // Only the file name part is shown in the label, while the full path stays in the
            // field for loading. A null or empty value clears the label. Setting the property
            // writes to sknPathLabel, so that label must be assigned.
            sknPathLabel.text = string.IsNullOrEmpty(value) ? string.Empty : Path.GetFileName (_sknFileName);
        }
    }

    protected override void Start()
    {
        base.Start();

        // Switching to the manual tab (index 1) drops any joints left over, so each visit starts
        // with an empty motor list.
        newMotionModeTab.onTab = _tabIdx =>
        {
            if (_tabIdx == 1)
            {
                motorList.Clear();
            }
        };
        
        // Apply starts a new project. ChangeMode sets this same handler again for mode 0.
        applyButton.onClick = MotionGUI.OnClickNewProject;
    }

    public override void Open()
    {
        base.Open();
        // On Android the category may be preselected from the package name that the platform
        // plugin reports.
        if (PlatformPluginsManager.IsAndroid) PickCategoryByOtherApp ();
    }

    public override void Close()
    {
        base.Close();

        // The null checks let Close run even when the skeleton widgets are not wired. Otherwise
        // the chosen file, joint list and preview are cleared, so the next Open starts fresh.
        if (sknPathLabel != null)
        {
            SknFileName = string.Empty;
        }
        if (sknJointList != null)
        {
            sknJointList.Clear();
        }
        if (sknPreviewTexture != null)
        {
            sknPreviewTexture.SetTexture(null);
        }
    }
      
    public void PickCategoryByOtherApp()
    {
        // Nothing is picked while the category list is empty, which is why LoadDesignCategoryList
        // calls this again after filling the list.
        if (PlatformPluginsManager.IsAndroid && designCategoryList.ItemCount > 0)
        {
            string packageName = PlatformPluginsManager.Instance.UsePackageName ();

            if (string.IsNullOrEmpty(packageName) == false)
            {
                var designCategories = DesignDatabase.Instance.designCategoryList;
                var categoryName = string.Empty;

                // Only one package name maps to a category name. For any other package,
                // categoryName keeps its initial value.
                if (packageName == "com.norsalio.smart")
                {
                    categoryName = "NORSALIO Smart";
                }

                // The key is first confirmed in the design database, and then PickCategory looks
                // for the same key in the UI list. A category that is in the database but
                // disabled, and so absent from the list, ends up not picked.
                foreach (var design in designCategories)
                {
                    if (design.key == categoryName)
                    {
                        PickCategory (design.key);
                        break;
                    }
                }
            }                       
        }
    }

    /// <summary>
    /// Places the window and sets up its buttons for one of three layouts. The z value (-1, -200,
    /// -100) sets its depth, and x shifts it further left on desktop (-92) than on mobile (-55).
    /// Platforms not listed keep the current position, and other option values change nothing.
    /// </summary>
    public void ChangeMode(int option)
    {      
        switch (option)
        {
            case 0:
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                        CachedTransform.localPosition = new Vector3(0, base.transform.localPosition.y, -1);
                        break;
                    case RuntimePlatform.IPhonePlayer:
                    case RuntimePlatform.Android:
                        CachedTransform.localPosition = new Vector3(0, base.transform.localPosition.y, -1);
                        break;
                }

                // Mode 0 is the normal editing layout: joints can be added and removed, Return
                // does nothing, Apply creates a new project, and returnWindow is hidden.
                addJointButton.IsEnabled = true;
                removeJointButton.IsEnabled = true;

                returnButton.onClick = null;
                applyButton.onClick = MotionGUI.OnClickNewProject;

                returnWindow.Close();
                break;
            case 1:
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                        CachedTransform.localPosition = new Vector3(-92, base.transform.localPosition.y, -200);
                        break;
                    case RuntimePlatform.IPhonePlayer:
                    case RuntimePlatform.Android:
                        CachedTransform.localPosition = new Vector3(-55, base.transform.localPosition.y, -200);
                        break;
                }

                // Mode 1 locks joint editing. It also sends the main tab, the home menu tab and
                // this window's mode tab back to their first tab before it shows returnWindow.
                addJointButton.IsEnabled = false;
                removeJointButton.IsEnabled = false;

                MotionGUI.mainTabGroup.Tab(0);
                MotionGUI.homeWindow.homeMenuTab.Tab(0);
                MotionGUI.newWindow.newMotionModeTab.Tab(0);
                returnWindow.Open();
                break;
            case 2:
                switch (Application.platform)
                {
                    case RuntimePlatform.OSXEditor:
                    case RuntimePlatform.OSXPlayer:
                    case RuntimePlatform.WindowsPlayer:
                    case RuntimePlatform.WindowsEditor:
                        CachedTransform.localPosition = new Vector3(-92, base.transform.localPosition.y, -100);
                        break;
                    case RuntimePlatform.IPhonePlayer:
                    case RuntimePlatform.Android:
                        CachedTransform.localPosition = new Vector3(-55, base.transform.localPosition.y, -100);
                        break;
                }
                // Mode 2 only moves the window. Buttons and tabs keep whatever the previous mode
                // set.
                break;
        }
    }

    /// <summary>
    /// Fills data from the active mode tab and returns true, or logs an error and returns false.
    /// Version 200 marks design or manual data and 210 marks skeleton data. Only the manual tab
    /// writes jointData, so the other tabs leave whatever jointData already holds.
    /// </summary>
    public bool Select3DDesignData(Motion2 data)
    {
        int tabIdx = newMotionModeTab.GetCurrentTabIndex();

        switch (tabIdx)
        {
            case 0:
                UIItemBase designCategory = designCategoryList.PickedItem;
                UIItemBase designItem = designModelList.PickedItem;
                if (designCategory == null || designItem == null)
                {
                    GUIMainBase.Log(GUIMainBase.LogType.Error, "Please try again after selecting the 3D robot.");
                    return false;
                }
                else
                {
                    // Attribute slots follow how the lists were bound: model items hold the
                    // MotionRobotDesign at slot 1, and category items hold the
                    // MotionDesignCategory at slot 2, which supplies the controller key.
                    MotionRobotDesign designData = designItem.GetData<MotionRobotDesign>(1);
                    data.version = 200;
                    data.SknData = null;
                    data.designKey = designData.key;
                    data.controllerKey = designCategory.GetData<MotionDesignCategory>(2).controllerKey;
                }
                break;
            case 1:
                UIItemBase controller = controllerList.PickedItem;
                if (controller == null)
                {
                    GUIMainBase.Log(GUIMainBase.LogType.Error, "Please try again after selecting the controller.");
                    return false;
                }
                // Joints are built in motor list order, which AddJoint keeps sorted by ID.
                List<UIItemBase> ManualData = motorList.items;
                if (ManualData.Count == 0 )
                {
                    GUIMainBase.Log(GUIMainBase.LogType.Error, "Please try again after inserting the joint.");
                    return false;
                }
                else
                {
                    List<Motion2.Joint> joints = new List<Motion2.Joint>();
                    foreach (UIItemBase motor in ManualData)
                    {
                        int id = motor.GetData<int>(0);
                        string motorType = motor.GetData<string>(1);
                        // Each manual joint passes its ID for both ID arguments. The motor type's
                        // UI name is mapped to a design key through FindMotorDesignKey.
                        joints.Add(new Motion2.Joint(id, id, MotionGUI.DesignDB.FindMotorDesignKey(motorType), true, -1));
                    }
                    data.version = 200;
                    data.SknData = null;
                    data.designKey = string.Empty;
                    // Controller items hold their key string at slot 0.
                    data.controllerKey = controller.GetData<string>(0);
                    data.jointData = joints;
                }
                break;
            case 2:
                if (string.IsNullOrEmpty(SknFileName))
                {
                    GUIMainBase.Log(GUIMainBase.LogType.Error, "Please try again after selecting the skeleton file.");
                    return false;
                }
                // A file that does not read as a skeleton, or lacks its controller, is an error too.
                else try
                {
                    XmlDocument xmlDoc = new XmlDocument();
                    // With no resolver, the loader does not fetch external DTDs or entities that
                    // the file refers to.
                    xmlDoc.XmlResolver = null;
                    xmlDoc.Load(SknFileName);
                    data.version = 210;
                    // A file without a /DesignRoot element makes SknData null, and the next line
                    // then throws. By that point version and designKey are already written, so the
                    // catch returns false with data partly changed.
                    data.SknData = (XmlElement)xmlDoc.SelectSingleNode("/DesignRoot");
                    data.designKey = string.Empty;
                    data.controllerKey = data.SknData.Attributes["controller"].Value;
                }
                catch (Exception)
                {
                    GUIMainBase.Log(GUIMainBase.LogType.Error, "Failed to load file.");
                    return false;
                }
                break;
            default:
                Debug.LogError("");
                return false;
        }
        return true;
    }

    /// <summary>
    /// Sorts motor items by the joint ID at slot 0 and then renumbers ItemID to match the new
    /// positions, so each ItemID equals its index. Example: IDs 5, 1, 3 become 1, 3, 5 with ItemIDs
    /// 0, 1, 2. This does not redraw the list, so callers follow it with UpdateItems.
    /// </summary>
    public void ReorderMotorListByID()
    {
        motorList.items.Sort((item1, item2) =>
        {
            int id1 = item1.GetData<int>(0);
            int id2 = item2.GetData<int>(0);
            return id1.CompareTo(id2);
        });
        for (int i = 0; i < motorList.ItemCount; i++)
        {
            motorList.items[i].ItemID = i;
        }
    }

    /// <summary>
    /// Disabled categories are skipped, and index counts only bound items, so positions stay
    /// contiguous. Example: with A, disabled B and C, A binds at 0 and C at 1. Each item holds two
    /// textures and then the category at slot 2, the slot that PickCategory and Select3DDesignData
    /// read.
    /// </summary>
    public void LoadDesignCategoryList(List<MotionDesignCategory> designCategoryDataList)
    {
        designCategoryList.Clear();

        int index = 0;
        for (int i = 0; i < designCategoryDataList.Count; i++)
        {
			if (designCategoryDataList[i].disable)
				continue;
					
            DataListItem item = new DataListItem(3);
            item.attributes[0] = designCategoryDataList[i].texture;
            item.attributes[1] = designCategoryDataList[i].texture2;
            item.attributes[2] = designCategoryDataList[i];

            designCategoryList.AddItem();
            designCategoryList.Bind(index, item);
            index++;
        }
        designCategoryList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);

        // The package-based pick runs only now that the list has items, since
        // PickCategoryByOtherApp does nothing on an empty list.
        if (PlatformPluginsManager.IsAndroid) PickCategoryByOtherApp ();

        designCategoryList.Pick (0, SelectedState.Selected1);
    }

    /// <summary>
    /// Follows the same pattern as the category list: disabled device categories are skipped and
    /// index counts only bound items. Slot 0 holds the key used by PickController and
    /// Select3DDesignData. Slot 1 holds the MotionDeviceCategory used for ID limits and motor
    /// types.
    /// </summary>
    public void LoadControllerList(List<MotionDeviceCategory> deviceCategoryList)
    {
        controllerList.Clear();

        int index = 0;
        for (int i = 0; i < deviceCategoryList.Count; i++)
        {
			if (deviceCategoryList[i].disable)
				continue;  
					
            DataListItem item = new DataListItem(2);
            item.attributes[0] = deviceCategoryList[i].key;
            item.attributes[1] = deviceCategoryList[i];

            controllerList.AddItem();
            controllerList.Bind(index, item);
            index++;
        }
        controllerList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);

        controllerList.Pick(0, SelectedState.Selected1);
    }

    /// <summary>
    /// Handlers are added with +=, so this must run only once, after the lists exist; each extra
    /// call adds another copy of every handler.
    /// </summary>
    public void RegisterOnPick()
    {
        designCategoryList.onPick += (item) =>
        {
            // Only the first picked category is used. It is matched by key back to its database
            // entry so that its full design list is available.
            if (designCategoryList.PickedItems.Count > 0)
            {
                designModelList.Clear();

                // get selected category
                MotionDesignCategory category = MotionGUI.DesignDB.designCategoryList.Find(dd =>
                    designCategoryList.PickedItems[0].GetData<MotionDesignCategory>(2).key == dd.key
                );

                // model list by category
                for (int i = 0; i < category.designList.Count; i++)
                {
                    // Model items hold the design key at slot 0 for the preview image and the
                    // design at slot 1 for Select3DDesignData. They bind at index i directly,
                    // since no designs are skipped.
                    DataListItem dlItem = new DataListItem (2);
                    dlItem.attributes[0] = category.designList[i].key;
                    dlItem.attributes[1] = category.designList[i];
                    
                    designModelList.AddItem();
                    designModelList.Bind (i, dlItem);
                }
                designModelList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);

                designModelList.Pick(0, SelectedState.Selected1, false);
            }
        };

        designModelList.onPick += (item) =>
        {
            if (designModelList.PickedItems.Count > 0)
            {
                string key = designModelList.PickedItems[0].GetData<string>(0);
                // The preview image is looked up by the picked model's key.
                previewTexture.SetTexture(DGNDataHelper.Instance.GetImage(key));
            }
        };

        designModelList.onDoublePick += item =>
        {
            // A double-click on a model acts like Apply. It invokes whatever applyButton.onClick
            // holds at that moment, which Start and ChangeMode set.
            applyButton.onClick();
        };

		controllerList.onPick += item =>
		{
            if (controllerList.PickedItems.Count == 0) 
                return;
            
            // Delete already existing motor list
            motorList.Clear();

            // Register each device of the picked controller as a motor type
            UIPopupList addJointDeviceTypes = addJointWindow.motorType;
            // Slot 1 of the controller item holds its MotionDeviceCategory. The motor type popup
            // is rebuilt from its devices' UI names and the first one is selected, which AddJoint
            // relies on when it reads items[0].
            MotionDeviceCategory device = controllerList.PickedItems[0].GetData<MotionDeviceCategory>(1);                  

            addJointDeviceTypes.items.Clear();                
            foreach (var motor in device.deviceList) 
                addJointDeviceTypes.items.Add (motor.uiName);
                
            if (addJointDeviceTypes.items.Count > 0)
                addJointDeviceTypes.selection = addJointDeviceTypes.items [0];
        };
    }

    /// <summary>
    /// Picks the first category whose key matches exactly. An unknown name leaves the current pick
    /// unchanged.
    /// </summary>
    public void PickCategory(string categoryName)
    {
        foreach (UIItemBase category in designCategoryList.items)
        {
            if (category.GetData<MotionDesignCategory>(2).key == categoryName)
            {
                designCategoryList.Pick(category, SelectedState.Selected1);
                break;
            }
        }
    }

    /// <summary>
    /// Matching ignores case. An exact key match wins; otherwise the first controller whose key is
    /// a prefix of the name is taken. Example: the name "abc-2" with keys "abc-1" and "abc" picks
    /// "abc" on the second pass. If neither pass matches, the name is logged and nothing is picked.
    /// </summary>
    public void PickController(string controllerName)
    {
        // 완벽하게 동일
        controllerName = controllerName.ToLower();
        foreach (UIItemBase item in controllerList.items)
        {
            if (controllerName.Equals(item.GetData<string>(0).ToLower()))
            {
                controllerList.Pick(item, SelectedState.Selected1);
                return;
            }
        }

        foreach (UIItemBase item in controllerList.items)
        {
            if (controllerName.StartsWith(item.GetData<string>(0).ToLower()))
            {
                controllerList.Pick(item, SelectedState.Selected1);
                return;
            }
        }
        Debug.LogError("" + controllerName);
    }

    /// <summary>
    /// Rewires the add-joint dialog on every call, replacing earlier handlers with =, and then
    /// preloads the first free ID. If every ID in the controller's range is taken, _NewID returns
    /// -1 and the dialog stays closed.
    /// </summary>
    public void AddJoint()
    {
        addJointWindow.onOK = () =>
        {
            DataListItem item = new DataListItem(2);
            // The dialog's ID and motor type name become slots 0 and 1 of the new item, the same
            // slots that Select3DDesignData and _IsExistID read.
            item.attributes[0] = (int)addJointWindow.jointId.CtrlValue.Value;
            item.attributes[1] = addJointWindow.motorType.selection;

            motorList.AddItem();
            motorList.Bind(motorList.ItemCount - 1, item);
            motorList.PickLastItem(SelectedState.Selected1);
            // Sorting after binding keeps the list ordered by ID, and UpdateItems then redraws it.
            ReorderMotorListByID();
            motorList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
        };
        addJointWindow.jointId.CtrlValue.onChangeValue = (value) =>
        {
            // 현재 추가하려는 Id
            int newId = (int)(addJointWindow.jointId.CtrlValue.Value);

            // 이전 입력 값 by ArrowKey
            int prevId = (int)(addJointWindow.jointId.CtrlValue.PrevValue);
            // When the typed or stepped ID is out of range or already used, it moves on in the
            // direction it changed. Example: with IDs 1 to 10 allowed and 4 used, stepping from 3
            // to 4 gives 5, and stepping from 5 to 4 gives 3.
            if (_IsCorrectID(newId) == false || _IsExistID(newId) == true)
            {
                if (newId < prevId) // (-) Arrow Key
                    newId = _NewPrevID(newId);
                else // (+) Arrow Key
                    newId = _NewNextID(newId);
                addJointWindow.jointId.CtrlValue.Value = newId;
            }
        };

        int newId = _NewID();
        if (newId < 0)
        {
            return;
        }
        addJointWindow.jointId.CtrlValue.Value = newId;
        // Needs the motor type popup to have at least one entry, which the controller pick handler
        // fills.
        addJointWindow.motorType.selection = addJointWindow.motorType.items[0];
        addJointWindow.Open();
    }

    /// <summary>
    /// Deletion happens only after the user confirms, and the last item left is then picked.
    /// </summary>
    public void RemoveJoint()
    {
        MotionGUI.confirmWindow.onOK = () =>
        {
            motorList.Delete();
            motorList.PickLastItem(SelectedState.Selected1);
        };
        MotionGUI.confirmWindow.textViewer.Text = "Remove this joint?";
        MotionGUI.confirmWindow.Open();
    }

    /// <summary>
    /// Limits come from IdChecker, keyed by the picked controller's device category key, or by
    /// "Default" when nothing is picked. They are read on every call, so they follow a controller
    /// change at once.
    /// </summary>
    private int _IdMin
    {
        get
        {
            if (controllerList.PickedItem == null)
            {
                return IdChecker.GetMin("Default");
            }
            else
            {
                return IdChecker.GetMin(controllerList.PickedItem.GetData<MotionDeviceCategory>(1).key);
            }
        }
    }

    private int _IdMax
    {
        get
        {
            if (controllerList.PickedItem == null)
            {
                return IdChecker.GetMax("Default");
            }
            else
            {
                return IdChecker.GetMax(controllerList.PickedItem.GetData<MotionDeviceCategory>(1).key);
            }
        }
    }

    /// <summary>
    /// Scans upward from the minimum and returns the first unused ID, or -1 once it passes the
    /// maximum. Example: with min 1, max 3 and IDs 1 to 3 used, it tries 1, 2, 3, reaches 4 and
    /// returns -1.
    /// </summary>
    private int _NewID()
    {
        int startId, nextId;
        startId = _IdMin;
        nextId = startId;

        while (_IsExistID(nextId))
        {
            nextId++;
            if (nextId > _IdMax)
                return -1;
        }
        return nextId;
    }

    /// <summary>
    /// Steps upward from startId until it finds an ID that is in range and unused, wrapping from
    /// above the maximum to the minimum. It returns -1 if it comes back to startId. Example: min 1,
    /// max 4, IDs 3 and 4 used, start 3 goes to 4, then 5, which wraps to 1, and 1 is returned.
    /// </summary>
    private int _NewNextID(int startId)
    {
        int nextId, testId;
        testId = startId;

        while (!_IsCorrectID(testId) || _IsExistID(testId))
        {
            testId++;
            if (testId == startId)
            {
                return -1;
            }
            if (testId > _IdMax)
            {
                testId = _IdMin;
            }
        }
        nextId = testId;
        return nextId;
    }

    /// <summary>
    /// Mirror of _NewNextID: it steps downward and wraps from below the minimum to the maximum.
    /// </summary>
    private int _NewPrevID(int startId)
    {
        int prevId, testId;
        testId = startId;

        while (!_IsCorrectID(testId) || _IsExistID(testId))
        {
            testId--;
            if (testId == startId)
            {
                return -1;
            }
            if (testId < _IdMin)
            {
                testId = _IdMax;
            }
        }
        prevId = testId;
        return prevId;
    }

    /// <summary>
    /// True when id lies in the inclusive range from _IdMin to _IdMax.
    /// </summary>
    private bool _IsCorrectID(int id)
    {
        return !(id < _IdMin || id > _IdMax);
    }
    /// <summary>
    /// Linear scan of slot 0 of every motor item. The ID search loops call it once for each
    /// candidate.
    /// </summary>
    private bool _IsExistID(int checkedId)
    {
        foreach (UIItemBase item in motorList.items)
        {
            int itemId = item.GetData<int> (0);
            if (itemId == checkedId)
                return true;
        }
        return false;
    }
}
