// The start (host): the program's two scenes, built as SceneBuilder describes, with the values only
// the scenes held (the design database, the list item prefabs) set here in their plainest form.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
    /// <summary>Registers the motion editor (level 0), the skeleton editor and the sample screen with
    /// the engine.</summary>
    public static void Register()
    {
        EngineHost.RegisterLevel(0, "MotionEditor", () => BuildMotionEditor());
        EngineHost.RegisterLevel((int)Scene.SkeletonEditor, "SkeletonEditor", () => BuildSkeletonEditor());
        EngineHost.RegisterLevel(2, "GUIExample", () => BuildGUIExample());
    }

    static readonly Type[] _sceneTypes = {
        typeof(MotionModelController), typeof(MotionPlayer), typeof(MotionPacketCommander), typeof(MotionStringCommander),
    };

    public static GUIMain BuildMotionEditor()
    {
        SceneBuilder scene = new SceneBuilder("MotionEditor", _sceneTypes);
        GUIMain main = scene.Screen<GUIMain>();
        Tabs(scene, main.mainTabGroup, main.homeWindow, main.pageWindow, main.flowWindow, main.bucketWindow);
        // The main tabs are clicked through the screen's handlers, which check first (a project
        // open, no dialog open, nothing playing).
        Button(scene, main.mainTabGroup, "homeTabButton", main.OnClickHomeTab);
        Button(scene, main.mainTabGroup, "pageTabButton", main.OnClickPageTab);
        Button(scene, main.mainTabGroup, "flowTabButton", main.OnClickFlowTab);
        Button(scene, main.mainTabGroup, "bucketTabButton", main.OnClickBucketTab);
        // The group's own tabs would switch without those checks: they keep the tab state, unshown.
        foreach (UITabButton2 tab in main.mainTabGroup.tabList) tab.gameObject.SetActive(false);
        Tabs(scene, main.homeWindow.homeMenuTab, main.newWindow, main.importWindow, main.designWindow,
            main.offsetWindow, main.settingsWindow, scene.AddChild<Window>(main.homeWindow, "aboutWindow"));
        Tabs(scene, main.newWindow.newMotionModeTab, scene.AddChild<Window>(main.newWindow, "builtInModelWindow"),
            scene.AddChild<Window>(main.newWindow, "customModelWindow"), scene.AddChild<Window>(main.newWindow, "skeletonModelWindow"));
        SetUpDesigns(scene);
        SetUpPages(scene, main);
        SetUpView3D(scene, main);
        SetUpFlows(scene, main);
        SetUpHome(scene, main);
        SetUpRobotLink(scene, main);
        SetUpKeys(scene, main);
        SetUpLists(scene);
        CameraButtons(scene);
        scene.Activate();
        return main;
    }

    // What each part of the screen needs that only the scene held (one file each).
    static partial void SetUpDesigns(SceneBuilder scene);
    static partial void SetUpPages(SceneBuilder scene, GUIMain main);
    static partial void SetUpView3D(SceneBuilder scene, GUIMain main);
    static partial void SetUpFlows(SceneBuilder scene, GUIMain main);
    static partial void SetUpHome(SceneBuilder scene, GUIMain main);
    static partial void SetUpRobotLink(SceneBuilder scene, GUIMain main);
    static partial void SetUpKeys(SceneBuilder scene, GUIMainBase main);
    static partial void SetUpSkeletonEditor(SceneBuilder scene, SkeletonEditorGUI main);

    public static SkeletonEditorGUI BuildSkeletonEditor()
    {
        SceneBuilder scene = new SceneBuilder("SkeletonEditor", _sceneTypes);
        SkeletonEditorGUI main = scene.Screen<SkeletonEditorGUI>();
        SetUpDesigns(scene);
        SetUpSkeletonEditor(scene, main);
        SetUpKeys(scene, main);
        SetUpLists(scene);
        scene.Activate();
        return main;
    }

    /// <summary>A tab group's buttons, one for each window it switches to.</summary>
    static void Tabs(SceneBuilder scene, UITabButtonGroup group, params Window[] targets)
    {
        foreach (Window target in targets) {
            UITabButton2 tab = scene.AddChild<UITabButton2>(group, target.name + "Tab");
            tab.targetWindow = target;
            tab.tabGroup = group;
            group.tabList.Add(tab);
        }
    }

    /// <summary>A button the scene held in a window: a click on it calls the handler.</summary>
    static UICommonButton Button(SceneBuilder scene, Component window, string name, Action onClick)
    {
        UICommonButton button = scene.AddChild<UICommonButton>(window, name);
        button.onClick = onClick;
        return button;
    }

    /// <summary>The 3D view's camera buttons, beside its height and distance sliders, which move
    /// the camera.</summary>
    static void CameraButtons(SceneBuilder scene)
    {
        UI3DCameraController camera = scene.Add<Root3D>().camera3DController;
        camera.heightSlider.onValueChange = camera.ChangeCameraHeight;
        camera.distanceSlider.onValueChange = camera.ChangeCameraZoom;
        Button(scene, camera, "cameraUpButton", camera.OnClickCameraUp);
        Button(scene, camera, "cameraDownButton", camera.OnClickCameraDown);
        Button(scene, camera, "zoomInButton", camera.OnClickZoomIn);
        Button(scene, camera, "zoomOutButton", camera.OnClickZoomOut);
    }

    // The row each list shows and its column count (what the list's code binds), where they are not
    // the plain row with two columns.
    static readonly Dictionary<string, KeyValuePair<Type, int>> _rows = new Dictionary<string, KeyValuePair<Type, int>> {
        { "UINewWindow.designCategoryList", Row(typeof(UIListItem3), 3) },
        { "UIPoseWindow.jointList", Row(typeof(UIJointItem), 4) },
        { "UIFlowWindow.flowList", Row(typeof(UIMotionItem), 2) },
        { "UIFlowWindow.pageList", Row(typeof(UIMotionUnitItem), 2) },
        { "UIFlowWindow.pageList2", Row(typeof(UIMotionUnitItem), 2) },
        { "UIPageWindow.pageList3", Row(typeof(UIMotionUnitItem), 2) },
        { "UIBucketWindow.bucketList", Row(typeof(UIMotionItem), 2) },
        { "UIBucketWindow.addedFlowList", Row(typeof(UICallFlowListItem2), 5) },
        { "UISelectionWindow.list", Row(typeof(UIListItem3), 1) },
        { "UIFileWindow.driveList", Row(typeof(UIListItem3), 3) },
        { "UIFileWindow.fileList", Row(typeof(UIListItem3), 3) },
        { "UILogger3.list", Row(typeof(UIListItem3), 3) },
        { "IDSettingsWindow.idList", Row(typeof(IDMapListItem), 3) },
        { "JointListWindow.jointList", Row(typeof(SkinToggleListItem), 3) },
        { "SupportPointWindow.jointList", Row(typeof(ValueControlListItem), 3) },
    };

    static KeyValuePair<Type, int> Row(Type type, int columns)
    {
        return new KeyValuePair<Type, int>(type, columns);
    }

    static KeyValuePair<Type, int> RowOf(SceneBuilder scene, UIItemsRootBase list)
    {
        KeyValuePair<Type, int> row;
        FieldInfo field;
        if (scene.fieldOf.TryGetValue(list, out field) && _rows.TryGetValue(field.DeclaringType.Name + "." + field.Name, out row))
            return row;
        if (list is UITimeline) return Row(typeof(UITimelineItem), 1);
        if (list is UITree) return Row(typeof(UITreeItem), 4);
        return Row(typeof(UIListItem3), 2);
    }

    /// <summary>Each list's visible area and its row prefab: a row component, a box collider that
    /// gives the row its size, and a label for each column.</summary>
    static void SetUpLists(SceneBuilder scene)
    {
        foreach (UIControlBase control in scene.root.GetComponentsInChildren<UIControlBase>(true)) {
            if (control.background != null && control.background.transform.localScale == Vector3.one)
                control.background.transform.localScale = new Vector3(400f, 400f, 1f);
        }
        foreach (UITimeline timeline in scene.root.GetComponentsInChildren<UITimeline>(true)) {
            if (timeline.timeGridPrefab.GetComponent<UILabel>() == null) timeline.timeGridPrefab.AddComponent<UILabel>();
        }
        foreach (UIItemsRootBase list in scene.root.GetComponentsInChildren<UIItemsRootBase>(true)) {
            if (list.listItemPrefab.GetComponent<UIItemBase>() == null) list.listItemPrefab = RowPrefab(scene, RowOf(scene, list));
        }
    }

    static readonly FieldInfo _attributesField = typeof(UIItemBase).GetField("_attributes", BindingFlags.Instance | BindingFlags.NonPublic);

    static GameObject RowPrefab(SceneBuilder scene, KeyValuePair<Type, int> rowType)
    {
        GameObject prefab = EngineHost.CreatePrefab(rowType.Key.Name);
        prefab.AddComponent<BoxCollider>().size = new Vector3(400f, 40f, 1f);
        Component row = prefab.AddComponent(rowType.Key);
        UIWidget[] columns = new UIWidget[rowType.Value];
        for (int i = 0; i < columns.Length; i++) {
            GameObject column = new GameObject("column" + i);
            column.transform.parent = prefab.transform;
            columns[i] = column.AddComponent<UILabel>();
        }
        _attributesField.SetValue(row, columns);
        scene.Fill(row);
        return prefab;
    }
}
