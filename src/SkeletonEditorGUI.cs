using UnityEngine;

/// <summary>
/// 스켈레톤 에디터의 메인 GUI 입니다.
/// Main GUI of skeleton editor.
/// </summary>
public class SkeletonEditorGUI : GUIMainBase
{
    /// <summary>
    /// Values match tab indices of mainTabGroup, so reordering members changes which tab each click
    /// opens.
    /// </summary>
    public enum MainTab
    {
        Home,
        IDSetup,
        JointLink,
        Skinning,
        PoseTest,
    }

    public SkeletonRobot robot;
    public UILabel subTitle;

    public MouseLine line;
    public Root3D root3D;
    public UITabButtonGroup mainTabGroup;
    public HomeWindow homeWindow;
    public IDSettingsWindow idSettingsWindow;
    public JointLinkWindow jointLinkWindow;
    public SkinningWindow skinningWindow;
    public SupportPointWindow supportPointWindow;
    public Window cameraControlWindow;

    // 모델 에셋이 로드되기 전엔 인터랙션을 비활성화합니다.
    [SerializeField]
    private UIStateButton[] _unloadedDisableButtonList;

    public UIToggleButton skinToggleButton;

    // UI의 초기화 여부를 체크합니다.
    // Checks initialization status of UI.
    private bool _uiIsReady;
    /// <summary>
    /// Setting this also enables or disables every button in the unloaded-disable list, so it must
    /// stay false until a model has finished loading.
    /// </summary>
    public bool IsReady
    {
        get
        {
            return _uiIsReady;
        }
        set
        {
            _uiIsReady = value;

            // UI가 초기화되지 않은 상태에서 UI 이벤트가 발생하지 않도록,
            // 상호작용이 불가능한 모든 버튼들을 비활성화합니다.
            foreach (UIStateButton button in _unloadedDisableButtonList)
            {
                button.IsEnabled = _uiIsReady;
            }
        }
    }

    /// <summary>
    /// True while any modal confirm, message or prompt window is open; tab and skin shortcuts are
    /// ignored then.
    /// </summary>
    public bool IgnoreEvent2
    {
        get
        {
            return (confirmWindow.IsOpened || messageWindow.IsOpened || promptWindow.IsOpened);
        }
    }

    // 초기화
    // Initializes data.
    protected override void OnAwakeData()
    {
        base.OnAwakeData();

        // 전역 3D 컴포넌트 참조
        root3D = Root3D.Instance;
    }

    // UI 이벤트 세팅
    // Sets UI event.
    protected override void OnAwakeEvent()
    {
        // 스킨 버튼 체크 변경 이벤트 델리게이트에 ShowSkin 함수를 할당합니다.
        skinToggleButton.onCheck = _ShowSkin;
        // Invoked once by hand so skin visibility matches the toggle's initial checked state.
        skinToggleButton.onCheck(skinToggleButton.IsChecked);

        // Any tab change closes the camera control window.
        mainTabGroup.onTab = (index) => { cameraControlWindow.Close(); };
    }

    // UI 구성
    // The setting process to make the UI that you want, when UI awake.
    protected override void OnLoadUI()
    {
        // 로봇 모델이 닫히면 인터랙션을 비활성화합니다.(IsReady = false;)
        // If robot model is closed, interaction should be disabled.(IsReady = false;)
        robot.onClosed = () => { IsReady = false; };
        // A file that does not load leaves the open robot and its file name as they were.
        robot.onLoadFailed = () =>
        {
            _fileFullPath = _prevFileFullPath;
            _selectedExtension = System.IO.Path.GetExtension(_fileFullPath).TrimStart('.');
            _UpdateFileName();
            progressWindow.Close();
            Log(GUIMainBase.LogType.Error, "Failed to load file.");
        };
        // The closed callback is set before reset so the reset itself can drop IsReady to false.
        robot.ResetRobot();
    }

    // Home탭 클릭 이벤트
    // Click event of Home tab
    public void OnClickHomeTab()
    {
        if(IgnoredKey || IgnoreEvent2)
            return;

        if(IsReady == false)
            return;

        mainTabGroup.Tab((int)MainTab.Home);
    }

    // ID탭 클릭 이벤트
    // Click event of ID Setup tab
    public void OnClickIDSetupTab()
    {
        if(IgnoredKey || IgnoreEvent2)
            return;

        if(IsReady == false)
            return;

        mainTabGroup.Tab((int)MainTab.IDSetup);
    }

    // 링크탭 클릭 이벤트
    // Click event of Joint Link tab
    public void OnClickJointLinkTab()
    {
        if (IgnoredKey == true || IgnoreEvent2)
            return;

        if (IsReady == false)
            return;

        mainTabGroup.Tab((int)MainTab.JointLink);
    }

