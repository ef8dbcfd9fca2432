// The start (host): what the keyboard and the remaining components need that only the scenes held:
// the key map (Shortcut units under the screen) with a hotkey label for each key, the dialogs that
// keep the arrow keys, the edit menu, the screen-level components (ScreenResolution, the toast
// window, WindowMode, UITutorial, WMPlayer, ResourceManager), and the sample scene of GUIExample,
// UIList3Example, NGUIEventTest and Test1.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scenes
{
    static partial void SetUpKeys(SceneBuilder scene, GUIMainBase main)
    {
        List<Shortcut.Unit> units = new List<Shortcut.Unit>();
        if (main is GUIMain) {
            // Alt+0…9 pick a weight group (GUIMain logs "Alt + n" for a missing one).
            for (int n = 0; n < 10; n++)
                units.Add(Unit(KeyCode.Alpha0 + n, KeyCombine.Alt, "OnClickSelectGroup" + n, main));
            units.Add(Unit(KeyCode.O, KeyCombine.Ctrl, "OnClickOpen", main));
        } else {
            units.Add(Unit(KeyCode.O, KeyCombine.Ctrl, "OnClickOpenSKN", main));
        }
        units.Add(Unit(KeyCode.S, KeyCombine.Ctrl, "OnClickSave", main));
        units.Add(Unit(KeyCode.S, KeyCombine.Ctrl_Shift, "OnClickSaveAs", main));
        Shortcut shortcut = scene.AddChild<Shortcut>(main, "Shortcut");
        shortcut.shortcutName = main.name;
        shortcut.units = units.ToArray();

        // The hotkey label beside each command.
        foreach (Shortcut.Unit unit in units) {
            UIShortcutLabel label = scene.AddChild<UIShortcutLabel>(shortcut, unit.functionName + "Hotkey");
            label.gameObject.AddComponent<UILabel>().text = (unit.combineOption == KeyCombine.Ctrl_Shift ? "Ctrl + Shift" : unit.combineOption.ToString())
                + " + " + unit.key.ToString().Replace("Alpha", "");
        }

        // The dialogs the scene marked: while one is open the arrow keys leave the list behind it.
        main.confirmWindow.cancelListFocuser = main.messageWindow.cancelListFocuser = main.promptWindow.cancelListFocuser = true;
        if (main is GUIMain) {
            GUIMain motion = (GUIMain)main;
            motion.newWindow.addJointWindow.cancelListFocuser = true;
            motion.designWindow.addJointWindow.cancelListFocuser = true;
            motion.designWindow.editJointWindow.cancelListFocuser = true;
            motion.pageWindow.valueEditWindow.cancelListFocuser = true;
            motion.bucketWindow.indexEditWindow.cancelListFocuser = true;
        } else {
            ((SkeletonEditorGUI)main).idSettingsWindow.idChangeWindow.cancelListFocuser = true;
        }

        // Enter and Escape act on dialogs: a tab's page has no OK or Cancel button.
        foreach (UITabButton2 tab in scene.root.GetComponentsInChildren<UITabButton2>(true))
            NoOkOrCancel(tab.targetWindow);

        // The edit menu; its open button sits in the screen's tool bar.
        UIFunctionMenuWindow menu = scene.AddChild<UIFunctionMenuWindow>(main, "functionMenuWindow");
        menu.openButton.transform.parent = main.transform;

        ScreenComponents(scene, main, scene.Add<Root3D>().cameraUI);
        // The name the quit question shows.
        main.applicationName = main is GUIMain ? "Motion Editor" : "Skeleton Editor";
        scene.AddChild<WindowMode>(main, "WindowMode").enabled = false;
        if (main is GUIMain) {
            scene.Add<WMPlayer>();
            scene.Add<ResourceManager>();
            UITutorial tutorial = scene.Add<UITutorial>();
            Object.DestroyImmediate(tutorial.currentTutorial);
            // One tutorial panel under the tutorial window.
            scene.AddChild<UILabel>(tutorial.window, "Connect").text = "Connect the robot, then press Connect.";
        }
    }

    static void NoOkOrCancel(Window page)
    {
        if (page.okButton != null) Object.DestroyImmediate(page.okButton.gameObject);
        if (page.cancelButton != null) Object.DestroyImmediate(page.cancelButton.gameObject);
        page.okButton = page.cancelButton = null;
    }

    static Shortcut.Unit Unit(KeyCode key, KeyCombine combine, string functionName, Component target)
    {
        Shortcut.Unit unit = new Shortcut.Unit();
        unit.key = key;
        unit.keyOption = KeyOption.Down;
        unit.combineOption = combine;
        unit.functionName = functionName;
        unit.target = target.gameObject;
        return unit;
    }

    /// <summary>What every screen holds: the screen size keeper (on the scene's UI camera), the
    /// 3D view ports' root, the toast window and the tooltip.</summary>
    static void ScreenComponents(SceneBuilder scene, Component main, Camera cameraUI)
    {
        ScreenResolution resolution = scene.Add<ScreenResolution>();
        Object.DestroyImmediate(resolution.cameraUI.gameObject);
        resolution.cameraUI = cameraUI.GetComponent<UICamera>() ?? cameraUI.gameObject.AddComponent<UICamera>();
        scene.Add<ViewPortRoot>();
        scene.AddChild<UIToastWindow>(main, "toastWindow");
        scene.Add<UITooltip>();
    }

    /// <summary>The sample scene: GUIExample's screen with its 100-row list, UIList3Example
    /// filling two lists, NGUIEventTest reporting two objects and Test1's mesh export.</summary>
    public static GUIExample BuildGUIExample()
    {
        SceneBuilder scene = new SceneBuilder("GUIExample", _sceneTypes);
        GUIExample main = scene.Screen<GUIExample>();
        // The list sits in the screen's window, shown from the start.
        Window window = main.list1.window;
        window.transform.parent = main.list1.transform.parent;
        main.list1.transform.parent = window.transform;
        UIList3Example example = scene.AddChild<UIList3Example>(main, "UIList3Example");
        example.lists = new[] { scene.AddChild<UIList3>(example, "list1"), scene.AddChild<UIList3>(example, "list2") };
        scene.AddChild<NGUIEventTest>(main, "NGUIEventTest");
        // Test1's mesh export (keys 1 and 2; the motion editor's Alt+1 and Alt+2 pick weight
        // groups): a 3D view with one object to press on, a triangle.
        Root3D root3D = scene.Add<Root3D>();
        scene.AddChild<Test1>(main, "Test1");
        MeshFilter sample = scene.AddChild<MeshFilter>(root3D.object3D, "sample");
        sample.gameObject.AddComponent<MeshRenderer>();
        sample.gameObject.AddComponent<BoxCollider>();
        sample.sharedMesh = new Mesh();
        sample.sharedMesh.vertices = new[] { Vector3.zero, Vector3.up, Vector3.right };
        sample.sharedMesh.triangles = new[] { 0, 1, 2 };
        ScreenComponents(scene, main, root3D.cameraUI);
        SetUpLists(scene);
        window.Open();
        scene.Activate();
        return main;
    }
}
