/*
 * Drives the flow screen through clicks, typed values, key presses and drags, then reads the flow
 * list, the picked flow's units and the diagram to see what each action changed. Each test opens
 * its own copy of the test project, written to a temp file with a fresh GUID in its name, so no
 * test sees another's edits. One helper renders the picked flow as compact text, and another
 * samples the model's two goal positions every frame, so the playback tests can check where a page
 * or flow went and where it stopped. Each test ends by checking that no exception was raised.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using UnityEngine;
using Xunit;
using static TestScreen;

/// <summary>The flow screen (motions made of linked pages) and playing pages and flows on the 3D
/// model, driven through GUIMain's handlers and the windows' buttons.</summary>
public class FlowScreenTests
{
    /// <summary>The test project (flow "greet": "stand", then "wave" with exit "stand"; bucket
    /// "show" calls it) on the flow tab.</summary>
    static GUIMain OpenFlowScreen()
    {
        // The GUID in the file name gives each call its own project file.
        GUIMain main = TestScreen.Start(TestProjects.Write(Path.Combine(Path.GetTempPath(), "flows-" + Guid.NewGuid().ToString("N") + ".mtnx")));
        // The flow tab is clicked only once the home window's UI is ready, and two frames let the
        // flow window open before it is checked.
        TestScreen.Until(() => main.homeWindow.UiIsReady);
        Click(main.mainTabGroup, "flowTabButton");
        TestScreen.Frames(2);
        Assert.True(main.flowWindow.IsOpened);
        return main;
    }

    /// <summary>
    /// Column 0 of the flow list holds the flow names in the list's current order, so the sorting
    /// checks read order from here.
    /// </summary>
    static string[] FlowNames(GUIMain main)
    {
        return main.flowWindow.flowList.GetColumns<string>(0);
    }

    /// <summary>
    /// The picked item carries the Flow object in data slot 1, beside its name in slot 0.
    /// </summary>
    static Motion2.Flow PickedFlow(GUIMain main)
    {
        return main.flowWindow.flowList.PickedItem.GetData<Motion2.Flow>(1);
    }

    static void PickFlow(GUIMain main, string name)
    {
        // The frame after the click lets the pick take effect before callers read the picked flow
        // or the diagram.
        Click(main.FindFlow(name));
        TestScreen.Frames(1);
    }

    /// <summary>The picked flow's units, as "page*speed*loop>exit*speed" ("+" marks a call site).</summary>
    static string Units(GUIMain main)
    {
        // For example, "stand*1*1 wave*1.5*2>stand*1" is "stand" at speed 1 played once, then
        // "wave" at speed 1.5 played twice, leaving through "stand" at speed 1.
        string[] units = Array.ConvertAll(PickedFlow(main).unitList.ToArray(), u => u.main.name + "*" + u.mainSpeed + "*" + u.loop
            + (u.exit == null ? string.Empty : ">" + u.exit.name + "*" + u.exitSpeed) + (u.callSite ? "+" : string.Empty));
        return string.Join(" ", units);
    }

    /// <summary>Types a value into one of a unit editor's number boxes.</summary>
    static void Type(UIPageFlowWindow window, string controller, string value)
    {
        // The number box is found by its field name on the editor window, given the text, then
        // submitted so the editor takes the value.
        UIValueController control = Field<UIValueController>(window, controller);
        control.numericInput.text = value;
        control.numericInput.Submit();
    }

    [Fact]
    public void FlowsAreMadeRenamedDuplicatedSortedAndDeleted()
    {
        GUIMain main = OpenFlowScreen();
        Click(main.flowWindow, "flowListWindowButton");
        Click(main.flowWindow.flowEditWindow, "newFlowButton");
        // The new flow "walk" is the picked one, so the rename turns it into "run" and only two
        // names remain.
        Prompt(main, "walk");
        Click(main.flowWindow.flowEditWindow, "renameFlowButton");
        Prompt(main, "run");
        Assert.Equal(new[] { "greet", "run" }, FlowNames(main));
        Assert.Equal("run", PickedFlow(main).name);

        PickFlow(main, "greet");
        Click(main.flowWindow.flowEditWindow, "duplicateFlowButton");
        // A duplicate is offered under the source name plus " (1)"; accepting it gives a copy with
        // the same two units.
        Assert.Equal("greet (1)", main.promptWindow.textEditor.Text);
        Click(main.promptWindow.okButton);
        Assert.Equal(new[] { "greet", "greet (1)", "run" }, FlowNames(main));
        Assert.Equal(2, PickedFlow(main).unitList.Count);

        Click(main.flowWindow, "descendingSortFlowListButton");
        // Descending order puts "greet (1)" between "run" and "greet"; ascending restores the
        // first order.
        Assert.Equal(new[] { "run", "greet (1)", "greet" }, FlowNames(main));
        Click(main.flowWindow, "ascendingSortFlowListButton");
        Assert.Equal(new[] { "greet", "greet (1)", "run" }, FlowNames(main));

        PickFlow(main, "run");
        Click(main.flowWindow.flowEditWindow, "deleteFlowButton");
        // Only after the confirmation does the flow leave both the list and the motion data
        // gathered by CollectMotionData.
        Click(main.confirmWindow.okButton);
        Assert.Equal(new[] { "greet", "greet (1)" }, FlowNames(main));
        Assert.Equal(new[] { "greet", "greet (1)" }, main.CollectMotionData().flowData.ConvertAll(f => f.name).ToArray());
        TestScreen.NoExceptions();
    }

    [Fact]
    public void PickingAFlowShowsItsUnits()
    {
        GUIMain main = OpenFlowScreen();
        Click(main.flowWindow, "flowListWindowButton");
        Click(main.flowWindow.flowEditWindow, "newFlowButton");
        // A new flow has no units, so its diagram is empty.
        Prompt(main, "empty");
        Assert.Equal(0, main.flowWindow.flowDiagram.ItemCount);

        PickFlow(main, "greet");
        UIFlowDiagram diagram = main.flowWindow.flowDiagram;
        Assert.Equal(new[] { "stand", "wave" }, diagram.GetColumns<string>(0));
        // Attribute 3 of each diagram item is the unit's exit page: "stand" has none and "wave"
        // leaves through "stand".
        Assert.Equal(new object[] { null, "stand" }, Array.ConvertAll(diagram.items.ToArray(), i => i.GetData().attributes[3]));

        // Picking a unit shows its page on the page screen.
        Click(diagram.items[1]);
        Assert.Equal("wave", main.pageWindow.pageList3.PickedItem.GetData<string>(0));
        // After the third unit of a copy is picked, the first flow's units are in view to click.
        Click(main.flowWindow.flowEditWindow, "duplicateFlowButton");
        Click(main.promptWindow.okButton);
        Click(main.flowWindow.flowEditWindow.cancelButton);
        Click(diagram.items[1]);
        // A "stand" unit inserted while the copy's second unit is picked becomes its third, which
        // is then picked.
        Click(main.flowWindow, "insertUnitButton");
        Pick(main.flowWindow.pageList, "stand");
        Click(main.flowWindow.currentFlowEditWindow.okButton);
        Click(diagram.items[2]);
        Assert.Equal(new[] { "stand", "wave", "stand" }, diagram.GetColumns<string>(0));
        Click(main.flowWindow, "flowListWindowButton");
        // Back on "greet" the diagram shows its two units again, and its first shows "stand" on
        // the page screen.
        PickFlow(main, "greet");
        Click(diagram.items[0]);
        Assert.Equal("stand", main.pageWindow.pageList3.PickedItem.GetData<string>(0));
        // A page picked in the flow screen's page list is edited on the page screen.
        Pick(main.flowWindow.pageList, "wave");
        // The edit button opens the page screen on the page picked in the flow screen's list.
        Click(main.flowWindow, "editPageButton");
        Assert.True(main.pageWindow.IsOpened);
        Assert.Equal("wave", main.pageWindow.pageList3.PickedItem.GetData<string>(0));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void UnitsAreInsertedEditedAndRemoved()
    {
        GUIMain main = OpenFlowScreen();
        UIFlowWindow flows = main.flowWindow;
        Click(flows.flowDiagram.items[0]);
        Click(flows, "insertUnitButton");
        Pick(flows.pageList, "wave");
        // The new unit gets speed 2, three loops and a call-site mark.
        Type(flows.currentFlowEditWindow, "_speedController", "2");
        Type(flows.currentFlowEditWindow, "_loopController", "3");
        Click(Field<UIToggleButton>(flows.currentFlowEditWindow, "_callSiteButton"));
        Click(flows.currentFlowEditWindow.okButton);
        // The new unit sits between the two original ones, and the "+" marks its call site.
        Assert.Equal("stand*1*1 wave*2*3+ wave*1.5*2>stand*1", Units(main));
        Assert.Equal(1, flows.flowDiagram.PickedItem.ItemIndex);

        // The editor opens on the unit's own page and values.
        Click(flows, "editMainUnit");
        Assert.Equal("wave", flows.pageList.PickedItem.GetData<string>(0));
        Pick(flows.pageList, "stand");
        Click(flows.currentFlowEditWindow.okButton);
        Click(flows, "editLinkedParametersButton");
        Type(flows.currentFlowEditWindow, "_loopController", "5");
        Click(flows.currentFlowEditWindow.okButton);
        Assert.Equal("stand*1*1 stand*2*5+ wave*1.5*2>stand*1", Units(main));
        // Attribute 2 of a diagram item shows the unit's loop count.
        Assert.Equal("5", flows.flowDiagram.PickedItem.GetData().attributes[2].ToString());

        // Removing the picked unit after confirmation leaves the two original units and moves the
        // pick to the first.
        Click(flows, "removeMainUnit");
        Click(main.confirmWindow.okButton);
        Assert.Equal("stand*1*1 wave*1.5*2>stand*1", Units(main));
        Assert.Equal(0, flows.flowDiagram.PickedItem.ItemIndex);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void ExitPageIsInsertedEditedAndRemoved()
    {
        GUIMain main = OpenFlowScreen();
        UIFlowWindow flows = main.flowWindow;
        Click(flows.flowDiagram.items[0]);
        // The exit page is set on the picked first unit, so "stand" gains ">wave*2".
        Click(flows, "insertExitUnit");
        Pick(flows.pageList2, "wave");
        Type(flows.exitFlowEditWindow, "_speedController", "2");
        Click(flows.exitFlowEditWindow.okButton);
        Assert.Equal("stand*1*1>wave*2 wave*1.5*2>stand*1", Units(main));

        Click(flows, "editExitUnit");
        Assert.Equal("wave", flows.pageList2.PickedItem.GetData<string>(0));
        Pick(flows.pageList2, "stand");
        Click(flows.exitFlowEditWindow.okButton);
        Click(flows, "editExitParametersButton");
        // A fractional speed is kept as typed: "0.5".
        Type(flows.exitFlowEditWindow, "_speedController", "0.5");
        Click(flows.exitFlowEditWindow.okButton);
        Assert.Equal("stand*1*1>stand*0.5 wave*1.5*2>stand*1", Units(main));

        Click(flows, "removeExitUnit");
        Click(main.confirmWindow.okButton);
        Assert.Equal("stand*1*1 wave*1.5*2>stand*1", Units(main));
        // After removal the first unit's exit attribute is null again, as for a unit without an
        // exit.
        Assert.Null(flows.flowDiagram.items[0].GetData().attributes[3]);

        // "stand" made of nine steps compiles to two pages and can't be an exit; the exit list
        // shows the pages renamed since.
        string path = TestProjects.Write(Path.Combine(Path.GetTempPath(), "flows-" + Guid.NewGuid().ToString("N") + ".mtnx"));
        // Range(1, 8) gives steps at frames 10, 20 … 80 with first-joint poses 1 … 8; these
        // replace the one step at frame 60, and "stand"'s compile size goes from 1 to 2.
        string steps = string.Concat(Enumerable.Range(1, 8).Select(n => "<step frame=\"" + 10 * n + "\" pose=\"" + n + " 0\" />"));
        File.WriteAllText(path, File.ReadAllText(path).Replace("<step frame=\"60\" pose=\"10 -10\" />", steps)
            .Replace("\"stand\"><param compileSize=\"1\"", "\"stand\"><param compileSize=\"2\""));
        // A second editor is started on the edited file, and main and flows now point at it.
        main = TestScreen.Start(path);
        TestScreen.Until(() => main.homeWindow.UiIsReady);
        flows = main.flowWindow;
        Click(main.mainTabGroup, "flowTabButton");
        // The exit list holds only "wave", since "stand" now compiles to two pages.
        Assert.Equal(new[] { "wave" }, Names(flows.pageList2));
        Click(main.mainTabGroup, "pageTabButton");
        Click(main.pageWindow, "pageListWindowButton");
        Click(main.pageWindow.pageList3.items[1]);
        // Item 1 is renamed "hello" and item 0 then takes the freed name "wave"; the exit list
        // shows only "hello", so it follows the page, not its name.
        Click(main.pageWindow, "renamePage3Button");
        Prompt(main, "hello");
        Click(main.pageWindow.pageList3.items[0]);
        Click(main.pageWindow, "renamePage3Button");
        Prompt(main, "wave");
        Click(main.mainTabGroup, "flowTabButton");
        Assert.Equal(new[] { "hello" }, Names(flows.pageList2));
        Pick(flows.pageList2, "hello");
        Click(flows, "editPage2Button");
        Assert.True(main.pageWindow.IsOpened);
        Assert.Equal("hello", main.pageWindow.pageList3.PickedItem.GetData<string>(0));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void ReturnPointIsDraggedToAUnit()
    {
        GUIMain main = OpenFlowScreen();
        UIFlowDiagram diagram = main.flowWindow.flowDiagram;
        // The return index starts at -1 and after the drag is 0.
        Assert.Equal(-1, PickedFlow(main).returnIndex);
        // The spacing between two neighbouring units, scaled by HeightScale into the drag's
        // offset, moves the head back by exactly one unit.
        float gap = diagram.items[1].transform.localPosition.x - diagram.items[0].transform.localPosition.x;

        // The marker's head is dragged from the last unit back onto the first.
        Drag(Field<GameObject>(diagram.indicator, "_head"), new Vector2(-gap * ScreenResolution.HeightScale, 0f));
        // Three frames let the drag finish before the flow is read.
        TestScreen.Frames(3);
        Assert.Equal(0, PickedFlow(main).returnIndex);
        Assert.Equal(0, diagram.indicator.GetTargetIndex());
        TestScreen.NoExceptions();
    }

    [Fact]
    public void UnitsAreCopiedCutPastedUndoneAndRedone()
    {
        GUIMain main = OpenFlowScreen();
        UIFlowDiagram diagram = main.flowWindow.flowDiagram;
        Click(diagram.items[1]);
        // Ctrl+C copies the picked "wave" unit; pasting while the first unit is picked places the
        // copy after it.
        Keys(KeyCode.LeftControl, KeyCode.C);
        Click(diagram.items[0]);
        Keys(KeyCode.LeftControl, KeyCode.V);
        Assert.Equal("stand*1*1 wave*1.5*2>stand*1 wave*1.5*2>stand*1", Units(main));

        // Ctrl+Z undoes the paste and Ctrl+Shift+Z redoes it.
        Keys(KeyCode.LeftControl, KeyCode.Z);
        Assert.Equal("stand*1*1 wave*1.5*2>stand*1", Units(main));
        Keys(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.Z);
        Assert.Equal("stand*1*1 wave*1.5*2>stand*1 wave*1.5*2>stand*1", Units(main));

        Click(diagram.items[0]);
        // After the cut the pick is on the first remaining unit, so the paste puts "stand" second.
        Keys(KeyCode.LeftControl, KeyCode.X);
        Assert.Equal("wave*1.5*2>stand*1 wave*1.5*2>stand*1", Units(main));
        Keys(KeyCode.LeftControl, KeyCode.V);
        Assert.Equal("wave*1.5*2>stand*1 stand*1*1 wave*1.5*2>stand*1", Units(main));

        // A unit dragged before the first moves to the front.
        float gap = diagram.items[1].transform.localPosition.x - diagram.items[0].transform.localPosition.x;
        // Dragging the second item left by one and a half gaps takes it past the first, so "stand"
        // moves back to the front.
        Drag(diagram.items[1].gameObject, new Vector2(-1.5f * gap * ScreenResolution.HeightScale, 0f));
        Assert.Equal("stand*1*1 wave*1.5*2>stand*1 wave*1.5*2>stand*1", Units(main));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void WrongFlowNamesAndDeletingAFlowInUseEndInAMessage()
    {
        GUIMain main = OpenFlowScreen();
        Click(main.flowWindow, "flowListWindowButton");
        Click(main.flowWindow.flowEditWindow, "newFlowButton");
        // An empty name and a name already in use are refused with logged messages, and no flow is
        // made.
        Prompt(main, "");
        Assert.True(Logged(main, "Did not specify a motion name."));
        Click(main.flowWindow.flowEditWindow, "newFlowButton");
        Prompt(main, "greet");
        Assert.True(Logged(main, "A duplicated motion name was specified."));
        // With "greet" the only flow, delete is refused before any confirmation.
        Click(main.flowWindow.flowEditWindow, "deleteFlowButton");
        Assert.True(Logged(main, "At least one item must exist."));
        Assert.Equal(new[] { "greet" }, FlowNames(main));

        // "greet" is called by the bucket "show".
        Click(main.flowWindow.flowEditWindow, "newFlowButton");
        Prompt(main, "spare");
        // With "spare" added, deleting is allowed by count, but "greet" is still refused after
        // confirmation because the bucket "show" calls it.
        PickFlow(main, "greet");
        Click(main.flowWindow.flowEditWindow, "deleteFlowButton");
        Click(main.confirmWindow.okButton);
        Assert.True(Logged(main, "This motion is in use."));
        Assert.Equal(new[] { "greet", "spare" }, FlowNames(main));
        TestScreen.NoExceptions();
    }

    /// <summary>The model's two joints' goal positions (AX-12A steps: 512 = 0 degrees, 666 = 45,
    /// 410 = -30), each frame until the condition holds.</summary>
    static List<string> PlayUntil(GUIMain main, Func<bool> condition)
    {
        // Each frame's entry is "first second", taken before the condition is checked, so the last
        // entry is the pose on the frame where the condition first held.
        var poses = new List<string>();
        TestScreen.Until(() => {
            var joints = main.modelController.MainModel.ControlTables;
            poses.Add(joints[0].ReadItemValue(joints[0].GoalPositionAddress) + " " + joints[1].ReadItemValue(joints[1].GoalPositionAddress));
            return condition();
        });
        return poses;
    }

    /// <summary>The first joint's furthest turn: "wave" takes it to 45 degrees (666) at its middle
    /// step.</summary>
    static int Peak(List<string> poses)
    {
        // Only the first joint's value is parsed from each entry.
        return poses.Max(p => int.Parse(p.Split(' ')[0]));
    }

    [Fact]
    public void PagePlaysPausesAndStopsOnTheModel()
    {
        GUIMain main = OpenFlowScreen();
        MotionPlayer player = main.player;
        Click(main.mainTabGroup, "pageTabButton");
        Pick(main.pageWindow.pageList3, "wave");
        // The range allows for sampled frames landing just beside the middle step's 666.
        Click(player, "playButton");
        Assert.InRange(Peak(PlayUntil(main, () => player.timeline.CursorFrame > 40)), 650, 666);

        // A second press pauses: the cursor holds still for ten frames.
        Click(player, "playButton");
        int paused = player.timeline.CursorFrame;
        TestScreen.Frames(10);
        Assert.Equal(paused, player.timeline.CursorFrame);
        // A third press resumes, and the page runs to its last step, 410 614, with the cursor on
        // frame 80.
        Click(player, "playButton");
        Assert.Equal("410 614", PlayUntil(main, () => !player.IsPressedPlayPageButton).FindLast(p => true));
        Assert.Equal(80, player.timeline.CursorFrame);

        // Played again from the start, and stopped where it is.
        Click(player, "playButton");
        TestScreen.Frames(5);
        Click(player, "stopButton");
        int stopped = player.timeline.CursorFrame;
        TestScreen.Frames(10);
        Assert.False(player.IsPressedPlayPageButton);
        Assert.InRange(stopped, 1, 20);
        Assert.Equal(stopped, player.timeline.CursorFrame);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void FlowPlaysPausesStopsAndExits()
    {
        GUIMain main = OpenFlowScreen();
        MotionPlayer player = main.player;
        UIFlowDiagram diagram = main.flowWindow.flowDiagram;
        // On the flow tab the same button plays the picked flow, and pressing it again pauses the
        // flow as it does a page.
        Click(player, "playButton");
        TestScreen.Frames(5);
        Click(player, "playButton");
        int paused = player.timeline.CursorFrame;
        TestScreen.Frames(10);
        Assert.Equal(paused, player.timeline.CursorFrame);
        Click(player, "playButton");
        // "stand" ends at 10, -10 degrees, then "wave" plays.
        Assert.Contains("546 478", PlayUntil(main, () => diagram.PickedItem.ItemIndex == 1));
        Assert.InRange(Peak(PlayUntil(main, () => player.timeline.CursorFrame > 40)), 650, 666);

        // Exit: "wave" plays to its end, then its exit page "stand", and the flow ends.
        Click(player, "exitButton");
        // The last pose is "stand"'s end again, played as "wave"'s exit, and the stop button is
        // then disabled.
        Assert.Equal("546 478", PlayUntil(main, () => !player.IsPressedPlayFlowButton).FindLast(p => true));
        Assert.False(player.stopFlowButton.IsEnabled);

        // Stop: the unit playing ends and the next does not start.
        Click(player, "playButton");
        TestScreen.Frames(5);
        Click(player, "stopButton");
        PlayUntil(main, () => !player.IsPressedPlayFlowButton);
        // Stopped inside "stand", the flow stays on its first unit, and the cursor ends at frame
        // 60, "stand"'s last frame.
        Assert.Equal(0, diagram.PickedItem.ItemIndex);
        Assert.Equal(60, player.timeline.CursorFrame);

        // Exit in "stand", which has no exit page: it plays to its last key and the flow ends.
        Click(main.player, "playButton");
        TestScreen.Frames(5);
        // Since "stand" has no exit page, exit plays it to its last key and the flow ends on the
        // first unit.
        Click(main.player, "exitButton");
        Assert.Equal("546 478", PlayUntil(main, () => !player.IsPressedPlayFlowButton).FindLast(p => true));
        Assert.Equal(0, diagram.PickedItem.ItemIndex);
        Assert.Equal(60, player.timeline.CursorFrame);
        TestScreen.NoExceptions();
    }
}
