/*
 * Runs the motion editor's main screen: one scene object, reached lazily through Main, wires the
 * home, design, flow, page, pose, weight-group, parameter, bucket and connect windows together in
 * OnAwakeEvent and answers their clicks. _LoadAsync spreads a Motion2 project over the 3D model
 * controller and the list windows, and CollectMotionData reads it back from the lists for saving
 * and reloading. Robot work goes through one MotionCommanderBase picked at connect time. Pose and
 * torque coroutines share the static IsAutoSynchronizing lock with an auto-sync loop started at
 * awake. Open, save and offset steps pass paths through _fileFullPath and restore it from
 * _prevFileFullPath.
 */
using System;
using System.Threading;
using System.Collections;
using System.Xml;
using System.Linq;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using UnityEngine;

public class GUIMain : GUIMainBase
{
    /// <summary>
    /// Only ever set to true, by CheckChangedState; it is never set back to false here.
    /// </summary>
    public static bool IsChanged = false;

    static private GUIMain _main = null;
    /// <summary>
    /// Looks the instance up with FindObjectOfType on first use and calls OnInitialize on it once,
    /// when it is first found. If no GUIMain exists, the warning is logged and null is returned,
    /// and because _main stays null the search runs again on every later access.
    /// </summary>
    static public GUIMain Main
    {
        get
        {
            if (_main == null)
            {
                _main = FindObjectOfType(typeof(GUIMain)) as GUIMain;
                if (_main == null)
                {
                    Debug.LogWarning("Problem during the creation of " + typeof(GUIMain).ToString());
                }
                else
                {
                    _main.OnInitialize();
                }
            }
            return _main;
        }
    }

    /// <summary>
    /// Flags unsaved changes only when the given object is active both by its own flag and through
    /// its parents; edits reported by a hidden object leave IsChanged as it was. Callers pass this
    /// object or the player's timeline object.
    /// </summary>
    static public void CheckChangedState(GameObject go)
    {
        if (go.activeInHierarchy && go.activeSelf)
            IsChanged = true;
    }

    public string ___________________00;

    /// <summary>
    /// Holds the loaded 3D robot objects. _LoadAsync clears and re-initialises it for every load,
    /// Reset3DCamera reads its camera height and radius, and the low-vertex toggle treats a
    /// non-null main as a loaded model that needs reloading.
    /// </summary>
    MotionObjectGroup _motionObjects = new MotionObjectGroup();
    public Mesh mesh3D;
    public Mesh mesh2D;
    /// <summary>
    /// Set by the low-vertex setting: 0 while that box is checked and 500000 otherwise. Changing it
    /// triggers ReloadAsync when a model is loaded.
    /// </summary>
    public int unitThreshold;
    public MotionModelController modelController;

    public UITabButtonGroup mainTabGroup;
    public Root3D root3D;
    /// <summary>
    /// Version and DesignName are taken from the loaded data in _LoadAsync and written back by
    /// CollectMotionData and _SaveOffsetProcess.
    /// </summary>
    public int Version { get; private set; }
    public string DesignName { get; private set; }

    /// <summary>
    /// Backing field of ControllerName, which _LoadAsync assigns from the loaded file's controller
    /// key.
    /// </summary>
    string _controllerName = string.Empty;
    public string ControllerName
    {
        get { return _controllerName; }
        // A null or empty key falls back to a fixed default controller key. PageStorage is
        // recomputed from the resulting name only while no robot commander is ready; while one is
        // ready, the stored capacity is left as it is.
        private set
        {
            _controllerName = value;
            if (string.IsNullOrEmpty(_controllerName))
                _controllerName = "CM-530";
            if (!CommanderIsReady)
                PageStorage = MotionCompiler.GetPageStorage(_controllerName);
        }
    }

    /// <summary>
    /// Controller page capacity. Compiled motion groups, flows and pages are checked against it
    /// before they are sent, and a build longer than this is refused with a memory error.
    /// </summary>
    public int PageStorage { get; set; }


    public string ___________________01;

    public UIHomeWindow homeWindow;
    public UINewWindow newWindow;
    public UIImportWindow importWindow;
    public UIDesignWindow designWindow;
    public UIOffsetWindow offsetWindow;
    public UISettingsWindow settingsWindow;

    public string ___________________02;
    public UIFlowWindow flowWindow;
    public string ___________________03;
    public UIPageWindow pageWindow;
    public string ___________________04;
    public UIPoseWindow poseWindow;
    /// <summary>
    /// Offsets indexed directly by joint id, not by table row. CacheOffsets fills them and
    /// ProcessOffset reads them. With 26 slots, ids must lie in 0 to 25; any other id throws
    /// IndexOutOfRangeException.
    /// </summary>
    [SerializeField] int[] cachedOffsets = new int[26];
    public string ___________________05;
    public UIWeightGroupWindow weightGroupWindow;
    public string ___________________06;
    public UIControlParamWindow controlParamWindow;
    public string ___________________08;
    public UIBucketWindow bucketWindow;
    public string ___________________09;
    public UIConnectWindow connectWindow;
    public UIToggleButton connectionStateButton;
    public UILabel connectedPortLabel;
    public UILabel baudrateLabel;
    /// <summary>
    /// The active robot commander. It is null until _ConnectProcess picks the string or packet
    /// singleton, and _DisconnectProcess sets it back to null after Terminate. CommanderIsReady
    /// tests both null and IsReady, and most robot calls are guarded by it.
    /// </summary>
    MotionCommanderBase _motionCommander;

    /// <summary>
    /// Order matters: values are cast to int and used as indexes into homeMenuTab and its tabList,
    /// so they must follow the tab layout.
    /// </summary>
    public enum HomeTab
    {
        New,
        Import,
        Design,
        Offset,
        Settings,
        About,
    }

    /// <summary>
    /// Indexes of mainTabGroup; the onTab handler in OnAwakeEvent switches on the same integers.
    /// </summary>
    public enum MainTab
    {
        Home,
        Page,
        Flow,
        Bucket,
    }

    /// <summary>
    /// Indexes of newMotionModeTab. CustomModel is 1, the literal that the motor add, remove and
    /// read-from-robot handlers and the motor-list tab callbacks test.
    /// </summary>
    public enum NewTab
    {
        BuiltInModel,
        CustomModel,
        SkeletonModel,
    }

    /// <summary>
    /// Choices for OpenWebsite; a value with no case there opens nothing.
    /// </summary>
    public enum WebsiteType
    {
        Home,
        Shop,
        Manual,
        Forum,
    }

    // On Awake
    protected override void OnAwakeData()
    {
        base.OnAwakeData();
    }
    /// <summary>
    /// Wires every window once at awake. Each settings toggle follows the same order: the behaviour
    /// handler is assigned with =, which replaces any earlier one. A second handler, added with +=,
    /// stores the value under a Configuration key. Only then is IsChecked given the stored value,
    /// or a default when the key is absent.
    /// </summary>
    protected override void OnAwakeEvent()
    {
        // Runs whenever a main tab is selected, including the selections made in code by OnLoadUI,
        // _ClearProject and _LoadAsync.
        mainTabGroup.onTab += delegate(int idx)
        {
            switch (idx)
            {
                case (int)MainTab.Home:
                    // Home reopens on the Design sub-tab when a model is loaded and on New
                    // otherwise, the same rule OnClickHomeTab uses.
                    homeWindow.homeMenuTab.defaultTabIndex = modelController.IsReady ? (int)HomeTab.Design : (int)HomeTab.New;
                    break;
                case (int)MainTab.Page:
                    // On mobile the on-3D overlay window is placed at a position that differs
                    // between the Page and Flow tabs.
                    if (PlatformPluginsManager.IsMobile)
                        onThe3DWindow.transform.localPosition = new Vector3(-240f, 15f, 150f);
                    // Entering Page or Flow marks the project as changed whenever this object is
                    // active.
                    CheckChangedState(gameObject);
                    pageWindow.ReturnToEditedPage();
                    break;
                case (int)MainTab.Flow:
                    if (PlatformPluginsManager.IsMobile)
                        onThe3DWindow.transform.localPosition = new Vector3(-133f, 15f, 150f);
                    CheckChangedState(gameObject);
                    // The flow diagram and both page pickers are rebuilt on every entry to the
                    // Flow tab.
                    flowWindow.ReloadFlowUnit();
                    flowWindow.ReloadMainPageList();
                    flowWindow.ReloadExitPageList();
                    break;
                case (int)MainTab.Bucket:
                    // The Bucket tab always starts with the first motion group picked.
                    bucketWindow.bucketList.Pick(0, SelectedState.Selected1);
                    break;
            }
        };
        newWindow.RegisterOnPick();

        string syncStartPoseKey = "synchronizingStartPose";
        // The start-pose sync choice is stored as the string form of the bool; a missing key reads
        // as unchecked.
        settingsWindow.synchronizingStartPose.onCheck = delegate(bool isChecked) {
            Configuration.SetValue(syncStartPoseKey, isChecked.ToString());
        };
        settingsWindow.synchronizingStartPose.IsChecked = Configuration.HasKey(syncStartPoseKey) ? Configuration.GetBool(syncStartPoseKey) : false;

        string emulationKey = "emulation";
        // Emulation switches the model controller's emulator directly, is stored, and defaults to
        // on. onLoad3DModel applies the same setting again after every model load.
        settingsWindow.emulation.onCheck = modelController.SetActiveEmulator;
        settingsWindow.emulation.onCheck += delegate(bool isChecked) {
            Configuration.SetValue(emulationKey, isChecked.ToString());
        };
        settingsWindow.emulation.IsChecked = Configuration.HasKey(emulationKey) ? Configuration.GetBool(emulationKey) : true;

        string lowVertexModeKey = "lowVertexMode";
        settingsWindow.lowVertexMode.onCheck = delegate(bool isChecked) {
            // Checked gives 0 and unchecked 500000. Only a loaded project is reloaded; before any
            // load the value is just kept for the next one.
            unitThreshold = isChecked ? 0 : 500000;
            if (_motionObjects.main != null)
                ReloadAsync(true);
        };
        settingsWindow.lowVertexMode.onCheck += delegate(bool isChecked) {
            Configuration.SetValue(lowVertexModeKey, isChecked.ToString());
        };
        settingsWindow.lowVertexMode.IsChecked = Configuration.HasKey(lowVertexModeKey) ? Configuration.GetBool(lowVertexModeKey) : false;

        string lowEndModeKey = "lowEndMode";
        // Low-end mode is applied through Root3D and defaults to off.
        settingsWindow.lowEndMode.onCheck = root3D.SetLowEndMode;
        settingsWindow.lowEndMode.onCheck += delegate(bool isChecked) {
            Configuration.SetValue(lowEndModeKey, isChecked.ToString());
        };
        settingsWindow.lowEndMode.IsChecked = Configuration.HasKey(lowEndModeKey) ? Configuration.GetBool(lowEndModeKey) : false;

        // The hotkeys toggle is optional in the settings window and is wired only when present. It
        // drives UIShortcutLabel.SetActive and defaults to on.
        if (settingsWindow.hotkeys != null)
        {
            string hotkeysKey = "hotkeys";
            settingsWindow.hotkeys.onCheck = UIShortcutLabel.SetActive;
            settingsWindow.hotkeys.onCheck += delegate(bool isChecked) {
                Configuration.SetValue(hotkeysKey, isChecked.ToString());
            };
            settingsWindow.hotkeys.IsChecked = Configuration.HasKey(hotkeysKey) ? Configuration.GetBool(hotkeysKey) : true;
        }

        // Runs after a 3D model has been loaded. The compiler receives the skeleton first. Then
        // the pose, weight and compliance tables are all built from MainModel.ChangedIDs, so their
        // rows follow that id order.
        modelController.onLoad3DModel = delegate()
        {
            MotionCompiler.Instance.UpdateSkeletion(CollectJointData());
            int[] changedIDs = modelController.MainModel.ChangedIDs;
            poseWindow.LoadJointTable(changedIDs);
            weightGroupWindow.LoadWeightTable(changedIDs);
            controlParamWindow.LoadComplianceTable(changedIDs);
            weightGroupWindow.LoadBilboardJointSelector(modelController.MainModel, poseWindow.jointList);
            weightGroupWindow.LoadBilboardWeightViewer(modelController.MainModel);
            // The offset window's joint lists and selectors are loaded only on computer platforms.
            if (PlatformPluginsManager.IsComputer)
            {
                offsetWindow.LoadInitialJointList();
                offsetWindow.LoadOffsetJointList();
                offsetWindow.LoadInitialJointSelector();
                offsetWindow.LoadOffsetJointSelector();
            }
            designWindow.UpdateUITable(modelController.MainModel.Enables);
            designWindow.UpdateUISelector();
            // Auto sync can be enabled only while a robot is connected and a model is loaded;
            // _UpdateConnectionState applies the same rule whenever the connection changes.
            poseWindow.autoSyncModeButton.IsEnabled = connectionStateButton.IsChecked && modelController.IsReady;
            modelController.SetActiveEmulator(settingsWindow.emulation.IsChecked);
            // The model takes the pose window's current virtual pose, so the 3D view starts from
            // the table's angles.
            modelController.MainModel.UpdatePose(poseWindow.VirtualPose);
            Debug.Log("ON LOAD");
            Log(LogType.Notice, "Start motion editing!");
        };

        // Each window attaches its own list and button handlers here, once at awake;
        // weightGroupWindow is handed the pose joint list for its group picks.
        flowWindow.RegisterOnPickFlow();
        flowWindow.RegisterOnUpdateFlowData();
        pageWindow.RegisterOnOpenPageEditor();
        pageWindow.RegisterOnPickPage();
        pageWindow.RegisterOnChangeTimelineCursor();
        pageWindow.RegisterOnUpdatePageData();
        poseWindow.RegisterOnPickJoint();
        poseWindow.RegisterOnCheckSyncMode();
        weightGroupWindow.RegisterOnOpenCloseGroupEditor();
        weightGroupWindow.RegisterOnPickGroupJoint();
        weightGroupWindow.RegisterOnPickGroup(poseWindow.jointList);
        controlParamWindow.RegisterEvent();
        bucketWindow.RegisterOnPickAddedFlow();
        bucketWindow.RegisterOnPickBucket();
        bucketWindow.RegisterOnUpdateAddedFlow();
        offsetWindow.RegisterOnOpenCloseWindow();
        offsetWindow.RegisterOnTab();
        offsetWindow.RegisterOnPickInitialJoint();
        offsetWindow.RegisterOnPickOffsetJoint();

        // The auto-sync loop runs for the object's lifetime and idles until auto sync is switched
        // on and a robot is ready.
        StartCoroutine(_AutoModeRoutine());
    }

    // On Load UI
    protected override void OnLoadUI()
    {
        // The home UI counts as not ready until _LoadAsync finishes a load. Selecting Home runs
        // the tab handler, which picks the default sub-tab.
        homeWindow.UiIsReady = false;
        mainTabGroup.Tab((int)MainTab.Home);
    }
    /// <summary>
    /// Fills the new-project design and controller lists one frame apart, behind a progress window,
    /// starting from the disconnected state.
    /// </summary>
    protected override IEnumerator OnLoadUIAsync()
    {
        progressWindow.titleText.text = "Loading UI...";
        progressWindow.Open();
        // Showing the disconnected state also turns auto sync off and disables the robot pose
        // buttons.
        _UpdateConnectionState(false);

        newWindow.LoadDesignCategoryList(DesignDB.designCategoryList);
        yield return null;
        newWindow.LoadControllerList(DesignDB.deviceCategoryList);
        yield return null;

        // When LoadProcess has booked a load, its own waiting window must stay open, so it is not
        // closed here.
        if (!_bookedLoading)
            progressWindow.Close();

        // A file handed over for direct loading is logged as name, folder and full path, with
        // forward slashes, and loaded at once; otherwise only the shown file name is refreshed.
        if (_directlyLoading)
        {
            _directlyLoading = false;
            Log(LogType.Error, "---------------------------");
            Log(LogType.Notice, _fileName.Replace('\\', '/'));
            Log(LogType.Notice, _fileDirectory.Replace('\\', '/'));
            Log(LogType.Notice, _fileFullPath.Replace('\\', '/'));
            _LoadProcess();
        }
        else
        {
            _UpdateFileName();
        }

        // Update checks start 0.2 s after the UI has loaded and are skipped on mobile.
        yield return new WaitForSeconds(0.2f);
        if (!PlatformPluginsManager.IsMobile)
            AutoCheckForUpdates();
    }

    // On Click
    public void OnClickHomeTab()
    {
        // Ignored while a modal window is open or playback is pressed. The sub-tab follows the tab
        // handler's rule: Design when a model is loaded, otherwise New with the built-in model
        // list.
        Debug.Log("OnClickHomeTab");
        if (IgnoredKey2)
            return;
        if (player.IsPressedPlayButton)
            return;
        mainTabGroup.Tab((int)MainTab.Home);
        if (!modelController.IsReady)
        {
            homeWindow.homeMenuTab.Tab((int)HomeTab.New);
            newWindow.newMotionModeTab.Tab((int)NewTab.BuiltInModel);
        }
        else
        {
            homeWindow.homeMenuTab.Tab((int)HomeTab.Design);
        }
    }
    public void OnClickFlowTab()
    {
        if (IgnoredKey2)
            return;
        // The Flow, Page and Bucket tabs need a loaded model; without one the click does nothing.
        if (!modelController.IsReady)
            return;
        if (player.IsPressedPlayButton)
            return;
        mainTabGroup.Tab((int)MainTab.Flow);
    }
    public void OnClickPageTab()
    {
        if (IgnoredKey2)
            return;
        if (!modelController.IsReady)
            return;
        if (player.IsPressedPlayButton)
            return;
        mainTabGroup.Tab((int)MainTab.Page);
    }

    public void OnClickBucketTab()
    {
        if (IgnoredKey2)
            return;
        if (!modelController.IsReady)
            return;
        if (player.IsPressedPlayButton)
            return;
        mainTabGroup.Tab((int)MainTab.Bucket);
    }
    public void OnClickNewTab()
    {
        if (IgnoredKey2)
            return;
        // Each home sub-tab click goes through _ChangekHomeTab, which skips disabled sub-tabs.
        _ChangekHomeTab(HomeTab.New);
    }
    public void OnClickImportTab()
    {
        if (IgnoredKey2)
            return;
        _ChangekHomeTab(HomeTab.Import);
    }
    public void OnClickDesignTab()
    {
        if (IgnoredKey2)
            return;
        _ChangekHomeTab(HomeTab.Design);
    }
    public void OnClickOffsetTab()
    {
        if (IgnoredKey2)
            return;
        _ChangekHomeTab(HomeTab.Offset);
    }
    public void OnClickSettingsTab()
    {
        if (IgnoredKey2)
            return;
        _ChangekHomeTab(HomeTab.Settings);
    }
    public void OnClickAboutTab()
    {
        if (IgnoredKey2)
            return;
        _ChangekHomeTab(HomeTab.About);
    }
    void _ChangekHomeTab(HomeTab tabType)
    {
        // Only an enabled sub-tab is opened, and the main Home tab is selected before it.
        if (homeWindow.homeMenuTab.tabList[(int)tabType].IsEnabled)
        {
            mainTabGroup.Tab((int)MainTab.Home);
            homeWindow.homeMenuTab.Tab((int)tabType);
        }
    }

