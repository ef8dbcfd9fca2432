/*
 * Starts the motion editor through TestScreen, once with no file and once with a project written
 * by TestProjects. Each test runs some frames, checks which windows are open and what the lists
 * hold, then checks that no script threw.
 */
using System.IO;
using UnityEngine;
using Xunit;

public class StartTests
{
    [Fact]
    public void MainScreenStartsOnTheHomeTab()
    {
        GUIMain main = TestScreen.Start();
        TestScreen.Frames(120);
        Assert.True(main.homeWindow.IsOpened);
        Assert.True(main.newWindow.IsOpened);
        Assert.False(main.pageWindow.IsOpened);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void AProjectGivenAtTheStartShowsItsPagesAndFlows()
    {
        // A new name for each run, so the test writes and opens its own project file.
        string file = Path.Combine(Path.GetTempPath(), "start-" + System.Guid.NewGuid().ToString("N") + ".mtnx");
        GUIMain main = TestScreen.Start(TestProjects.Write(file));
        TestScreen.Frames(30);
        Assert.Equal(TestProjects.Pages, main.pageWindow.pageList3.GetColumns<string>(0));
        Assert.Equal(new[] { TestProjects.Flow }, main.flowWindow.flowList.GetColumns<string>(0));
        Assert.True(main.pageWindow.IsOpened);
        Assert.Equal(2, main.modelController.MainModel.JointCount);
        TestScreen.NoExceptions();
    }
}
