/*
 * Drives GUIMain's bucket (motion group) screen the way a user would, with TestScreen's Click,
 * Prompt, Pick and Drag on real windows and buttons. Each test writes the test project to its own
 * temporary file and opens the bucket tab through OpenBucketScreen. It then checks two things: the
 * visible added-flow rows, through Calls, and the data read back from CollectMotionData, through
 * Saved. Calls renders every row as "flow:call/exit", so one string comparison covers the flow
 * names, their order and both indices.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;
using static TestScreen;

/// <summary>The bucket screen (motion groups: the flows downloaded to the controller and the call
/// indices they are called by), driven through GUIMain's handlers and the windows' buttons.</summary>
public class BucketScreenTests
{
    /// <summary>The test project (bucket "show" calls flow "greet" by index 1, exit index 2) with a
    /// second flow "spin", on the bucket tab.</summary>
    static GUIMain OpenBucketScreen()
    {
        // The Guid in "N" form gives each run its own project file, so no two tests open the same
        // project.
        GUIMain main = TestScreen.Start(TestProjects.Write(Path.Combine(Path.GetTempPath(), "buckets-" + Guid.NewGuid().ToString("N") + ".mtnx")));
        // Clicks wait until the home window reports UiIsReady.
        TestScreen.Until(() => main.homeWindow.UiIsReady);
        // Makes the second flow "spin" on the flow tab. It stays after its edit window is
        // cancelled, as the later candidate lists show.
        Click(main.mainTabGroup, "flowTabButton");
        Click(main.flowWindow, "flowListWindowButton");
        Click(main.flowWindow.flowEditWindow, "newFlowButton");
        Prompt(main, "spin");
        Click(main.flowWindow.flowEditWindow.cancelButton);
        Click(main.mainTabGroup, "bucketTabButton");
        // Two frames pass before the bucket window's IsOpened is checked.
        TestScreen.Frames(2);
        Assert.True(main.bucketWindow.IsOpened);
        return main;
    }

    /// <summary>The rows of the added flows, as "flow:call index/exit index".</summary>
    static string Calls(UIBucketWindow window)
    {
        // Reads the Name, CallIndex and ExitIndex columns of each row by their Index.CallFlow
        // positions, in list order, joined by spaces. An empty list gives an empty string.
        return string.Join(" ", Array.ConvertAll(window.addedFlowList.items.ToArray(), row => row.GetData<string>((int)Index.CallFlow.Name)
            + ":" + row.GetData<int>((int)Index.CallFlow.CallIndex) + "/" + row.GetData<int>((int)Index.CallFlow.ExitIndex)));
    }

    static Motion2.Bucket Saved(GUIMain main, string name)
    {
        // Finds the bucket by name in the data CollectMotionData returns, so the asserts check
        // what would be stored and not only the rows.
        return main.CollectMotionData().bucketData.Find(b => b.name == name);
    }

    /// <summary>Types an index into the editor that the row's index button opens.</summary>
    static void EditIndex(UIBucketWindow buckets, UIButtonBase indexButton, string index)
    {
        // The index button opens indexEditWindow; Submit applies the typed text to that row.
        Click(indexButton);
        buckets.indexEditWindow.numericInput.text = index;
        buckets.indexEditWindow.numericInput.Submit();
    }

    static void ClickCallSite(UIPageFlowWindow window)
    {
        // Reaches the call-site toggle through its field "_callSiteButton", read by name with
        // TestScreen.Field.
        Click(Field<UIToggleButton>(window, "_callSiteButton"));
    }

    [Fact]
    public void NewBucketCallsTheFlowsAddedToIt()
    {
        GUIMain main = OpenBucketScreen();
        UIBucketWindow buckets = main.bucketWindow;
        // The project's bucket "show" starts with greet on call index 1 and exit index 2.
        Assert.Equal("greet:1/2", Calls(buckets));

        Click(buckets, "newBucketButton");
        // A new bucket's name is offered as "motion group (1)".
        Assert.Equal("motion group (1)", main.promptWindow.textEditor.Text);
        Prompt(main, "dance");
        Assert.Equal(new[] { "greet", "spin" }, Names(buckets.candidateFlowList));
        Pick(buckets.candidateFlowList, "greet");
        Click(buckets.candidateFlowWindow, "addFlowButton");
        Pick(buckets.candidateFlowList, "spin");
        Click(buckets.candidateFlowWindow, "addFlowButton");
        Assert.Empty(Names(buckets.candidateFlowList));
        // Each added flow takes the next free call index of the new bucket, counted from 1 apart
        // from show's: greet gets 1, spin gets 2, and both get exit index 0.
        Assert.Equal("greet:1/0 spin:2/0", Calls(buckets));

        // Removing greet puts it back among the candidates, and spin keeps index 2 rather than
        // being renumbered to 1.
        Click(buckets.addedFlowList.items[0]);
        Click(buckets.candidateFlowWindow, "removeFlowButton");
        Assert.Equal("spin:2/0", Calls(buckets));
        Assert.Equal(new[] { "greet" }, Names(buckets.candidateFlowList));
        Click(buckets.candidateFlowWindow.okButton);

        // OK adds dance after show and leaves it selected.
        Assert.Equal(new[] { "show", "dance" }, Names(buckets.bucketList));
        Assert.Equal("dance", buckets.SelectedBucketName);
        Assert.Equal("spin:2/0", Calls(buckets));
        // The saved bucket holds one CallFlow for spin, with the index shown in its row.
        Motion2.CallFlow call = Assert.Single(Saved(main, "dance").CallFlows);
        Assert.Equal("spin", call.flow.name);
        Assert.Equal(new[] { 2 }, call.indices);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void BucketsAreEditedRenamedDuplicatedAndDeleted()
    {
        GUIMain main = OpenBucketScreen();
        UIBucketWindow buckets = main.bucketWindow;
        // First pass: rename and add a flow, then cancel.
        Click(buckets, "editBucketButton");
        Click(buckets.candidateFlowWindow, "renameBucketButton");
        Assert.Equal("show", main.promptWindow.textEditor.Text);
        Prompt(main, "party");
        Pick(buckets.candidateFlowList, "spin");
        Click(buckets.candidateFlowWindow, "addFlowButton");
        // Cancelling keeps the bucket as it was.
        Click(buckets.candidateFlowWindow.cancelButton);
        Assert.Equal(new[] { "show" }, Names(buckets.bucketList));
        Assert.Equal("greet:1/2", Calls(buckets));

        // Second pass: the same edits, this time confirmed with OK.
        Click(buckets, "editBucketButton");
        Click(buckets.candidateFlowWindow, "renameBucketButton");
        Prompt(main, "party");
        Pick(buckets.candidateFlowList, "spin");
        Click(buckets.candidateFlowWindow, "addFlowButton");
        // A flow dragged above the first moves to the top.
        float gap = buckets.addedFlowList.items[0].transform.localPosition.y - buckets.addedFlowList.items[1].transform.localPosition.y;
        Drag(buckets.addedFlowList.items[1].gameObject, new Vector2(0f, 1.5f * gap * ScreenResolution.HeightScale));
        Click(buckets.candidateFlowWindow.okButton);
        Assert.Equal(new[] { "party" }, Names(buckets.bucketList));
        // Spin got 3 because 1 and 2 were taken by greet's call and exit indices, so exit indices
        // count as taken.
        Assert.Equal("spin:3/0 greet:1/2", Calls(buckets));

        Click(buckets, "duplicateBucketButton");
        // A duplicate's name is offered as the original's name plus " (1)".
        Assert.Equal("party (1)", main.promptWindow.textEditor.Text);
        Click(main.promptWindow.okButton);
        Assert.Equal(new[] { "party", "party (1)" }, Names(buckets.bucketList));
        // The duplicate copies both call flows.
        Assert.Equal(2, Saved(main, "party (1)").CallFlows.Count);

        // Deleting the selected first bucket leaves "party (1)" selected, showing the same rows.
        Click(buckets.bucketList.items[0]);
        Click(buckets, "deleteBucketButton");
        Click(main.confirmWindow.okButton);
        Assert.Equal(new[] { "party (1)" }, Names(buckets.bucketList));
        Assert.Equal("spin:3/0 greet:1/2", Calls(buckets));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void CallIndicesAreChangedAndSwapped()
    {
        GUIMain main = OpenBucketScreen();
        UIBucketWindow buckets = main.bucketWindow;
        // greet's first unit gets an exit page, so its call has an exit index to set.
        Click(main.mainTabGroup, "flowTabButton");
        Click(main.FindFlow("greet"));
        Click(main.flowWindow.flowDiagram.items[0]);
        Click(main.flowWindow, "insertExitUnit");
        Click(main.flowWindow.exitFlowEditWindow.okButton);
        Click(main.mainTabGroup, "bucketTabButton");
        Click(buckets, "editBucketButton");
        Pick(buckets.candidateFlowList, "spin");
        Click(buckets.candidateFlowWindow, "addFlowButton");
        Assert.Equal("greet:1/2 spin:3/0", Calls(buckets));

        // spin takes greet's call index 1, greet gets spin's 3.
        UICallFlowListItem2 spin = (UICallFlowListItem2)buckets.addedFlowList.items[1];
        Click(spin.indexButton);
        Assert.True(buckets.indexEditWindow.IsOpened);
        // The editor opens showing the row's current call index.
        Assert.Equal("3", buckets.indexEditWindow.numericInput.text);
        buckets.indexEditWindow.numericInput.text = "1";
        buckets.indexEditWindow.numericInput.Submit();
        // Index 1 was greet's, so the two call indices swap: spin takes 1 and greet takes spin's
        // 3.
        Assert.Equal("greet:3/2 spin:1/0", Calls(buckets));

        // A free index is taken as it is; an exit index takes another's place too.
        UICallFlowListItem2 greet = (UICallFlowListItem2)buckets.addedFlowList.items[0];
        // Greet's exit index button is at full scale.
        Assert.Equal(Vector3.one, greet.exitIndexButton.transform.localScale);
        // Trace from greet 3/2, spin 1/0. Index 7 is free, so greet becomes 7/2. Exit 1 belongs to
        // spin, so spin takes greet's old exit 2, giving greet:7/1 spin:2/0.
        EditIndex(buckets, greet.indexButton, "7");
        EditIndex(buckets, greet.exitIndexButton, "1");
        Assert.Equal("greet:7/1 spin:2/0", Calls(buckets));

        // An exit index of 0 (none) that takes a call's index leaves that call a free index.
        EditIndex(buckets, greet.exitIndexButton, "0");
        EditIndex(buckets, greet.exitIndexButton, "2");
        Assert.Equal("greet:7/2 spin:1/0", Calls(buckets));

        // Index 0 is refused with the message, and greet keeps 7, as the saved data shows.
        EditIndex(buckets, greet.indexButton, "0");
        Assert.True(Logged(main, "The call index must be 1 or more."));
        Click(buckets.candidateFlowWindow.okButton);
        Motion2.Bucket saved = Saved(main, "show");
        // Saved CallFlows follow the row order: greet first, spin second.
        Assert.Equal(new[] { 7 }, saved.CallFlows[0].indices);
        Assert.Equal(new[] { 2 }, saved.CallFlows[0].exitIndices);
        Assert.Equal(new[] { 1 }, saved.CallFlows[1].indices);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void EachCallSiteOfAFlowHasItsOwnCallIndex()
    {
        GUIMain main = OpenBucketScreen();
        UIBucketWindow buckets = main.bucketWindow;
        // greet's second unit becomes a call site, then stops being one.
        UIFlowWindow flows = main.flowWindow;
        Click(main.mainTabGroup, "flowTabButton");
        Click(main.FindFlow("greet"));
        Click(flows.flowDiagram.items[1]);
        Click(flows, "editLinkedParametersButton");
        ClickCallSite(flows.currentFlowEditWindow);
        Click(flows.currentFlowEditWindow.okButton);
        Click(main.mainTabGroup, "bucketTabButton");
        TestScreen.Frames(2);
        // The new call site gets 3, the first index not taken by greet's 1 and 2.
        Assert.Equal("greet:1/2 greet:3/0", Calls(buckets));
        Assert.Equal(new[] { 0, 1 }, Array.ConvertAll(buckets.addedFlowList.items.ToArray(), row => row.GetData<int>((int)Index.CallFlow.SubIndex)));
        Assert.Equal(new[] { 1, 3 }, Saved(main, "show").CallFlows[0].indices);

        // Toggling the call site off again removes its row.
        Click(main.mainTabGroup, "flowTabButton");
        Click(flows, "editLinkedParametersButton");
        ClickCallSite(flows.currentFlowEditWindow);
        Click(flows.currentFlowEditWindow.okButton);
        Click(main.mainTabGroup, "bucketTabButton");
        TestScreen.Frames(2);
        Assert.Equal("greet:1/2", Calls(buckets));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void WrongBucketNamesAndNoPickedBucketEndInAMessage()
    {
        GUIMain main = OpenBucketScreen();
        UIBucketWindow buckets = main.bucketWindow;
        // Duplicating under an existing bucket name is refused with a message.
        Click(buckets, "duplicateBucketButton");
        Prompt(main, "show");
        Assert.True(Logged(main, "A duplicated motion group name was specified."));

        // An empty name is reported and becomes "'".
        Click(buckets, "newBucketButton");
        Prompt(main, "");
        Assert.True(Logged(main, "Did not specify a motion group name."));
        Assert.Equal("'", buckets.NameInputText);
        // Cancelling the new-bucket window adds nothing.
        Click(buckets.candidateFlowWindow.cancelButton);
        Assert.Equal(new[] { "show" }, Names(buckets.bucketList));

        // Deleting the only bucket empties both the bucket list and the added-flow rows.
        Click(buckets, "deleteBucketButton");
        Click(main.confirmWindow.okButton);
        Assert.Empty(Names(buckets.bucketList));
        Assert.Empty(buckets.addedFlowList.items);
        // Edit with no bucket selected only logs the message; the flow window stays closed.
        Click(buckets, "editBucketButton");
        Assert.True(Logged(main, "Please try again after selecting the motion group."));
        Assert.False(buckets.candidateFlowWindow.IsOpened);
        TestScreen.NoExceptions();
    }
}