    public void OnClickAddMotor()
    {
        // Works only with the home and new windows open, on the custom-model tab (index 1), and
        // with the add button enabled.
        if (!homeWindow.IsOpened || !newWindow.IsOpened)
            return;
        if (newWindow.newMotionModeTab.GetCurrentTabIndex() != 1)
            return;
        if (!newWindow.addJointButton.IsEnabled)
            return;
        newWindow.AddJoint();
    }
    public void OnClickRemoveMotor()
    {
        if (!homeWindow.IsOpened)
            return;
        if (newWindow.newMotionModeTab.GetCurrentTabIndex() != 1)
            return;
        // Removal also needs a picked motor row and an enabled remove button.
        if (newWindow.motorList.PickedItem == null)
            return;
        if (!newWindow.removeJointButton.IsEnabled)
            return;
        newWindow.RemoveJoint();
    }
    public void OnClickGettingDataFromConnectedRobot()
    {
        if (!homeWindow.IsOpened)
            return;
        if (newWindow.newMotionModeTab.GetCurrentTabIndex() != 1)
            return;
        // The motor list is cleared before the connection is checked, so an attempt without a
        // robot leaves the list empty.
        newWindow.motorList.Clear();
        if (!CommanderIsReady)
        {
            Log(LogType.Error, "Please try again after connecting the robot.");
            return;
        }
        // The controller name reported through MotionCommanderBase is picked in the new window,
        // then one row is added per joint of the connected robot.
        string controllerName = MotionCommanderBase.ControllerName;
        newWindow.PickController(controllerName);
        foreach (Motion2.Joint jointData in _motionCommander.Joints)
        {
            // Row layout: column 0 holds the joint id and column 1 the motor's display name.
            // AddItem appends an empty row and Bind fills the last one; the rows are sorted by id
            // afterwards.
            DataListItem data = new DataListItem(2);
            data.attributes[0] = jointData.id;
            data.attributes[1] = DesignDB.FindMotorUiName(jointData.partName);
            newWindow.motorList.AddItem();
            newWindow.motorList.Bind(newWindow.motorList.ItemCount - 1, data);
        }
        newWindow.ReorderMotorListByID();
        newWindow.motorList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
    }
    public void OnClickNewProject()
    {
        // newData starts empty; Select3DDesignData fills it from the picked design and returns
        // false to cancel the whole action.
        Motion2 newData = new Motion2();
        Action action = delegate()
        {
            if (!newWindow.Select3DDesignData(newData)) return;

            // loadAction clears the current file name so the new project has no path, turns auto
            // sync off and loads. On Android a save to a fresh path is queued in the runner after
            // the load.
            Action loadAction = delegate()
            {
                _ClearFileName();
                IsAutoSyncMode = false;

                CoroutineRunner runner = new CoroutineRunner(this);
                if (PlatformPluginsManager.IsAndroid)
                {
                    runner.Add(_LoadAsync(newData, true));
                    runner.Add(delegate() {
                        SaveAsProcess(PlatformPluginsManager.Instance.UseNewPath());
                    });
                }
                else
                {
                    runner.Add(_LoadAsync(newData, true));
                }
                runner.RunCoroutine();
            };

            // A design with a key offers its examples in a selection window; without a design key
            // the empty project loads directly.
            if (!string.IsNullOrEmpty(newData.designKey))
            {
                TextAsset[] examples = DesignDB.FindRobotDesign(newData.designKey).examples;
                List<string> optionNames = new List<string>();
                // Every design except one key gets an Empty File option first; for that key only
                // its examples are listed.
                if (newData.designKey != "Legend Hero")
                    optionNames.Add("Empty File");
                for (int i = 0; i < examples.Length; i++)
                    optionNames.Add(examples[i].name);

                selectionWindow.titleText.text = "Select the example";
                selectionWindow.listName.text = "Examples";
                selectionWindow.SetItems(optionNames[0], optionNames.ToArray());
                selectionWindow.Open();
                selectionWindow.onCancel = null;
                selectionWindow.onOK = delegate()
                {
                    // Maps the picked row back to an example index. With Empty File at row 0, rows
                    // 0, 1 and 2 give -1, 0 and 1, and -1 keeps the empty project. For the design
                    // without that option, the +1 cancels the -1, so row 1 gives example 1.
                    int index = selectionWindow.PickedIndex - 1;
                    if (newData.designKey == "Legend Hero")
                        index += 1;
                    if (index > -1)
                        newData = MotionXml.Load(newData, DesignDB.FindRobotDesign(newData.designKey).examples[index]);
                    loadAction();
                };
                // A double pick runs the same OK handler and then closes the window.
                selectionWindow.list.onDoublePick = delegate(UIItemBase item)
                {
                    selectionWindow.onOK();
                    selectionWindow.Close();
                };
            }
            else
            {
                loadAction();
            }
        };
        // With a project open, closing it must be confirmed first; otherwise the action runs at
        // once.
        if (modelController.IsReady)
        {
            confirmWindow.textViewer.Text = "Close this motion project file?";
            confirmWindow.onCancel = null;
            confirmWindow.onOK = action;
            confirmWindow.Open();
        }
        else
        {
            action();
        }
    }
    public void OnClickOpenSKN()
    {
        // Skeleton files are picked through the desktop dialog only; on mobile the click does
        // nothing.
        if (!PlatformPluginsManager.IsMobile)
        {
            Action action = delegate()
            {
                // The chosen path is read from _fileFullPath, moved into SknFileName, and the
                // project path restored from _prevFileFullPath, so opening a skeleton leaves the
                // project's own path unchanged.
                newWindow.SknFileName = _fileFullPath;
                _fileFullPath = _prevFileFullPath;

                XmlDocument doc = new XmlDocument();
                // With no resolver, the document does not fetch external DTDs or entities named in
                // the file.
                doc.XmlResolver = null;
                // A file that does not read is reported here, and again if it is applied.
                try { doc.Load(newWindow.SknFileName); }
                catch (Exception) { Log(LogType.Error, "Failed to load file."); return; }
                // Expected layout: a DesignRoot element holding an image element with base64 image
                // bytes, and a hierarchy element whose children carry an id attribute and a body
                // child with a key attribute.
                XmlElement root = doc["DesignRoot"];

                XmlElement image = root["image"];
                // The 160 x 160 size is only a starting size; Texture2D.LoadImage replaces it with
                // the decoded image's own dimensions.
                Texture2D texture = new Texture2D(160, 160, TextureFormat.ARGB32, false);
                texture.LoadImage(Convert.FromBase64String(image.InnerXml));
                newWindow.sknPreviewTexture.SetTexture(texture);

                XmlElement hierarchy = root["hierarchy"];
                newWindow.sknJointList.Clear();
                foreach (XmlElement joint in hierarchy.ChildNodes)
                {
                    newWindow.sknJointList.AddItem();
                    DataListItem data = new DataListItem(2);
                    // Each hierarchy child becomes a row holding its id and the motor display name
                    // looked up from the body key.
                    data.attributes[0] = int.Parse(joint.Attributes["id"].Value);
                    data.attributes[1] = DesignDB.FindMotorDesign2(joint["body"].Attributes["key"].Value).uiName;
                    newWindow.sknJointList.Bind(newWindow.sknJointList.ItemCount - 1, data);
                }
                newWindow.sknJointList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
            };
            _OpenWinform("OpenSkeleton", action);
        }
    }
    void _ClearFileName()
    {
        // Clears the current and previous paths together, so a later cancel that restores
        // _prevFileFullPath also yields an empty path.
        _fileName = string.Empty;
        _fileFullPath = string.Empty;
        _prevFileFullPath = string.Empty;
        homeWindow.SetFileName(string.Empty);
    }
    public void OnClickApplyDesign()
    {
        // Design edits apply only with the design window open and no modal window showing; the
        // three handlers below follow the same rule.
        if (IgnoredKey2)
            return;
        if (!designWindow.IsOpened)
            return;
        designWindow.ApplyAndReload();
    }
    public void OnClickAddJointDesign()
    {
        if (IgnoredKey2)
            return;
        if (!designWindow.IsOpened)
            return;
        designWindow.AddJoint();
    }
    public void OnClickEditJointDesign()
    {
        if (IgnoredKey2)
            return;
        if (!designWindow.IsOpened)
            return;
        designWindow.EditJoint();
    }
    public void OnClickRemoveJointDesign()
    {
        if (IgnoredKey2)
            return;
        if (!designWindow.IsOpened)
            return;
        designWindow.RemoveJoint();
    }
    public void OnClickChange3D()
    {
        Debug.Log("OnClickChange3D");
        // Reuses the new-project window in mode 1 to pick a different 3D robot for the open
        // project, with the home menu hidden meanwhile.
        newWindow.returnWindow.titleText.text = "Change 3D Robot";
        newWindow.ChangeMode(1);
        homeWindow.homeMenuTab.window.Close();

        // A snapshot of the current project; it is edited and reloaded when Apply is pressed.
        Motion2 loadedData = CollectMotionData();
        MotionRobotDesign homeDesign = DesignDB.FindRobotDesign(loadedData.designKey);
        // If the project's design is unknown, the first category and model are preselected.
        // Otherwise every category holding that design is picked in turn, together with the
        // matching model row, so the last such category stays picked.
        if (homeDesign == null)
        {
            newWindow.designCategoryList.Pick(0, SelectedState.Selected1);
            newWindow.designModelList.Pick(0, SelectedState.Selected1);
        }
        else
        {
            foreach (MotionDesignCategory category in DesignDB.designCategoryList)
            {
                MotionRobotDesign robotDesign = category.FindRobotDesign(homeDesign.key);
                if (robotDesign != null)
                {
                    newWindow.PickCategory(category.key);
                    foreach (UIItemBase item in newWindow.designModelList.items)
                    {
                        if (item.GetData<MotionRobotDesign>(1).key == homeDesign.key)
                        {
                            newWindow.designModelList.Pick(item, SelectedState.Selected1);
                            break;
                        }
                    }
                }
            }
        }

        // When the custom-model tab (index 1) opens, the motor list is filled from the snapshot's
        // controller and joints. The handler is removed again on Return and on a successful Apply.
        Action<int> motorListUp = delegate(int tabIdx)
        {
            if (tabIdx == 1)
            {
                newWindow.PickController(loadedData.controllerKey);
                foreach (Motion2.Joint jointData in loadedData.jointData)
                {
                    DataListItem data = new DataListItem(2);
                    data.attributes[0] = jointData.id;
                    data.attributes[1] = DesignDB.FindMotorUiName(jointData.partName);

                    newWindow.motorList.AddItem();
                    newWindow.motorList.Bind(newWindow.motorList.ItemCount - 1, data);
                }
                newWindow.ReorderMotorListByID();
                newWindow.motorList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
                newWindow.motorList.Refresh();
            }
        };
        newWindow.newMotionModeTab.onTab += motorListUp;

        // Return drops the tab handler, empties the motor list, leaves mode 1 and goes back to the
        // Design sub-tab.
        newWindow.returnButton.onClick = delegate {
            newWindow.newMotionModeTab.onTab -= motorListUp;
            newWindow.motorList.Clear();
            newWindow.ChangeMode(0);
            OnClickDesignTab();
            homeWindow.homeMenuTab.window.Open();
        };
        newWindow.applyButton.onClick = delegate {
            // If Select3DDesignData rejects the choice, Apply stops here with the tab handler
            // still attached and the window left in mode 2.
            newWindow.ChangeMode(2);
            if (!newWindow.Select3DDesignData(loadedData))
                return;

            newWindow.newMotionModeTab.onTab -= motorListUp;
            newWindow.motorList.Clear();

            // The new joint set depends on the file version. Version 200 takes the joints of the
            // design prefab's OldSkeletonRobot, or a copy of the old joints when the design is
            // missing. Version 210 and later take the ids in the skeleton joint list, with empty
            // part names. Other versions throw NotImplementedException.
            List<Motion2.Joint> oldJoints = loadedData.jointData;
            List<Motion2.Joint> newJoints = null;
            if (loadedData.version == 200)
            {
                MotionRobotDesign prefab = DesignDB.FindRobotDesign(loadedData.designKey);
                if (prefab != null)
                {
                    OldSkeletonRobot oldSkelRobot = prefab.prefab.GetComponent<OldSkeletonRobot>();
                    newJoints = oldSkelRobot.jointData;
                }
                else
                {
                    newJoints = new List<Motion2.Joint>(oldJoints);
                }
            }
            else if (loadedData.version >= 210)
            {
                newJoints = new List<Motion2.Joint>();
                int[] ids = newWindow.sknJointList.GetColumns<int>(0);
                for (int i = 0; i < ids.Length; i++)
                    newJoints.Add(new Motion2.Joint(ids[i], string.Empty));
            }
            else
                throw new NotImplementedException();

            // The two sets differ when their counts differ or when any id differs at the same
            // position.
            bool jointsAreDifferent = (oldJoints.Count != newJoints.Count);
            if (!jointsAreDifferent)
                for (int i = 0; i < oldJoints.Count; i++)
                {
                    if (oldJoints[i].id != newJoints[i].id)
                    {
                        jointsAreDifferent = true;
                        break;
                    }
                }

            if (jointsAreDifferent)
            {
                Debug.Log("Skeleton : " + oldJoints.Count + ":" + newJoints.Count);
                // isNewlyAdded is true when the new joint's id already exists in the old list, so
                // AddAt runs only for ids absent from it. For old ids 1, 2, 4 against new ids 1,
                // 2, 3, 4, only id 3 at i = 2 is missing, giving AddAt(2).
                for (int i = 0; i < newJoints.Count; i++)
                {
                    bool isNewlyAdded = oldJoints.Exists(delegate(Motion2.Joint j1) {
                        return j1.id == newJoints[i].id;
                    });
                    if (!isNewlyAdded)
                    {
                        loadedData.AddAt(i);
                    }
                }
            }
            // Each old joint takes the mirror id of the new joint with the same id; joints without
            // a counterpart keep their own.
            for (int i = 0; i < oldJoints.Count; i++)
            {
                Motion2.Joint mirrorJoint = newJoints.Find(delegate(Motion2.Joint j1) {
                    return j1.id == oldJoints[i].id;
                });
                if (mirrorJoint != null)
                {
                    oldJoints[i].mirrorID = mirrorJoint.mirrorID;
                }
            }

            // Auto sync is turned off before the reload, and the window returns to mode 0 only
            // after _LoadAsync has finished.
            new CoroutineRunner(this)
                .Add(delegate() { IsAutoSyncMode = false; })
                .Add(_LoadAsync(loadedData, true))
                .Add(delegate() { newWindow.ChangeMode(0); })
                .RunCoroutine();
        };
    }

