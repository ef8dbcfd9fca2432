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
        GUIMain main = TestScreen.Start(TestProjects.Write(Path.Combine(Path.GetTempPath(), "flows-" + Guid.NewGuid().ToString("N") + ".mtnx")));
        TestScreen.Until(() => main.homeWindow.UiIsReady);
        main.OnClickFlowTab();
        TestScreen.Frames(2);
        Assert.True(main.flowWindow.IsOpened);
        return main;
    }

    static string[] FlowNames(GUIMain main)
    {
        return main.flowWindow.flowList.GetColumns<string>(0);
    }

    static Motion2.Flow PickedFlow(GUIMain main)
    {
        return main.flowWindow.flowList.PickedItem.GetData<Motion2.Flow>(1);
    }

    static void PickFlow(GUIMain main, string name)
    {
        main.flowWindow.flowList.Pick(main.FindFlow(name));
        TestScreen.Frames(1);
    }

    /// <summary>The picked flow's units, as "page*speed*loop>exit*speed" ("+" marks a call site).</summary>
    static string Units(GUIMain main)
    {
        string[] units = Array.ConvertAll(PickedFlow(main).unitList.ToArray(), u => u.main.name + "*" + u.mainSpeed + "*" + u.loop
            + (u.exit == null ? string.Empty : ">" + u.exit.name + "*" + u.exitSpeed) + (u.callSite ? "+" : string.Empty));
        return string.Join(" ", units);
    }

    /// <summary>Types a value into one of a unit editor's number boxes.</summary>
    static void Type(UIPageFlowWindow window, string controller, string value)
    {
        UIValueController control = Field<UIValueController>(window, controller);
        control.numericInput.text = value;
        control.numericInput.Submit();
    }

    [Fact]
    public void FlowsAreMadeRenamedDuplicatedSortedAndDeleted()
    {
        GUIMain main = OpenFlowScreen();
        main.OnClickFlowListWindow();
        main.OnClickNewFlow();
        Prompt(main, "walk");
        main.OnClickRenameFlow();
        Prompt(main, "run");
        Assert.Equal(new[] { "greet", "run" }, FlowNames(main));
        Assert.Equal("run", PickedFlow(main).name);

        PickFlow(main, "greet");
        main.OnClickDuplicateFlow();
        Assert.Equal("greet (1)", main.promptWindow.textEditor.Text);
        main.promptWindow.okButton.onClick();
        Assert.Equal(new[] { "greet", "greet (1)", "run" }, FlowNames(main));
        Assert.Equal(2, PickedFlow(main).unitList.Count);

        main.OnClickDescendingSortFlowList();
        Assert.Equal(new[] { "run", "greet (1)", "greet" }, FlowNames(main));
        main.OnClickAscendingSortFlowList();
        Assert.Equal(new[] { "greet", "greet (1)", "run" }, FlowNames(main));

        PickFlow(main, "run");
        main.OnClickDeleteFlow();
        main.confirmWindow.okButton.onClick();
        Assert.Equal(new[] { "greet", "greet (1)" }, FlowNames(main));
        Assert.Equal(new[] { "greet", "greet (1)" }, main.CollectMotionData().flowData.ConvertAll(f => f.name).ToArray());
        TestScreen.NoExceptions();
    }

    [Fact]
    public void PickingAFlowShowsItsUnits()
    {
        GUIMain main = OpenFlowScreen();
        main.OnClickFlowListWindow();
        main.OnClickNewFlow();
        Prompt(main, "empty");
        Assert.Equal(0, main.flowWindow.flowDiagram.ItemCount);

        PickFlow(main, "greet");
        UIFlowDiagram diagram = main.flowWindow.flowDiagram;
        Assert.Equal(new[] { "stand", "wave" }, diagram.GetColumns<string>(0));
        Assert.Equal(new object[] { null, "stand" }, Array.ConvertAll(diagram.items.ToArray(), i => i.GetData().attributes[3]));

        // Picking a unit shows its page on the page screen.
        diagram.Pick(1);
        Assert.Equal("wave", main.pageWindow.pageList3.PickedItem.GetData<string>(0));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void UnitsAreInsertedEditedAndRemoved()
    {
        GUIMain main = OpenFlowScreen();
        UIFlowWindow flows = main.flowWindow;
        flows.flowDiagram.Pick(0);
        main.OnClickInsertUnit();
        Pick(flows.pageList, "wave");
        Type(flows.currentFlowEditWindow, "_speedController", "2");
        Type(flows.currentFlowEditWindow, "_loopController", "3");
        UICamera.Click(Field<UIToggleButton>(flows.currentFlowEditWindow, "_callSiteButton").gameObject, Vector2.zero);
        flows.currentFlowEditWindow.okButton.onClick();
        Assert.Equal("stand*1*1 wave*2*3+ wave*1.5*2>stand*1", Units(main));
        Assert.Equal(1, flows.flowDiagram.PickedItem.ItemIndex);

        // The editor opens on the unit's own page and values.
        main.OnClickEditCurrentPage();
        Assert.Equal("wave", flows.pageList.PickedItem.GetData<string>(0));
        Pick(flows.pageList, "stand");
        flows.currentFlowEditWindow.okButton.onClick();
        main.OnClickEditLinkedParameters();
        Type(flows.currentFlowEditWindow, "_loopController", "5");
        flows.currentFlowEditWindow.okButton.onClick();
        Assert.Equal("stand*1*1 stand*2*5+ wave*1.5*2>stand*1", Units(main));
        Assert.Equal("5", flows.flowDiagram.PickedItem.GetData().attributes[2].ToString());

        main.OnClickRemoveUnit();
        main.confirmWindow.okButton.onClick();
        Assert.Equal("stand*1*1 wave*1.5*2>stand*1", Units(main));
        Assert.Equal(0, flows.flowDiagram.PickedItem.ItemIndex);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void ExitPageIsInsertedEditedAndRemoved()
    {
        GUIMain main = OpenFlowScreen();
        UIFlowWindow flows = main.flowWindow;
        flows.flowDiagram.Pick(0);
        main.OnClickInsertOrRemoveExitPage();
        Pick(flows.pageList2, "wave");
        Type(flows.exitFlowEditWindow, "_speedController", "2");
        flows.exitFlowEditWindow.okButton.onClick();
        Assert.Equal("stand*1*1>wave*2 wave*1.5*2>stand*1", Units(main));

        main.OnClickEditExitPage();
        Assert.Equal("wave", flows.pageList2.PickedItem.GetData<string>(0));
        Pick(flows.pageList2, "stand");
        flows.exitFlowEditWindow.okButton.onClick();
        main.OnClickEditExitParameters();
        Type(flows.exitFlowEditWindow, "_speedController", "0.5");
        flows.exitFlowEditWindow.okButton.onClick();
        Assert.Equal("stand*1*1>stand*0.5 wave*1.5*2>stand*1", Units(main));

        main.OnClickInsertOrRemoveExitPage();
        main.confirmWindow.okButton.onClick();
        Assert.Equal("stand*1*1 wave*1.5*2>stand*1", Units(main));
        Assert.Null(flows.flowDiagram.items[0].GetData().attributes[3]);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void ReturnPointIsDraggedToAUnit()
    {
        GUIMain main = OpenFlowScreen();
        UIFlowDiagram diagram = main.flowWindow.flowDiagram;
        Assert.Equal(-1, PickedFlow(main).returnIndex);
        float gap = diagram.items[1].transform.localPosition.x - diagram.items[0].transform.localPosition.x;

        // The marker's head is dragged from the last unit back onto the first.
        Drag(Field<GameObject>(diagram.indicator, "_head"), new Vector2(-gap * ScreenResolution.HeightScale, 0f));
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
        diagram.Pick(1, SelectedState.Selected1, true);
        GUIMainBase.ProcessCopy();
        diagram.Pick(0, SelectedState.Selected1, true);
        GUIMainBase.ProcessPaste();
        Assert.Equal("stand*1*1 wave*1.5*2>stand*1 wave*1.5*2>stand*1", Units(main));

        GUIMainBase.ProcessUndo();
        Assert.Equal("stand*1*1 wave*1.5*2>stand*1", Units(main));
        GUIMainBase.ProcessRedo();
        Assert.Equal("stand*1*1 wave*1.5*2>stand*1 wave*1.5*2>stand*1", Units(main));

        diagram.Pick(0, SelectedState.Selected1, true);
        GUIMainBase.ProcessCut();
        Assert.Equal("wave*1.5*2>stand*1 wave*1.5*2>stand*1", Units(main));
        GUIMainBase.ProcessPaste();
        Assert.Equal("wave*1.5*2>stand*1 stand*1*1 wave*1.5*2>stand*1", Units(main));

        // A unit dragged before the first moves to the front.
        float gap = diagram.items[1].transform.localPosition.x - diagram.items[0].transform.localPosition.x;
        Drag(diagram.items[1].gameObject, new Vector2(-1.5f * gap * ScreenResolution.HeightScale, 0f));
        Assert.Equal("stand*1*1 wave*1.5*2>stand*1 wave*1.5*2>stand*1", Units(main));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void WrongFlowNamesAndDeletingAFlowInUseEndInAMessage()
    {
        GUIMain main = OpenFlowScreen();
        main.OnClickFlowListWindow();
        main.OnClickNewFlow();
        Prompt(main, "");
        Assert.True(Logged(main, "Did not specify a motion name."));
        main.OnClickNewFlow();
        Prompt(main, "greet");
        Assert.True(Logged(main, "A duplicated motion name was specified."));
        main.OnClickDeleteFlow();
        Assert.True(Logged(main, "At least one item must exist."));
        Assert.Equal(new[] { "greet" }, FlowNames(main));

        // "greet" is called by the bucket "show".
        main.OnClickNewFlow();
        Prompt(main, "spare");
        PickFlow(main, "greet");
        main.OnClickDeleteFlow();
        main.confirmWindow.okButton.onClick();
        Assert.True(Logged(main, "This motion is in use."));
        Assert.Equal(new[] { "greet", "spare" }, FlowNames(main));
        TestScreen.NoExceptions();
    }

    /// <summary>The model's two joints' goal positions (AX-12A steps: 512 = 0 degrees, 666 = 45,
    /// 410 = -30), each frame until the condition holds.</summary>
    static List<string> PlayUntil(GUIMain main, Func<bool> condition)
    {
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
        return poses.Max(p => int.Parse(p.Split(' ')[0]));
    }

    [Fact]
    public void PagePlaysPausesAndStopsOnTheModel()
    {
        GUIMain main = OpenFlowScreen();
        MotionPlayer player = main.player;
        main.OnClickPageTab();
        Pick(main.pageWindow.pageList3, "wave");
        main.OnClickPlay();
        Assert.InRange(Peak(PlayUntil(main, () => player.timeline.CursorFrame > 40)), 650, 666);

        main.OnClickPlay();
        int paused = player.timeline.CursorFrame;
        TestScreen.Frames(10);
        Assert.Equal(paused, player.timeline.CursorFrame);
        main.OnClickPlay();
        Assert.Equal("410 614", PlayUntil(main, () => !player.IsPressedPlayPageButton).FindLast(p => true));
        Assert.Equal(80, player.timeline.CursorFrame);

        // Played again from the start, and stopped where it is.
        main.OnClickPlay();
        TestScreen.Frames(5);
        main.OnClickStop();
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
        main.OnClickPlay();
        TestScreen.Frames(5);
        main.OnClickPlay();
        int paused = player.timeline.CursorFrame;
        TestScreen.Frames(10);
        Assert.Equal(paused, player.timeline.CursorFrame);
        main.OnClickPlay();
        // "stand" ends at 10, -10 degrees, then "wave" plays.
        Assert.Contains("546 478", PlayUntil(main, () => diagram.PickedItem.ItemIndex == 1));
        Assert.InRange(Peak(PlayUntil(main, () => player.timeline.CursorFrame > 40)), 650, 666);

        // Exit: "wave" plays to its end, then its exit page "stand", and the flow ends.
        main.OnClickExit();
        Assert.Equal("546 478", PlayUntil(main, () => !player.IsPressedPlayFlowButton).FindLast(p => true));
        Assert.False(player.stopFlowButton.IsEnabled);

        // Stop: the unit playing ends and the next does not start.
        main.OnClickPlay();
        TestScreen.Frames(5);
        main.OnClickStop();
        PlayUntil(main, () => !player.IsPressedPlayFlowButton);
        Assert.Equal(0, diagram.PickedItem.ItemIndex);
        Assert.Equal(60, player.timeline.CursorFrame);
        TestScreen.NoExceptions();
    }
}
