using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;
using Xunit;

// The engine is one per process: tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the program's screens through the host's scene builder, in a fresh data folder,
/// and runs their frames.</summary>
public static class TestScreen
{
    public static string Folder { get; private set; }

    /// <summary>The motion editor, started as the program starts it; a file is opened as when it is
    /// given on the command line.</summary>
    public static GUIMain Start(string file = null)
    {
        EngineHost.Reset();
        Debug.errors.Clear();
        Folder = Path.Combine(Path.GetTempPath(), "motion-editor-test-" + Guid.NewGuid().ToString("N"));
        Application.dataPath = Path.Combine(Folder, "Data");
        Application.persistentDataPath = Path.Combine(Folder, "PersistentData");
        Application.platform = RuntimePlatform.OSXPlayer;
        Application.quitRequested = false;
        return Launch(file);
    }

    /// <summary>The motion editor started again in the same data folder, as when the program is run
    /// again (the errors logged so far are kept).</summary>
    public static GUIMain Restart()
    {
        EngineHost.Reset();
        return Launch(null);
    }

    static GUIMain Launch(string file)
    {
        Scenes.Register();
        EngineHost.LoadLevel(0);
        GUIMain main = GUIMain.Main;
        // What GUIMainBase.OnAwake takes from the command line (this process's own arguments are
        // the test runner's).
        SetStatic("_fileName", file == null ? string.Empty : Path.GetFileNameWithoutExtension(file));
        SetStatic("_fileDirectory", file == null ? string.Empty : Path.GetDirectoryName(file));
        SetStatic("_fileFullPath", file == null ? string.Empty : Path.GetFullPath(file));
        SetStatic("_selectedExtension", string.Empty);
        SetField(main, "_directlyLoading", file != null);
        Frames(2);
        Until(() => !main.progressWindow.IsOpened);
        return main;
    }

    static void SetStatic(string name, object value)
    {
        typeof(GUIMainBase).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, value);
    }

    /// <summary>No script has thrown since the screen started.</summary>
    public static void NoExceptions()
    {
        Assert.Empty(Debug.errors.FindAll(e => e.Contains("Exception")));
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++) EngineHost.RunFrame();
    }

    /// <summary>Runs frames until the condition holds (at most 30 s of game time).</summary>
    public static void Until(Func<bool> condition, float seconds = 30f)
    {
        float end = Time.time + seconds;
        while (!condition()) {
            Assert.True(Time.time < end, "timed out");
            EngineHost.RunFrame();
        }
    }

    public static void Click(UIButtonBase button)
    {
        Assert.True(button.gameObject.activeInHierarchy, button.name + " is not shown");
        UICamera.Click(button.gameObject, Vector2.zero);
        Frames(1);
    }

    /// <summary>A click on the button of that name in the window.</summary>
    public static void Click(Component window, string name)
    {
        UIButtonBase button = Array.Find(window.GetComponentsInChildren<UIButtonBase>(true), b => b.name == name);
        Assert.True(button != null, "no button " + name);
        Click(button);
    }

    /// <summary>A click on a list's row (the lists read the mouse button: 0 left, 1 right).</summary>
    public static void Click(UIItemBase row, int button = 0)
    {
        Click(row.gameObject, button);
    }

    public static void Click(GameObject target, int button)
    {
        ClickAt(target, Vector2.zero, button);
    }

    /// <summary>Presses the keys together for a frame, then lets them go.</summary>
    public static void Keys(params KeyCode[] keys)
    {
        foreach (KeyCode key in keys) Input.SetKey(key, true);
        Frames(1);
        foreach (KeyCode key in keys) Input.SetKey(key, false);
        Frames(1);
    }

    /// <summary>Answers the open prompt window.</summary>
    public static void Prompt(GUIMain main, string text)
    {
        main.promptWindow.textEditor.SetText(text, 18);
        Click(main.promptWindow.okButton);
        Frames(2);
    }

    public static string LastLog(GUIMainBase main)
    {
        List<UIItemBase> lines = main.logger.list.items;
        return lines[lines.Count - 1].GetData<string>(2);
    }

    public static bool Logged(GUIMainBase main, string message)
    {
        return Array.IndexOf(main.logger.list.GetColumns<string>(2), message) >= 0;
    }

    /// <summary>The first column of a list.</summary>
    public static string[] Names(UIList3 list)
    {
        return list.GetColumns<string>(0);
    }

    /// <summary>A click on the row whose first column is the name.</summary>
    public static void Pick(UIList3 list, string name)
    {
        Click(list.items[Array.IndexOf(Names(list), name)]);
    }

    public static T Field<T>(object target, string name)
    {
        return (T)target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(target);
    }

    public static void SetField(object target, string name, object value)
    {
        target.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(target, value);
    }

    /// <summary>A click on a shown object with the pointer at the screen point.</summary>
    public static void ClickAt(GameObject target, Vector2 point, int button = 0)
    {
        Assert.True(target.activeInHierarchy, target.name + " is not shown");
        Input.SetMouseButton(button, true);
        UICamera.Hover(target, point);
        UICamera.Press(true);
        Input.SetMouseButton(button, false);
        UICamera.Press(false);
        Frames(1);
    }

    /// <summary>Presses on a shown object, holds it past a list's grab delay, moves the pointer by
    /// the distance (screen pixels) and lets go there, off the object.</summary>
    public static void Drag(GameObject target, Vector2 distance, int button = 0)
    {
        Assert.True(target.activeInHierarchy, target.name + " is not shown");
        Input.SetMouseButton(button, true);
        UICamera.Hover(target, UICamera.lastTouchPosition);
        UICamera.Press(true);
        float held = Time.time + 0.3f;
        Until(() => Time.time >= held);
        UICamera.Drag(distance);
        Frames(1);
        UICamera.Hover(null, UICamera.lastTouchPosition);
        Input.SetMouseButton(button, false);
        UICamera.Press(false);
        Frames(1);
    }
}