    // On Flow
    public bool IgnoreFlowEvent
    {
        // Flow clicks are ignored while a modal window is open, the flow window is closed, any of
        // its three edit windows is open, or playback is pressed.
        get
        {
            return IgnoredKey2 ||
                   !flowWindow.IsOpened ||
                   flowWindow.flowEditWindow.IsOpened ||
                   flowWindow.currentFlowEditWindow.IsOpened ||
                   flowWindow.exitFlowEditWindow.IsOpened ||
                   player.IsPressedPlayButton;
        }
    }
    public void OnClickAscendingSortFlowList()
    {
        // Sorts on column 0, the flow name; the descending handler below does the same in reverse.
        flowWindow.flowList.Sort(SortOrder.AscendingString, 0);
    }
    public void OnClickDescendingSortFlowList()
    {
        flowWindow.flowList.Sort(SortOrder.DesendingString, 0);
    }
    public void OnClickCustomSortFlowList()
    {
        // Custom order is the toggle's own state: checking it enables drag-and-drop reordering in
        // the list.
        flowWindow.customSortButton.IsChecked = !flowWindow.customSortButton.IsChecked;
        flowWindow.flowList.useDragdropOrScroll = flowWindow.customSortButton.IsChecked;
    }
    public void OnClickFlowListWindow()
    {
        if (IgnoreFlowEvent)
            return;
        flowWindow.flowEditWindow.Open();
        flowWindow.flowList.AutoScroll();
    }
    public void OnClickNewFlow()
    {
        if (IgnoredKey2)
            return;
        if (!flowWindow.flowEditWindow.IsOpened)
            return;
        // The prompt starts empty. The name is accepted only if _IsCorrectFlowName passes; a
        // rejected name is logged and dropped.
        promptWindow.textEditor.SetText(string.Empty, 18);
        promptWindow.textViewer.Text = "Enter a name for the new motion.";
        promptWindow.OpenAtCenter();
        promptWindow.onOK = delegate() {
            string newName = promptWindow.textEditor.Text;
            if (_IsCorrectFlowName(newName))
                flowWindow.NewFlow(newName);
        };
    }
    public void OnClickRenameFlow()
    {
        if (IgnoredKey2)
            return;
        if (!flowWindow.flowEditWindow.IsOpened)
            return;
        if (flowWindow.flowList.PickedItems.Count == 0)
            return;
        // The prompt is seeded with the old name. Because _IsCorrectFlowName rejects any name
        // already in the list, confirming the unchanged name is refused as a duplicate.
        string oldName = flowWindow.flowList.PickedItem.GetData<string>(0);
        promptWindow.textEditor.SetText(oldName, 18);
        promptWindow.textViewer.Text = "Enter a new name of the selected motion.";
        promptWindow.OpenAtCenter();
        promptWindow.onOK = delegate() {
            string newName = promptWindow.textEditor.Text;
            if (_IsCorrectFlowName(newName))
                flowWindow.RenameFlow(newName);
        };
    }
    public void OnClickDeleteFlow()
    {
        if (IgnoredKey2)
            return;
        if (!flowWindow.flowEditWindow.IsOpened)
            return;
        if (flowWindow.flowList.PickedItems.Count == 0)
            return;
        // The last remaining flow cannot be deleted.
        if (flowWindow.flowList.ItemCount == 1)
        {
            Log(LogType.Error, "At least one item must exist.");
            return;
        }
        confirmWindow.textViewer.Text = "Delete this motion?";
        confirmWindow.OpenAtCenter();
        confirmWindow.onOK = delegate() {
            // The picked flow is read when OK is pressed. A flow referenced by any motion group is
            // kept and logged as in use.
            Motion2.Flow flow = flowWindow.flowList.PickedItem.GetData<Motion2.Flow>(1);
            if (!_IsInUse(flow))
            {
                int itemID = flowWindow.flowList.PickedItem.ItemID;
                flowWindow.DeleteFlow(itemID);
            }
        };
    }
    public void OnClickDuplicateFlow()
    {
        if (IgnoredKey2)
            return;
        if (!flowWindow.flowEditWindow.IsOpened)
            return;
        if (flowWindow.flowList.PickedItems.Count == 0)
            return;
        UIItemBase pickedItem = flowWindow.flowList.PickedItem;
        string oldName = pickedItem.GetData<string>(0);
        // NewUniqueName proposes a name not among the existing flow names; the user may still edit
        // it before validation.
        string uniqueName = NewUniqueName(oldName, flowWindow.flowList.GetColumns<string>(0));
        promptWindow.textEditor.SetText(uniqueName, 18);
        promptWindow.textViewer.Text = "Enter name for duplicated motion.";
        promptWindow.OpenAtCenter();
        promptWindow.onCancel = null;
        promptWindow.onOK = delegate() {
            string newName = promptWindow.textEditor.Text;
            if (_IsCorrectFlowName(newName))
            {
                DataListItem data = pickedItem.GetData();
                flowWindow.DuplicateFlow(newName, data, pickedItem.ItemID);
            }
        };
    }
    bool _IsInUse(Motion2.Flow flow)
    {
        // Scans every call flow of every motion group. The object casts make this a
        // reference-identity test, so only the same Flow instance counts, not another flow with
        // the same name.
        foreach (UIItemBase item in bucketWindow.bucketList.items)
        {
            Motion2.Bucket bucket = item.GetData<Motion2.Bucket>(1);
            foreach (Motion2.CallFlow callFlow in bucket.CallFlows)
            {
                if ((object)flow == (object)callFlow.flow)
                {
                    Log(LogType.Error, "This motion is in use.");
                    return true;
                }
            }
        }
        return false;
    }
    /// <summary>
    /// Rejects null or empty names and any exact, case-sensitive match with an existing flow name,
    /// logging the reason.
    /// </summary>
    bool _IsCorrectFlowName(string newName)
    {
        if (string.IsNullOrEmpty(newName))
        {
            Log(LogType.Error, "Did not specify a motion name.");
            return false;
        }
        foreach (UIItemBase item in flowWindow.flowList.items)
        {
            if (newName.Equals(item.GetData<string>(0)))
            {
                Log(LogType.Error, "A duplicated motion name was specified.");
                return false;
            }
        }
        return true;
    }
    public void OnClickInsertUnit()
    {
        if (IgnoreFlowEvent)
            return;
        // Inserting needs a picked flow. The page picker starts at its first page, and the unit
        // editor opens with the default values 0, 1f, 1 and false.
        if (flowWindow.flowList.PickedItem == null)
        {
            Log(LogType.Error, "Please create new motion.");
            return;
        }
        flowWindow.pageList.Pick(0, SelectedState.Selected1);
        flowWindow.currentFlowEditWindow.Reset();
        flowWindow.currentFlowEditWindow.titleText.text = "Insert Motion Unit";
        flowWindow.currentFlowEditWindow.Open();
        flowWindow.currentFlowEditWindow.Set(0, 1f, 1, false);
        flowWindow.currentFlowEditWindow.onOK = delegate() {
            flowWindow.InsertFlowUnit();
        };
    }
    public void OnClickRemoveUnit()
    {
        if (IgnoreFlowEvent)
            return;
        // Acts only when a diagram unit is picked, and removes it after confirmation.
        if (flowWindow.flowDiagram.PickedItems.Count == 0)
            return;
        confirmWindow.textViewer.Text = "Remove this linked motion unit?";
        confirmWindow.OpenAtCenter();
        confirmWindow.onOK = delegate() {
            flowWindow.RemoveFlowUnit();
        };
    }
    public void OnClickInsertOrRemoveExitPage()
    {
        if (IgnoreFlowEvent)
            return;
        // Ignored while Ctrl, Shift or Alt is held, as are the four edit handlers below.
        if (IsPressCtrl || IsPressShift || IsPressAlt)
            return;
        // Column 6 of the picked diagram row holds its FlowUnit. A unit with no exit page, or one
        // that is not exitable, gets the insert dialog; otherwise a confirmation to remove its
        // exit.
        Motion2.FlowUnit unit = flowWindow.flowDiagram.PickedItem.GetData<Motion2.FlowUnit>(6);
        if (unit.exit == null || !unit.exit.IsExitable)
        {
            flowWindow.exitFlowEditWindow.Reset();
            flowWindow.exitFlowEditWindow.titleText.text = "Insert Exit Motion Unit";
            flowWindow.exitFlowEditWindow.Open();
            flowWindow.PickFlowUnitExitPage();
            flowWindow.exitFlowEditWindow.onOK = delegate() {
                // The picked unit is read again when OK is pressed, so the action applies to
                // whatever is picked at that moment.
                UIItemBase pickedUnit = flowWindow.flowDiagram.PickedItem;
                flowWindow.InsertExitPage(pickedUnit);
            };
        }
        else
        {
            confirmWindow.textViewer.Text = "Remove this exit motion unit?";
            confirmWindow.OpenAtCenter();
            confirmWindow.onOK = delegate() {
                UIItemBase pickedUnit = flowWindow.flowDiagram.PickedItem;
                flowWindow.DeleteExitPage(pickedUnit);
            };
        }
    }
    public void OnClickEditCurrentPage()
    {
        if (IgnoreFlowEvent)
            return;
        if (IsPressCtrl || IsPressShift || IsPressAlt)
            return;
        // The unit editor is filled from the picked row: column 1 a float, column 2 an int and
        // column 5 a bool. This handler and OnClickEditLinkedParameters differ only in the first
        // Set argument, 0 here and 1 there.
        flowWindow.PickFlowUnitMainPage();
        flowWindow.currentFlowEditWindow.titleText.text = "Edit Linked Motion Unit";
        flowWindow.currentFlowEditWindow.Open();
        flowWindow.currentFlowEditWindow.Set(0,
            flowWindow.flowDiagram.PickedItem.GetData<float>(1),
            flowWindow.flowDiagram.PickedItem.GetData<int>(2),
            flowWindow.flowDiagram.PickedItem.GetData<bool>(5));
        flowWindow.currentFlowEditWindow.onOK = delegate() {
            UIItemBase pickedUnit = flowWindow.flowDiagram.PickedItem;
            flowWindow.EditFlowUnit(pickedUnit);
        };
    }
    public void OnClickEditLinkedParameters()
    {
        if (IgnoreFlowEvent)
            return;
        if (IsPressCtrl || IsPressShift || IsPressAlt)
            return;
        flowWindow.PickFlowUnitMainPage();
        flowWindow.currentFlowEditWindow.titleText.text = "Edit Linked Motion Unit";
        flowWindow.currentFlowEditWindow.Open();
        flowWindow.currentFlowEditWindow.Set(1,
            flowWindow.flowDiagram.PickedItem.GetData<float>(1),
            flowWindow.flowDiagram.PickedItem.GetData<int>(2),
            flowWindow.flowDiagram.PickedItem.GetData<bool>(5));
        flowWindow.currentFlowEditWindow.onOK = delegate() {
            UIItemBase pickedUnit = flowWindow.flowDiagram.PickedItem;
            flowWindow.EditFlowUnit(pickedUnit);
        };
    }
    public void OnClickEditExitParameters()
    {
        if (IgnoreFlowEvent)
            return;
        if (IsPressCtrl || IsPressShift || IsPressAlt)
            return;
        flowWindow.exitFlowEditWindow.titleText.text = "Edit Exit Motion Unit";
        flowWindow.exitFlowEditWindow.Open();
        flowWindow.PickFlowUnitExitPage();
        // Exit edits read the float in column 4 and pass -1 and false for the other two values.
        // This handler and OnClickEditExitPage differ only in the first argument, 1 here and 0
        // there.
        flowWindow.exitFlowEditWindow.Set(1, flowWindow.flowDiagram.PickedItem.GetData<float>(4), -1, false);
        flowWindow.exitFlowEditWindow.onOK = delegate() {
            UIItemBase pickedUnit = flowWindow.flowDiagram.PickedItem;
            flowWindow.EditExitPage(pickedUnit);
        };
    }
    public void OnClickEditExitPage()
    {
        if (IgnoreFlowEvent)
            return;
        if (IsPressCtrl || IsPressShift || IsPressAlt)
            return;
        flowWindow.exitFlowEditWindow.titleText.text = "Edit Exit Motion Unit";
        flowWindow.exitFlowEditWindow.Open();
        flowWindow.PickFlowUnitExitPage();
        flowWindow.exitFlowEditWindow.Set(0, flowWindow.flowDiagram.PickedItem.GetData<float>(4), -1, false);
        flowWindow.exitFlowEditWindow.onOK = delegate() {
            UIItemBase pickedUnit = flowWindow.flowDiagram.PickedItem;
            flowWindow.EditExitPage(pickedUnit);
        };
    }
    /// <summary>
    /// Rebuilds the list from flow data: column 0 holds the name and column 1 the Flow object
    /// itself. _CollectFlowData reads column 1 back, so the list rows are what gets saved. The
    /// first row is picked afterwards.
    /// </summary>
    public static void LoadFlowList(UIList3 flowList, List<Motion2.Flow> flowDataList)
    {
        flowList.Clear();
        for (int i = 0, count = flowDataList.Count; i < count; i++)
        {
            Motion2.Flow flow = flowDataList[i];
            DataListItem data = new DataListItem(2);
            data.attributes[0] = flow.name;
            data.attributes[1] = flow;
            flowList.AddItem();
            flowList.Bind(i, data);
        }
        flowList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
        flowList.Pick(0, SelectedState.Selected1);
    }
    public static void AddFlow(UIList3 flowList, DataListItem data)
    {
        flowList.AddItem();
        int lastIndex = flowList.ItemCount - 1;
        flowList.Bind(lastIndex, data);
        flowList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
        flowList.PickLastItem(SelectedState.Selected1);
    }
    /// <summary>
    /// Binds the data at idx + 1, the slot after idx, and picks the inserted row by its ItemID.
    /// </summary>
    public static void InsertFlow(UIList3 flowList, DataListItem data, int idx)
    {
        UIListItem3 insertedItem = flowList.InsertEmptyItem(idx);
        flowList.Bind(idx + 1, data);
        flowList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
        flowList.Pick(insertedItem.ItemID, SelectedState.Selected1);
    }
    /// <summary>
    /// Both the name shown in column 0 and the Flow object's own name change, so the saved data
    /// matches what the list shows.
    /// </summary>
    public static void RenameFlow(UIList3 flowList, int idx, DataListItem data, string newName)
    {
        data.attributes[0] = newName;
        (data.attributes[1] as Motion2.Flow).name = newName;
        flowList.Bind(idx, data);
        flowList.Pick(idx, SelectedState.Selected1);
    }
    public static void RemoveFlow(UIList3 flowList, int idx)
    {
        // After the deletion the last row becomes picked, whatever was picked before.
        flowList.Delete(idx);
        flowList.PickLastItem(SelectedState.Selected1);
    }
    public UIItemBase FindFlow(string targetName)
    {
        // Returns the first row whose name matches exactly, or null when none does.
        for (int i = 0; i < flowWindow.flowList.items.Count; i++)
        {
            if (targetName.Equals(flowWindow.flowList.items[i].GetData<string>(0)))
                return flowWindow.flowList.items[i];
        }
        return null;
    }

    // On Page
    public bool IgnoredPageEvent
    {
        // Page clicks are ignored while a modal window is open, the page window is closed, the
        // parameter or weight window is open, the pose window is selected, the page list editor is
        // open, or playback is pressed.
        get
        {
            return IgnoredKey2 ||
                   !pageWindow.IsOpened ||
                   controlParamWindow.IsOpened ||
                   weightGroupWindow.IsOpened ||
                   poseWindow.IsSelected ||
                   pageWindow.pageEditWindow.IsOpened ||
                   player.IsPressedPlayButton;
        }
    }
    public void OnClickAscendingSortPageList()
    {
        pageWindow.pageList3.Sort(SortOrder.AscendingString, 0);
    }
    public void OnClickDescendingSortPageList()
    {
        pageWindow.pageList3.Sort(SortOrder.DesendingString, 0);
    }
    public void OnClickCustomSortPageList()
    {
        pageWindow.customSortButton.IsChecked = !pageWindow.customSortButton.IsChecked;
        pageWindow.pageList3.useDragdropOrScroll = pageWindow.customSortButton.IsChecked;
    }
    public void OnClickPageListWindow()
    {
        if (IgnoredPageEvent)
            return;
        pageWindow.pageEditWindow.Open();
        pageWindow.pageList3.AutoScroll();
    }
    public void OnClickNewPage()
    {
        if (IgnoredKey2)
            return;
        if (!pageWindow.pageEditWindow.IsOpened || !pageWindow.IsOpened)
            return;
        // Needs both the page window and its page list editor open.
        _OpenNewPage();
    }
    public void OnClickEditPage()
    {
        // Opens the page picked in the flow window's page list for editing. The picked row's
        // ItemID is passed to pageList3.Pick, so both lists must number the same page alike.
        if (flowWindow.pageList.PickedItems.Count == 0)
            return;
        pageWindow.pageList3.Pick(flowWindow.pageList.PickedItem.ItemID, SelectedState.Selected1);
        pageWindow.UpdateEditedPage();
        mainTabGroup.Tab((int)MainTab.Page);
    }
    bool _IsInUse(Motion2.Page page)
    {
        foreach (UIItemBase item in flowWindow.flowList.items)
        {
            Motion2.Flow flow = item.GetData<Motion2.Flow>(1);
            foreach (Motion2.FlowUnit unit in flow.unitList)
            {
                // A page is in use when any unit of any flow refers to it, by reference, as its
                // main or exit page.
                if ((object)page == (object)unit.main || (object)page == (object)unit.exit)
                {
                    Log(LogType.Error, "This motion unit is in use.");
                    return true;
                }
            }
        }
        return false;
    }
    public void OnClickEditPage2()
    {
        if (flowWindow.pageList2.PickedItems.Count == 0)
            return;
        // Finds the page in pageList3 by the name shown in the second flow page list.
        string pageName = flowWindow.pageList2.PickedItem.GetData<string>(0);
        UIItemBase pageItem = FindPage(pageName);
        pageWindow.pageList3.Pick(pageItem, SelectedState.Selected1);
        pageWindow.UpdateEditedPage();
        mainTabGroup.Tab((int)MainTab.Page);
    }
    public UIItemBase FindPage(string targetName)
    {
        for (int i = 0; i < pageWindow.pageList3.items.Count; i++)
        {
            if (targetName.Equals(pageWindow.pageList3.items[i].GetData<string>(0)))
                return pageWindow.pageList3.items[i];
        }
        return null;
    }
    public void OnClickRenamePage3()
    {
        if (IgnoredKey2)
            return;
        if (!pageWindow.pageEditWindow.IsOpened)
            return;
        if (pageWindow.pageList3.PickedItems.Count == 0)
            return;
        _OpenRenamePage(pageWindow.pageList3.PickedItem);
    }
    public void OnClickDeletePage3()
    {
        if (IgnoredKey2)
            return;
        if (!pageWindow.pageEditWindow.IsOpened)
            return;
        if (pageWindow.pageList3.PickedItems.Count == 0)
            return;
        // As with flows, the last page cannot be deleted.
        if (pageWindow.pageList3.ItemCount == 1)
        {
            Log(LogType.Error, "At least one item must exist.");
            return;
        }
        _OpenDeletePage(pageWindow.pageList3.PickedItem);
    }
    public void OnClickDuplicatePage3()
    {
        if (IgnoredKey2)
            return;
        if (!pageWindow.pageEditWindow.IsOpened)
            return;
        if (pageWindow.pageList3.PickedItems.Count == 0)
            return;
        _OpenDuplicatePage(pageWindow.pageList3.PickedItem);
    }
    void _OpenNewPage()
    {
        // Clears onCancel so that a cancel handler left by an earlier prompt is no longer
        // attached.
        promptWindow.textEditor.SetText(string.Empty, 18);
        promptWindow.textViewer.Text = "Enter a name for the new motion unit.";
        promptWindow.OpenAtCenter();
        promptWindow.onCancel = null;
        promptWindow.onOK = delegate() {
            string newName = promptWindow.textEditor.Text;
            if (_IsCorrectPageName(newName))
                pageWindow.NewPage(newName);
        };
    }
    void _OpenRenamePage(UIItemBase pageItem)
    {
        string oldName = pageItem.GetData<string>(0);
        promptWindow.textEditor.SetText(oldName, 18);
        promptWindow.textViewer.Text = "Enter a new name of the selected motion unit.";
        promptWindow.OpenAtCenter();
        promptWindow.onCancel = null;
        promptWindow.onOK = delegate() {
            string newName = promptWindow.textEditor.Text;
            if (_IsCorrectPageName(newName))
            {
                // After the rename, the flow diagram is reloaded and the unit that was picked is
                // picked again by index when the flow window is open; with no pick, index 0 is
                // used.
                DataListItem data = pageItem.GetData();
                int itemIndex = pageItem.ItemIndex;
                pageWindow.RenamePage(newName, data, itemIndex);
                int unitIndex = 0;
                UIItemBase pickedUnit = flowWindow.flowDiagram.PickedItem;
                if (pickedUnit != null)
                    unitIndex = pickedUnit.ItemIndex;
                flowWindow.LoadFlowUnit();
                if (flowWindow.IsOpened)
                    flowWindow.flowDiagram.Pick(unitIndex, SelectedState.Selected1);
            }
        };
    }
    void _OpenDeletePage(UIItemBase pageItem)
    {
        confirmWindow.textViewer.Text = "Delete this motion unit?";
        confirmWindow.OpenAtCenter();
        confirmWindow.onCancel = null;
        confirmWindow.onOK = delegate() {
            // Deletion is refused while any flow unit still uses the page.
            Motion2.Page page = pageItem.GetData<Motion2.Page>(1);
            if (!_IsInUse(page))
            {
                int itemID = pageItem.ItemID;
                pageWindow.DeletePage(itemID);
            }
        };
    }
    void _OpenDuplicatePage(UIItemBase pageItem)
    {
        string oldName = pageItem.GetData<string>(0);
        string[] pageNames = pageWindow.pageList3.GetColumns<string>(0);
        // The suggested name is checked by NewUniqueName against every page name.
        string uniqueName = NewUniqueName(oldName, pageNames);
        promptWindow.textEditor.SetText(uniqueName, 18);
        promptWindow.textViewer.Text = "Enter name for duplicated motion unit.";
        promptWindow.OpenAtCenter();
        promptWindow.onCancel = null;
        promptWindow.onOK = delegate() {
            string newName = promptWindow.textEditor.Text;
            if (_IsCorrectPageName(newName))
            {
                DataListItem data = pageItem.GetData();
                pageWindow.DuplicatePage(newName, data, pageItem.ItemID);
            }
        };
    }
    /// <summary>
    /// Same rules as for flow names, applied to pageList3: not empty and not an exact duplicate.
    /// </summary>
    bool _IsCorrectPageName(string newName)
    {
        if (string.IsNullOrEmpty(newName))
        {
            Log(LogType.Error, "Did not specify a motion unit name.");
            return false;
        }
        foreach (UIItemBase item in pageWindow.pageList3.items)
        {
            if (newName.Equals(item.GetData<string>(0)))
            {
                Log(LogType.Error, "A duplicated motion unit name was specified.");
                return false;
            }
        }
        return true;
    }
    public void OnClickInsertStep()
    {
        if (IgnoredPageEvent)
            return;
        // Steps are inserted into the picked page, so a page must exist.
        if (pageWindow.pageList3.PickedItem == null)
        {
            Log(LogType.Error, "Please create new motion unit.");
            return;
        }
        pageWindow.InsertStep();
    }
    public void OnClickRemoveStep()
    {
        if (IgnoredPageEvent)
            return;
        pageWindow.RemoveStep();
    }
    public void OnClickEditFrame()
    {
        if (IgnoredPageEvent)
            return;
        pageWindow.EditFrameNumber();
    }
    public void OnClickEditTime()
    {
        if (IgnoredPageEvent)
            return;
        pageWindow.EditTimeNumber();
    }
    /// <summary>
    /// Same row layout as LoadFlowList: name in column 0, the Page object in column 1, then the
    /// first row is picked.
    /// </summary>
    public static void LoadPageList(UIList3 pageList, List<Motion2.Page> pageDataList)
    {
        pageList.Clear();
        for (int i = 0; i < pageDataList.Count; i++)
        {
            DataListItem data = new DataListItem(2);
            data.attributes[0] = pageDataList[i].name;
            data.attributes[1] = pageDataList[i];
            pageList.AddItem();
            pageList.Bind(i, data);
        }
        pageList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
        pageList.Pick(0, SelectedState.Selected1);
    }
    public static void AddPage(UIList3 pageList, DataListItem data)
    {
        pageList.AddItem();
        int lastIndex = pageList.ItemCount - 1;
        pageList.Bind(lastIndex, data);
        pageList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
        pageList.PickLastItem(SelectedState.Selected1);
    }
    public static void InsertPage(UIList3 pageList, DataListItem data, int idx)
    {
        UIListItem3 insertedItem = pageList.InsertEmptyItem(idx);
        pageList.Bind(idx + 1, data);
        pageList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
        pageList.Pick(insertedItem.ItemID, SelectedState.Selected1);
    }
    public static void UpdatePage(UIList3 pageList, DataListItem data, int idx)
    {
        // Rebinds the row in place; it is picked only while the list is open.
        pageList.Bind(idx, data);
        if (pageList.IsOpened)
            pageList.Pick(idx, SelectedState.Selected1);
    }
    public static void RemovePage(UIList3 pageList, int idx)
    {
        pageList.Delete(idx);
        pageList.PickLastItem(SelectedState.Selected1);
    }

