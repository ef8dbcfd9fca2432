using System.IO;
using UnityEngine;
using Xunit;
using static TestScreen;

public class ComponentsTests
{
    /// <summary>The sample scene, started as loading it does.</summary>
    static GUIExample StartSample()
    {
        // Loads the "GUIExample" level after resetting EngineHost, clearing logged errors and
        // creating a fresh dataPath folder with the OSXPlayer platform. Three frames then pass
        // before the scene is used.
        EngineHost.Reset();
        Debug.errors.Clear();
        Application.dataPath = Path.Combine(Path.GetTempPath(), "motion-editor-sample-" + System.Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(Application.dataPath);
        Application.platform = RuntimePlatform.OSXPlayer;
        Scenes.Register();
        EngineHost.LoadLevel("GUIExample");
        GUIExample main = Object.FindObjectOfType<GUIExample>();
        TestScreen.Frames(3);
        return main;
    }

    [Fact]
    public void SampleScreenListsAHundredRowsAndShowsThePickedOne()
    {
        GUIExample main = StartSample();
        Assert.Equal(100, main.list1.ItemCount);
        // A click built by hand: button down, hover over the fifth row (index 4), press, button
        // up, release.
        Input.SetMouseButton(0, true);
        UICamera.Hover(main.list1.items[4].gameObject, Vector2.zero);
        UICamera.Press(true);
        Input.SetMouseButton(0, false);
        UICamera.Press(false);
        TestScreen.Frames(1);
        // The picked fifth row is shown in the viewer beginning "5  :  ".
        Assert.StartsWith("5  :  ", main.textViewer1.Text);

        // UIList3Example fills each of its lists with 50 rows over the next frames.
        UIList3Example example = Object.FindObjectOfType<UIList3Example>();
        TestScreen.Until(() => example.lists[1].ItemCount == 50);
        Assert.Equal(50, example.lists[0].ItemCount);
        // Row 49, the last, holds 49, so the rows' data count from 0.
        Assert.Equal(49, example.lists[1].items[49].GetData<int>(0));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void TutorialPanelOpensByItsName()
    {
        TestScreen.Start();
        UITutorial tutorial = UITutorial.Instance;
        // The "Connect" panel starts inactive under the tutorial's standBy holder.
        GameObject panel = tutorial.standBy.Find("Connect").gameObject;
        Assert.False(tutorial.window.IsOpened);
        Assert.False(panel.activeSelf);

        tutorial.OpenByName("Connect");
        Assert.True(tutorial.window.IsOpened);
        // Opening by name moves the panel under the tutorial window, which makes it active in the
        // hierarchy.
        Assert.Same(tutorial.window.transform, panel.transform.parent);
        Assert.True(panel.activeInHierarchy);
        // An unknown panel name throws KeyNotFoundException.
        Assert.Throws<System.Collections.Generic.KeyNotFoundException>(() => tutorial.OpenByName("Nothing"));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void TexturesLoadFromFilesByKeyAndAMissingFileIsLeftOut()
    {
        TestScreen.Start();
        // A 4 x 2 texture is written as logo.png. missing.png is never written.
        File.WriteAllBytes(Path.Combine(TestScreen.Folder, "logo.png"), new Texture2D(4, 2).EncodeToPNG());
        ResourceManager resources = ResourceManager.Instance;
        ResourceManager.ResourcePath logo = new ResourceManager.ResourcePath { key = "logo", path = "logo.png" };
        ResourceManager.ResourcePath missing = new ResourceManager.ResourcePath { key = "missing", path = "missing.png" };
        // The root path and the path list are set by field name before StartTableUpdate runs.
        SetField(resources, "_rootPath", TestScreen.Folder);
        SetField(resources, "_texturePathes", new System.Collections.Generic.List<ResourceManager.ResourcePath> { logo, missing });
        resources.StartTableUpdate();
        TestScreen.Frames(4);
        // After four frames, logo loads at width 4, and the missing file is left out of the table
        // rather than stopping the load.
        Assert.Equal(4, resources.GetTexture("logo").width);
        Assert.False(resources.IsContainsKey("missing"));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void ANarrowWindowIsWidenedAndAPhoneKeepsTheWidthAndGrowsTheUIHeight()
    {
        // The size is saved here and restored in finally, since later tests read the same static
        // Screen.
        int width = Screen.width, height = Screen.height;
        try {
            TestScreen.Start();
            Screen.width = 800;
            Screen.height = 900;
            TestScreen.Frames(1);
            // An 800 x 900 window is widened to 1200.
            Assert.Equal(1200, Screen.width);

            // A phone 720 x 1600: the 1024-wide scene grows to 1024 x 2276.
            Application.platform = RuntimePlatform.Android;
            Screen.width = 720;
            Screen.height = 1600;
            TestScreen.Frames(1);
            Assert.Equal(720, Screen.width);
            // On Android the width stays 720, and the UI height grows with the screen's shape.
            // 1024 x 1600 / 720 is about 2275.6, and 2275 is asserted.
            Assert.Equal(2275, ScreenResolution.Instance.rootUI.manualHeight);
            TestScreen.NoExceptions();
        } finally {
            Screen.width = width;
            Screen.height = height;
        }
    }

    [Fact]
    public void MessagesGoToTheLoggerOnADesktopAndToAToastOnAPhone()
    {
        GUIMain main = TestScreen.Start();
        UIList3 lines = main.logger.list;
        lines.Clear();
        for (int i = 0; i < 21; i++) GUIMainBase.Log(GUIMainBase.LogType.Notice, "line\n" + i);
        GUIMainBase.Log(GUIMainBase.LogType.Error, string.Empty);
        Assert.Equal(main.logger.maxLineCount, lines.ItemCount);
        Assert.Equal("line 20", lines.items[lines.ItemCount - 2].GetData<string>(2));
        // An empty error message is shown as "-", with "Error" as its type and an orange-red
        // colour.
        Assert.Equal("-", lines.items[lines.ItemCount - 1].GetData<string>(2));
        Assert.Equal("Error", lines.items[lines.ItemCount - 1].GetData<string>(0));
        Assert.Equal(new Color32(255, 55, 0, 255), (Color32)lines.items[lines.ItemCount - 1].GetRowWidget(0).color);

        // On Android, messages go to a toast, titled with the log type. The toast closes on its
        // own within the time given to Until.
        Application.platform = RuntimePlatform.Android;
        UIToastWindow toast = Object.FindObjectOfType<UIToastWindow>();
        GUIMainBase.Log(GUIMainBase.LogType.Notice, "Saved.");
        Assert.True(toast.IsOpened);
        Assert.Equal("Saved.", toast.label.text);
        Assert.Equal("Notice", toast.titleText.text);
        TestScreen.Until(() => !toast.IsOpened, 2f);
        TestScreen.NoExceptions();
    }
}
