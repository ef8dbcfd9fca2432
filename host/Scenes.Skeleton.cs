// The start (host): what the skeleton editor's screen (SkeletonEditorGUI and its windows) needs that
// only its scene held: the tabs and buttons, the selectors on the windows, the billboard and mark
// prefabs, the cameras on their layers, the rows of the part lists, the attach-type radio buttons and
// the horn table of the servos' assembly angles.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
    static partial void SetUpSkeletonEditor(SceneBuilder scene, SkeletonEditorGUI main)
    {
        int layer3D = LayerMask.NameToLayer("3D"), layerUI = LayerMask.NameToLayer("2D GUI");
        Tabs(scene, main.mainTabGroup, main.homeWindow, main.idSettingsWindow, main.jointLinkWindow,
            main.skinningWindow, main.supportPointWindow);
        // The tab group wakes after the windows it closes (moved to the end of the UI root).
        Transform uiRoot = main.mainTabGroup.transform.parent;
        main.mainTabGroup.transform.parent = scene.root.transform;
        main.mainTabGroup.transform.parent = uiRoot;
        main.mainTabGroup.defaultTabIndex = 0;
        IDChangeWindow idChange = main.idSettingsWindow.idChangeWindow;
        // Its two pages (the builder gave both fields the nearest window, the ID window).
        idChange.idWindow = scene.AddChild<Window>(idChange, "idWindow");
        idChange.mirrorWindow = scene.AddChild<Window>(idChange, "mirrorWindow");
        Tabs(scene, idChange.tab, idChange.idWindow, idChange.mirrorWindow);
        idChange.tab.defaultTabIndex = 0;
        // A tab's click goes through the screen's handler; the tabs that work on a robot and the
        // save buttons stay disabled until one is loaded.
        List<UITabButton2> tabs = main.mainTabGroup.tabList;
        tabs[(int)SkeletonEditorGUI.MainTab.Home].onClick = main.OnClickHomeTab;
        tabs[(int)SkeletonEditorGUI.MainTab.IDSetup].onClick = main.OnClickIDSetupTab;
        tabs[(int)SkeletonEditorGUI.MainTab.JointLink].onClick = main.OnClickJointLinkTab;
        tabs[(int)SkeletonEditorGUI.MainTab.Skinning].onClick = main.OnClickSkinningTab;
        tabs[(int)SkeletonEditorGUI.MainTab.PoseTest].onClick = main.OnClickPoseTestTab;
        typeof(SkeletonEditorGUI).GetField("_unloadedDisableButtonList", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(main,
            new UIStateButton[] { tabs[1], tabs[2], tabs[3], tabs[4],
                Button(scene, main, "saveButton", main.OnClickSave), Button(scene, main, "saveAsButton", main.OnClickSaveAs) });
        // The screen's tool bar, and the commands of the ID tab.
        Button(scene, main, "openDGNButton", main.OnClickOpenDGN);
        Button(scene, main, "openSKNButton", main.OnClickOpenSKN);
        Button(scene, main, "openMotionEditorButton", main.OnClickOpenMotionEditor);
        Button(scene, main.idSettingsWindow, "editIDButton", main.OnClickEditID);
        // The skin, filter and sweep toggles switch through the screen's handlers; skins show from
        // the start.
        main.skinToggleButton.onClick = main.OnClickShowSkin;
        main.skinToggleButton.IsChecked = true;
        main.skinningWindow.partListWindow.filterButton.onClick = main.OnClickFilter;
        main.supportPointWindow.testToggleButton.onClick = main.OnClickAutoTest;

        // The 3D view: the robot under the 3D root on the 3D layer, the UI camera on the GUI layer.
        Root3D root3D = scene.Add<Root3D>();
        root3D.camera3D.gameObject.layer = layer3D;
        root3D.cameraUI.gameObject.layer = layerUI;
        root3D.cameraUI.cullingMask = 1 << layerUI;
        // The GUI camera looks flat at the screen; the joint labels stand at their 3D depth.
        root3D.cameraUI.orthographic = true;
        root3D.cameraUI.nearClipPlane = -100f;
        root3D.cameraUI.gameObject.AddComponent<UICamera>();
        root3D.camera3DController.camera3D = root3D.camera3D;
        CameraButtons(scene);
        Button(scene, root3D.camera3DController, "reset3DCameraButton", main.Reset3DCamera);
        main.robot.transform.parent = root3D.object3D;
        main.robot.gameObject.layer = layer3D;

        // Click and box selection: billboards on the ID and pose windows, skins on the skinning one.
        main.idSettingsWindow.gameObject.AddComponent<BilboardSelector>();
        main.supportPointWindow.gameObject.AddComponent<BilboardSelector>();
        main.skinningWindow.gameObject.AddComponent<SkinSelector>();

        // The joint labels over the 3D view, shown while their window is open.
        main.idSettingsWindow.jointBillboard = Billboard<UI3DButton, UISelectButton>(scene, layerUI);
        main.jointLinkWindow.jointBillboard = Billboard<UIJointBilboard, UIJointButton>(scene, layerUI);
        main.skinningWindow.jointBillboard = Billboard<UI3DButton, UISelectButton>(scene, layerUI);
        main.supportPointWindow.jointBillboard = Billboard<UI3DButton, UISelectButton>(scene, layerUI);
        foreach (SkeletonBilboardWindowBase window in new SkeletonBilboardWindowBase[] {
            main.idSettingsWindow, main.jointLinkWindow, main.skinningWindow, main.supportPointWindow }) {
            window.openWithWindows = new Window[] { window.billboardWindow };
            window.closeWithWindows = new Window[] { window.billboardWindow };
        }
        // The labels sit under the billboard root: the 3D root repositions them when the camera
        // moves, and box selection looks for them there.
        GameObject labelsRoot = root3D.bilboardWindowRoot.gameObject;
        scene.Fill(labelsRoot.AddComponent<Window>());
        labelsRoot.AddComponent<UI3DBilboardRoot>();
        foreach (SkeletonBilboardWindowBase window in new SkeletonBilboardWindowBase[] {
            main.idSettingsWindow, main.jointLinkWindow, main.skinningWindow, main.supportPointWindow })
            window.billboardWindow.transform.parent = labelsRoot.transform;
        // The skinning window shows its part lists; the joint list comes with picked parts.
        main.skinningWindow.openWithWindows = new Window[] { main.skinningWindow.billboardWindow, main.skinningWindow.partListWindow };
        main.skinningWindow.closeWithWindows = new Window[] { main.skinningWindow.billboardWindow,
            main.skinningWindow.partListWindow, main.skinningWindow.jointListWindow };
        main.supportPointWindow.openWithWindows = new Window[] { main.supportPointWindow.billboardWindow, main.supportPointWindow.gridWindow };
        // The file window starts closed.
        main.fileWindow.Close();

        // The gait map: a mark is a button whose label shows its grid index.
        GameObject mark = EngineHost.CreatePrefab("mark");
        mark.AddComponent<BoxCollider>();
        scene.Fill(mark.AddComponent<UICommonButton>());
        main.supportPointWindow.markPrefab = mark;

        // The skinning window's part lists (picture, name, skin) and the attach types a joint takes.
        PartListWindow parts = main.skinningWindow.partListWindow;
        parts.totalPartWindow = PartListPage(scene, parts, parts.totalPartList, "totalPartWindow");
        parts.remainedPartWindow = PartListPage(scene, parts, parts.remainedPartList, "remainedPartWindow");
        UIRadioButtonWindow attachTypes = main.skinningWindow.jointListWindow.jointTypeWindow;
        foreach (string type in new[] { "Body", "Horn", "Absolute" })
            attachTypes.radioButtons.Add(scene.AddChild<UIToggleButton>(attachTypes, type));

        // The horns' angle at the servo's assembly position.
        scene.Add<MotorDataHelper>().hornData.Add(new HornData { key = "F2", initAngle = 0f });
    }

    /// <summary>A joint label: the billboard that follows a joint, its button and the button's label,
    /// on the UI layer with a collider to click.</summary>
    static GameObject Billboard<TBillboard, TButton>(SceneBuilder scene, int layer)
        where TBillboard : UI3DButton where TButton : UICommonButton
    {
        GameObject prefab = EngineHost.CreatePrefab(typeof(TBillboard).Name);
        prefab.layer = layer;
        prefab.AddComponent<BoxCollider>();
        TButton button = prefab.AddComponent<TButton>();
        TBillboard billboard = prefab.AddComponent<TBillboard>();
        billboard.button = button;
        if (button is UIJointButton) (button as UIJointButton).bilboard = billboard as UIJointBilboard;
        scene.Fill(button);
        return prefab;
    }

    /// <summary>A page of the part list window holding one list (the builder gave the page fields
    /// the nearest window, the skinning window).</summary>
    static Window PartListPage(SceneBuilder scene, PartListWindow parts, UIList3 list, string name)
    {
        Window page = scene.AddChild<Window>(parts, name);
        list.transform.parent = page.transform;
        list.window = page;
        list.listItemPrefab = PartRow(scene);
        return page;
    }

    static GameObject PartRow(SceneBuilder scene)
    {
        GameObject prefab = RowPrefab(scene, Row(typeof(UIListItem3), 3));
        // Column 0 shows the part's picture.
        Transform picture = prefab.transform.GetChild(0);
        Object.DestroyImmediate(picture.GetComponent<UILabel>());
        UIWidget[] columns = (UIWidget[])_attributesField.GetValue(prefab.GetComponent<UIListItem3>());
        columns[0] = picture.gameObject.AddComponent<UITexture>();
        return prefab;
    }
}