    // On Pose
    public bool IsAutoSyncMode
    {
        // Auto sync mode is the sync button's checked state. Setting this property updates the
        // button, and the button is what _AutoModeRoutine polls.
        get { return poseWindow.autoSyncModeButton.IsChecked; }
        set { poseWindow.autoSyncModeButton.IsChecked = value; }
    }
    /// <summary>
    /// Lock set at the start and cleared at the end of _OnClickTorque, _OnClickTorqueOn,
    /// _OnClickTorqueOff, _OnClickSetPose, _OnClickGetPose, SynchronizeMainPose and
    /// SynchronizeOffsetPose. Click handlers refuse to start while it is set, and _AutoModeRoutine
    /// waits.
    /// </summary>
    public static bool IsAutoSynchronizing { get; set; }

    public void OnClickCoarsePositioningMode()
    {
        if (IgnoredKey2)
            return;
        if (IgnoredPageEvent)
            return;
        // Mode 0 is coarse and mode 1 fine positioning.
        poseWindow.SwitchPositioningMode(0);
    }
    public void OnClickFinePositioningMode()
    {
        if (IgnoredKey2)
            return;
        if (IgnoredPageEvent)
            return;
        poseWindow.SwitchPositioningMode(1);
    }
    public void OnClickMirror()
    {
        if (IgnoredKey2)
            return;
        if (IgnoredPageEvent)
            return;
        if (poseWindow.jointList.PickedItems.Count == 0)
            return;

        // Pose-table row indexes are used as indexes into model.Joints, so the table rows follow
        // the model's joint order.
        Motion3DModel model = modelController.MainModel;
        List<int> pickedIndexes = poseWindow.jointList.PickedIndexes;
        // All picked ids and angles are read before any row is written, so a pair picked together
        // swaps correctly: with joints 1 and 2 mirrored at 30 and 10 degrees, joint 2 becomes -30
        // and joint 1 becomes -10.
        List<int> pickedIDs = new List<int>();
        List<float> pickedAngles = new List<float>();
        for (int i = 0; i < pickedIndexes.Count; i++)
        {
            int id = model.Joints[pickedIndexes[i]].id;
            float angle = poseWindow.jointList.items[pickedIndexes[i]].GetData<float>(1);
            pickedIDs.Add(id);
            pickedAngles.Add(angle);
        }

        bool mirrorIsMissing = true;
        for (int i = 0; i < pickedIndexes.Count; i++)
        {
            int index = pickedIndexes[i];
            // A negative mirror id, or one with no joint in the model, is skipped; otherwise the
            // mirror joint's row gets the negated angle.
            int idMirror = model.Joints[index].mirrorID;
            if (idMirror < 0)
                continue;
            int mirrorIndex = model.Joints.FindIndex(delegate(Motion2.Joint j) {
                return j.id == idMirror;
            });
            if (mirrorIndex < 0)
                continue;
            mirrorIsMissing = false;
            float angle = pickedAngles[i];
            if (pickedIDs.Contains(idMirror))
                poseWindow.jointList.items[mirrorIndex].SetData(1, -angle);
            else
                poseWindow.jointList.items[mirrorIndex].SetData(1, -angle);
        }

        // The pose is applied and the insert-key button enabled only when at least one mirror was
        // written; otherwise the error is logged.
        if (!mirrorIsMissing)
        {
            poseWindow.SetPose(new Motion2.Pose(poseWindow.VirtualPose));
            pageWindow.ForceEnableInsertKeyButton();
        }
        else
        {
            Log(LogType.Error, "Mirror-ID is not specified.");
        }
    }
    /// <summary>
    /// Negates each picked joint angle in place, so 30 becomes -30, with no clamp to the joint's
    /// limits, then applies the pose and refreshes the angle window.
    /// </summary>
    public void OnClickSymmetricalizeY()
    {
        if (poseWindow.jointList.PickedItems.Count == 0)
            return;
        foreach (UIItemBase item in poseWindow.jointList.PickedItems)
        {
            float angle = item.GetData<float>(1);
            item.SetData(1, -angle);
        }
        poseWindow.SetPose(new Motion2.Pose(poseWindow.VirtualPose));
        poseWindow.angleAssignmentWindow.RefreshValue();
    }
    public void OnClickSymmetricalizeX()
    {
        if (poseWindow.jointList.PickedItems.Count == 0)
            return;
        List<UIItemBase> pickedItems = new List<UIItemBase>();
        List<SelectedState> pickedStates = new List<SelectedState>();
        foreach (UIItemBase item in poseWindow.jointList.PickedItems)
        {
            float angle = item.GetData<float>(1);
            // Reflects the angle across 90 degrees: 30 becomes 150, -30 becomes -150, and 0
            // becomes -180. The result is then clamped to the joint's minimum and maximum, looked
            // up by row index.
            angle = angle > 0f ? 180f - angle : -180f - angle;
            float maxAngle = modelController.MainModel.MaxAngles[item.ItemIndex];
            float minAngle = modelController.MainModel.MinAngles[item.ItemIndex];
            angle = angle > maxAngle ? maxAngle : (angle < minAngle ? minAngle : angle);
            item.SetData(1, angle);
            pickedItems.Add(item);
            pickedStates.Add(item.SelectedState);
        }
        // The picked rows and their selection states are saved during the loop; then the selection
        // is reset and each row is re-picked with its own state.
        poseWindow.jointList.ResetPickedItems();
        for (int i = 0; i < pickedItems.Count; i++)
            poseWindow.jointList.ForcePick(pickedItems[i], pickedStates[i]);
    }
    public void OnClickSymmetricalizeXY()
    {
        if (poseWindow.jointList.PickedItems.Count == 0)
            return;
        List<UIItemBase> pickedItems = new List<UIItemBase>();
        List<SelectedState> pickedStates = new List<SelectedState>();
        foreach (UIItemBase item in poseWindow.jointList.PickedItems)
        {
            float angle = item.GetData<float>(1);
            // Shifts the angle by half a turn toward zero: 30 becomes -150, -30 becomes 150, and 0
            // becomes 180 before clamping.
            angle = angle > 0f ? angle - 180f : angle + 180f;
            float maxAngle = modelController.MainModel.MaxAngles[item.ItemIndex];
            float minAngle = modelController.MainModel.MinAngles[item.ItemIndex];
            angle = angle > maxAngle ? maxAngle : (angle < minAngle ? minAngle : angle);
            item.SetData(1, angle);
            pickedItems.Add(item);
            pickedStates.Add(item.SelectedState);
        }
        poseWindow.jointList.ResetPickedItems();
        for (int i = 0; i < pickedItems.Count; i++)
            poseWindow.jointList.ForcePick(pickedItems[i], pickedStates[i]);
    }
    public void OnClickTorque()
    {
        // Toggling torque needs no modal window, page events allowed, a ready robot and auto sync
        // off. While another robot coroutine holds the lock, the user is asked to retry.
        if (IgnoredKey2)
            return;
        if (IgnoredPageEvent)
            return;
        if (!CommanderIsReady)
            return;
        if (IsAutoSyncMode)
            return;
        if (IsAutoSynchronizing)
        {
            Log(LogType.Error, "Please try again in a few seconds.");
            return;
        }
        StartCoroutine(_OnClickTorque());
    }
    protected IEnumerator _OnClickTorque()
    {
        IsAutoSynchronizing = true;
        progressWindow.titleText.text = "Waiting...";
        progressWindow.Open();
        // Acts on the picked rows, or on every row when none is picked.
        List<UIItemBase> items = poseWindow.jointList.PickedItems.Count == 0 ? poseWindow.jointList.items : poseWindow.jointList.PickedItems;
        List<UIItemBase> off = new List<UIItemBase>();
        List<UIItemBase> on = new List<UIItemBase>();
        // Column 3 holds the torque mark: O for on, X for off, ? for unknown. Rows marked O are
        // switched off, and all others, X and ? alike, are switched on.
        string[] torques = poseWindow.jointList.GetColumns<string>(3);
        for (int i = 0; i < items.Count; i++)
        {
            if (torques[items[i].ItemIndex] == "O")
                off.Add(items[i]);
            else
                on.Add(items[i]);
        }
        // Off requests are sent before on requests, each waiting for the commander to finish.
        if (off.Count > 0)
            yield return StartCoroutine(_SetTorque(false, off));
        if (on.Count > 0)
            yield return StartCoroutine(_SetTorque(true, on));
        progressWindow.Close();
        IsAutoSynchronizing = false;
    }
    public void OnClickTorqueOn()
    {
        // Unlike OnClickTorque, this checks only the connection and the lock, not modal windows,
        // page state or auto sync mode; OnClickTorqueOff does the same.
        if (!CommanderIsReady)
            return;
        if (IsAutoSynchronizing)
        {
            Log(LogType.Error, "Please try again in a few seconds.");
            return;
        }
        StartCoroutine(_OnClickTorqueOn());
    }
    protected IEnumerator _OnClickTorqueOn()
    {
        IsAutoSynchronizing = true;
        progressWindow.titleText.text = "Waiting...";
        progressWindow.Open();
        List<UIItemBase> items = poseWindow.jointList.PickedItems.Count == 0 ? poseWindow.jointList.items : poseWindow.jointList.PickedItems;
        yield return StartCoroutine(_SetTorque(true, items));
        progressWindow.Close();
        IsAutoSynchronizing = false;
    }
    public void OnClickTorqueOff()
    {
        if (!CommanderIsReady)
            return;
        if (IsAutoSynchronizing)
        {
            Log(LogType.Error, "Please try again in a few seconds.");
            return;
        }
        StartCoroutine(_OnClickTorqueOff());
    }
    protected IEnumerator _OnClickTorqueOff()
    {
        IsAutoSynchronizing = true;
        progressWindow.titleText.text = "Waiting...";
        progressWindow.Open();
        List<UIItemBase> items = poseWindow.jointList.PickedItems.Count == 0 ? poseWindow.jointList.items : poseWindow.jointList.PickedItems;
        yield return StartCoroutine(_SetTorque(false, items));
        progressWindow.Close();
        IsAutoSynchronizing = false;
    }
    public void OnClickSetPose()
    {
        if (IgnoredKey2)
            return;
        if (IgnoredPageEvent)
            return;
        if (!CommanderIsReady)
            return;
        if (IsAutoSyncMode)
            return;
        if (IsAutoSynchronizing)
        {
            Log(LogType.Error, "Please try again in a few seconds.");
            return;
        }
        Debug.Log("SET ROBOT POSE");
        StartCoroutine(_OnClickSetPose());
    }
    protected IEnumerator _OnClickSetPose()
    {
        IsAutoSynchronizing = true;
        progressWindow.titleText.text = "Waiting...";
        progressWindow.Open();
        List<UIItemBase> items = poseWindow.jointList.PickedItems.Count == 0 ? poseWindow.jointList.items : poseWindow.jointList.PickedItems;
        int[] ids = new int[items.Count];
        int[] pose = new int[items.Count];
        List<int> torques = new List<int>();
        // For each row, column 0 gives the id and column 1 the target angle, which is converted to
        // the motor's binary value by the row's ItemID. Rows whose torque mark is X are collected.
        for (int i = 0; i < items.Count; i++)
        {
            ids[i] = items[i].GetData<int>(0);
            float angle = items[i].GetData<float>(1);
            pose[i] = MotionCompiler.Instance.ConvertDegreeToBinary(items[i].ItemID, angle);
            if (items[i].GetData<string>(3) == "X")
                torques.Add(ids[i]);
        }
        // Collected joints get torque switched on before the pose is sent; the pose reply then
        // updates the robot columns of the table.
        if (torques.Count > 0)
        {
            CoroutineIntArray retVal = new CoroutineIntArray(torques.Count);
            yield return StartCoroutine(_motionCommander.TorqueOnOff(torques.ToArray(), true, retVal));
        }
        CoroutineIntArray returnPose = new CoroutineIntArray(ids.Length);
        yield return StartCoroutine(_motionCommander.SetPose(ids, pose, returnPose));
        _UpdateRobotPoseTable(ids, returnPose.data);
        progressWindow.Close();
        IsAutoSynchronizing = false;
    }
    public void OnClickGetPose()
    {
        if (IgnoredKey2)
            return;
        if (IgnoredPageEvent)
            return;
        if (!CommanderIsReady)
            return;
        if (IsAutoSyncMode)
            return;
        if (IsAutoSynchronizing)
        {
            Log(LogType.Error, "Please try again in a few seconds.");
            return;
        }
        Debug.Log("GET ROBOT POSE");
        StartCoroutine(_OnClickGetPose());
    }
    protected IEnumerator _OnClickGetPose()
    {
        // Makes no robot request: it copies the robot angles already shown in column 2 into the
        // virtual pose. Rows showing ? are skipped, and the insert-key button is enabled only if
        // some angle was copied.
        IsAutoSynchronizing = true;
        progressWindow.titleText.text = "Waiting...";
        progressWindow.Open();
        List<UIItemBase> items = poseWindow.jointList.PickedItems.Count == 0 ? poseWindow.jointList.items : poseWindow.jointList.PickedItems;
        Motion2.Pose robotPose = poseWindow.GetPose();
        bool isChangingPose = false;
        for (int i = 0; i < items.Count; i++)
        {
            string robotAngleText = Convert.ToString(items[i].GetData(2));
            if (robotAngleText == "?")
                continue;
            float robotAngle = items[i].GetData<float>(2);
            // Angles are stored in the pose's angle list by the row's ItemID.
            robotPose.angleList[items[i].ItemID] = robotAngle;
            isChangingPose = true;
        }
        poseWindow.SetPose(robotPose);
        if (isChangingPose)
            pageWindow.ForceEnableInsertKeyButton();
        progressWindow.Close();
        IsAutoSynchronizing = false;
        yield break;
    }
    public void OnClickTorqueOnAndGetPose()
    {
        if (IgnoredKey2)
            return;
        if (IgnoredPageEvent)
            return;
        if (!CommanderIsReady)
            return;
        if (IsAutoSyncMode)
            return;
        if (IsAutoSynchronizing)
        {
            Log(LogType.Error, "Please try again in a few seconds.");
            return;
        }
        StartCoroutine(_OnClickTorqueOnAndGetPose());
    }
    protected IEnumerator _OnClickTorqueOnAndGetPose()
    {
        // Runs the two coroutines in turn; each takes and releases the lock on its own.
        yield return StartCoroutine(_OnClickTorqueOn());
        yield return StartCoroutine(_OnClickGetPose());
    }
    public IEnumerator SynchronizeRobotTable()
    {
        // Runs after connecting while a model is loaded. Every joint the robot reports is checked
        // against the model's expected motor resolution and angle range; the first mismatch waits
        // 1 s, logs the joint id with its resolution and range, and disconnects.
        Debug.Log("READ ROBOT POSE & SET 3D TABLE");
        foreach (Motion2.Joint joint in Commander.Joints)
        {
            MotionMotorDesign motorDesign = DesignDB.FindMotorDesign(joint.partName);
            bool validDevice = modelController.MainModel.CheckHardwareSpecification(joint.id, motorDesign.resolution, motorDesign.angleRange);
            if (!validDevice)
            {
                yield return new WaitForSeconds(1f);
                string log = string.Format("{0}{1}",
                    SingletonBase<Localization>.Instance.Get("Please try again after removing not available motor in this 3D robot."),
                    string.Format("*ID[{0}]: {1}, {2}", joint.id, motorDesign.resolution, motorDesign.angleRange));
                Log(LogType.Error, log);
                yield return StartCoroutine(_ExitRobotAndDisconnect());
                yield break;
            }
        }

        // With all motors valid, offsets are read and cached, and torque is switched on for every
        // model joint, its reply used as the current pose. The table and then the virtual pose
        // take the robot angles of the picked rows, or all rows, skipping ?. This routine does not
        // take the lock.
        int[] ids = modelController.MainModel.ChangedIDs;
        CoroutineIntArray offset = new CoroutineIntArray(ids.Length);
        CoroutineIntArray pose = new CoroutineIntArray(ids.Length);
        yield return StartCoroutine(_motionCommander.GetOffset(ids, offset));
        CacheOffsets(ids, offset.data);
        yield return StartCoroutine(_motionCommander.TorqueOnOff(ids, true, pose));
        _UpdateRobotPoseTable(ids, pose.data);

        List<UIItemBase> items = poseWindow.jointList.PickedItems.Count == 0 ? poseWindow.jointList.items : poseWindow.jointList.PickedItems;
        Motion2.Pose robotPose = poseWindow.GetPose();
        for (int i = 0; i < items.Count; i++)
        {
            string robotAngleText = Convert.ToString(items[i].GetData(2));
            if (robotAngleText == "?")
                continue;
            float robotAngle = items[i].GetData<float>(2);
            robotPose.angleList[items[i].ItemID] = robotAngle;
        }
        poseWindow.SetPose(robotPose);
    }
    IEnumerator _AutoModeRoutine()
    {
        // Polls every 1.5 s on mobile and every 1 s elsewhere.
        float waitTime = PlatformPluginsManager.IsMobile ? 1.5f : 1f;
        while (true)
        {
            // Idles while auto sync is off, no robot is ready, playback is pressed, the commander
            // is busy or the lock is held. The || chain stops at !CommanderIsReady, so IsBusy is
            // read only once a commander exists.
            if (!IsAutoSyncMode || !CommanderIsReady || player.IsPressedPlayButton || _motionCommander.IsBusy || IsAutoSynchronizing)
                yield return new WaitForSeconds(waitTime);
            else if (offsetWindow.IsOffsetMode)
                yield return StartCoroutine(SynchronizeOffsetPose(waitTime));
            else
                yield return StartCoroutine(SynchronizeMainPose(waitTime));
        }
    }
    public IEnumerator SynchronizeMainPose(float waitTime)
    {
        if (!modelController.IsReady)
            yield break;
        // Sends the virtual pose, then holds the lock for waitTime more before releasing it.
        IsAutoSynchronizing = true;
        yield return StartCoroutine(_SetPose(poseWindow.VirtualPose));
        yield return new WaitForSeconds(waitTime);
        IsAutoSynchronizing = false;
    }
    public IEnumerator SynchronizeOffsetPose(float waitTime)
    {
        if (!modelController.IsReady)
            yield break;
        // Sends the offset window's offsets for every model joint and caches them, waits, sends
        // the initial pose and waits again. The packet commander splits waitTime 0.2 and 0.8, and
        // others 0.5 and 0.5, so both total waitTime; with 1 s, the packet commander waits 0.2 s,
        // then 0.8 s.
        IsAutoSynchronizing = true;
        int[] ids = modelController.MainModel.ChangedIDs;
        int[] offsetPose = MotionCompiler.Instance.ConvertOffsetPose(offsetWindow.OffsetDelta);
        yield return StartCoroutine(_motionCommander.SetOffset(ids, offsetPose));
        CacheOffsets(ids, offsetPose);
        yield return new WaitForSeconds(waitTime * (_motionCommander is MotionPacketCommander ? 0.2f : 0.5f));
        yield return StartCoroutine(_SetPose(offsetWindow.InitialPose));
        yield return new WaitForSeconds(waitTime * (_motionCommander is MotionPacketCommander ? 0.8f : 0.5f));
        IsAutoSynchronizing = false;
    }
    IEnumerator _SetTorque(bool onOff, List<UIItemBase> items)
    {
        // Sends torque on or off for the ids in column 0 of the given rows; with no rows it uses
        // every model joint. The reply fills the table's robot angle and torque columns.
        List<int> idList = new List<int>();
        for (int i = 0; i < items.Count; i++)
        {
            int id = items[i].GetData<int>(0);
            idList.Add(id);
        }
        int[] ids = idList.Count > 0 ? idList.ToArray() : modelController.MainModel.ChangedIDs;
        CoroutineIntArray pose = new CoroutineIntArray(ids.Length);
        yield return StartCoroutine(_motionCommander.TorqueOnOff(ids, onOff, pose));
        _UpdateRobotPoseTable(ids, pose.data);
    }
    IEnumerator _SetPose(float[] degreePose)
    {
        // Converts the degree pose to binary for every model joint. Without a commander nothing is
        // sent, but the table is still updated from returnPose.
        int[] ids = modelController.MainModel.ChangedIDs;
        int[] binaryPose = MotionCompiler.Instance.ConvertPose(degreePose);
        CoroutineIntArray returnPose = new CoroutineIntArray(ids.Length);
        if (_motionCommander != null)
            yield return StartCoroutine(_motionCommander.SetPose(ids, binaryPose, returnPose));
        _UpdateRobotPoseTable(ids, returnPose.data);
    }
    public void ProcessOffset(int[] ids, int[] pose, bool plusOrMinus)
    {
        // Adds or subtracts each joint's cached offset in a binary pose, in place, and only for
        // the packet commander. Invalid-state entries are skipped. A result below 0 becomes 0, and
        // a result above the joint's resolution becomes the resolution minus 1: with resolution
        // 4096, 4100 gives 4095.
        if (!(_motionCommander is MotionPacketCommander))
            return;
        for (int i = 0; i < ids.Length; i++)
        {
            if (pose[i] == MotionCompiler.MotorInvalidState)
                continue;
            // jointIndex is the id's position in ChangedIDs, which is also its index into
            // Resolutions.
            int jointIndex = Array.IndexOf(modelController.MainModel.ChangedIDs, ids[i]);
            int value = plusOrMinus ? pose[i] + cachedOffsets[ids[i]] : pose[i] - cachedOffsets[ids[i]];
            if (value < 0)
                value = 0;
            else if (modelController.MainModel.Resolutions[jointIndex] < value)
                value = modelController.MainModel.Resolutions[jointIndex] - 1;
            pose[i] = value;
        }
    }
    public void CacheOffsets(int[] ids, int[] offsets)
    {
        // Stores offsets by joint id. A raw value above the joint's resolution is stored as the
        // resolution minus the value, which is negative: with resolution 4096, raw 4106 is stored
        // as -10, while 4000 is stored unchanged.
        for (int i = 0; i < ids.Length; i++)
        {
            int jointIndex = Array.IndexOf(modelController.MainModel.ChangedIDs, ids[i]);
            int resolution = modelController.MainModel.Resolutions[jointIndex];
            cachedOffsets[ids[i]] = offsets[i] > resolution ? resolution - offsets[i] : offsets[i];
        }
    }
    void _UpdatePickedRobotPoseTable(int[] partialPose)
    {
        // partialPose is aligned with the picked rows in their pick order.
        List<UIItemBase> items = poseWindow.jointList.PickedItems;
        for (int i = 0; i < items.Count; i++)
        {
            string torque = items[i].GetData<string>(3);
            _UpdateRobotPoseTableItem(items[i], partialPose[i], torque);
        }
    }
    void _UpdateRobotPoseTable(int[] ids, int[] binaryPose)
    {
        // Rows are matched to the reply by the joint id in column 0; rows whose id is not in ids
        // keep their values.
        List<UIItemBase> items = poseWindow.jointList.items;
        for (int i = 0; i < items.Count; i++)
        {
            int id = items[i].GetData<int>(0);
            int poseIndex = Array.IndexOf(ids, id);
            if (poseIndex > -1)
            {
                string torque = items[i].GetData<string>(3);
                _UpdateRobotPoseTableItem(items[i], binaryPose[poseIndex], torque);
            }
        }
    }
    void _UpdateRobotPoseTableItem(UIItemBase item, int binary, string torque)
    {
        // A torque-off reply marks the row X and shows an unknown angle; any other valid value
        // marks it O and shows the degree; the invalid marker sets both columns to ?. The torque
        // column is written only when its mark changes.
        if (binary == MotionCompiler.MotorTorqueOff)
        {
            if (torque != "X")
                item.SetData(3, "X");
            item.SetData(2, "?");
        }
        else if (binary != MotionCompiler.MotorInvalidState)
        {
            if (torque != "O")
                item.SetData(3, "O");
            float degree = MotionCompiler.Instance.ConvertBinaryToDegree(item.ItemID, binary);
            item.SetData(2, degree);
        }
        else
        {
            item.SetData(3, "?");
            item.SetData(2, "?");
        }
    }

