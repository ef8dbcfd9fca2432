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
}
