/*
 * Drives the motion editor through TestScreen as a user would: it starts a GUIMain with or without
 * a project, clicks tabs, list items and dialog buttons, steps frames, and then checks which
 * windows are open, the joint IDs and poses of the main model, logged messages, saved settings and
 * opened URLs. StartWithProject, Loaded, Ok and Ids are shared by the tests. Any click that
 * rebuilds the model or applies a design is followed by Loaded before its results are read. Each
 * test ends with NoExceptions, so an error logged during the run fails the test even when every
 * assertion passed.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;
using static TestScreen;

/// <summary>The home screen's jobs: tabs, a new project from a hand-made motor list, the design,
/// offset and settings windows, and the web links.</summary>
public class HomeTabTests
{
    /// <summary>The motion editor with a project of the built-in design "Starter Arm" (CM-530,
    /// joints 1 and 2) open.</summary>
    static GUIMain StartWithProject()
    {
        // A fresh GUID in the temp file name gives each call its own project file, so repeated or
        // parallel runs never open one another's file.
        GUIMain main = TestScreen.Start(TestProjects.Write(Path.Combine(Path.GetTempPath(), "home-" + System.Guid.NewGuid().ToString("N") + ".mtnx")));
        // Loaded is only called once the model controller reports ready, so its waits cover only
        // the work that follows the load.
        TestScreen.Until(() => main.modelController.IsReady);
        Loaded(main);
        return main;
    }

    /// <summary>
    /// Frames are stepped before the wait so it is checked after the work has begun, and again
    /// after the progress window closes so its results are in place before the caller reads them.
    /// </summary>
    static void Loaded(GUIMain main)
    {
        TestScreen.Frames(3);
        TestScreen.Until(() => !main.progressWindow.IsOpened);
        TestScreen.Frames(3);
    }

    /// <summary>
    /// The assertion catches a dialog that never opened, which a bare click would hide; the two
    /// frames let the OK be handled before the next step.
    /// </summary>
    static void Ok(Window window)
    {
        Assert.True(window.IsOpened);
        Click(window.okButton);
        TestScreen.Frames(2);
    }

    /// <summary>
    /// IDs in the model's joint order, not sorted; after a renumber the changed joint keeps its
    /// place, e.g. {1, 2, 0}.
    /// </summary>
    static int[] Ids(GUIMain main)
    {
        return main.modelController.MainModel.ChangedIDs;
    }

    [Fact]
    public void TabsSwitchTheScreens()
    {
        // With no project open, the page, flow, design and offset tabs are refused and the
        // new-project window stays shown.
        GUIMain main = TestScreen.Start();
        // Without a project the screens that edit one stay shut.
        Click(main.mainTabGroup, "pageTabButton");
        Click(main.mainTabGroup, "flowTabButton");
        Click(main.homeWindow, "designTabButton");
        Click(main.homeWindow, "offsetTabButton");
        Assert.False(main.pageWindow.IsOpened || main.flowWindow.IsOpened);
        Assert.False(main.designWindow.IsOpened || main.offsetWindow.IsOpened);
        Assert.True(main.newWindow.IsOpened);
        Click(main.homeWindow, "settingsTabButton");
        Assert.True(main.settingsWindow.IsOpened);
        Assert.False(main.newWindow.IsOpened);
        Click(main.homeWindow, "importTabButton");
        Assert.True(main.importWindow.IsOpened);
        Assert.False(main.settingsWindow.IsOpened);

        // From here on `main` is a second editor with the built-in project loaded.
        main = StartWithProject();
        Click(main.mainTabGroup, "flowTabButton");
        Assert.True(main.flowWindow.IsOpened);
        Click(main.mainTabGroup, "bucketTabButton");
        Assert.True(main.bucketWindow.IsOpened);
        Assert.False(main.flowWindow.IsOpened);
        Click(main.mainTabGroup, "pageTabButton");
        Assert.True(main.pageWindow.IsOpened);
        // Home opens on the Design tab once a project is open.
        Click(main.mainTabGroup, "homeTabButton");
        Assert.True(main.designWindow.IsOpened);
        Assert.False(main.newWindow.IsOpened);
        Click(main.homeWindow, "aboutTabButton");
        Assert.False(main.designWindow.IsOpened);
        // The About tab has no named window field, so its window is looked up through the tab list
        // by its HomeTab index.
        Assert.True(main.homeWindow.homeMenuTab.tabList[(int)GUIMain.HomeTab.About].targetWindow.IsOpened);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void NewProjectFromAHandMadeMotorList()
    {
        GUIMain main = TestScreen.Start();
        Click(main.newWindow.newMotionModeTab.tabList[(int)GUIMain.NewTab.CustomModel]);
        main.newWindow.PickController("OpenCM9.04");
        Click(main.newWindow.controllerList.items[1]);
        // For this controller the add-motor dialog offers one motor type only.
        Assert.Equal(new[] { "XL-320" }, main.newWindow.addJointWindow.motorType.items);
        // Each OK with the dialog's default values adds the next ID, giving 0, 1 and 2.
        for (int i = 0; i < 3; i++) {
            Click(main.newWindow.addJointButton);
            Ok(main.newWindow.addJointWindow);
        }
        Assert.Equal(new[] { 0, 1, 2 }, main.newWindow.motorList.GetColumns<int>(0));
        // The arrow keys in the add-motor dialog leave the controller list behind it alone.
        Click(main.newWindow.addJointButton);
        Keys(KeyCode.UpArrow);
        Click(main.newWindow.addJointWindow.cancelButton);
        Assert.Equal("OpenCM9.04", main.newWindow.controllerList.PickedItem.GetData<string>(0));
        Assert.Equal(new[] { 0, 1, 2 }, main.newWindow.motorList.GetColumns<int>(0));
        // Once it is closed they move on the list again.
        Click(main.newWindow.motorList.items[2]);
        Keys(KeyCode.UpArrow);
        // Up from the third item picks the second, at index 1.
        Assert.Equal(1, main.newWindow.motorList.PickedItem.ItemIndex);
        Click(main.newWindow.motorList.items[1]);
        Click(main.newWindow.removeJointButton);
        Ok(main.confirmWindow);
        // Removing the middle motor leaves IDs 0 and 2 as they are; the rest are not renumbered.
        Assert.Equal(new[] { 0, 2 }, main.newWindow.motorList.GetColumns<int>(0));

        Click(main.newWindow.applyButton);
        Loaded(main);
        Assert.Equal(new[] { 0, 2 }, Ids(main));
        Assert.Equal("OpenCM9.04", main.ControllerName);
        Assert.Equal("XL-320", main.modelController.MainModel.Joints[1].partName);
        Assert.True(main.pageWindow.IsOpened);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void DesignDisablesAJointAndApplies()
    {
        GUIMain main = StartWithProject();
        Click(main.mainTabGroup, "homeTabButton");
        // Item 1 is the second joint, ID 2.
        Click(((UIJointDesignItem)main.designWindow.jointList.items[1]).toggleButton);
        Click(main.designWindow, "applyDesignButton");
        Assert.Equal(new[] { true, false }, main.modelController.MainModel.Enables);
        Assert.False(main.poseWindow.jointList.items[1].IsEnabled);
        Assert.False(main.CollectMotionData().jointData[1].enable);
        Assert.Equal("Succeed to apply the changed 3D robot.", LastLog(main));
        // The disabled joint's label over the model takes no click.
        Click(main.weightGroupWindow.jointSelector.selectorList[1].gameObject, 0);
        Assert.Equal(SelectedState.None, main.weightGroupWindow.jointSelector.selectorList[1].SelectedState);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void DesignAddsRenumbersAndRemovesJoints()
    {
        GUIMain main = StartWithProject();
        Click(main.mainTabGroup, "homeTabButton");
        Click(main.designWindow, "addJointDesignButton");
        UIValueController id = main.designWindow.addJointWindow.jointId;
        // The picker starts at 0; one step up goes to 3 because 1 and 2 are already taken.
        Assert.Equal(0f, id.CtrlValue.Value);
        // IDs 1 and 2 are in use: the picker steps over them.
        id.Increase();
        Assert.Equal(3f, id.CtrlValue.Value);
        Ok(main.designWindow.addJointWindow);
        Click(main.designWindow, "applyDesignButton");
        Loaded(main);
        Assert.Equal(new[] { 1, 2, 3 }, Ids(main));
        // Each pose of the first page gains a slot for the added joint, so it now holds three
        // angles.
        Assert.Equal(3, main.CollectMotionData().pageData[0].stepList[1].pose.angleList.Count);

        // Renumbering offers the lowest free ID.
        Click(main.designWindow.jointList.items[2]);
        Click(main.designWindow, "editJointDesignButton");
        // With 1, 2 and 3 in use, the lowest free ID offered is 0; accepting it renumbers joint 3
        // to 0.
        Assert.Equal(0f, main.designWindow.editJointWindow.newId.CtrlValue.Value);
        Ok(main.designWindow.editJointWindow);
        Click(main.designWindow, "applyDesignButton");
        Loaded(main);
        Assert.Equal(new[] { 1, 2, 0 }, Ids(main));

        Click(main.designWindow.jointList.items[2]);
        Click(main.designWindow, "removeJointDesignButton");
        Ok(main.confirmWindow);
        Click(main.designWindow, "applyDesignButton");
        Loaded(main);
        Assert.Equal(new[] { 1, 2 }, Ids(main));
        // Removing the joint also removes its slot from the poses, leaving two angles.
        Assert.Equal(2, main.CollectMotionData().pageData[0].stepList[1].pose.angleList.Count);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void AJointAddedAfterAPageIsDuplicatedGetsOneSlotInEachPose()
    {
        GUIMain main = StartWithProject();
        Click(main.pageWindow, "pageListWindowButton");
        TestScreen.Frames(1);
        Click(main.pageWindow.pageList3.items[1]);
        Click(main.pageWindow, "duplicatePage3Button");
        Ok(main.promptWindow);
        Click(main.mainTabGroup, "homeTabButton");
        Click(main.designWindow, "addJointDesignButton");
        Ok(main.designWindow.addJointWindow);
        Click(main.designWindow, "applyDesignButton");
        Loaded(main);
        Assert.Equal(new[] { 0, 1, 2 }, Ids(main));
        // The page at index 1 is read back to check its poses.
        List<Motion2.Step> wave = main.CollectMotionData().pageData[1].stepList;
        // The new joint, ID 0 and first in order, gets 0°, and the two existing joints keep their
        // 45° and -45°, so each pose has exactly one new slot.
        Assert.Equal(new[] { 0f, 45f, -45f }, wave[1].pose.angleList);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void HarmlessMistakesEndInTheCodesMessage()
    {
        GUIMain main = TestScreen.Start();
        Click(main.newWindow.newMotionModeTab.tabList[(int)GUIMain.NewTab.CustomModel]);
        Click(main.newWindow.applyButton);
        // Applying an empty motor list only logs a message; no model is made.
        Assert.Equal("Please try again after inserting the joint.", LastLog(main));
        Assert.False(main.modelController.IsReady);

        main = StartWithProject();
        Click(main.mainTabGroup, "homeTabButton");
        // A joint of the robot's own design stays.
        Click(main.designWindow.jointList.items[0]);
        Click(main.designWindow, "removeJointDesignButton");
        Assert.Equal("Can not remove this joint.", LastLog(main));
        Assert.False(main.confirmWindow.IsOpened);
        // An ID change waits to be applied before joints are added.
        Click(main.designWindow, "editJointDesignButton");
        Ok(main.designWindow.editJointWindow);
        Click(main.designWindow, "addJointDesignButton");
        // While an ID change is still waiting to be applied, adding a joint is refused with a
        // message and its dialog does not open.
        Assert.Equal("Please try again after applying the changed 3D robot.", LastLog(main));
        Assert.False(main.designWindow.addJointWindow.IsOpened);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void Change3DMovesTheProjectToAnotherRobot()
    {
        GUIMain main = StartWithProject();
        Click(main.mainTabGroup, "homeTabButton");
        Click(main.designWindow, "change3DButton");
        // The new window shows with a way back; the home tab menu hides meanwhile.
        Assert.True(main.newWindow.IsOpened && main.newWindow.returnWindow.IsOpened);
        Assert.False(main.homeWindow.homeMenuTab.window.IsOpened);
        // The new window opens with the current design, Starter Arm, already picked.
        Assert.Equal("Starter Arm", main.newWindow.designModelList.PickedItem.GetData<string>(0));
        main.newWindow.PickCategory("Mini");
        Click(main.newWindow.applyButton);
        Loaded(main);
        // Picking the Mini category and applying switches the design and controller while the same
        // pages, in the same order, are kept.
        Assert.Equal("Mini Arm", main.DesignName);
        Assert.Equal("OpenCM9.04", main.ControllerName);
        Assert.Equal(TestProjects.Pages, main.pageWindow.pageList3.GetColumns<string>(0));
        Assert.False(main.newWindow.returnWindow.IsOpened);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void OffsetModeEditsTheInitialAndOffsetPoses()
    {
        GUIMain main = StartWithProject();
        // The virtual pose set here becomes both the initial pose and the offset pose when offset
        // mode opens.
        main.poseWindow.VirtualPose = new[] { 10f, -10f };
        Click(main.mainTabGroup, "homeTabButton");
        Click(main.homeWindow, "offsetTabButton");
        Loaded(main);
        UIOffsetWindow offsets = main.offsetWindow;
        Assert.Equal(new[] { 10f, -10f }, offsets.InitialPose);
        Assert.Equal(new[] { 10f, -10f }, offsets.OffsetPose);

        UINumericInput angle = offsets.GetComponentInChildren<UIAngleSlider>().numericInput;
        UITabButtonGroup poseTabs = offsets.GetComponentInChildren<UITabButtonGroup>();
        Click(poseTabs.tabList[1]);
        Click(offsets.offsetJointList.items[0]);
        angle.onSubmit("15");
        // The submitted angle becomes joint 0's offset pose; delta is offset minus initial, 15 -
        // 10 = 5, and joint 1 stays at 0.
        Assert.Equal(new[] { 5f, 0f }, offsets.OffsetDelta);
        // Moving the initial pose keeps the offset.
        Click(poseTabs.tabList[0]);
        Click(offsets.initialJointList.items[0]);
        angle.onSubmit("20");
        // The initial joint 0 moves to 20 and the offset pose follows it, 20 + 5 = 25, so the
        // delta is kept.
        Assert.Equal(new[] { 20f, -10f }, offsets.InitialPose);
        Assert.Equal(new[] { 25f, -10f }, offsets.OffsetPose);
        // Back on the offset tab the angle edits its picked joint again.
        Click(poseTabs.tabList[1]);
        angle.onSubmit("30");
        // Joint 0 is still picked on the offset tab: 30 - 20 gives a delta of 10.
        Assert.Equal(new[] { 10f, 0f }, offsets.OffsetDelta);

        Click(offsets.resetOffsetPoseButton);
        Assert.Equal(new[] { 0f, 0f }, offsets.OffsetDelta);
        Click(main.homeWindow, "designTabButton");
        // After the reset, the design tab shows the initial pose with no offset applied.
        Assert.Equal(new[] { 20f, -10f }, main.poseWindow.VirtualPose);

        // Leaving the home screen from the Offset tab ends offset mode.
        Click(main.homeWindow, "offsetTabButton");
        Assert.True(offsets.IsOffsetMode);
        Click(main.mainTabGroup, "pageTabButton");
        // Switching to the page tab from the Offset tab ends offset mode.
        Assert.False(offsets.IsOffsetMode);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void SettingsAreKeptAndReadBackOnRestart()
    {
        GUIMain main = StartWithProject();
        UISettingsWindow settings = main.settingsWindow;
        UIToggleButton[] toggles = { settings.synchronizingStartPose, settings.emulation, settings.lowVertexMode, settings.lowEndMode, settings.hotkeys };
        // Defaults in order: synchronizing start pose off, emulation on, low-vertex off, low-end
        // off, hotkeys on.
        Assert.Equal(new[] { false, true, false, false, true }, System.Array.ConvertAll(toggles, t => t.IsChecked));
        Click(main.mainTabGroup, "homeTabButton");
        Click(main.homeWindow, "settingsTabButton");
        // One click on each toggle flips all five.
        foreach (UIToggleButton toggle in toggles)
            Click(toggle);
        Loaded(main);
        // The flipped settings take effect now: the emulator stops, the unit threshold drops to 0,
        // the 3D camera object is switched off and every shortcut label is hidden by shrinking it
        // to hideSizeVector.
        Assert.False(main.modelController.MainModel.EmulatorActive);
        Assert.Equal(0, main.unitThreshold);
        Assert.False(main.root3D.camera3D.gameObject.activeSelf);
        Assert.All(Object.FindObjectsOfType(typeof(UIShortcutLabel)), l => Assert.Equal(UIControlBase.hideSizeVector, ((UIShortcutLabel)l).CachedLabel.transform.localScale));

        // A restart reads the saved settings back; all five stay flipped and their effects apply
        // again on load.
        main = Restart();
        settings = main.settingsWindow;
        toggles = new[] { settings.synchronizingStartPose, settings.emulation, settings.lowVertexMode, settings.lowEndMode, settings.hotkeys };
        Assert.Equal(new[] { true, false, true, true, false }, System.Array.ConvertAll(toggles, t => t.IsChecked));
        Assert.Equal(0, main.unitThreshold);
        Assert.False(main.root3D.camera3D.gameObject.activeSelf);
        Assert.All(Object.FindObjectsOfType(typeof(UIShortcutLabel)), l => Assert.Equal(UIControlBase.hideSizeVector, ((UIShortcutLabel)l).CachedLabel.transform.localScale));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void WebLinksOpenTheirAddresses()
    {
        GUIMain main = TestScreen.Start();
        Click(main.homeWindow, "aboutTabButton");
        foreach (string link in new[] { "openWebsiteHomeButton", "openWebsiteShopButton", "openWebsiteManualButton", "openWebsiteForumButton", "openHomepageButton" }) {
            // Clearing the last URL before each click makes the NotNull check prove that this
            // click opened one.
            Application.lastOpenedURL = null;
            Click(main.homeWindow, link);
            Assert.NotNull(Application.lastOpenedURL);
        }

        // The support page is in the user's language: English, or Korean on the desktop.
        Click(main.homeWindow, "openSupportButton");
        // The support link uses the English path while the language is English.
        Assert.Contains("/en/software/", Application.lastOpenedURL);
        Localization.Instance.ChangeLanguage("Korean");
        Click(main.homeWindow, "openSupportButton");
        Assert.Contains("/ko/software/", Application.lastOpenedURL);
        // After switching to Korean it uses the Korean path, and it is the desktop page, not the
        // mobile one.
        Assert.DoesNotContain("mobile", Application.lastOpenedURL);
        TestScreen.NoExceptions();
    }
}