    // On Weight Group
    public void OnClickNewGroup()
    {
        // Starts a new weight group, hiding the joint control window while the group editor is
        // open. Both callbacks are reset to null before the += chains, so handlers from an earlier
        // edit do not pile up. Each chain closes the viewer, acts, and reopens the joint control
        // window, and the name prompt opens on top.
        if (IgnoredKey2)
            return;
        if (IgnoredPageEvent)
            return;
        poseWindow.jointContolWindow.Close();
        weightGroupWindow.ReadyWeightTable();
        weightGroupWindow.Open();
        weightGroupWindow.OpenWeightViewer();
        weightGroupWindow.onCancel = null;
        weightGroupWindow.onCancel += weightGroupWindow.CloseWeightViewer;
        weightGroupWindow.onCancel += weightGroupWindow.RepickGroup;
        weightGroupWindow.onCancel += poseWindow.jointContolWindow.Open;
        weightGroupWindow.onOK = null;
        weightGroupWindow.onOK += weightGroupWindow.CloseWeightViewer;
        weightGroupWindow.onOK += weightGroupWindow.NewGroup;
        weightGroupWindow.onOK += poseWindow.jointContolWindow.Open;
        OnClickEditGroupName();
    }
    public void OnClickEditGroup()
    {
        if (IgnoredKey2)
            return;
        if (IgnoredPageEvent)
            return;
        // Editing needs a picked group and loads its weights; OK saves them, while cancel discards
        // them without repicking.
        if (weightGroupWindow.IsNotPickedGroup)
        {
            Log(LogType.Error, "Please try again after selecting the joint group.");
            return;
        }
        poseWindow.jointContolWindow.Close();
        weightGroupWindow.LoadWeightTable();
        weightGroupWindow.Open();
        weightGroupWindow.OpenWeightViewer();
        weightGroupWindow.onCancel = null;
        weightGroupWindow.onCancel += weightGroupWindow.CloseWeightViewer;
        weightGroupWindow.onCancel += poseWindow.jointContolWindow.Open;
        weightGroupWindow.onOK = null;
        weightGroupWindow.onOK += weightGroupWindow.CloseWeightViewer;
        weightGroupWindow.onOK += weightGroupWindow.SaveWeightTable;
        weightGroupWindow.onOK += poseWindow.jointContolWindow.Open;
    }
    public void OnClickDeleteGroup()
    {
        if (IgnoredKey2)
            return;
        if (IgnoredPageEvent)
            return;
        if (weightGroupWindow.IsNotPickedGroup)
        {
            Log(LogType.Error, "Please try again after selecting the joint group.");
            return;
        }
        // The group is deleted only after confirmation; onOK is reset first so that DeleteGroup is
        // the only handler.
        confirmWindow.textViewer.Text = "Delete this joint group?";
        confirmWindow.Open();
        confirmWindow.onOK = null;
        confirmWindow.onOK += weightGroupWindow.DeleteGroup;
    }
    public void OnClickEditGroupName()
    {
        // Seeds the prompt with the group's current name and writes the text back on OK without
        // further checks.
        promptWindow.textViewer.Text = "Enter a name for new joint group.";
        promptWindow.textEditor.SetText(weightGroupWindow.NameInputText, 18);
        promptWindow.Open();
        promptWindow.onOK = delegate() {
            weightGroupWindow.NameInputText = promptWindow.textEditor.Text;
        };
    }
    public void OnClickSelectGroup0()
    {
        // The ten handlers select a group by list position 0 to 9; the error message names the Alt
        // shortcut for the same index.
        _SelectGroup(0);
    }
    public void OnClickSelectGroup1()
    {
        _SelectGroup(1);
    }
    public void OnClickSelectGroup2()
    {
        _SelectGroup(2);
    }
    public void OnClickSelectGroup3()
    {
        _SelectGroup(3);
    }
    public void OnClickSelectGroup4()
    {
        _SelectGroup(4);
    }
    public void OnClickSelectGroup5()
    {
        _SelectGroup(5);
    }
    public void OnClickSelectGroup6()
    {
        _SelectGroup(6);
    }
    public void OnClickSelectGroup7()
    {
        _SelectGroup(7);
    }
    public void OnClickSelectGroup8()
    {
        _SelectGroup(8);
    }
    public void OnClickSelectGroup9()
    {
        _SelectGroup(9);
    }
    void _SelectGroup(int idx)
    {
        if (IgnoredKey2)
            return;
        if (IgnoredPageEvent)
            return;
        // Ignored while a text input has focus, so typing a digit into a field does not switch
        // groups.
        if (UIInput.current != null && UIInput.current.selected)
            return;
        // An index at or past the group count logs the shortcut and stops; otherwise the selection
        // is cleared and only that group is picked.
        if (weightGroupWindow.groupList.ItemCount <= idx)
        {
            Log(LogType.Error, "This joint group does not exist.");
            Log(LogType.Error, string.Format("  Alt + {0}", idx));
            return;
        }
        weightGroupWindow.groupList.ResetPickedItems();
        weightGroupWindow.groupList.Pick(idx, SelectedState.Selected1);
    }

    // On Parameter
    public void OnClickOpenParameterSettings()
    {
        // Edits the picked page's parameter object in place: ReadTo fills the window, and OK
        // writes back into the same PageParam, marks the timeline changed and requests an
        // auto-save, which writes at most every 30 s.
        if (IgnoredKey2)
            return;
        if (IgnoredPageEvent)
            return;
        if (pageWindow.pageList3.PickedItems.Count == 0)
            return;
        Motion2.Page page = pageWindow.pageList3.PickedItem.GetData<Motion2.Page>(1);
        Motion2.PageParam pageParam = page.parameter;
        controlParamWindow.Open();
        controlParamWindow.ReadTo(pageParam);
        controlParamWindow.onOK = delegate() {
            CheckChangedState(player.timeline.gameObject);
            controlParamWindow.WriteTo(pageParam);
            Main.AutoSave();
        };
    }

    // On Bucket
    public void OnClickDownloadBucket()
    {
        // Needs the bucket window open, a ready robot and a picked motion group.
        if (IgnoredKey2)
            return;
        if (!bucketWindow.IsOpened)
            return;
        if (!CommanderIsReady)
        {
            Log(LogType.Error, "Please try again after connecting the robot.");
            return;
        }
        UIItemBase bucketItem = bucketWindow.SelectedBucket;
        if (bucketItem == null)
        {
            Log(LogType.Error, "Please try again after selecting the motion group.");
            return;
        }
        Motion2.Bucket bucket = bucketItem.GetData<Motion2.Bucket>(1);
        // BuildBucket returns the compiled page count; a count above PageStorage, or of 0 or less,
        // is refused.
        int pagesetsLength = MotionCompiler.Instance.BuildBucket(bucket, PageStorage);
        if (pagesetsLength > PageStorage)
        {
            Log(LogType.Error, "Controller Memory capacity has been exceeded.");
            return;
        }
        if (pagesetsLength <= 0)
        {
            Log(LogType.Error, "This motion group is not valid.");
            return;
        }

        MemoryStream pagesStream = null;
        // The compiled output at MtnPath is read back to mark which pages hold steps and to set
        // lastValidPageNumber to the last such page, counting from 1: steps in pages 0 and 3 mark
        // those two and give 4. A missing output is logged and thrown as NullReferenceException.
        string pagesBinary = MotionCompiler.MtnPath;
        if (File.Exists(pagesBinary))
        {
            NORSALIO.MotionEditor.Common.MotionData oldData = new NORSALIO.MotionEditor.Common.MotionData();
            oldData.LoadFile(pagesBinary);
            for (int i = 0; i < oldData.Pages.Count; i++)
            {
                MotionCompiler.validMarks[i] = oldData.Pages[i].Steps.Count > 0;
                if (MotionCompiler.validMarks[i])
                    MotionCompiler.lastValidPageNumber = i + 1;
            }
            pagesStream = oldData.ToStream();
        }
        else
        {
            Log(LogType.Error, "\"output.bin\" can not be found.");
            throw new NullReferenceException();
        }
        // The connection is checked again and auto sync turned off before the download starts.
        if (CommanderIsReady)
        {
            if (IsAutoSyncMode)
                IsAutoSyncMode = false;
            _motionCommander.DownloadBucket(pagesStream);
        }
        else
        {
            Log(LogType.Error, "Please try again after connecting the robot.");
        }
    }
    public void OnClickNewBucket()
    {
        if (IgnoredKey2)
            return;
        if (!bucketWindow.IsOpened)
            return;
        if (bucketWindow.candidateFlowWindow.IsOpened)
            return;
        // NewOrEdit true makes the rename prompt check the name against every group. The name is
        // checked again on OK, and whether valid or not the editor is closed and the list
        // repicked. The name prompt opens straight away.
        bucketWindow.NewOrEdit = true;
        bucketWindow.ClearAddedFlowList();
        bucketWindow.NameInputText = "motion group (1)";
        bucketWindow.Bucket = new Motion2.Bucket();
        bucketWindow.OpenBucketEditor();
        bucketWindow.candidateFlowWindow.onCancel = bucketWindow.CloseBucketEditor;
        bucketWindow.candidateFlowWindow.onCancel += bucketWindow.Repick;
        bucketWindow.candidateFlowWindow.onOK = delegate() {
            string newName = bucketWindow.NameInputText;
            if (_IsCorrectBucketName(newName))
                bucketWindow.NewBucket();
            bucketWindow.CloseBucketEditor();
            bucketWindow.Repick();
        };
        OnClickRenameBucket();
    }
    public void OnClickEditBucket()
    {
        if (IgnoredKey2)
            return;
        if (!bucketWindow.IsOpened)
            return;
        if (bucketWindow.candidateFlowWindow.IsOpened)
            return;
        if (bucketWindow.IsNotPickedBucket)
        {
            Log(LogType.Error, "Please try again after selecting the motion group.");
            return;
        }
        bucketWindow.NewOrEdit = false;
        bucketWindow.NameInputText = bucketWindow.SelectedBucketName;
        // Editing works on a Copy of the picked bucket, so cancelling leaves the original
        // untouched; the name check lets it keep its own name.
        bucketWindow.Bucket = bucketWindow.SelectedBucket.GetData<Motion2.Bucket>(1).Copy();
        bucketWindow.OpenBucketEditor();
        bucketWindow.candidateFlowWindow.onCancel = bucketWindow.CloseBucketEditor;
        bucketWindow.candidateFlowWindow.onCancel += bucketWindow.Repick;
        bucketWindow.candidateFlowWindow.onOK = delegate() {
            string newName = bucketWindow.NameInputText;
            if (_IsCorrectBucketName(bucketWindow.SelectedBucket, newName))
                bucketWindow.EditBucket();
            bucketWindow.CloseBucketEditor();
            bucketWindow.Repick();
        };
    }
    public void OnClickDeleteBucket()
    {
        if (IgnoredKey2)
            return;
        if (!bucketWindow.IsOpened)
            return;
        if (bucketWindow.candidateFlowWindow.IsOpened)
            return;
        if (bucketWindow.IsNotPickedBucket)
        {
            Log(LogType.Error, "Please try again after selecting the motion group.");
            return;
        }
        confirmWindow.textViewer.Text = "Delete this motion group?";
        confirmWindow.Open();
        confirmWindow.onOK = null;
        confirmWindow.onOK += bucketWindow.DeleteBucket;
    }
    public void OnClickRenameBucket()
    {
        promptWindow.textEditor.SetText(bucketWindow.NameInputText, 18);
        promptWindow.textViewer.Text = "Enter a new name of motion group.";
        promptWindow.Open();
        // Apostrophes are appended until the name is free: walk, if taken, becomes walk', then
        // walk''. In edit mode the group's own name passes. An empty name logs an error once and
        // becomes a single apostrophe.
        promptWindow.onOK = delegate() {
            string newName = promptWindow.textEditor.Text;
            if (bucketWindow.NewOrEdit)
            {
                while (!_IsCorrectBucketName(newName))
                    newName += "'";
            }
            else
            {
                while (!_IsCorrectBucketName(bucketWindow.SelectedBucket, newName))
                    newName += "'";
            }
            bucketWindow.NameInputText = newName;
        };
    }
    public void OnClickDuplicateBucket()
    {
        if (IgnoredKey2)
            return;
        if (!bucketWindow.IsOpened)
            return;
        if (bucketWindow.candidateFlowWindow.IsOpened)
            return;
        if (bucketWindow.IsNotPickedBucket)
        {
            Log(LogType.Error, "Please try again after selecting the motion group.");
            return;
        }
        UIItemBase pickedItem = bucketWindow.SelectedBucket;
        string oldName = pickedItem.GetData<string>(0);
        string uniqueName = NewUniqueName(oldName, bucketWindow.bucketList.GetColumns<string>(0));
        promptWindow.textEditor.SetText(uniqueName, 18);
        promptWindow.textViewer.Text = "Enter name for duplicated motion group.";
        promptWindow.OpenAtCenter();
        // NewOrEdit is set to new, so later rename prompts check against every group; the
        // duplicate's name must differ from all existing groups.
        bucketWindow.NewOrEdit = true;
        promptWindow.onOK = delegate() {
            string newName = promptWindow.textEditor.Text;
            if (_IsCorrectBucketName(newName))
            {
                DataListItem data = pickedItem.GetData();
                bucketWindow.DuplicateBucket(newName, data, pickedItem.ItemID);
            }
            else
            {
                Log(LogType.Error, "A duplicated motion group name was specified.");
            }
        };
    }
    bool _IsCorrectBucketName(UIItemBase pickedBucketItem, string newName)
    {
        // Keeping the picked group's own name is allowed; any other name follows the general rule.
        if (newName.Equals(pickedBucketItem.GetData<string>(0)))
            return true;
        return _IsCorrectBucketName(newName);
    }
    bool _IsCorrectBucketName(string newName)
    {
        // An empty name logs an error; a duplicate returns false without logging, and the callers
        // log or adjust the name themselves.
        if (string.IsNullOrEmpty(newName))
        {
            Log(LogType.Error, "Did not specify a motion group name.");
            return false;
        }
        foreach (UIItemBase item in bucketWindow.bucketList.items)
        {
            if (newName.Equals(item.GetData<string>(0)))
                return false;
        }
        return true;
    }
    public void OnClickAddFlow()
    {
        // Adding needs a picked candidate flow; removing, below, needs a picked added flow.
        if (bucketWindow.IsNotPickedCandidateFlow)
            return;
        bucketWindow.AddFlow();
    }
    public void OnClickRemoveFlow()
    {
        if (bucketWindow.IsNotPickedAddedFlow)
            return;
        bucketWindow.RemoveFlow();
    }
    public static void NewBucket(UIList3 bucketList, DataListItem data)
    {
        // Same append-and-pick pattern as for flows and pages, except that true is passed as
        // PickLastItem's second argument, as in DeleteBucket.
        bucketList.AddItem();
        int lastIndex = bucketList.ItemCount - 1;
        bucketList.Bind(lastIndex, data);
        bucketList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
        bucketList.PickLastItem(SelectedState.Selected1, true);
    }
    public static void InsertBucket(UIList3 bucketList, DataListItem data, int idx)
    {
        UIListItem3 insertedItem = bucketList.InsertEmptyItem(idx);
        bucketList.Bind(idx + 1, data);
        bucketList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
        bucketList.Pick(insertedItem.ItemID, SelectedState.Selected1);
    }
    public static void DeleteBucket(UIList3 bucketList)
    {
        bucketList.Delete();
        bucketList.PickLastItem(SelectedState.Selected1, true);
    }

