using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using RobotStandIn;
using UnityEngine;
using Xunit;
using static TestScreen;

/// <summary>The stand-in controller on a /dev/ttyUSB link (so port searches list it), and the
/// screen's frames paced in real time: the robot link counts its timeouts in frames.</summary>
public static class RobotLink
{
    public static RobotController Start(string model, params int[] idAndModel)
    {
        RobotController robot = new LockedRobot(model);
        for (int i = 0; i + 1 < idAndModel.Length; i += 2) robot.AddServo(idAndModel[i], idAndModel[i + 1]);
        // The first free name (a link left by a run that was killed may dangle there).
        for (int n = 0; ; n++) {
            if (File.Exists("/dev/ttyUSB" + n)) continue;
            try {
                return robot.Start("/dev/ttyUSB" + n);
            } catch (IOException) {
            }
        }
    }

    [DllImport("libc", SetLastError = true)] static extern int open(string path, int flags, int mode);
    [DllImport("libc", SetLastError = true)] static extern int flock(int fd, int operation);
    [DllImport("libc", SetLastError = true)] static extern int close(int fd);

    /// <summary>A stand-in that holds a machine-wide lock while it runs: the robot tests of two test
    /// runs at once would find and talk to each other's ports (waits at most two minutes).</summary>
    sealed class LockedRobot : RobotController, IDisposable
    {
        readonly int _lock = open(Path.Combine(Path.GetTempPath(), "robot-stand-in.lock"), 0x42 /* O_RDWR | O_CREAT */, 0x1B6);

        public LockedRobot(string model) : base(model)
        {
            Stopwatch clock = Stopwatch.StartNew();
            while (flock(_lock, 2 | 4 /* LOCK_EX | LOCK_NB */) != 0 && clock.Elapsed.TotalSeconds < 120) Thread.Sleep(100);
        }

        public new void Dispose()
        {
            base.Dispose();
            close(_lock);
        }
    }

    /// <summary>The motion editor on a project for the controller (its built-in design, servos 1
    /// and 2).</summary>
    public static GUIMain Open(string controller)
    {
        return TestScreen.Start(TestProjects.Write(Path.Combine(TestScreen.Folder ?? Path.GetTempPath(), "robot-" + Guid.NewGuid().ToString("N") + ".mtnx"), controller));
    }

    /// <summary>Opens the connect window (which searches the ports), searches again, picks the
    /// robot's port and presses Connect.</summary>
    public static void Connect(GUIMain main, RobotController robot)
    {
        Click(main.connectionStateButton);
        Click(main.connectWindow.refresh);
        int row = Array.FindIndex(main.connectWindow.portList.GetColumns<string>(1), port => port.EndsWith("\n" + robot.LinkPath));
        Assert.True(row >= 0, "the robot's port is listed");
        Click(main.connectWindow.portList.items[row]);
        Click(main.connectWindow.connect);
        Until(() => !main.progressWindow.IsOpened);
    }

    /// <summary>Runs frames at the program's frame rate until the condition holds.</summary>
    public static void Until(Func<bool> condition, double seconds = 20)
    {
        Stopwatch clock = Stopwatch.StartNew();
        double next = 0;
        while (!condition()) {
            Assert.True(clock.Elapsed.TotalSeconds < seconds, "timed out");
            EngineHost.RunFrame();
            next += 1.0 / Application.targetFrameRate;
            double now = clock.Elapsed.TotalSeconds;
            if (next > now) Thread.Sleep(TimeSpan.FromSeconds(next - now));
        }
    }

}