    // 스키닝탭 클릭 이벤트
    // Click event of Skinning tab
    public void OnClickSkinningTab()
    {
        if (IgnoredKey == true || IgnoreEvent2)
            return;

        if (IsReady == false)
            return;

        mainTabGroup.Tab((int)MainTab.Skinning);
    }

    // 포트테스트탭 클릭 이벤트
    // Click event of PoseTest tab
    public void OnClickPoseTestTab()
    {
        if (IgnoredKey == true || IgnoreEvent2)
            return;

        if (IsReady == false)
            return;

        mainTabGroup.Tab((int)MainTab.PoseTest);
    }

    // 설계 파일 읽기 (다이얼로그 활성화)
    // Load CAD file (Open file dialog)
    public void OnClickOpenDGN()
    {
        if (!PlatformPluginsManager.IsMobile)
            _OpenWinform("OpenDesign", _LoadDgnProcess);
    }

    // 스켈레톤 파일 읽기 (다이얼로그 활성화)
    // Load skeleton file (Open file dialog)
    public void OnClickOpenSKN()
    {
        if (!PlatformPluginsManager.IsMobile)
            _OpenWinform("OpenSkeleton", _LoadSknProcess);
    }

    // 저장 (다이얼로그 활성화)
    // Save (Open file dialog)
    public void OnClickSave()
    {
        if (!PlatformPluginsManager.IsMobile)
        {
            if (!IsReady)
                return;

            // Save writes in place only when a path is already known and it came from a skn file;
            // a design file or no path opens the save dialog instead.
            if (_fileFullPath.Length > 0 && _selectedExtension.Equals("skn"))
                _SaveSknProcess();
            else
                _OpenWinform("SaveSkeleton", _SaveSknProcess);        
        }        
    }

    // 다른 이름으로 저장 (다이얼로그 활성화)
    // Save As... (Open file dialog)
    public void OnClickSaveAs()
    {
        if (!PlatformPluginsManager.IsMobile)
        {
            if (!IsReady)
                return;

            _OpenWinform("SaveSkeleton", _SaveSknProcess);
        }        
    }

    // 모션 테스트 에디터 열기
    // Open motion test editor
    public void OnClickOpenMotionEditor()
    {
        // Confirming loads scene 0, which leaves the skeleton editor.
        confirmWindow.textViewer.Text = string.Format(Localization.Instance.Get("Do you want to quit {0} in order to start {1}?"),
            Localization.Instance.Get("Skeleton editor"), Localization.Instance.Get("Motion editor"));
        confirmWindow.onCancel = null;
        confirmWindow.onOK = ()=> { LoadLevelAsync(0); };
        confirmWindow.Open();
    }
    #region SKINNING ENVIROMENT 

    // 스킨 파트 Filter 옵션
    // Part's filter option
    public void OnClickFilter()
    {
        if (skinningWindow.IsOpened == false)
            return;

        skinningWindow.partListWindow.filterButton.IsChecked = !skinningWindow.partListWindow.filterButton.IsChecked;
    }
    #endregion

    #region SUPPORT POINT AUTO TEST

    public void OnClickAutoTest()
    {
        if (supportPointWindow.IsOpened == false)
            return;

        supportPointWindow.testToggleButton.IsChecked = !supportPointWindow.testToggleButton.IsChecked;
    }
    #endregion

    #region Skin FUNTIONS

    // 스킨 표시/숨김 버튼
    // Show/Hide skin buttons
    public void OnClickShowSkin()
    {
        if(IgnoredKey || IgnoreEvent2)
            return;

        if(IsReady == false)
            return;

        skinToggleButton.IsChecked = !skinToggleButton.IsChecked;
    }
    #endregion

    #region FILE FUNCTION FOR LOADING AND SAVING
    public void OnClickEditID()
    {
        if ((idSettingsWindow.IsOpened) == false)
            return;

        if(idSettingsWindow.idList.PickedItem == null)
        {
            Log(LogType.Error, "Please try again after selecting the joint.");
            return;
        }
        idSettingsWindow.idChangeWindow.Open();
    }

    // 설계 파일 읽기 후크 함수
    // Hook function for loading CAD file
    private void _LoadDgnProcess()
    {
        // The callback runs after the asynchronous load completes; every window rebuilds its UI
        // from the new robot, and IsReady is set near the end so buttons stay disabled until then.
        robot.onLoaded = () =>
        {
            _MakeBillboard();
            idSettingsWindow.LoadUI();
            jointLinkWindow.LoadUI();
            skinningWindow.LoadUI();
            supportPointWindow.LoadUI();
            // A design file carries no gait data, so a biped gait map is used; skeleton files load
            // their own gait instead.
            supportPointWindow.InitializeGaitMap(GaitMap.GaitType.Biped);
            _UpdateFileName();
            Reset3DCamera();
            if (mainTabGroup != null)
            {
                int tabIndex = mainTabGroup.GetCurrentTabIndex();
                // The current tab is untabbed first so IDSetup is opened again even when it was
                // already the active tab.
                mainTabGroup.Untab(tabIndex);
                mainTabGroup.Tab((int)MainTab.IDSetup);
            }
            IsReady = true;
            // Reapplied because the skin renderers of the loaded model do not yet follow the
            // toggle state.
            skinToggleButton.onCheck(skinToggleButton.IsChecked);
            progressWindow.Close();
        };

        // Skinning state is reset before loading so no picks refer to the previous model.
        skinningWindow.Reset();

        progressWindow.titleText.text = "Loading 3D...";
        progressWindow.Open();
        robot.LoadDgnAsync(_fileFullPath);
    }