    // On Reload
    public Coroutine ReloadAsync(bool changeTab)
    {
        // Reloads by round-tripping the current lists through CollectMotionData, so a reload keeps
        // unsaved edits.
        return LoadAsync(CollectMotionData(), changeTab);
    }

    // On Load Process
    public Coroutine LoadAsync(Motion2 data, bool changeTab = false)
    {
        // Auto sync is switched off before every load started through this method.
        IsAutoSyncMode = false;
        return StartCoroutine(_LoadAsync(data, changeTab));
    }
    IEnumerator _LoadAsync(Motion2 data, bool changeTab)
    {
        // The camera is off and a progress window shown for the whole load; the first yield gives
        // that window a frame before the work starts.
        root3D.CameraOff();
        progressWindow.titleText.text = "Loading 3D...";
        progressWindow.Open();
        yield return null;

        flowWindow.Clear();
        pageWindow.Clear();
        bucketWindow.ClearAddedFlowList();

        // Metadata is set before the model is built; assigning ControllerName may also recompute
        // PageStorage.
        _motionObjects.ClearAll();
        Version = data.version;
        DesignName = data.designKey;
        ControllerName = data.controllerKey;
        bool gravity = false;

        // Version 200 builds from the design database prefab, and 210 or later from the file's
        // skeleton data; in both cases gravity is on only when that source exists. Other versions
        // log an error and continue with nothing initialised.
        if (data.version == 200)
        {
            MotionRobotDesign design = DesignDB.FindRobotDesign(data.designKey);
            gravity = (design != null);
            _motionObjects.Initialize(design, ref data.jointData);
            yield return null;
        }
        else if (data.version >= 210)
        {
            gravity = (data.SknData != null);
            _motionObjects.Initialize(data.SknData, ref data.jointData);
        }
        else
        {
            Debug.LogError("해당 MTNX는 지원하지 않습니다. " + data.version);
        }

        _motionObjects.CalculateCameraDistance();
        Reset3DCamera();
        root3D.SetLowEndTexture(SingletonBase<DGNDataHelper>.Instance.GetImage(data.designKey));
        yield return StartCoroutine(modelController.InitializeAsync(_motionObjects, data, gravity));

        // Empty projects get a default flow, a default page built on the model's joints, and two
        // weight groups, one with no weights and one with all. These are added to the passed data
        // itself before the lists are filled.
        if (data.flowData.Count == 0)
            data.flowData.Add(new Motion2.Flow() { name = "motion (1)" });
        flowWindow.LoadFlowList(data.flowData);
        yield return null;

        if (data.pageData.Count == 0)
            data.pageData.Add(new Motion2.Page("motion unit (1)", modelController.MainModel.Joints));
        pageWindow.LoadPageList(data.pageData);
        pageWindow.UpdateEditedPage();
        yield return null;

        if (data.groupData.Count == 0)
        {
            int jointCount = modelController.MainModel.JointCount;
            data.groupData.Add(Motion2.WeightGroup.GetNoneWeights(jointCount));
            data.groupData.Add(Motion2.WeightGroup.GetAllWeights(jointCount));
        }
        weightGroupWindow.LoadGroupList(data.groupData);
        yield return null;

        bucketWindow.LoadBucketList(data.bucketData);

        yield return new WaitForSeconds(0.1f);
        progressWindow.Close();

        root3D.CameraOn();
        yield return null;

        // If the Page tab is already current, it is untabbed first so that Tab selects it afresh.
        if (changeTab)
        {
            if (mainTabGroup.GetCurrentTabIndex() == (int)MainTab.Page)
                mainTabGroup.Untab((int)MainTab.Page);
            mainTabGroup.Tab((int)MainTab.Page);
        }

        // Set last: the home UI counts as ready only after a full load.
        homeWindow.UiIsReady = true;
    }

    protected override void OnStartUI()
    {
        base.OnStartUI();
    }

    protected override void OnQuitUI()//종료시 발생
    {
        base.OnQuitUI();
        // Leaving the UI closes an open Bluetooth link.
        if (PlatformPluginsManager.bluetooth.IsOpen())
            StartCoroutine(PlatformPluginsManager.bluetooth.DoDisconnect());
    }

    public void Reset3DCamera()
    {
        // The camera sliders take the loaded objects' height and radius before the camera position
        // is reset.
        root3D.camera3DController.UpdateHeightSlider(_motionObjects.CameraHeight);
        root3D.camera3DController.UpdateRadiusSlider(_motionObjects.CameraRadius);
        root3D.camera3DController.ResetCameraPosition();
    }

    public bool IgnoredKey2
    {
        get
        {
            // Most click handlers stop while the connect, confirm or prompt window is open.
            return connectWindow.IsOpened ||
                   confirmWindow.IsOpened ||
                   promptWindow.IsOpened;
        }
    }
    public DesignDatabase DesignDB
    {
        get
        {
            return DesignDatabase.Instance;
        }
    }

    protected override IEnumerator _ExitRobotAndDisconnect()
    {
        // Edit mode is left only while the link is open and a commander exists; the disconnect
        // steps then run regardless, and the link is marked disconnected last.
        Main.progressWindow.titleText.text = "Disconnecting...";
        Main.progressWindow.Open();
        if (PlatformPluginsManager.bluetooth.IsOpen() && _motionCommander != null)
        {
            yield return StartCoroutine(_motionCommander.ExitEditModeAsync());
        }
        yield return StartCoroutine(_DisconnectProcess());
        Main.progressWindow.Close();
        PlatformPluginsManager.bluetooth.IsConnected = false;
    }

    // On Motion Editor Commander
    public void OnClickOpenConnectWindow()
    {
        // Opening the connect window starts a search with auto connect when not already connected.
        if (IgnoredKey2)
            return;
        connectWindow.Open();
        if (!PlatformPluginsManager.bluetooth.IsConnected)
        {
            SearchPortAndAutoConnect();
        }
    }
    public void OnClickConnect()
    {
        if (!connectWindow.IsOpened)
            return;
        if (!connectWindow.connect.IsEnabled)
            return;
        // Connects to the picked port, passing on the device string held in column 1 of its row.
        if (_IsNotSelectedSerialPort)
        {
            Log(LogType.Error, PlatformPluginsManager.IsMobile ? "Can not find a bluetooth device." : "Can not find a serial port.");
            return;
        }
        StartCoroutine(_ManualConnect(connectWindow.portList.PickedItem.GetData<string>(1)));
    }
    public void OnClickAutoConnect()
    {
        // Desktop only. A search is started and the port list as it stands then is passed to auto
        // connect; an empty list does nothing.
        if (!PlatformPluginsManager.IsMobile)
        {
            if (!connectWindow.IsOpened)
                return;
            if (connectWindow.autoConnect != null &&
                !connectWindow.autoConnect.IsEnabled)
                return;
            OnClickSearchPort();
            if (_IsNotFindedSerialPort)
            {
                return;
            }
            StartCoroutine(_AutoConnect(connectWindow.portList.GetColumns<string>(1)));
        }
    }
    public void OnClickSearchPort()
    {
        if (!connectWindow.IsOpened)
            return;
        if (!connectWindow.refresh.IsEnabled)
            return;

        // A manual search auto-selects the recent device but does not offer to connect.
        autoSelectOption = true;
        autoConnectOption = false;
        StartCoroutine(PlatformPluginsManager.Instance.RequestSearchBluetooth());
    }
    public void OnClickChangeFilter()
    {
        if (!connectWindow.IsOpened)
            return;
        if (!connectWindow.filter.IsEnabled)
            return;

        // The prompt asks for the last two characters of the device name; on mobile only found
        // devices whose upper-cased info ends with this filter are listed.
        autoConnectOption = false;
        promptWindow.textEditor.SetText(connectWindow.FilterText, 2);
        promptWindow.textViewer.Text = "Please enter the last 2 digits (number/letter) of the Bluetooth to search for.";
        promptWindow.OpenAtCenter();
        promptWindow.onCancel = null;
        promptWindow.onOK = delegate() {
            connectWindow.SetFilter(promptWindow.textEditor.Text);
        };
    }

    public void SearchPortAndAutoConnect()
    {
        // Both flags are set, so the recent device, once found, is picked and the user is asked to
        // connect.
        autoSelectOption = true;
        autoConnectOption = true;
        StartCoroutine(PlatformPluginsManager.Instance.RequestSearchBluetooth());
    }

    public void OnFindedBluetooth(string findedDeviceInfo)
    {
        // Called for each device found. On macOS every new device is listed; on mobile a new
        // device is listed only if its upper-cased info ends with the filter text; other platforms
        // list nothing here.
        if (PlatformPluginsManager.IsOSX)
        {
            if(!connectWindow.Exist(findedDeviceInfo))
            {
                connectWindow.AddPort(new PortInfo()
                {
                    portType = PortInfo.PortType.Searched_Bluetooth,
                    portName = findedDeviceInfo
                });
            }
        }
        else if (PlatformPluginsManager.IsMobile)
        {
            if (!connectWindow.Exist(findedDeviceInfo) &&
                 findedDeviceInfo.ToUpper().EndsWith(connectWindow.FilterText))
            {
                connectWindow.AddPort(new PortInfo()
                {
                    portType = PortInfo.PortType.Searched_Bluetooth,
                    portName = findedDeviceInfo
                });
            }
        }

        if (autoSelectOption)
        {
            // Device info is newline-separated, with the address on the second line. A match with
            // the recent address picks that row, and with auto connect the prompt is closed and a
            // connect confirmation shown. Both flags are cleared after the first match, so later
            // finds are not auto-selected.
            string[] splited = Tool.SplitNewline(findedDeviceInfo);
            string finedAddress = splited[1];
            if (PlatformPluginsManager.Instance.recentAddress == finedAddress)
            {
                foreach (UIItemBase item in connectWindow.portList.items)
                {
                    string recentAddress = Tool.SplitNewline(item.GetData<string>(1))[1];
                    if (finedAddress == recentAddress)
                    {
                        connectWindow.portList.Pick(item, SelectedState.Selected1);
                        connectWindow.portList.AutoScroll();
                        if (autoConnectOption)
                        {
                            Debug.LogWarning("@@ AUTO CONNECT RECENTLY DEVICE");
                            if (promptWindow.IsOpened)
                                promptWindow.Close();
                            confirmWindow.textViewer.Text = "Connect to a recently connected device?";
                            confirmWindow.onCancel = null;
                            confirmWindow.onOK = delegate() {
                                OnClickConnect();
                            };
                            confirmWindow.Open();
                        }
                        autoConnectOption = false;
                        autoSelectOption = false;
                        break;
                    }
                }
            }
        }
    }
    public void OnClickDisconnect()
    {
        if (!connectWindow.IsOpened)
            return;
        if (!connectWindow.disconnect.IsEnabled)
            return;
        // Marks the disconnect as user-requested before disconnecting.
        PlatformPluginsManager.bluetooth.clickedDisconnect = true;
        StartCoroutine(_ExitRobotAndDisconnect());
    }

    IEnumerator _ManualConnect(string portName)
    {
        // Connects, then asks which command style the robot uses. Packet style finishes connecting
        // and stops. String style stops if the commander became ready; otherwise it falls through
        // to closing the progress window. Any other type disconnects and, on desktop, logs the
        // serial port error or an unknown result.
        progressWindow.titleText.text = "Connecting...";
        progressWindow.Open();
        yield return null;

        yield return StartCoroutine(PlatformPluginsManager.Instance.RequestConnectBluetooth(portName));

        if (PlatformPluginsManager.IsMobile)
        {
            connectWindow.ReloadPortList();
        }

        if(PlatformPluginsManager.bluetooth.IsConnected)
        {
            yield return StartCoroutine(PlatformPluginsManager.Instance.RequestSearchCommander());
            MotionCommanderType controlType = PlatformPluginsManager.Instance.MotionCommanderType;

            Debug.Log("MotionCommanderType : " + controlType);
            if (controlType == MotionCommanderType.NewStyle_Packet)
            {
                // _portName keeps the address, the second line of the device string.
                _portName = Tool.SplitNewline(portName)[1];
                yield return StartCoroutine(_ConnectProcess(controlType));
                progressWindow.Close();
                yield break;
            }
            if (controlType == MotionCommanderType.OldStyle_String)
            {
                _portName = Tool.SplitNewline(portName)[1];
                yield return StartCoroutine(_ConnectProcess(controlType));
                if(CommanderIsReady)
                    yield break;
            }
            else
            {
                progressWindow.titleText.text = "Disconnecting...";
                yield return StartCoroutine(PlatformPluginsManager.bluetooth.DoDisconnect());
                if(!PlatformPluginsManager.IsMobile)
                    Log(LogType.Error, string.IsNullOrEmpty(SerialPortCTRL.exceptionMessage) ? COMM_RESULT.UNKNOWN.ToString() : SerialPortCTRL.exceptionMessage);
            }
        }
        else
        {
            Log(LogType.Error, "Failed to connect robot.");
            if (!string.IsNullOrEmpty(SerialPortCTRL.exceptionMessage))
                Log(LogType.Error, SerialPortCTRL.exceptionMessage);
            yield return null;
        }
        progressWindow.Close();
    }

    IEnumerator _SmartSearch(string[] totalPorts)
    {
        // Desktop port probe on a background thread. The port of a ready commander is kept without
        // reopening it. Every other port is opened at 57600 baud and sent one byte, and kept if
        // the write does not throw within its 200 ms timeout; failures are logged and skipped. The
        // coroutine waits frame by frame for the thread, then stores the kept ports in
        // _filteredPorts.
        if (PlatformPluginsManager.IsWindows || PlatformPluginsManager.IsOSX)
        {
            List<string> ports = new List<string>();
            bool commanderIsReady = CommanderIsReady;

            bool threadIsDone = false;
            ThreadStart threadStart = delegate()
            {
                foreach (string arg1 in totalPorts)
                {
                    if (commanderIsReady && arg1 == _portName)
                    {
                        ports.Add(arg1);
                    }
                    else
                    {
                        //연결에 필요한 Data 불러오기
                        string arg2 = Tool.SplitNewline(arg1)[1];

                        // The address line is turned into a serial port name by
                        // ConvertAddressPrefix.
                        string portName = PlatformPluginsManager.ConvertAddressPrefix(arg2);
                        SerialPort sp = new SerialPort(portName, 57600);
                        try
                        {
                            sp.Open();
                            sp.ReadTimeout = 1;
                            sp.WriteTimeout = 200;
                            sp.Write("a");
                            ports.Add(arg1);
                            Debug.Log(arg1);
                        }
                        catch (TimeoutException)
                        {
                            Debug.LogWarning("timeout: " + arg1);
                        }
                        catch (System.IO.IOException)
                        {
                            Debug.LogWarning("데이터실패");
                        }
                        catch (Exception ex)
                        {
                            Debug.LogWarning(ex);
                        }
                        // Each probed port is closed again whether or not the write succeeded.
                        if (sp.IsOpen)
                            sp.Close();
                    }
                }
                threadIsDone = true;
            };

            Thread thread = new Thread(threadStart);
            thread.IsBackground = true;
            thread.Start();
            while (!threadIsDone)
                yield return null;
            thread.Abort();
            _filteredPorts = ports.ToArray();
        }
    }

    string[] _filteredPorts;

    IEnumerator _AutoConnect(string[] totalPorts)
    {
        // Tries the probed ports in order. The first one to connect with a packet commander, or
        // with a string commander that becomes ready, ends the search; ports reporting any other
        // type are disconnected before the next try. Running out of ports logs a failure.
        if (!PlatformPluginsManager.IsMobile)
        {
            progressWindow.titleText.text = "Searching...";
            progressWindow.Open();
            yield return null;
            _filteredPorts = null;
            yield return StartCoroutine(_SmartSearch(totalPorts));

            Debug.Log("SMART SEARCH : " + _filteredPorts.Length);
            for (int i = 0; i < _filteredPorts.Length; i++)
            {
                progressWindow.titleText.text = "Connecting...";
                progressWindow.Open();
                yield return StartCoroutine(PlatformPluginsManager.Instance.RequestConnectBluetooth(_filteredPorts[i]));

                if (PlatformPluginsManager.IsMobile)
                {
                    connectWindow.ReloadPortList();
                }

                if(PlatformPluginsManager.bluetooth.IsConnected)
                {
                    //연결 작업
                    yield return StartCoroutine(PlatformPluginsManager.Instance.RequestSearchCommander());
                    MotionCommanderType controlType = PlatformPluginsManager.Instance.MotionCommanderType;
                    Debug.Log("MotionCommanderType : " + controlType);
                    if (controlType == MotionCommanderType.NewStyle_Packet)
                    {
                        _portName = Tool.SplitNewline(_filteredPorts[i])[1];
                        yield return StartCoroutine(_ConnectProcess(controlType));
                        progressWindow.Close();
                        yield break;
                    }
                    if (controlType == MotionCommanderType.OldStyle_String)
                    {
                        _portName = Tool.SplitNewline(_filteredPorts[i])[1];
                        yield return StartCoroutine(_ConnectProcess(controlType));
                        if(CommanderIsReady)
                            yield break;
                    }
                    else
                    {
                        yield return StartCoroutine(PlatformPluginsManager.bluetooth.DoDisconnect());
                    }
                }
            }
            Log(LogType.Error, "Failed to connect robot.");
            progressWindow.Close();
        }
    }