/// <summary>Connecting to the stand-in controller through the connect window, and the pose
/// window's robot buttons, with a packet controller and a text controller.</summary>
public class RobotLinkTests
{
    [Theory]
    [InlineData("OpenCM9.04", 350)]
    [InlineData("CM-530", 12)]
    public void ConnectsReadsTheRobotAndDrivesItsTorqueAndPose(string controller, int servoModel)
    {
        using (RobotController robot = RobotLink.Start(controller, 1, servoModel, 2, servoModel)) {
            robot.SetPresent(1, 612);
            GUIMain main = RobotLink.Open(controller);
            RobotLink.Connect(main, robot);
            Assert.True(main.CommanderIsReady);
            Assert.Equal(controller, MotionCommanderBase.ControllerName);
            UIList3 joints = main.poseWindow.jointList;
            // The robot table is read: torque on, and the stand-in's angles (612 of 1024 over 300°).
            RobotLink.Until(() => joints.GetColumns<string>(3)[1] == "O");
            Assert.Equal(new[] { 29.3f, 0f }, joints.GetColumns<float>(2));
            Assert.Equal(new[] { 29.3f, 0f }, main.poseWindow.VirtualPose);

            Click(main.mainTabGroup, "pageTabButton");
            Click(main.poseWindow.torqueOffButton);
            RobotLink.Until(() => !main.progressWindow.IsOpened);
            Assert.False(robot.Servos[1].Torque || robot.Servos[2].Torque);
            Assert.Equal(new[] { "X", "X" }, joints.GetColumns<string>(3));

            // Moved by hand, then held: torque on reads the pose, get pose takes it.
            robot.SetPresent(1, 400);
            Click(main.poseWindow.torqueOnButton);
            RobotLink.Until(() => !main.progressWindow.IsOpened);
            Assert.True(robot.Servos[1].Torque && robot.Servos[2].Torque);
            Assert.Equal(new[] { -32.81f, 0f }, joints.GetColumns<float>(2));
            Click(main.poseWindow.getPoseButton);
            Assert.Equal(new[] { -32.81f, 0f }, main.poseWindow.VirtualPose);

            main.poseWindow.VirtualPose = new[] { 20f, -15f };
            Click(main.poseWindow.setPoseButton);
            RobotLink.Until(() => !main.progressWindow.IsOpened);
            Assert.Equal(580, robot.Servos[1].Goal);
            Assert.Equal(461, robot.Servos[2].Goal);

            // Toggling turns off the joints that hold, then on again, reading the pose moved by hand.
            Click(main.poseWindow, "torqueButton");
            RobotLink.Until(() => !main.progressWindow.IsOpened);
            Assert.False(robot.Servos[1].Torque || robot.Servos[2].Torque);
            robot.SetPresent(2, 600);
            Click(main.poseWindow, "torqueButton");
            RobotLink.Until(() => !main.progressWindow.IsOpened);
            Click(main.poseWindow.getPoseButton);
            Assert.Equal(new[] { 19.92f, 25.78f }, main.poseWindow.VirtualPose);

            // Auto-sync takes torque back and sends each edit of the pose.
            Click(main.poseWindow.autoSyncModeButton);
            Assert.True(main.IsAutoSyncMode);
            main.poseWindow.VirtualPose = new[] { -20f, 10f };
            RobotLink.Until(() => robot.Servos[1].Goal == 444 && robot.Servos[2].Goal == 546);
            Assert.True(robot.Servos[1].Torque && robot.Servos[2].Torque);
            Click(main.poseWindow.autoSyncModeButton);

            Click(main.connectionStateButton);
            Click(main.connectWindow.disconnect);
            RobotLink.Until(() => !main.progressWindow.IsOpened);
            Assert.False(main.CommanderIsReady);
            Assert.Null(SerialPortCTRL.port);
            Assert.False(main.connectionStateButton.IsChecked);
            TestScreen.NoExceptions();
        }
    }

    [Fact]
    public void AutoConnectFindsTheRobotFillsTheMotorListAndNoticesALostConnection()
    {
        using (RobotController robot = RobotLink.Start("CM-530", 2, 12, 1, 12)) {
            GUIMain main = RobotLink.Open("CM-530");
            Click(main.connectionStateButton);
            Click(main.connectWindow.autoConnect);
            RobotLink.Until(() => main.CommanderIsReady, 30);
            RobotLink.Until(() => main.poseWindow.jointList.GetColumns<string>(3)[1] == "O");

            Click(main.mainTabGroup, "homeTabButton");
            Click(main.homeWindow, "newTabButton");
            Click(main.newWindow.newMotionModeTab.tabList[(int)GUIMain.NewTab.CustomModel]);
            Click(main.newWindow.gettingConnectedRobotButton);
            Assert.Equal(new[] { 1, 2 }, main.newWindow.motorList.GetColumns<int>(0));
            Assert.Equal(new[] { "AX-12A", "AX-12A" }, main.newWindow.motorList.GetColumns<string>(1));
            Assert.Equal("CM-530", main.newWindow.controllerList.PickedItem.GetData<string>(0));

            // The robot stops answering: at the second reply missed the program disconnects by
            // itself.
            robot.Silent = true;
            Click(main.mainTabGroup, "pageTabButton");
            Click(main.poseWindow.torqueOnButton);
            RobotLink.Until(() => !main.progressWindow.IsOpened);
            Assert.True(main.CommanderIsReady);
            Click(main.poseWindow.torqueOnButton);
            RobotLink.Until(() => Logged(main, "Lost connection."));
            Assert.False(main.CommanderIsReady);
            Assert.True(main.connectWindow.IsOpened);
            TestScreen.NoExceptions();
        }
    }

    [Fact]
    public void ConnectingWhereNothingAnswersEndsInAnError()
    {
        using (RobotController robot = RobotLink.Start("OpenCM9.04")) {
            robot.Silent = true;
            GUIMain main = TestScreen.Start();
            RobotLink.Connect(main, robot);
            Assert.False(main.CommanderIsReady);
            Assert.True(Logged(main, "UNKNOWN"));
            Assert.Null(SerialPortCTRL.port);
            TestScreen.NoExceptions();
        }
    }
}
