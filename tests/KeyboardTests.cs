/*
 * Checks the editor's keyboard shortcuts by feeding simulated key presses and clicks to a running
 * screen: Alt with a digit picks a weight group, Ctrl+A and the edit menu act on the focused list,
 * arrows move picks and step values, Enter and Escape answer dialogs, and quitting asks first.
 * Five tests open a fresh project through Open and finish with NoExceptions, so a shortcut that
 * throws fails even when its asserts pass. The last test checks the real quit in a child process.
 */
using System;
using System.Diagnostics;
using System.IO;
using RobotStandIn;
using UnityEngine;
using Xunit;
using static TestScreen;

public class KeyboardTests
{
    /// <summary>
    /// A GUID in the temp file name gives each test its own project file; two frames after
    /// switching to the page tab let its windows update before the test reads them.
    /// </summary>
    static GUIMain Open()
    {
        GUIMain main = TestScreen.Start(TestProjects.Write(Path.Combine(Path.GetTempPath(), "keys-" + System.Guid.NewGuid() + ".mtnx")));
        Click(main.mainTabGroup, "pageTabButton");
        TestScreen.Frames(2);
        return main;
    }

    [Fact]
    public void AltAndANumberPicksThatWeightGroupOnlyWithExactlyAlt()
    {
        GUIMain main = Open();
        UIList3 groups = main.weightGroupWindow.groupList;
        // Alt+2 picks index 2, the last of the three groups the project starts with.
        Keys(KeyCode.LeftAlt, KeyCode.Alpha2);
        Assert.Equal(2, groups.PickedIndexes[0]);

        // The modifiers must match: no Alt, or Alt with Ctrl, is not the shortcut.
        Keys(KeyCode.Alpha1);
        Keys(KeyCode.LeftAlt, KeyCode.LeftControl, KeyCode.Alpha1);
        // Neither a bare 1 nor Alt+Ctrl+1 moved the pick to index 1; it is still 2.
        Assert.Equal(2, groups.PickedIndexes[0]);

        // Right Alt counts as Alt, but there is no index 7: the pick stays exactly {2} and the
        // last log line shows the shortcut instead.
        Keys(KeyCode.RightAlt, KeyCode.Alpha7);
        Assert.Equal(new[] { 2 }, groups.PickedIndexes);
        Assert.Equal("  Alt + 7", LastLog(main));

        // Not while a dialog is open.
        Click(main.connectionStateButton);
        Assert.True(main.connectWindow.IsOpened);
        // The connect dialog is open, so Alt+0 leaves the pick at 2.
        Keys(KeyCode.LeftAlt, KeyCode.Alpha0);
        Assert.Equal(2, groups.PickedIndexes[0]);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void CtrlAAndTheEditMenuActOnTheFocusedListButNotWhileTyping()
    {
        GUIMain main = Open();
        UIList3 joints = main.poseWindow.jointList;
        UIFunctionMenuWindow menu = UnityEngine.Object.FindObjectOfType<UIFunctionMenuWindow>();
        Click(joints.items[0]);
        Assert.True(menu.openButton.IsEnabled);

        // With a text input focused, Ctrl+A is left to the input and the joint list keeps its
        // single pick.
        UICamera.selectedObject = main.weightGroupWindow.weightControlWindow.GetComponentInChildren<UIInput>().gameObject;
        Keys(KeyCode.LeftControl, KeyCode.A);
        Assert.Single(joints.PickedItems);
        UICamera.selectedObject = null;
        // With focus cleared, the same keys pick both joints.
        Keys(KeyCode.LeftControl, KeyCode.A);
        Assert.Equal(2, joints.PickedItems.Count);

        // The menu offers what the focused list allows: the joints copy but do not cut.
        Click(joints.items[1]);
        Click(menu.openButton);
        Assert.True(menu.IsOpened);
        Assert.True(menu.pickAllButton.IsEnabled);
        Assert.True(menu.copyButton.IsEnabled);
        Assert.False(menu.cutButton.IsEnabled);
        // Pick all also closes the menu, so the menu is reopened through openButton before each
        // further action.
        Click(menu.pickAllButton);
        Assert.False(menu.IsOpened);
        Assert.Equal(2, joints.PickedItems.Count);
        Click(menu.openButton);
        Click(menu.copyButton);
        // Copying puts the joints on the clipboard under the format "Joint", after which the
        // reopened menu enables paste.
        Assert.Equal("Joint", ClipboardHelper.GetFormat());
        Click(menu.openButton);
        Assert.True(menu.pasteButton.IsEnabled);
        Click(menu.cancelButton);

        // A list that does not copy leaves the menu shut.
        Click(main.pageWindow, "pageListWindowButton");
        TestScreen.Frames(1);
        Click(main.pageWindow.pageList3.items[0]);
        Assert.False(menu.openButton.IsEnabled);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void ArrowKeysMoveOnTheFocusedListAndStepTheLastSteppedValue()
    {
        GUIMain main = Open();
        UIList3 joints = main.poseWindow.jointList;
        Click(joints.items[0]);
        Keys(KeyCode.DownArrow);
        Assert.Equal(new[] { 1 }, joints.PickedIndexes);

        Click(main.pageWindow.pageList3.items[0]);
        Click(main.pageWindow, "openParameterSettingsButton");
        TestScreen.Frames(1);
        UIValueController acceleration = null;
        // The acceleration controller is found by its object name; if none matches it stays null
        // and the next line throws.
        foreach (UIValueController value in main.controlParamWindow.GetComponentsInChildren<UIValueController>())
            if (value.name == "_accelerationLevelController") acceleration = value;
        float start = acceleration.CtrlValue.Value;
        // The click steps the value once and makes it the last stepped value, so Up adds a second
        // step.
        Click(acceleration.increaseButton);
        Keys(KeyCode.UpArrow);
        Assert.Equal(start + 2 * acceleration.stepSize, acceleration.CtrlValue.Value);
        // Once its window is closed the value no longer takes the keys.
        Click(main.controlParamWindow.cancelButton);
        Keys(KeyCode.DownArrow);
        Assert.Equal(start + 2 * acceleration.stepSize, acceleration.CtrlValue.Value);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void EnterPressesTheOpenDialogsOkAndEscapeItsCancel()
    {
        GUIMain main = Open();
        UIList3 groups = main.weightGroupWindow.groupList;
        Keys(KeyCode.LeftAlt, KeyCode.Alpha2);
        Click(main.poseWindow, "deleteGroupButton");
        // Escape cancels the delete: the dialog closes and all three groups remain.
        Keys(KeyCode.Escape);
        Assert.False(main.confirmWindow.IsOpened);
        Assert.Equal(3, groups.ItemCount);

        Click(main.poseWindow, "deleteGroupButton");
        // Not while typing in an input.
        UICamera.selectedObject = main.weightGroupWindow.weightControlWindow.GetComponentInChildren<UIInput>().gameObject;
        Keys(KeyCode.Return);
        Assert.True(main.confirmWindow.IsOpened);
        UICamera.selectedObject = null;
        // With focus cleared, Return presses OK, deleting the picked group and leaving two.
        Keys(KeyCode.Return);
        Assert.False(main.confirmWindow.IsOpened);
        Assert.Equal(2, groups.ItemCount);

        TestScreen.NoExceptions();
    }

    [Fact]
    public void QuittingAsksFirstAndGoesOnRunningWhenCancelled()
    {
        GUIMain main = Open();
        Application.Quit();
        // One frame after Application.Quit the program is still running and asks to close the
        // project instead.
        TestScreen.Frames(1);
        Assert.False(EngineHost.HasQuit);
        Assert.True(main.confirmWindow.IsOpened);
        Assert.Equal("Close this motion project file?", main.confirmWindow.textViewer.Text);
        Click(main.confirmWindow.cancelButton);

        // A phone's Back key with no dialog to cancel asks too; then the program asks to quit.
        Application.platform = RuntimePlatform.Android;
        Click(main.mainTabGroup, "homeTabButton");
        TestScreen.Frames(1);
        Keys(KeyCode.Escape);
        Assert.Equal("Close this motion project file?", main.confirmWindow.textViewer.Text);
        // OK on the close question does not quit; the same dialog reopens with the quit question.
        Click(main.confirmWindow.okButton);
        Assert.True(main.confirmWindow.IsOpened);
        Assert.Equal("Quit Motion Editor ?", main.confirmWindow.textViewer.Text);
        Keys(KeyCode.Escape);
        // Escape cancels it; five frames give a pending quit time to happen, yet none does and the
        // model stays ready.
        TestScreen.Frames(5);
        Assert.False(main.confirmWindow.IsOpened);
        Assert.False(EngineHost.HasQuit);
        Assert.True(main.modelController.IsReady);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void QuittingLetsTheRobotGoAndEndsTheProgram()
    {
        // The program ends by killing its own process, so it runs in a process of its own: Mono's
        // C# shell runs this screen there, connected to the robot here.
        using (RobotController robot = RobotLink.Start("CM-530", 1, 12, 2, 12)) {
            // Assembly references for the child come from this test assembly's directory, read
            // from its code base URI as a local path.
            string bin = Path.GetDirectoryName(new Uri(typeof(TestScreen).Assembly.CodeBase).LocalPath);
            string script = Path.Combine(Path.GetTempPath(), "quit-" + Guid.NewGuid().ToString("N") + ".cs");
            // The script connects its screen to this robot through the port whose list entry ends
            // with a newline and the link path, prints whether the commander is ready, confirms
            // the quit, and prints its marker only if it outlives HasQuit.
            File.WriteAllText(script, @"
GUIMain main = RobotLink.Open(""CM-530"");
TestScreen.Click(main.connectionStateButton);
RobotLink.Until(() => main.connectWindow.portList.ItemCount > 0);
main.connectWindow.portList.Pick(System.Array.FindIndex(main.connectWindow.portList.GetColumns<string>(1), port => port.EndsWith(""\n" + robot.LinkPath + @""")));
TestScreen.Click(main.connectWindow.connect);
RobotLink.Until(() => !main.progressWindow.IsOpened);
System.Console.WriteLine(""connected "" + main.CommanderIsReady);
UnityEngine.Application.Quit();
UnityEngine.EngineHost.RunFrame();
TestScreen.Click(main.confirmWindow.okButton);
RobotLink.Until(() => UnityEngine.EngineHost.HasQuit);
System.Console.WriteLine(""still running"");
");
            // Each assembly becomes a quoted -r: reference, and the quoted script path follows as
            // the file to run.
            ProcessStartInfo info = new ProcessStartInfo("csharp", string.Join(" ", Array.ConvertAll(
                new[] { "MotionEditor.Tests.dll", "Assembly-CSharp.dll", "Assembly-CSharp-firstpass.dll", "UnityEngine.dll", "RobotStandIn.exe", "xunit.assert.dll" },
                name => "-r:\"" + Path.Combine(bin, name) + "\"")) + " \"" + script + "\"");
            info.UseShellExecute = false;
            info.RedirectStandardInput = true;
            info.RedirectStandardOutput = true;
            // MONO_PATH lets the child load further assemblies from the same directory.
            info.EnvironmentVariables["MONO_PATH"] = bin;
            using (Process program = Process.Start(info)) {
                program.StandardInput.Close();
                // Output is read to its end before WaitForExit, so the child never blocks on a
                // full output pipe while this side waits.
                string output = program.StandardOutput.ReadToEnd();
                program.WaitForExit();
                File.Delete(script);
                Assert.Contains("connected True", output);
                Assert.DoesNotContain("still running", output);
                // Exit code 137 rather than a finished script, and the robot back at Idle, show
                // the process ended after letting the robot go.
                Assert.Equal(137, program.ExitCode);
                Assert.Equal(ControllerState.Idle, robot.State);
            }
        }
    }
}