    IEnumerator _ConnectProcess(MotionCommanderType controlType)
    {
        // Picks the commander singleton for the detected type; an unknown type only logs, leaving
        // _motionCommander as it was.
        switch(controlType)
        {
        case MotionCommanderType.OldStyle_String:
            _motionCommander = MotionStringCommander.Instance;
            break;
        case MotionCommanderType.NewStyle_Packet:
            _motionCommander = MotionPacketCommander.Instance;
            break;
        default:
            Debug.LogError("미싱중 " + controlType);
            break;
        }
        // A level 1 loss leaves edit mode and then disconnects; a level 2 loss only disconnects.
        // Both then log the loss and reopen the connect window.
        MotionCommanderBase.onLostConnectionLevel1 = delegate()
        {
            CoroutineRunner runner = new CoroutineRunner(this);
            runner.Add(_ExitRobotAndDisconnect());
            runner.Add(delegate() {
                Log(LogType.Error, "Lost connection.");
                connectWindow.Open();
            });
            runner.RunCoroutine();
        };
        MotionCommanderBase.onLostConnectionLevel2 = delegate()
        {
            CoroutineRunner runner = new CoroutineRunner(this);
            runner.Add(_DisconnectProcess());
            runner.Add(delegate() {
                Log(LogType.Error, "Lost connection.");
                connectWindow.Open();
            });
            runner.RunCoroutine();            
        };
        // Mobile commanders get no serial port; desktop ones use SerialPortCTRL.port.
        if (PlatformPluginsManager.IsMobile)
        {
            _motionCommander.Initialize(null, controlType);
        }
        else
        {
            _motionCommander.Initialize(SerialPortCTRL.port, controlType);
        }
        // Called with the ready state. Ready closes the connect window, and the success notice is
        // logged only while IsReady is still false. The connection buttons flip, the status
        // display updates, and with a loaded model the robot table is synchronized.
        _motionCommander.onReadyAction = delegate(bool ready)
        {
            if (ready)
                connectWindow.Close();
            if(!_motionCommander.IsReady && ready)
                Log (LogType.Notice, "Succeed to connect robot.");
            connectWindow.disconnect.IsEnabled = ready;
            if(connectWindow.autoConnect != null)
                connectWindow.autoConnect.IsEnabled = !ready;
            connectWindow.connect.IsEnabled = !ready;
            connectWindow.refresh.IsEnabled = !ready;
            if(connectWindow.filter != null)
                connectWindow.filter.IsEnabled = !ready;
            _UpdateConnectionState (ready);
            if (ready && modelController.IsReady)
                StartCoroutine(SynchronizeRobotTable());
        };
        // The connect controls stay disabled while edit mode starts.
        if(connectWindow.autoConnect != null)
            connectWindow.autoConnect.IsEnabled = false;
        connectWindow.connect.IsEnabled = false;
        connectWindow.refresh.IsEnabled = false;
        if(connectWindow.filter != null)
            connectWindow.filter.IsEnabled = false;
        yield return StartCoroutine(_motionCommander.StartEditModeAsync());
    }
    protected IEnumerator _DisconnectProcess()
    {
        // Restores the connect controls, closes the link if it is open, then terminates and drops
        // the commander.
        connectWindow.disconnect.IsEnabled = false;
        if(connectWindow.autoConnect != null)
            connectWindow.autoConnect.IsEnabled = true;
        connectWindow.connect.IsEnabled = true;
        connectWindow.refresh.IsEnabled = true;
        if(connectWindow.filter != null)
            connectWindow.filter.IsEnabled = true;
        _UpdateConnectionState(CommanderIsReady);
        if (PlatformPluginsManager.bluetooth.IsOpen())
        {
            yield return StartCoroutine(PlatformPluginsManager.bluetooth.DoDisconnect());
        }
        if (_motionCommander != null)
        {
            _motionCommander.Terminate();
            _motionCommander = null;
        }
    }
    void _UpdateConnectionState(bool connected)
    {
        // Connected shows the port address and baud rate; disconnected shows dashes and turns auto
        // sync off. The robot pose buttons follow the connection, and the auto sync button also
        // needs a loaded model.
        if (connected)
        {
            if (connectedPortLabel != null)
                connectedPortLabel.text = _portName;
            if (baudrateLabel != null)
                baudrateLabel.text = PlatformPluginsManager.bluetooth.GetBaudrate().ToString();
        }
        else
        {
            if (connectedPortLabel != null)
                connectedPortLabel.text = "-";
            if (baudrateLabel != null)
                baudrateLabel.text = "-";
            IsAutoSyncMode = false;
        }
        connectionStateButton.IsChecked = connected;
        if (poseWindow.getPoseButton != null)
            poseWindow.getPoseButton.IsEnabled = connected;
        if (poseWindow.setPoseButton != null)
            poseWindow.setPoseButton.IsEnabled = connected;
        poseWindow.torqueOnButton.IsEnabled = connected;
        poseWindow.torqueOffButton.IsEnabled = connected;
        newWindow.gettingConnectedRobotButton.IsEnabled = connected;
        poseWindow.autoSyncModeButton.IsEnabled = connectionStateButton.IsChecked && modelController.IsReady;
    }

    // On Robot Commander
    public MotionCommanderBase Commander
    {
        get { return _motionCommander; }
    }
    public bool CommanderIsReady
    {
        // False both with no commander and with one that is not yet ready.
        get { return _motionCommander != null && _motionCommander.IsReady; }
    }

    protected bool _IsNotSelectedSerialPort {
        get { return connectWindow.portList.PickedItems.Count == 0; }
    }
    protected bool _IsNotFindedSerialPort
    {
        get { return connectWindow.portList.items.Count == 0; }
    }

    public void OnClickSwtichingSyncMode()
    {
        if (IgnoredKey2)
            return;
        Debug.Log("OnClickSwtichingSyncMode");
        // Flips auto sync only when its button is enabled, which requires a connection and a
        // loaded model.
        if (poseWindow.autoSyncModeButton.IsEnabled)
        {
            bool isChecked = !IsAutoSyncMode;
            IsAutoSyncMode = isChecked;
        }
    }

    /// <summary>
    /// Address of the last connected port, shown by _UpdateConnectionState and used by _SmartSearch
    /// to skip probing the connected port.
    /// </summary>
    string _portName;
    /// <summary>
    /// Search options read by OnFindedBluetooth: select the recent device, and also offer to
    /// connect to it.
    /// </summary>
    public bool autoSelectOption;
    public bool autoConnectOption;
    public string ___________________12;

    void lo()
    {
        OnClickConnect();
    }

    public void OnClickClose()
    {
        if (IgnoredKey2)
            return;
        if (player.IsPressedPlayButton)
            return;
        // Closing needs an open project; it is confirmed first and then handled by _ClearProject.
        if (!modelController.IsReady)
        {
            Log(LogType.Error, "Project file is not open.");
            return;
        }
        confirmWindow.textViewer.Text = "Close this motion project file?";
        confirmWindow.onOK = _ClearProject;
        confirmWindow.onCancel = null;
        confirmWindow.Open();
    }

    /// <summary>
    /// Index 0, mtnx, is the format that saves force and OnClickSave requires; the open dialogs
    /// also accept mtn, and a file MotionXml.Load cannot read is offered conversion. The offset
    /// pair is used the same way for offset saves.
    /// </summary>
    [SerializeField] string[] _fileExtensions = { "mtnx", "mtn" };
    [SerializeField] string[] _offsetFileExtension = { "ofsx", "ofs" };
    /// <summary>
    /// True from LoadProcess's booking step until its load has run; OnLoadUIAsync keeps the
    /// progress window open meanwhile.
    /// </summary>
    bool _bookedLoading;

    public void OnClickOpen()
    {
        if (IgnoredKey2)
            return;
        // With a project open, closing it must be confirmed before the file dialog opens.
        if (modelController.IsReady)
        {
            confirmWindow.textViewer.Text = "Close this motion project file?";
            confirmWindow.onCancel = null;
            confirmWindow.onOK = _OnClickOpen;
            confirmWindow.Open();
        }
        else
        {
            _OnClickOpen();
        }
    }
    void _OnClickOpen()
    {
        // Windows uses the native dialog with _LoadProcess as callback. Mobile and macOS use the
        // in-app file window: OK on a file loads it and stores its folder under dialogPathKey,
        // while OK on a folder reopens the window. Other platforms throw NotImplementedException.
        if (PlatformPluginsManager.IsWindows)
        {
            _OpenWinform("Open", _LoadProcess);
        }
        else if (PlatformPluginsManager.IsMobile || PlatformPluginsManager.IsOSX)
        {
            IFileWindow fw = PlatformPluginsManager.GetFileWindow();
            fw.SetFileEndsWith(new string[] { ".mtnx", ".mtn" });
            fw.SetFileIcons(new string[] {"Icon_mtnx", "Icon_mtn"});
            fw.SetSaveOrOpen(false);

            fw.SetCancelAction(null);
            fw.SetOkAction(delegate() {
                if(fw.FileOrDirectory)
                {
                    string file = fw.CurrentOpenPath;
                    if (!string.IsNullOrEmpty(file))
                    {
                        LoadProcess(file);
                        Configuration.SetValue("dialogPathKey", Path.GetDirectoryName(file));
                    }
                }else{
                    fw.CurrentSaveName = string.Empty;
                    fw.Open();
                }
            });
            fw.Open();
        }else{
            throw new NotImplementedException("this method is not implementation in platform!");
        }
    }
    public void OnClickSave()
    {
        if (IgnoredKey2)
            return;
        if (!modelController.IsReady)
        {
            Log(LogType.Error, "Project file is not open.");
            return;
        }
        // Falls back to Save As when there is no path, no shown file name, or when the selected
        // extension is not the current format.
        if (string.IsNullOrEmpty(_fileFullPath) || 
            string.IsNullOrEmpty(homeWindow.GetFileName()) || 
            !_selectedExtension.Equals(_fileExtensions[0]))
        {
            Debug.Log(_fileFullPath);
            Debug.Log(_fileName);
            Debug.Log(_selectedExtension);
            OnClickSaveAs();
        }
        else
        {
            _SaveProcess();
        }
    }
    public void OnClickSaveAs()
    {
        if (IgnoredKey2)
            return;
        if (!modelController.IsReady)
        {
            Log(LogType.Error, "Project file is not open.");
            return;
        }
        // The default name is the shown file name without its extension. On mobile and macOS an
        // empty save name reopens the window.
        _fileName = Path.GetFileNameWithoutExtension(homeWindow.GetFileName());
        Debug.Log(_fileFullPath);
        if (PlatformPluginsManager.IsWindows)
        {
            _OpenWinform("Save", _SaveAsProcess);
        }
        else if (PlatformPluginsManager.IsMobile || PlatformPluginsManager.IsOSX)
        {
            IFileWindow fw = PlatformPluginsManager.GetFileWindow();
            fw.SetFileEndsWith(new string[] { ".mtnx" });
            fw.SetFileIcons(new string[] { "Icon_mtnx" });
            fw.SetSaveOrOpen(true);

            fw.SetCancelAction(null);
            fw.SetOkAction(delegate() {
                if(!string.IsNullOrEmpty(fw.CurrentSaveName)){
                    string file = fw.CurrentSavePath;
                    if (!string.IsNullOrEmpty(file))
                    {
                        SaveAsProcess(file);
                        Configuration.SetValue("dialogPathKey", Path.GetDirectoryName(file));
                    }
                }else{
                    fw.CurrentSaveName = string.Empty;
                    fw.Open();
                }
            });
            fw.Open();
        }
        else{
            throw new NotImplementedException("this method is not implementation in platform!");
        }
    }
    public void OnClickOpenOffset()
    {
        if (IgnoredKey2)
            return;
        // Offset files use the same dialogs with their own extensions; the chosen path passes
        // through _fileFullPath, which _LoadOffsetProcess restores.
        if (PlatformPluginsManager.IsWindows)
        {
            _OpenWinform("OpenOffset", _LoadOffsetProcess);
        }
        else if (PlatformPluginsManager.IsMobile || PlatformPluginsManager.IsOSX)
        {
            IFileWindow fw = PlatformPluginsManager.GetFileWindow();
            fw.SetFileEndsWith(new string[] { ".ofsx", ".ofs" });
            fw.SetFileIcons(new string[] { "Icon_mtnx", "Icon_mtn" });
            fw.SetSaveOrOpen(false);

            fw.SetCancelAction(null);
            fw.SetOkAction(delegate ()
            {
                if(fw.FileOrDirectory)
                {
                    string file = fw.CurrentOpenPath;
                    if (!string.IsNullOrEmpty(file))
                    {
                        LoadOffsetProcess(file);
                        Configuration.SetValue("dialogPathKey", Path.GetDirectoryName(file));
                    }
                }
                else
                {
                    fw.CurrentSaveName = string.Empty;
                    fw.Open();
                }
            });
            fw.Open();
        }
        else
        {
            throw new NotImplementedException("this method is not implementation in platform!");
        }
    }
    public void OnClickSaveOffset()
    {
        if (IgnoredKey2)
            return;
        // Offsets can be saved only with a model loaded; the path goes through _fileFullPath,
        // which _SaveOffsetProcess restores.
        if (!modelController.IsReady)
        {
            Log(LogType.Error, "Offset file is not open.");
            return;
        }
        if (PlatformPluginsManager.IsWindows)
        {
            _OpenWinform("SaveOffset", _SaveOffsetProcess);
        }
        else if (PlatformPluginsManager.IsMobile || PlatformPluginsManager.IsOSX)
        {
            IFileWindow fw = PlatformPluginsManager.GetFileWindow();
            fw.SetFileEndsWith(new string[] { ".ofsx" });
            fw.SetFileIcons(new string[] { "Icon_mtnx" });
            fw.SetSaveOrOpen(true);

            fw.SetCancelAction(null);
            fw.SetOkAction(delegate () {
                if(!string.IsNullOrEmpty(fw.CurrentSaveName)){
                    string file = fw.CurrentSavePath;
                    if (!string.IsNullOrEmpty(file))
                    {
                        SaveOffsetProcess(file);
                        Configuration.SetValue("dialogPathKey", Path.GetDirectoryName(file));
                    }
                }else{
                    fw.CurrentSaveName = string.Empty;
                    fw.Open();
                }
            });
            fw.Open();
        }
        else
        {
            throw new NotImplementedException("this method is not implementation in platform!");
        }
    }

    // On Quit UI
    protected override void OnClickQuit()
    {
        // The base quit is wrapped so that an open project must be confirmed closed before
        // quitting.
        Action search = base.OnClickQuit;
        if (modelController.IsReady)
        {
            confirmWindow.textViewer.Text = "Close this motion project file?";
            confirmWindow.onCancel = null;
            confirmWindow.onOK = search;
            confirmWindow.Open();
        }
        else
        {
            search();
        }
    }

    // On Process
    public void NewProcess(string path)
    {
        // Closes any open project, lets Android pick the design category from the calling app, and
        // prompts the user to pick a robot.
        if (modelController.IsReady)
        {
            _ClearProject();
        }
        if (PlatformPluginsManager.IsAndroid)
        {
            newWindow.PickCategoryByOtherApp();
        }
        string title = SingletonBase<Localization>.Instance.Get("Select 3D robot and press the OK button.");
        Log(LogType.Notice, title);
    }
    public void LoadProcess(string path)
    {
        // The same file, compared by full path, is not loaded twice.
        if (_fileFullPath == Path.GetFullPath(path))
        {
            string title = SingletonBase<Localization>.Instance.Get("Already loaded.");
            Log(LogType.Notice, title + "\n" + Path.GetFileNameWithoutExtension(path));
            return;
        }

        // book shows a waiting window held open through _bookedLoading; after a 0.1 s delay, open
        // sets the name, folder and full path and loads.
        Action book = delegate()
        {
            _bookedLoading = true;
            progressWindow.titleText.text = "Waiting...";
            progressWindow.Open();
        };
        Action open = delegate()
        {
            _fileName = Path.GetFileNameWithoutExtension(path);
            _fileDirectory = Path.GetDirectoryName(path);
            _fileFullPath = Path.GetFullPath(path);

            string title = SingletonBase<Localization>.Instance.Get("Load {0}");
            Log(LogType.Notice, string.Format(title, _fileName));
            _LoadProcess();

            _bookedLoading = false;
        };
        CoroutineRunner runner = new CoroutineRunner(this);
        runner.Add(book).AddDelay(0.1f).Add(open);
        runner.RunCoroutine();
    }
    public void LoadOffsetProcess(string path)
    {
        // _LoadOffsetProcess takes this path and puts the project path back.
        _fileFullPath = Path.GetFullPath(path);
        _LoadOffsetProcess();
    }
    public void SaveAsProcess(string path)
    {
        Debug.LogWarning("SaveAsProcess : " + path);
        // A null path does nothing.
        if (path == null)
            return;
        _fileFullPath = Path.GetFullPath(path);
        _SaveAsProcess();
    }
    public void SaveOffsetProcess(string path)
    {
        _fileFullPath = Path.GetFullPath(path);
        _SaveOffsetProcess();
    }