    // 스켈레톤 파일 읽기 후크 함수
    // Hook function for loading skeleton file
    private void _LoadSknProcess()
    {
        robot.onLoaded = () =>
        {
            _MakeBillboard();
            idSettingsWindow.LoadUI();
            jointLinkWindow.LoadUI();
            skinningWindow.LoadUI();
            supportPointWindow.LoadUI();
            supportPointWindow.LoadGaitMap(robot.GetGait());
            _UpdateFileName();
            Reset3DCamera();
            if(mainTabGroup != null)
            {
                int tabIndex = mainTabGroup.GetCurrentTabIndex();
                mainTabGroup.Untab(tabIndex);
                mainTabGroup.Tab((int)MainTab.IDSetup);
            }
            IsReady = true;
            skinToggleButton.onCheck(skinToggleButton.IsChecked);
            progressWindow.Close();
        };

        skinningWindow.Reset();

        progressWindow.titleText.text = "Loading 3D...";
        progressWindow.Open();
        robot.LoadSknInSkeletonEditor(_fileFullPath);
    }

    // 스켈레톤 파일 저장 후크 함수
    // Hook function for saving skeleton file
    private void _SaveSknProcess()
    {
        // In the pose test tab the robot is first put back into its assembly pose, so the test
        // pose is not written to the file.
        if (mainTabGroup.GetCurrentTabIndex() == (int)MainTab.PoseTest)
        {
            supportPointWindow.AssemblyPose();
        }

        Debug.Log("File : " + _fileFullPath);
        robot.Save(_fileFullPath);
        _UpdateFileName();
        Log(GUIMainBase.LogType.Notice, "Succeed to save file.");
    }

    private void _MakeBillboard()
    {
        // Only the joint link and skinning windows get the extra root billboard with label 255.
        idSettingsWindow.InitializeBillboard(false);
        jointLinkWindow.InitializeBillboard(true);
        skinningWindow.InitializeBillboard(true);
        supportPointWindow.InitializeBillboard(false);
    }

    // 홈 윈도우에서 보여지는 파일이름을 갱신합니다.
    // UpdateFileName at homeWindow.
    private void _UpdateFileName()
    {
        _fileName = System.IO.Path.GetFileNameWithoutExtension(_fileFullPath);
        if (!string.IsNullOrEmpty(_fileName))
            homeWindow.SetFileName(string.Format("{0}.{1}", _fileName, _selectedExtension));
        else
            homeWindow.SetFileName(string.Empty);

        // Recorded after every load or save so the current path counts as the last one used.
        _prevFileFullPath = _fileFullPath;
    }
    #endregion

    // 카메라 리셋 
    public void Reset3DCamera()
    {
        root3D.camera3DController.UpdateHeightSlider(robot.CameraHeight);
        root3D.camera3DController.UpdateRadiusSlider(robot.CameraRadius);
        root3D.camera3DController.ResetCameraPosition();
    }

    // 스킨 표시 설정
    // ShowSkin function
    protected void _ShowSkin(bool visible)
    {
        // Callbacks are suppressed while syncing the toggle, so setting IsChecked does not call
        // back into this method and recurse.
        if(skinToggleButton.IsChecked != visible)
        {
            skinToggleButton.IgnoreCallback = true;
            skinToggleButton.IsChecked = visible;
            skinToggleButton.IgnoreCallback = false;
        }

        // 메쉬 갱신
        SkeletonSkin[] skins = robot.GetComponentsInChildren<SkeletonSkin>();

        if (skins != null && skins.Length > 0)
        {
            foreach (SkeletonSkin skin in skins)
            {
                // Horn skins stay visible whatever the toggle state.
                if (skin.isHorn)
                    continue;
                _SetVisibleRecursively(skin.transform, visible);
            }
        }
    }

    // GameObject의 SetActive 유니티 버그가 발생하여, 강제로 Visible 설정합니다.
    // SetVisibleRecursively is implemented forcely because there is a bug in "SetActive" of Game Object. 
    private void _SetVisibleRecursively(Transform trans, bool visible)
    {
        if (trans == null)
            return;
        // A node without a renderer is skipped, but its children are still visited.
        if (trans.renderer != null)
            trans.renderer.enabled = visible;

        foreach (Transform child in trans)
        {
            _SetVisibleRecursively(child, visible);
        }
    }

}
