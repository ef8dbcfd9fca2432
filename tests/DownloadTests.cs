using System;
using System.Linq;
using RobotStandIn;
using Xunit;
using static TestScreen;

/// <summary>Downloading motions and offsets to the stand-in controller, and playing them there,
/// with a packet controller and a text controller.</summary>
public class DownloadTests
{
    static GUIMain Connected(RobotController robot, string controller)
    {
        GUIMain main = RobotLink.Open(controller);
        RobotLink.Connect(main, robot);
        Assert.True(main.CommanderIsReady);
        return main;
    }

    static void AssertStep(PageStep step, int position1, int position2, int time)
    {
        Assert.Equal(new[] { position1, position2, 0 }, new[] { step.Positions[1], step.Positions[2], step.Pause });
        Assert.Equal(time, step.Time);
    }

    [Theory]
    [InlineData("OpenCM9.04", 350)]
    [InlineData("CM-530", 12)]
    public void BucketAndOffsetsGoToTheControllersMemory(string controller, int servoModel)
    {
        using (RobotController robot = RobotLink.Start(controller, 1, servoModel, 2, servoModel)) {
            GUIMain main = Connected(robot, controller);
            Click(main.mainTabGroup, "bucketTabButton");
            Click(main.bucketWindow.bucketList.items[0]);
            Click(main.bucketWindow, "downloadBucketButton");
            RobotLink.Until(() => Logged(main, "Succeed to download."));
            // Pages 1..3 at the controller's address (page 0 is the offsets'), whole and summed.
            Assert.Equal(0x200, robot.Downloads[0].Address);
            Assert.Equal(3 * 512, robot.Downloads[0].Length);
            Assert.True(robot.Downloads[0].Stored);
            // The bucket calls flow "greet": "stand", then "wave" at speed 1.5 twice, leaving
            // through "stand"; steps are 8 ms ticks (a frame each).
            PageImage stand = robot.ReadPage(1), exit = robot.ReadPage(2), wave = robot.ReadPage(3);
            Assert.Equal(new object[] { "stand", 1, 32, 3, 0 }, new object[] { stand.Name, stand.Repeat, stand.SpeedByte, stand.Next, stand.Exit });
            Assert.Equal(2, stand.Steps.Count);
            AssertStep(stand.Steps[0], 512, 512, 0);
            AssertStep(stand.Steps[1], 546, 478, 60);
            Assert.Equal(new object[] { "", true, 0 }, new object[] { exit.Name, exit.ChecksumOk, exit.StepCount });
            Assert.Equal(new object[] { "wave", 2, 21, 0, 1 }, new object[] { wave.Name, wave.Repeat, wave.SpeedByte, wave.Next, wave.Exit });
            Assert.Equal(3, wave.Steps.Count);
            AssertStep(wave.Steps[1], 666, 358, 40);
            AssertStep(wave.Steps[2], 410, 614, 40);

            Click(main.mainTabGroup, "homeTabButton");
            Click(main.homeWindow, "offsetTabButton");
            RobotLink.Until(() => !main.progressWindow.IsOpened);
            main.offsetWindow.OffsetDelta = new[] { 3f, -6f };
            Click(main.offsetWindow.downloadButton);
            RobotLink.Until(() => robot.Downloads.Count == 2 && !main.progressWindow.IsOpened);
            Assert.Equal(new[] { 10, -20 }, new[] { robot.GetOffset(1), robot.GetOffset(2) });
            Assert.Equal(new[] { 0, 512 }, new[] { robot.Downloads[1].Address, robot.Downloads[1].Length });
            Assert.Equal("Offset", robot.ReadPage(0).Name);

            // A controller that answers Error (the pages fall outside its memory) fails the download.
            robot.DownloadAddress += RobotController.PageSize * RobotController.PageCount;
            Click(main.mainTabGroup, "bucketTabButton");
            Click(main.bucketWindow, "downloadBucketButton");
            RobotLink.Until(() => Logged(main, "Failed to download."));
            Assert.False(robot.Downloads[2].Stored);
            TestScreen.NoExceptions();
        }
    }

