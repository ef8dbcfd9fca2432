// The start (host): what the skeleton editor's screen (SkeletonEditorGUI and its windows) needs that
// only its scene held: the tabs, the selectors on the windows, the billboard and mark prefabs, the
// cameras on their layers, the rows of the part lists, the attach-type radio buttons and the horn
// table of the servos' assembly angles.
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
