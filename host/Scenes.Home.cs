// The start (host): what the home screen and its windows (new, design, offset, settings, about) need
// that only the scene held.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
    static partial void SetUpHome(SceneBuilder scene, GUIMain main)
    {
        // The home screen's tab menu is a window of its own: opening the home screen opens it on its
        // default tab, and changing the 3D robot hides just the menu.
        UITabButtonGroup homeMenu = main.homeWindow.homeMenuTab;
        homeMenu.window = Pane(homeMenu.gameObject);

        // The Design and Offset tabs work on an open project: they stay disabled until one is loaded.
        List<UITabButton2> homeTabs = main.homeWindow.homeMenuTab.tabList;
        typeof(UIHomeWindow).GetField("_unloadedDisableButtonList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(main.homeWindow,
            new UIStateButton[] { homeTabs[(int)GUIMain.HomeTab.Design], homeTabs[(int)GUIMain.HomeTab.Offset] });

        // The menu's tabs are clicked through the screen's handlers, which check first; the group's own
        // tabs keep the tab state, unshown.
        Button(scene, homeMenu, "newTabButton", main.OnClickNewTab);
        Button(scene, homeMenu, "importTabButton", main.OnClickImportTab);
        Button(scene, homeMenu, "designTabButton", main.OnClickDesignTab);
        Button(scene, homeMenu, "offsetTabButton", main.OnClickOffsetTab);
        Button(scene, homeMenu, "settingsTabButton", main.OnClickSettingsTab);
        Button(scene, homeMenu, "aboutTabButton", main.OnClickAboutTab);
        foreach (UITabButton2 tab in homeTabs) tab.gameObject.SetActive(false);

        // The tool bar's close button (open and save are keys); the home screen's buttons: start
        // the skeleton editor, the web pages (the About tab's links to the maker's pages).
        Button(scene, main, "closeButton", main.OnClickClose);
        Button(scene, main.homeWindow, "openSkeletonEditorButton", main.OnClickOpenSkeletonEditor);
        Button(scene, main.homeWindow, "openHomepageButton", main.homeWindow.OnClickOpenHomepage);
        Button(scene, main.homeWindow, "openSupportButton", main.homeWindow.OnClickOpenSupport);
        Window about = homeTabs[(int)GUIMain.HomeTab.About].targetWindow;
        Button(scene, about, "openWebsiteHomeButton", main.OnClickOpenWebsiteHome);
        Button(scene, about, "openWebsiteShopButton", main.OnClickOpenWebsiteShop);
        Button(scene, about, "openWebsiteManualButton", main.OnClickOpenWebsiteManual);
        Button(scene, about, "openWebsiteForumButton", main.OnClickOpenWebsiteForum);

        // The New window: the skeleton tab's file button, and the motor list's add and remove.
        Button(scene, main.newWindow.newMotionModeTab.tabList[(int)GUIMain.NewTab.SkeletonModel].targetWindow, "openSKNButton", main.OnClickOpenSKN);
        main.newWindow.addJointButton.onClick = main.OnClickAddMotor;
        main.newWindow.removeJointButton.onClick = main.OnClickRemoveMotor;

        // The design screen's buttons; changing the 3D robot goes back to the New window.
        Button(scene, main.designWindow, "applyDesignButton", main.OnClickApplyDesign);
        Button(scene, main.designWindow, "addJointDesignButton", main.OnClickAddJointDesign);
        Button(scene, main.designWindow, "editJointDesignButton", main.OnClickEditJointDesign);
        Button(scene, main.designWindow, "removeJointDesignButton", main.OnClickRemoveJointDesign);
        Button(scene, main.designWindow, "change3DButton", main.OnClickChange3D);

        // The settings toggles switch themselves when clicked.
        UISettingsWindow settings = main.settingsWindow;
        foreach (UIToggleButton toggle in new[] { settings.synchronizingStartPose, settings.emulation, settings.lowVertexMode, settings.lowEndMode, settings.hotkeys })
            toggle.autoChangeState = true;

        // The design list's row: its enable toggle switches itself when clicked.
        GameObject designRow = RowPrefab(scene, Row(typeof(UIJointDesignItem), 4));
        designRow.GetComponent<UIJointDesignItem>().toggleButton.autoChangeState = true;
        main.designWindow.jointList.listItemPrefab = designRow;

        // The joint labels over the 3D view of the design and offset screens.
        int layerUI = LayerMask.NameToLayer("2D GUI");
        main.designWindow.enableSelector.jointSelectorPrefab = Billboard<UI3DButton, UISelectButton>(scene, layerUI);
        main.offsetWindow.initialJointSelector.jointSelectorPrefab = Billboard<UI3DButton, UISelectButton>(scene, layerUI);
        main.offsetWindow.offsetJointSelector.jointSelectorPrefab = Billboard<UI3DButton, UISelectButton>(scene, layerUI);

        // The offset window's two tabs, the initial pose and the offset pose, each showing its
        // joint list; the tabs sit in a window that opens with the offset window.
        UIOffsetWindow offsets = main.offsetWindow;
        UITabButtonGroup poseTabs = (UITabButtonGroup)typeof(UIOffsetWindow).GetField("_tabGroup", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(offsets);
        poseTabs.window = Pane(poseTabs.gameObject);
        Window initialTab = Pane(scene.AddChild<Transform>(poseTabs, "initialPoseWindow").gameObject);
        Window offsetTab = Pane(scene.AddChild<Transform>(poseTabs, "offsetPoseWindow").gameObject);
        offsets.initialJointList.transform.parent = initialTab.transform;
        offsets.offsetJointList.transform.parent = offsetTab.transform;
        Tabs(scene, poseTabs, initialTab, offsetTab);
        poseTabs.defaultTabIndex = 0;

        // The backdrop shown behind the offset models.
        main.root3D.offsetBackground.AddComponent<MeshRenderer>().enabled = false;

        // The home screen's pages sit in it, so they close with it. The new window's mode tabs sit
        // in a window that opens with it, on the built-in robot tab; the example list opens with
        // its window.
        foreach (Window page in new Window[] { main.newWindow, main.importWindow, main.designWindow, main.offsetWindow, main.settingsWindow })
            page.transform.parent = main.homeWindow.transform;
        UITabButtonGroup modeTabs = main.newWindow.newMotionModeTab;
        Pane(modeTabs.gameObject);
        modeTabs.gameObject.SetActive(false);
        modeTabs.defaultTabIndex = (int)GUIMain.NewTab.BuiltInModel;
        main.selectionWindow.list.gameObject.SetActive(false);
    }

    /// <summary>A window that only groups what it shows: no title, buttons or background.</summary>
    static Window Pane(GameObject go)
    {
        Window pane = go.AddComponent<Window>();
        pane.uiDragObjects = new UIDragObject2[0];
        pane.openWithWindows = pane.closeWithWindows = new Window[0];
        pane.openWithCameras = pane.closeWithCameras = new Camera[0];
        return pane;
    }
}