    /// <summary>The pages the stand-in started, in order (a page again for each pass).</summary>
    static int[] Played(RobotController robot)
    {
        lock (robot.Sync) return robot.PlayTrace.FindAll(e => e.Step == 0).ConvertAll(e => e.Page).ToArray();
    }

    [Theory]
    [InlineData("OpenCM9.04", 350)]
    [InlineData("CM-530", 12)]
    public void PagesAndFlowsPlayStopAndExitOnTheRobotInAutoSync(string controller, int servoModel)
    {
        using (RobotController robot = RobotLink.Start(controller, 1, servoModel, 2, servoModel)) {
            GUIMain main = Connected(robot, controller);
            MotionPlayer player = main.player;
            Click(main.mainTabGroup, "pageTabButton");
            Click(main.pageWindow.pageList3.items[1]);
            Click(main.poseWindow.autoSyncModeButton);

            // A page is downloaded to page 2 and played there; stop ends it.
            Click(player.playPageButton);
            RobotLink.Until(() => robot.IsPlaying && player.stopPageButton.IsEnabled);
            Assert.Equal("wave", robot.ReadPage(2).Name);
            Click(player.stopPageButton);
            RobotLink.Until(() => !robot.IsPlaying && !player.IsPressedPlayButton);
            Assert.Equal(new[] { 2 }, Played(robot));
            Assert.Single(robot.Downloads);

            // A flow from page 2 on ("stand", then "wave" twice): stopped in its first page, it
            // ends there.
            Click(main.mainTabGroup, "flowTabButton");
            Click(main.flowWindow.flowList.items[0]);
            Click(player.playFlowButton);
            RobotLink.Until(() => robot.Downloads.Count == 2 && robot.IsPlaying && player.stopFlowButton.IsEnabled);
            Click(player.stopFlowButton);
            RobotLink.Until(() => !robot.IsPlaying && !player.IsPressedPlayButton);
            Assert.Equal(new[] { 2, 2 }, Played(robot));

            // Played again unchanged, it is not downloaded again; exit leaves "wave" after its
            // first pass for its exit page ("stand", page 2).
            Click(player.playFlowButton);
            RobotLink.Until(() => robot.PlayingPage == 3);
            Click(player.exitFlowButton);
            RobotLink.Until(() => !robot.IsPlaying && !player.IsPressedPlayButton);
            Assert.Equal(2, robot.Downloads.Count);
            Assert.Equal(new[] { 2, 2, 2, 3, 2 }, Played(robot).Take(5));
            TestScreen.NoExceptions();
        }
    }

    [Fact]
    public void OldFirmwareAndTooManyPagesEndInTheCodesOwnMessages()
    {
        using (RobotController robot = RobotLink.Start("CM-530", 1, 12, 2, 12)) {
            robot.FirmwareText = "1.10";
            GUIMain main = RobotLink.Open("CM-530");
            RobotLink.Connect(main, robot);
            Assert.False(main.CommanderIsReady);
            Assert.True(main.messageWindow.IsOpened);
            Assert.StartsWith("Cannot use controller with this firmware version. Update firmware of CM-530 from v 1.10 to v 1.2", main.messageWindow.textViewer.Text);
            Assert.Null(SerialPortCTRL.port);
            Click(main.messageWindow.okButton);

            // A controller with room for one page: the bucket's three are refused.
            robot.FirmwareText = "1.20";
            DesignDatabase.Instance.FindController("CM-530").storageCount = 1;
            RobotLink.Connect(main, robot);
            Assert.True(main.CommanderIsReady);
            Click(main.mainTabGroup, "bucketTabButton");
            Click(main.bucketWindow.bucketList.items[0]);
            Click(main.bucketWindow, "downloadBucketButton");
            RobotLink.Until(() => Logged(main, "Controller Memory capacity has been exceeded."));
            RobotLink.Until(() => !main.progressWindow.IsOpened);
            Assert.Empty(robot.Downloads);
            TestScreen.NoExceptions();
        }
    }
}
