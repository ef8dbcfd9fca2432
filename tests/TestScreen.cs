using System;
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
        Scenes.Register();
        EngineHost.LoadLevel(0);
        GUIMain main = GUIMain.Main;
        // What GUIMainBase.OnAwake takes from the command line (this process's own arguments are
        // the test runner's).
        SetStatic("_fileName", file == null ? string.Empty : Path.GetFileNameWithoutExtension(file));
        SetStatic("_fileDirectory", file == null ? string.Empty : Path.GetDirectoryName(file));
        SetStatic("_fileFullPath", file == null ? string.Empty : Path.GetFullPath(file));
        SetStatic("_selectedExtension", string.Empty);
        typeof(GUIMainBase).GetField("_directlyLoading", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(main, file != null);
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
}