    void _ClearProject()
    {
        // Returns to the Home, New and built-in model tabs, then clears the file name, model and
        // windows, marking the home UI not ready.
        mainTabGroup.Tab((int)MainTab.Home);
        homeWindow.homeMenuTab.Tab((int)HomeTab.New);
        newWindow.newMotionModeTab.Tab((int)NewTab.BuiltInModel);

        homeWindow.UiIsReady = false;
        _ClearFileName();
        modelController.Clear();
        poseWindow.Clear();
        pageWindow.Clear();
        flowWindow.Clear();
        bucketWindow.Clear();

        Log(LogType.Notice, "Closed the motion project file.");
    }
    void _LoadProcess()
    {
        Debug.Log(_fileName + " : " + _fileDirectory + " : " + _fileFullPath + " : " + _selectedExtension);
        // MotionXml.Load returns null for a file it cannot read, which leads to the conversion
        // offer.
        Motion2 loadedData = MotionXml.Load(_fileFullPath);
        if (loadedData != null)
        {
            _UpdateFileName();
            LoadAsync(loadedData, true);
        }
        else
        {
            // Cancel restores the previous path and closes the progress window; the conversion
            // steps call this handler again for the same effect.
            confirmWindow.onCancel = delegate
            {
                _fileFullPath = _prevFileFullPath;
                progressWindow.Close();
            };
            confirmWindow.onOK = delegate()
            {
                progressWindow.Close();

                newWindow.returnWindow.titleText.text = "Convert MTN to MTNX";
                newWindow.ChangeMode(1);
                homeWindow.homeMenuTab.window.Close();

                newWindow.designCategoryList.Pick(0, SelectedState.Selected1);
                newWindow.designModelList.Pick(0, SelectedState.Selected1);

                NORSALIO.MotionEditor.Common.MotionData oldData = new NORSALIO.MotionEditor.Common.MotionData();
                oldData.LoadFile(_fileFullPath);
                loadedData = new Motion2();
                loadedData.designKey = string.Empty;
                loadedData.controllerKey = "CM-530";
                loadedData.jointData = MotionCompiler.Instance.DecompileJoints(oldData);

                // As in OnClickChange3D, the custom-model tab lists the joints, here only the
                // enabled ones.
                Action<int> motorListUp = delegate(int tabIdx)
                {
                    if (tabIdx == 1)
                    {
                        newWindow.PickController(loadedData.controllerKey);
                        foreach (Motion2.Joint jointData in loadedData.jointData)
                        {
                            if (!jointData.enable)
                                continue;
                            DataListItem data = new DataListItem(2);
                            data.attributes[0] = jointData.id;
                            data.attributes[1] = DesignDB.FindMotorUiName(jointData.partName);

                            newWindow.motorList.AddItem();
                            newWindow.motorList.Bind(newWindow.motorList.ItemCount - 1, data);
                        }
                        newWindow.ReorderMotorListByID();
                        newWindow.motorList.UpdateItems(0, UIItemsRootControl.AutoFocus.None);
                        newWindow.motorList.Refresh();
                    }
                };
                newWindow.newMotionModeTab.onTab += motorListUp;

                newWindow.returnButton.onClick = delegate {
                    newWindow.newMotionModeTab.onTab -= motorListUp;
                    newWindow.motorList.Clear();
                    // Return runs the cancel handler, which restores the previous path.
                    confirmWindow.onCancel();
                    newWindow.ChangeMode(0);
                    homeWindow.homeMenuTab.window.Open();
                };
                newWindow.applyButton.onClick = delegate {
                    newWindow.ChangeMode(2);
                    if (!newWindow.Select3DDesignData(loadedData))
                        return;

                    newWindow.newMotionModeTab.onTab -= motorListUp;
                    newWindow.motorList.Clear();

                    loadedData.pageData = MotionCompiler.Instance.DecompilePages(oldData, loadedData.jointData);
                    loadedData.flowData = MotionCompiler.Instance.DecompileFlows(oldData, loadedData.pageData);

                    // One motion group collects every flow: each flow is added as a call with exit
                    // flow 0, and once more for every later unit marked callSite. A flow whose
                    // units are plain, call site, plain is therefore added twice.
                    Motion2.Bucket newBucket = new Motion2.Bucket() { name = "motion group (1)" };
                    for (int i = 0; i < loadedData.flowData.Count; i++)
                    {
                        Motion2.Flow flow = loadedData.flowData[i];
                        newBucket.AddCallFlow(flow);
                        newBucket.AddExitFlow(flow, 0);
                        for (int j = 1; j < flow.unitList.Count; j++)
                        {
                            Motion2.FlowUnit unit = flow.unitList[j];
                            if (unit.callSite)
                            {
                                newBucket.AddCallFlow(flow);
                                newBucket.AddExitFlow(flow, 0);
                            }
                        }
                    }
                    loadedData.bucketData.Add(newBucket);

                    // Pages with no steps are dropped; they are collected first and then removed
                    // from the end of that collection.
                    List<Motion2.Page> removePages = new List<Motion2.Page>();
                    foreach (Motion2.Page page in loadedData.pageData)
                        if (page.stepList.Count == 0)
                            removePages.Add(page);
                    while (removePages.Count > 0)
                    {
                        loadedData.pageData.Remove(removePages[removePages.Count - 1]);
                        removePages.Remove(removePages[removePages.Count - 1]);
                    }

                    // With a known design, the old and new joint sets are compared as in
                    // OnClickChange3D. When they differ, joints are walked from last to first so
                    // that removals keep earlier indexes valid; a disabled joint whose id the
                    // design lacks is removed from both the joint list and the project data at the
                    // same index.
                    MotionRobotDesign prefab = DesignDB.FindRobotDesign(loadedData.designKey);
                    if (prefab != null)
                    {
                        OldSkeletonRobot oldSkelRobot = prefab.prefab.GetComponent<OldSkeletonRobot>();
                        List<Motion2.Joint> oldJoints = loadedData.jointData;
                        List<Motion2.Joint> newJoints = oldSkelRobot.jointData;

                        bool jointsAreDifferent = (oldJoints.Count != newJoints.Count);
                        if (!jointsAreDifferent)
                            for (int i = 0; i < oldJoints.Count; i++)
                            {
                                if (oldJoints[i].id != newJoints[i].id)
                                {
                                    jointsAreDifferent = true;
                                    break;
                                }
                            }

                        if (jointsAreDifferent)
                        {
                            Debug.Log("Skeleton : " + oldJoints.Count + ":" + newJoints.Count);
                            for (int i = oldJoints.Count - 1; i >= 0; i--)
                            {
                                if (!oldJoints[i].enable)
                                {
                                    bool isNewlyAdded = newJoints.Exists(delegate(Motion2.Joint j1) {
                                        return j1.id == oldJoints[i].id;
                                    });
                                    if (!isNewlyAdded)
                                    {
                                        oldJoints.RemoveAt(i);
                                        loadedData.RemoveAt(i);
                                    }
                                }
                            }
                        }
                        // Each remaining joint takes the mirror id of the design joint with the
                        // same id.
                        for (int i = 0; i < oldJoints.Count; i++)
                        {
                            Motion2.Joint mirrorJoint = newJoints.Find(delegate(Motion2.Joint j1) {
                                return j1.id == oldJoints[i].id;
                            });
                            if (mirrorJoint != null)
                            {
                                oldJoints[i].mirrorID = mirrorJoint.mirrorID;
                            }
                        }
                    }

                    // The converted project has no file path, so saving it goes to Save As. After
                    // the load, the cancel handler closes the progress window and the window
                    // returns to mode 0.
                    _ClearFileName();
                    new CoroutineRunner(this)
                        .Add (delegate() { IsAutoSyncMode = false; })
                        .Add(_LoadAsync(loadedData, true))
                        .Add(delegate() { confirmWindow.onCancel(); newWindow.ChangeMode(0); })
                        .RunCoroutine();
                };

                newWindow.Open();
            };

            confirmWindow.textViewer.Text = "The version of the file is not compatible. Do you want to convert the file to a higher version?";
            confirmWindow.Open();
        }
    }
    void _LoadOffsetProcess()
    {
        // The offset path is taken into a local and the project path is restored at once.
        string offsetPath = _fileFullPath;
        _fileFullPath = _prevFileFullPath;
        Motion2.Offset loadData = MotionXml.LoadOffset(offsetPath);
        if (loadData != null)
        {
            Debug.Log(loadData.skeletonData.Count);
            Debug.Log(modelController.MainModel.JointCount);
            // Offsets apply only when the file's skeleton has as many joints as the model;
            // otherwise the method logs and returns.
            if (modelController.MainModel.JointCount != loadData.skeletonData.Count)
            {
                Log(LogType.Error, "");
                return;
            }
            offsetWindow.OffsetDelta = loadData.offsetData;
        }
        else
        {
            confirmWindow.onOK = delegate()
            {
                // A file MotionXml.LoadOffset cannot read is taken as the older binary layout
                // after confirmation: the first 512 bytes are read and 26 little-endian signed
                // 16-bit values are taken from bytes 192 to 243. For example, bytes 0x10 then 0xFF
                // give (short)0xFF10, which is -240.
                byte[] bytes = new byte[512];
                using (var f = System.IO.File.OpenRead(offsetPath))
                {
                    f.Read(bytes, 0, 512);
                }

                string a = string.Empty;
                int[] poseData = new int[26];
                for (int i = 192, j = 0; i < 244; i += 2, j++)
                {
                    poseData[j] = (short)(bytes[i] | (bytes[i + 1] << 8));
                    a += " " + poseData[j];
                }
                Debug.Log(a);

                // Values are picked by model joint id, converted with ConvertPose and raised by
                // 150 each before the offset window takes them; joint ids must be below 26.
                float[] offsetData = MotionCompiler.Instance.ConvertPose(Array.ConvertAll(modelController.MainModel.ChangedIDs, id => poseData[id]));
                for (int i = 0; i < offsetData.Length; i++)
                    offsetData[i] += 150;

                offsetWindow.OffsetDelta = offsetData;
            };
            confirmWindow.textViewer.Text = "The version of the file is not compatible. Do you want to convert the file to a higher version?";
            confirmWindow.Open();
        }
    }
    void _SaveAsProcess()
    {
        // An empty path does nothing. An existing file must be confirmed for replacement, and
        // cancelling restores the previous path.
        if (string.IsNullOrEmpty(_fileFullPath))
            return;

        if (File.Exists(_fileFullPath))
        {
            confirmWindow.onCancel = delegate
            {
                _fileFullPath = _prevFileFullPath;
            };
            confirmWindow.onOK = _SaveProcess;
            confirmWindow.textViewer.Text = "File already exists. Do you want to replace it?";
            confirmWindow.Open();
        }
        else
        {
            _SaveProcess();
        }
    }
    public static string AutoSaveDirectory
    {
        get { return MotionCompiler.OutputFolderPath + "/temp"; }
    }
    public static string AutoSavePath
    {
        // Uses the shared _fileName, or noname.mtnx for an unnamed project.
        get { return AutoSaveDirectory + "/" + (string.IsNullOrEmpty(_fileName) ? "noname.mtnx" : _fileName + ".mtnx"); }
    }
    /// <summary>
    /// Starts at DateTime's default minimum value, so the first AutoSave always writes.
    /// </summary>
    DateTime _prevAutoSaveTime;
    public void AutoSave()
    {
        // Writes at most once every 30 s; calls inside that window are dropped, not delayed.
        DateTime currTime = DateTime.Now;
        if (currTime.Subtract(_prevAutoSaveTime).TotalSeconds > 30)
        {
            _prevAutoSaveTime = currTime;
            Debug.LogWarning("AUTO SAVE " + AutoSavePath);
            Motion2 data = Main.CollectMotionData();
            MotionXml.Save(data, AutoSavePath);
        }
    }
    void _SaveProcess()
    {
        // _UpdateFileName runs first, making the current path the restore point. The path is then
        // forced to the current extension, trimmed and given forward slashes: C:\robots\walk.mtn
        // becomes C:/robots/walk.mtnx.
        _UpdateFileName();
        Motion2 savedData = CollectMotionData();

        _fileFullPath = Path.ChangeExtension(_fileFullPath, _fileExtensions[0]);
        _fileFullPath = _fileFullPath.Trim();
        _fileFullPath = _fileFullPath.Replace('\\', '/');
        Debug.Log("_fileFullPath : " + _fileFullPath);

        if (MotionXml.Save(savedData, _fileFullPath))
        {
            // A successful save removes the auto-save copy; a failure logs MotionXml's message.
            if (File.Exists(AutoSavePath))
            {
                File.Delete(AutoSavePath);
            }
            Log(LogType.Notice, "Succeed to save file.");
        }
        else
        {
            Log(LogType.Error, "Failed to save file.");
            Log(LogType.Error, MotionXml.exceptionMessage);
        }
    }
    void _SaveOffsetProcess()
    {
        // Saves design, controller, joints and offsets. The path gets the offset extension, and
        // the project path is restored before writing.
        var saveData = new Motion2.Offset();
        saveData.designKey = DesignName;
        saveData.controllerKey = ControllerName;
        saveData.skeletonData = CollectJointData();
        saveData.offsetData = offsetWindow.OffsetDelta;

        string offsetPath = Path.ChangeExtension(_fileFullPath, _offsetFileExtension[0]);
        _fileFullPath = _prevFileFullPath;
        if (MotionXml.SaveOffset(saveData, offsetPath))
        {
            Log(LogType.Notice, "Succeed to save file.");
        }
        else
        {
            Log(LogType.Error, "Failed to save file.");
            Log(LogType.Error, MotionXml.exceptionMessage);
        }
    }
    void _UpdateFileName()
    {
        // An unset extension defaults to the current format. The shown name is the re-encoded file
        // name plus that extension, or empty when there is no path. _prevFileFullPath becomes the
        // current path, the point that cancel steps restore.
        if (string.IsNullOrEmpty(_selectedExtension))
            _selectedExtension = _fileExtensions[0];
        _fileName = Path.GetFileNameWithoutExtension(_fileFullPath);
        if (!string.IsNullOrEmpty(_fileName))
            Debug.Log("Update FileName : " + _fileName + ", ext : " + _selectedExtension);
        if (!string.IsNullOrEmpty(_fileName))
            homeWindow.SetFileName(string.Format("{0}.{1}", _fileName.ReEncode(), _selectedExtension));
        else
            homeWindow.SetFileName(string.Empty);
        _prevFileFullPath = _fileFullPath;
    }
    public Motion2 CollectMotionData()
    {
        // Builds the project from live state: metadata from the last load, skeleton data from
        // SkeletonRobot.xmlData, joints from the model, and flows, pages, groups and buckets from
        // column 1 of their lists in display order, so sorting a list changes the saved order.
        Motion2 savedData = new Motion2()
        {
            version = Version,
            SknData = SkeletonRobot.xmlData,
            designKey = DesignName,
            controllerKey = ControllerName,
            skeletonRobot = CollectSkeletonRobotData(),
            jointData = CollectJointData(),
            flowData = _CollectFlowData(),
            pageData = _CollectPageData(),
            groupData = _CollectGroupData(),
            bucketData = _CollectBucketData(),
        };
        return savedData;
    }

    public SkeletonRobot CollectSkeletonRobotData()
    {
        // Returns null when the loaded object has no Base. Otherwise each joint's AssemblyPosition
        // is set from the goal position in the control table at the same index, so robot joints
        // and control tables must share their order.
        SkeletonRobot robot = _motionObjects.main.Base == null ? null : _motionObjects.main.Base.GetComponent<SkeletonRobot>();
        if (robot != null)
        {
            for (int i = 0; i < robot.joints.Count; i++)
            {
                CtrlTable ctrl = modelController.MainModel.ControlTables[i];
                robot.joints[i].AssemblyPosition = ctrl.ReadItemValue(ctrl.GoalPositionAddress);
            }
        }
        return robot;
    }
    public List<Motion2.Joint> CollectJointData()
    {
        return modelController.MainModel.Joints;
    }
    List<Motion2.Flow> _CollectFlowData()
    {
        Motion2.Flow[] flows = flowWindow.flowList.GetColumns<Motion2.Flow>(1);
        List<Motion2.Flow> flowList = new List<Motion2.Flow>();
        foreach (Motion2.Flow flow in flows)
            flowList.Add(flow);
        return flowList;
    }
    List<Motion2.Page> _CollectPageData()
    {
        Motion2.Page[] pages = pageWindow.pageList3.GetColumns<Motion2.Page>(1);
        List<Motion2.Page> pageList = new List<Motion2.Page>();
        foreach (Motion2.Page page in pages)
            pageList.Add(page);
        return pageList;
    }
    List<Motion2.WeightGroup> _CollectGroupData()
    {
        Motion2.WeightGroup[] groups = weightGroupWindow.groupList.GetColumns<Motion2.WeightGroup>(1);
        List<Motion2.WeightGroup> groupList = new List<Motion2.WeightGroup>();
        foreach (Motion2.WeightGroup group in groups)
            groupList.Add(group);
        return groupList;
    }
    List<Motion2.Bucket> _CollectBucketData()
    {
        Motion2.Bucket[] buckets = bucketWindow.bucketList.GetColumns<Motion2.Bucket>(1);
        List<Motion2.Bucket> bucketList = new List<Motion2.Bucket>();
        foreach (Motion2.Bucket bucket in buckets)
            bucketList.Add(bucket);
        return bucketList;
    }

    public string ___________________13;
    /// <summary>
    /// Playback controller; while its play button is pressed, tab switches and robot actions are
    /// refused.
    /// </summary>
    public MotionPlayer player;
    public UIOnThe3DWindow onThe3DWindow;
    public string ___________________15;

    public void OnClickPlay()
    {
        if (IgnoredKey2)
            return;
        // Play toggles page playback on the Page tab and flow playback on the Flow tab, when the
        // matching button is enabled; other tabs ignore it. Stop below follows the same split.
        if (mainTabGroup.GetCurrentTabIndex() == (int)MainTab.Page)
        {
            if (player.playPageButton.IsEnabled)
                player.IsPressedPlayPageButton = !player.IsPressedPlayPageButton;
        }
        else if (mainTabGroup.GetCurrentTabIndex() == (int)MainTab.Flow)
        {
            if (player.playFlowButton.IsEnabled)
                player.IsPressedPlayFlowButton = !player.IsPressedPlayFlowButton;
        }
    }
    public void OnClickStop()
    {
        if (IgnoredKey2)
            return;
        if (mainTabGroup.GetCurrentTabIndex() == (int)MainTab.Page)
        {
            if (player.stopPageButton.IsEnabled)
                player.StopPage();
        }
        else if (mainTabGroup.GetCurrentTabIndex() == (int)MainTab.Flow)
        {
            if (player.stopFlowButton.IsEnabled)
                player.StopFlow();
        }
    }
    public void OnClickExit()
    {
        if (IgnoredKey2)
            return;
        // Exit needs the exit button enabled and the Flow tab, and acts only while the flow stop
        // button is enabled.
        if (!player.exitFlowButton.IsEnabled)
            return;
        if (mainTabGroup.GetCurrentTabIndex() == (int)MainTab.Flow)
        {
            if (player.stopFlowButton.IsEnabled)
                player.ExitFlow();
        }
    }

    public void RPlayFlow(Motion2.Flow flow, Action<Motion2.Flow> playFlow3DMethods)
    {
        // Compiles the flow, refuses it above PageStorage, reads the compiled output back into a
        // stream and sends it with the page count. onRPlay starts the 3D playback when the
        // commander calls back. A missing output is logged and thrown as NullReferenceException.
        if (!CommanderIsReady)
        {
            Log(LogType.Error, "Please try again after connecting the robot.");
            return;
        }
        int pagesetsLength = MotionCompiler.Instance.BuildFlow(flow);
        if (pagesetsLength > PageStorage)
        {
            Log(LogType.Error, "Controller Memory capacity has been exceeded.");
            return;
        }

        MemoryStream pagesStream = null;
        string pagesBinary = MotionCompiler.MtnPath;
        if (File.Exists(pagesBinary))
        {
            NORSALIO.MotionEditor.Common.MotionData oldData = new NORSALIO.MotionEditor.Common.MotionData();
            oldData.LoadFile(pagesBinary);
            pagesStream = oldData.ToStream();
            Debug.Log("- pagesStream.Length : " + pagesStream.Length);
        }
        else
        {
            Log(LogType.Error, "\"output.bin\" can not be found.");
            throw new NullReferenceException();
        }
        _motionCommander.onRPlay = delegate()
        {
            playFlow3DMethods(flow);
        };
        _motionCommander.RPlay(pagesStream, pagesetsLength);
    }
    public void RExitFlow(Action exitFlow3DMethods)
    {
        if (!CommanderIsReady)
        {
            Log(LogType.Error, "Please try again after connecting the robot.");
            return;
        }
        // The 3D exit runs when the commander calls onRExit; stopping works the same way through
        // onRStop.
        _motionCommander.onRExit = exitFlow3DMethods;
        _motionCommander.RExit();
    }
    public void RStopFlow(Action stopFlow3DMethods)
    {
        if (!CommanderIsReady)
        {
            Log(LogType.Error, "Please try again after connecting the robot.");
            return;
        }
        _motionCommander.onRStop = stopFlow3DMethods;
        _motionCommander.RStop();
    }

    public void RPlayPage(Motion2.Page page, Action<Motion2.Page> playPage3DMethods)
    {
        if (!CommanderIsReady)
        {
            Log(LogType.Error, "Please try again after connecting the robot.");
            return;
        }

        // Same steps as RPlayFlow, for a single page.
        int pagesetLength = MotionCompiler.Instance.BuildPage(page);
        if (pagesetLength > PageStorage)
        {
            Log(LogType.Error, "Controller Memory capacity has been exceeded.");
            return;
        }

        MemoryStream pagesStream = null;
        string pagesBinary = MotionCompiler.MtnPath;
        if (File.Exists(pagesBinary))
        {
            NORSALIO.MotionEditor.Common.MotionData oldData = new NORSALIO.MotionEditor.Common.MotionData();
            oldData.LoadFile(pagesBinary);
            pagesStream = oldData.ToStream();
        }
        else
        {
            Log(LogType.Error, "\"output.bin\" can not be found.");
            throw new NullReferenceException();
        }
        _motionCommander.onRPlay = delegate()
        {
            playPage3DMethods(page);
        };
        _motionCommander.RPlay(pagesStream, pagesetLength);
    }
    public void RStopPage(Action stopPage3DMethods)
    {
        if (!CommanderIsReady)
        {
            Log(LogType.Error, "Please try again after connecting the robot.");
            return;
        }
        _motionCommander.onRStop = stopPage3DMethods;
        _motionCommander.RStop();
    }

    public void OnClickOpenWebsiteHome()
    {
        OpenWebsite(WebsiteType.Home);
    }
    public void OnClickOpenWebsiteShop()
    {
        OpenWebsite(WebsiteType.Shop);
    }
    public void OnClickOpenWebsiteManual()
    {
        OpenWebsite(WebsiteType.Manual);
    }
    public void OnClickOpenWebsiteForum()
    {
        OpenWebsite(WebsiteType.Forum);
    }
    public void OpenWebsite(WebsiteType website)
    {
        // A value with no case leaves the address empty, and nothing is opened.
        string url = string.Empty;
        switch (website)
        {
            case WebsiteType.Home:
                url = "http://www.vendor.example/xe/";
                break;
            case WebsiteType.Shop:
                url = "http://shop.vendor.example/";
                break;
            case WebsiteType.Manual:
                url = "http://support.vendor.example/";
                break;
            case WebsiteType.Forum:
                url = "http://forum.vendor.example/";
                break;
        }
        if (!string.IsNullOrEmpty(url))
        {
            Application.OpenURL(url);
        }
    }
    public void OnClickOpenSkeletonEditor()
    {
        // Asks before leaving for the skeleton editor scene; OK loads that scene asynchronously.
        confirmWindow.textViewer.Text = string.Format(SingletonBase<Localization>.Instance.Get("Do you want to quit {0} in order to start {1}?"),
            SingletonBase<Localization>.Instance.Get("Motion editor"), SingletonBase<Localization>.Instance.Get("Skeleton editor"));
        confirmWindow.onCancel = null;
        confirmWindow.onOK = delegate()
        {
            LoadLevelAsync((int)Scene.SkeletonEditor);
        };
        confirmWindow.Open();
    }
}
