/*
 * Drives the page screen through simulated clicks, keys, drags and wheel turns on a project
 * written to a temp file, then asserts on both screen state and project data. The helpers turn a
 * frame into a screen point or a pixel distance on the timeline, and read state back two ways:
 * KeyFrames from the timeline's items and StepFrames from the picked page's steps, so a test can
 * see the view and the data agree. Within a test many asserts build on the result of the step
 * before, so reordering steps changes what later checks see.
 */
using System.IO;
using UnityEngine;
using Xunit;
using static TestScreen;

/// <summary>The page screen: pages, their steps on the timeline, poses, weight groups and control
/// parameters, on a project opened from a file.</summary>
public class PageScreenTests
{
    /// <summary>
    /// Same setup as the keyboard tests: a GUID-named project file, the page tab, then two frames
    /// before the screen is handed back.
    /// </summary>
    static GUIMain Open()
    {
        GUIMain main = TestScreen.Start(TestProjects.Write(Path.Combine(Path.GetTempPath(), "pages-" + System.Guid.NewGuid().ToString("N") + ".mtnx")));
        Click(main.mainTabGroup, "pageTabButton");
        TestScreen.Frames(2);
        return main;
    }

    /// <summary>Types text into the open prompt and presses its OK.</summary>
    static void Answer(GUIMain main, string text)
    {
        // Asserting the prompt is open first means a button that failed to open one fails here
        // rather than typing into nothing.
        Assert.True(main.promptWindow.IsOpened);
        main.promptWindow.textEditor.SetText(text, 18);
        Click(main.promptWindow.okButton);
    }

    /// <summary>The screen point over the timeline at the frame.</summary>
    static Vector2 TimelinePoint(UITimeline timeline, int frame)
    {
        // The frame's local x is the items root's offset plus frame / framePerPixel scaled by the
        // root's zoom, so scrolling or zooming the root changes the point for the same frame.
        float x = timeline.itemsRoot.localPosition.x + timeline.itemsRoot.localScale.x * frame / timeline.framePerPixel;
        // Local x is scaled to screen pixels by HeightScale and measured from the screen's center;
        // y is always the screen's middle.
        return new Vector2(Screen.width * 0.5f + x * ScreenResolution.HeightScale, Screen.height * 0.5f);
    }

    static float PixelsPerFrame(UITimeline timeline)
    {
        // This is the per-frame factor TimelinePoint applies, so a drag of n times this moves n
        // frames at the current zoom.
        return timeline.itemsRoot.localScale.x / timeline.framePerPixel * ScreenResolution.HeightScale;
    }

    /// <summary>A left click on the timeline at the frame.</summary>
    static void ClickTimeline(UITimeline timeline, int frame)
    {
        ClickAt(timeline.timelineBackgrounds[0].gameObject, TimelinePoint(timeline, frame));
    }

    static int[] KeyFrames(UITimeline timeline)
    {
        // Frames come from the timeline items' ItemID, the view side; StepFrames reads the same
        // frames from the page's data.
        return timeline.items.ConvertAll(item => item.ItemID).ToArray();
    }

    static int[] StepFrames(GUIMain main)
    {
        return PickedPage(main).stepList.ConvertAll(step => step.frame).ToArray();
    }

    static Motion2.Page PickedPage(GUIMain main)
    {
        // The page object sits in column 1 of the picked row, while column 0 holds the name
        // PageNames reads.
        return main.pageWindow.pageList3.PickedItem.GetData<Motion2.Page>(1);
    }

    /// <summary>The angle the 3D model's joint is turned to.</summary>
    static float ModelAngle(GUIMain main, int joint)
    {
        // The goal position is read raw from the 3D model's control table and converted to
        // degrees, so tests compare it with a range rather than exactly.
        CtrlTable table = main.modelController.MainModel.ControlTables[joint];
        return MotionCompiler.Instance.ConvertBinaryToDegree(joint, table.ReadItemValue(table.GoalPositionAddress));
    }

    static string[] PageNames(GUIMain main)
    {
        return main.pageWindow.pageList3.GetColumns<string>(0);
    }

    [Fact]
    public void PagesAreMadeRenamedDuplicatedAndDeleted()
    {
        GUIMain main = Open();
        Click(main.pageWindow, "pageListWindowButton");
        // The new page is added after the two pages the project starts with and becomes the picked
        // one.
        Click(main.pageWindow.pageEditWindow, "newPageButton");
        Answer(main, "kick");
        Assert.Equal(new[] { "stand", "wave", "kick" }, PageNames(main));
        Assert.Equal("kick", main.pageWindow.pageList3.PickedItem.GetData<Motion2.Page>(1).name);

        // Rename acts on the picked page, which is still the new one.
        Click(main.pageWindow.pageEditWindow, "renamePage3Button");
        Answer(main, "jump");
        Assert.Equal(new[] { "stand", "wave", "jump" }, PageNames(main));

        Click(main.pageWindow.pageList3.items[1]);
        // Duplicating wave proposes its name with " (1)" added; OK inserts the copy right after
        // wave, carrying all three of wave's steps.
        Click(main.pageWindow.pageEditWindow, "duplicatePage3Button");
        Assert.Equal("wave (1)", main.promptWindow.textEditor.Text);
        Click(main.promptWindow.okButton);
        Assert.Equal(new[] { "stand", "wave", "wave (1)", "jump" }, PageNames(main));
        Motion2.Page copy = main.pageWindow.pageList3.PickedItem.GetData<Motion2.Page>(1);
        Assert.Equal(3, copy.stepList.Count);

        // The copy is still picked, so confirming delete removes it and the list returns to three
        // names.
        Click(main.pageWindow.pageEditWindow, "deletePage3Button");
        Click(main.confirmWindow.okButton);
        Assert.Equal(new[] { "stand", "wave", "jump" }, PageNames(main));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void ThePageListSortsByNameOrByHand()
    {
        GUIMain main = Open();
        // Descending then ascending shows the sort buttons reorder the two starting pages both
        // ways.
        Click(main.pageWindow, "descendingSortPageListButton");
        Assert.Equal(new[] { "wave", "stand" }, PageNames(main));
        Click(main.pageWindow, "ascendingSortPageListButton");
        Assert.Equal(new[] { "stand", "wave" }, PageNames(main));
        // The custom sort button toggles: its first click checks it and turns on drag-and-drop
        // reordering, a second click turns that off.
        Click(main.pageWindow, "customSortButton");
        Assert.True(main.pageWindow.customSortButton.IsChecked);
        Assert.True(main.pageWindow.pageList3.useDragdropOrScroll);
        Click(main.pageWindow, "customSortButton");
        Assert.False(main.pageWindow.pageList3.useDragdropOrScroll);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void PageNameMistakesAndPagesInUseEndInTheCodesMessage()
    {
        GUIMain main = Open();
        Click(main.pageWindow, "pageListWindowButton");
        Click(main.pageWindow.pageEditWindow, "newPageButton");
        // Each mistake leaves its message as the last log line and changes nothing: an empty name,
        // a rename onto the existing "wave", then deleting a page in use.
        Answer(main, "");
        Assert.Equal("Did not specify a motion unit name.", LastLog(main));
        Click(main.pageWindow.pageEditWindow, "renamePage3Button");
        Answer(main, "wave");
        Assert.Equal("A duplicated motion unit name was specified.", LastLog(main));
        Click(main.pageWindow.pageEditWindow, "deletePage3Button");
        Click(main.confirmWindow.okButton);
        Assert.Equal("This motion unit is in use.", LastLog(main));
        Assert.Equal(new[] { "stand", "wave" }, PageNames(main));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void StepsAreInsertedRemovedAndMovedOnThePickedPage()
    {
        GUIMain main = Open();
        UITimeline timeline = main.player.timeline;
        // The second page, wave, has keys at 0, 40 and 80.
        Click(main.pageWindow.pageList3.items[1]);
        Assert.Equal(new[] { 0, 40, 80 }, KeyFrames(timeline));

        // Between two steps the model takes the pose between them.
        timeline.CursorFrame = 20;
        // Frame 20 is halfway from 0 to 40, and the asserted 22.5 and -22.5 are half of the 45 and
        // -45 the step at 40 holds (its copied XML in the clipboard test shows them).
        Assert.Equal(new[] { 22.5f, -22.5f }, main.poseWindow.VirtualPose);
        Assert.InRange(ModelAngle(main, 0), 22.2f, 22.8f);
        // Insert stores that in-between pose as a new step at frame 20, index 1 of the step list.
        Click(main.pageWindow, "_insertKeyButton");
        Assert.Equal(new[] { 0, 20, 40, 80 }, StepFrames(main));
        Assert.Equal(new[] { 22.5f, -22.5f }, PickedPage(main).stepList[1].pose.angleList.ToArray());

        // Remove takes out the key just inserted, both from the timeline and the page's three
        // remaining steps.
        Click(main.pageWindow, "_removeKeyButton");
        Assert.Equal(new[] { 0, 40, 80 }, KeyFrames(timeline));
        Assert.Equal(3, PickedPage(main).stepList.Count);
        // With no key picked there is nothing to remove: the button is off.
        Assert.False(Field<UICommonButton>(main.pageWindow, "_removeKeyButton").IsEnabled);
        // With no key picked the arrows go from the cursor to the next or previous key.
        ClickTimeline(timeline, 60);
        // From 60, Up goes back to the previous key at 40; from 20, Down goes forward to the next
        // key, also at 40.
        Keys(KeyCode.UpArrow);
        Assert.Equal(40, timeline.CursorFrame);
        ClickTimeline(timeline, 20);
        Keys(KeyCode.DownArrow);
        Assert.Equal(40, timeline.CursorFrame);

        timeline.SetCursor(40);
        // With the cursor on the key at 40, the frame editor moves that step to 50; two frames let
        // the editor window close.
        Click(main.pageWindow, "_editFrameButton");
        main.pageWindow.valueEditWindow.numericInput.text = "50";
        main.pageWindow.valueEditWindow.numericInput.Submit();
        TestScreen.Frames(2);
        Assert.False(main.pageWindow.valueEditWindow.IsOpened);
        Assert.Equal(new[] { 0, 50, 80 }, StepFrames(main));
        // A frame holds one key.
        Click(main.pageWindow, "_editFrameButton");
        // Frame 80 already holds the last key, so this move is refused with a message.
        main.pageWindow.valueEditWindow.numericInput.text = "80";
        main.pageWindow.valueEditWindow.numericInput.Submit();
        Assert.Equal("Can not move to that position.", LastLog(main));

        Click(main.pageWindow, "_editTimeButton");
        // The step at frame 50 shows a time of 390, which is 7.8 per frame; typing 500 moves it to
        // 500 / 7.8 ≈ 64.
        Assert.Equal("390", main.pageWindow.valueEditWindow.numericInput.text);
        main.pageWindow.valueEditWindow.numericInput.text = "500";
        main.pageWindow.valueEditWindow.numericInput.Submit();
        TestScreen.Frames(2);
        Assert.Equal(new[] { 0, 64, 80 }, StepFrames(main));

        // A key dragged ten frames on moves there; one dragged onto another key goes back.
        Drag(timeline.items[1].gameObject, new Vector2(10 * PixelsPerFrame(timeline), 0f));
        Assert.Equal(new[] { 0, 74, 80 }, StepFrames(main));
        // Six more from 74 would be 80, the last key's frame, so the move is refused and both data
        // and keys stay at 74.
        Drag(timeline.items[1].gameObject, new Vector2(6 * PixelsPerFrame(timeline), 0f));
        Assert.Equal("Can not move to that position.", LastLog(main));
        Assert.Equal(new[] { 0, 74, 80 }, KeyFrames(timeline));

        // The timeline pressed at frame 10 and dragged along puts the cursor where it is let go;
        // a double click there inserts a key.
        UICamera.Hover(null, TimelinePoint(timeline, 10));
        Drag(timeline.timelineBackgrounds[0].gameObject, new Vector2(20 * PixelsPerFrame(timeline), 0f));
        Assert.Equal(30, timeline.CursorFrame);
        // Two clicks at the same frame form the double click, inserting a key at 30 between 0 and
        // 74.
        ClickTimeline(timeline, 30);
        ClickTimeline(timeline, 30);
        Assert.Equal(new[] { 0, 30, 74, 80 }, StepFrames(main));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void AStepThatStopsAnExitPageFromBeingOneAsksFirstAndCancelUndoesIt()
    {
        GUIMain main = Open();
        UITimeline timeline = main.player.timeline;
        // The first page, stand, is picked when the project opens; its steps are at 0 and 60.
        Assert.Equal("stand", PickedPage(main).name);
        // A long move splits into more steps than one compiled page holds.
        timeline.CursorFrame = 2000;
        // Joint 0 is set to 90 through the angle slider's typed input before inserting the far key
        // at frame 2000.
        Click(main.poseWindow.jointList.items[0]);
        UINumericInput angle = main.poseWindow.angleAssignmentWindow.angleSlider.numericInput;
        angle.text = "90";
        angle.Submit();
        Click(main.pageWindow, "_insertKeyButton");
        Assert.True(main.confirmWindow.IsOpened);
        // The step is already in the page while the dialog asks, so IsExitable reads false; cancel
        // removes it, restoring steps 0 and 60 and exitability.
        Assert.False(PickedPage(main).IsExitable);
        Click(main.confirmWindow.cancelButton);
        Assert.Equal(new[] { 0, 60 }, StepFrames(main));
        Assert.True(PickedPage(main).IsExitable);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void StepsAreCopiedCutPastedUndoneAndRedoneAndJointAnglesCopied()
    {
        GUIMain main = Open();
        UITimeline timeline = main.player.timeline;
        Click(main.pageWindow.pageList3.items[1]);
        // The key at 40 is picked and copied; the clipboard holds the type name, a bar, then the
        // step as XML.
        Click(timeline.items[1]);
        Keys(KeyCode.LeftControl, KeyCode.C);
        Assert.Equal("Step", ClipboardHelper.GetFormat());
        Assert.Equal("Motion2+Step|<step frame=\"40\" pose=\"45 -45\" />\n\n", ClipboardHelper.GetContent());

        // Paste places the copied step at the cursor, frame 60, with its pose of 45 and -45.
        ClickTimeline(timeline, 60);
        Keys(KeyCode.LeftControl, KeyCode.V);
        Assert.Equal(new[] { 0, 40, 60, 80 }, StepFrames(main));
        Assert.Equal(new[] { 45f, -45f }, PickedPage(main).stepList[2].pose.angleList.ToArray());
        // Undo removes the pasted key, and at frame 60, now between 40 and 80, the model shows 7.5
        // and -7.5.
        Keys(KeyCode.LeftControl, KeyCode.Z);
        Assert.Equal(new[] { 0, 40, 80 }, KeyFrames(timeline));
        Assert.Equal(new[] { 7.5f, -7.5f }, main.poseWindow.VirtualPose);
        Assert.InRange(ModelAngle(main, 0), 7.2f, 7.8f);
        // Ctrl+Shift+Z redoes the paste, bringing the key and its pose back at the cursor.
        Keys(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.Z);
        Assert.Equal(new[] { 0, 40, 60, 80 }, KeyFrames(timeline));
        Assert.Equal(new[] { 45f, -45f }, main.poseWindow.VirtualPose);

        Click(timeline.items[0]);
        // Cut removes the first key, at 0, leaving 40, 60 and 80.
        Keys(KeyCode.LeftControl, KeyCode.X);
        Assert.Equal(new[] { 40, 60, 80 }, StepFrames(main));

        // Ctrl+click picks a second key: the two paste as a block at the cursor. Ctrl+A picks
        // every key.
        Click(timeline.items[0]);
        // Ctrl is held through one frame before the click, so the click is read as a Ctrl+click;
        // it is released afterwards.
        Input.SetKey(KeyCode.LeftControl, true);
        TestScreen.Frames(1);
        Click(timeline.items[1]);
        Input.SetKey(KeyCode.LeftControl, false);
        Assert.Equal(2, timeline.PickedItems.Count);
        Keys(KeyCode.LeftControl, KeyCode.C);
        // The two picked keys, at 40 and 60, are 20 frames apart; pasted at cursor 100 they land
        // at 100 and 120, keeping that gap.
        ClickTimeline(timeline, 100);
        Keys(KeyCode.LeftControl, KeyCode.V);
        Assert.Equal(new[] { 40, 60, 80, 100, 120 }, StepFrames(main));
        // Ctrl+A then picks all five keys.
        Keys(KeyCode.LeftControl, KeyCode.A);
        Assert.Equal(5, timeline.PickedItems.Count);

        // A joint's angle pastes onto another joint, which keeps its own ID.
        UIList3 joints = main.poseWindow.jointList;
        // At frame 40 the pose is the step's 45 and -45.
        timeline.CursorFrame = 40;
        Assert.Equal(new[] { 45f, -45f }, main.poseWindow.VirtualPose);
        Click(joints.items[1]);
        // Copying the joint at index 1 stores its row: ID 2, angle -45 and two text columns, each
        // as a type name, a bar and a value.
        Keys(KeyCode.LeftControl, KeyCode.C);
        Assert.Equal("Joint", ClipboardHelper.GetFormat());
        Assert.Equal("System.Int32|2\nSystem.Single|-45\nSystem.String|?\nSystem.String|?\n\n", ClipboardHelper.GetContent());
        Click(joints.items[0]);
        // Joint 0's 45 becomes the copied -45, while the ID column still reads 1 and 2.
        Keys(KeyCode.LeftControl, KeyCode.V);
        Assert.Equal(new[] { -45f, -45f }, main.poseWindow.VirtualPose);
        Assert.Equal(new[] { 1, 2 }, joints.GetColumns<int>(0));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void TheTimelineZoomsWithinItsLimitsAndKeepsTheZoom()
    {
        GUIMain main = Open();
        UITimeline timeline = main.player.timeline;
        // The zoom starts at its floor, 0.5, so zoom out is disabled.
        Assert.Equal(0.5f, timeline.itemsRoot.localScale.x);
        Assert.False(timeline.zoomOutButton.IsEnabled);
        // Ctrl and the wheel over the timeline zoom it by half the wheel's turn.
        GameObject background = timeline.timelineBackgrounds[0].gameObject;
        UICamera.Hover(background, TimelinePoint(timeline, 10));
        Input.SetKey(KeyCode.LeftControl, true);
        TestScreen.Frames(1);
        // With Ctrl held, a wheel turn of 0.2 adds 0.1: 0.5 becomes 0.6.
        Input.SetAxis("Mouse ScrollWheel", 0.2f);
        TestScreen.Frames(1);
        Input.SetKey(KeyCode.LeftControl, false);
        Assert.Equal(0.6f, timeline.itemsRoot.localScale.x, 3);
        // The zoom-in button adds another 0.1, to 0.7, enables zoom out and saves ".7" in the
        // configuration.
        Click(timeline.zoomInButton);
        Assert.Equal(0.7f, timeline.itemsRoot.localScale.x, 3);
        Assert.True(timeline.zoomOutButton.IsEnabled);
        Assert.Equal(".7", Configuration.GetValue("TimelineZoom"));
        // Resetting the time grid keeps the zoom at 0.7 rather than returning it to 0.5.
        timeline.ResetTimeGrid(60);
        Assert.Equal(0.7f, timeline.itemsRoot.localScale.x, 3);
        // From 0.7 in steps of 0.1 the ceiling of 2 takes 13 clicks; twenty shows it holds there
        // and disables zoom in.
        for (int i = 0; i < 20; i++) Click(timeline.zoomInButton);
        Assert.Equal(2f, timeline.itemsRoot.localScale.x);
        Assert.False(timeline.zoomInButton.IsEnabled);
        // Zoomed in, the step at frame 60 is out of view: the wheel brings it in to be clicked.
        UIItemBase key = timeline.items[1];
        Assert.False(key.gameObject.activeInHierarchy);
        UICamera.Hover(background, TimelinePoint(timeline, 10));
        // Without Ctrl the wheel does not zoom; sixty frames give the view time to bring the key
        // in before it is clicked.
        Input.SetAxis("Mouse ScrollWheel", -0.2f);
        TestScreen.Frames(60);
        Click(key);
        Assert.Same(key, timeline.PickedItem);
        // Fifteen clicks take 2 back to 0.5; twenty shows the floor holds, disables zoom out and
        // re-enables zoom in.
        for (int i = 0; i < 20; i++) Click(timeline.zoomOutButton);
        Assert.Equal(0.5f, timeline.itemsRoot.localScale.x);
        Assert.False(timeline.zoomOutButton.IsEnabled);
        Assert.True(timeline.zoomInButton.IsEnabled);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void JointAnglesAreSetBySlidersTypedValuesMirrorAndSymmetry()
    {
        GUIMain main = Open();
        UIList3 joints = main.poseWindow.jointList;
        UIAngleSlider slider = main.poseWindow.angleAssignmentWindow.angleSlider;
        // A click on a motor in the 3D view picks its joint, as does the joint's label over it.
        Click(main.modelController.MainModel.ControlTables[1].gameObject, 0);
        Assert.Same(joints.items[1], joints.PickedItem);
        Click(main.weightGroupWindow.jointSelector.selectorList[0].gameObject, 0);
        Assert.Same(joints.items[0], joints.PickedItem);
        Assert.True(main.poseWindow.angleAssignmentWindow.IsOpened);
        // The numeric input evaluates the expression: 10 + 2*2.5 sets joint 0 to 15.
        slider.numericInput.text = "10 + 2*2.5";
        slider.numericInput.Submit();
        Assert.Equal(new[] { 15f, 0f }, main.poseWindow.VirtualPose);
        Assert.InRange(ModelAngle(main, 0), 14.7f, 15.3f);
        // Slider value 0.75 sets joint 0 to 75.
        slider.slider.sliderValue = 0.75f;
        Assert.Equal(new[] { 75f, 0f }, main.poseWindow.VirtualPose);

        // Each button is checked against the previous one's result, so their order matters: 75/0,
        // mirror to 75/-75, Y to -75/-75, X to -105/-75, XY to 75/-75.
        Click(main.poseWindow, "mirrorButton");
        Assert.Equal(new[] { 75f, -75f }, main.poseWindow.VirtualPose);
        Click(main.poseWindow, "symmetricalizeYButton");
        Assert.Equal(new[] { -75f, -75f }, main.poseWindow.VirtualPose);
        Click(main.poseWindow, "symmetricalizeXButton");
        Assert.Equal(new[] { -105f, -75f }, main.poseWindow.VirtualPose);
        Click(main.poseWindow, "symmetricalizeXYButton");
        Assert.Equal(new[] { 75f, -75f }, main.poseWindow.VirtualPose);
        Assert.InRange(ModelAngle(main, 0), 74.7f, 75.3f);

        // Ctrl adds the second joint (right button: the opposite way) and the addition tab opens.
        Input.SetKey(KeyCode.LeftControl, true);
        TestScreen.Frames(1);
        // With two joints picked, the single-angle window closes in favour of the addition window.
        Click(joints.items[1], 1);
        Input.SetKey(KeyCode.LeftControl, false);
        Assert.Equal(2, joints.PickedItems.Count);
        Assert.False(main.poseWindow.angleAssignmentWindow.IsOpened);
        UIAngleAdditionWindow addition = main.poseWindow.GetComponentInChildren<UIAngleAdditionWindow>();
        UINumericInput typed = addition.GetComponentInChildren<UINumericInput>();
        // Typing -50 moves the two joints opposite ways, from 75/-75 to -75/75.
        typed.text = "-50";
        typed.Submit();
        Assert.Equal(new[] { -75f, 75f }, main.poseWindow.VirtualPose);
        // Its center button takes the addition back; a press on + steps it up once until held.
        Click(addition, "setCenterButton");
        Assert.Equal(new[] { 0f, 0f }, main.poseWindow.VirtualPose);
        // One click on + leaves joint 0 above zero and the opposite-way joint 1 below it.
        Click(addition, "increaseButton");
        Assert.True(main.poseWindow.VirtualPose[0] > 0f && main.poseWindow.VirtualPose[1] < 0f);
        Click(addition, "setCenterButton");
        // Coarse mode reopens the single-angle window and fine mode closes it again, with both
        // joints still picked.
        Click(main.poseWindow, "coarsePositioningModeButton");
        Assert.True(main.poseWindow.angleAssignmentWindow.IsOpened);
        Click(main.poseWindow, "finePositioningModeButton");
        Assert.False(main.poseWindow.angleAssignmentWindow.IsOpened);

        // The wheel over the 3D view brings its camera closer (the 3D window's distance slider
        // follows), a right-drag turns it, the window's height slider raises it and its distance
        // slider brings it in; its roll and pitch sliders turn the model, and reset object puts it
        // back.
        UI3DCameraController view = main.root3D.camera3DController;
        UIOnThe3DWindow window = main.onThe3DWindow;
        Assert.True(window.gameObject.activeInHierarchy);
        Transform camera = main.root3D.camera3D.transform;
        // Hovering over nothing at the screen origin sends the wheel to the 3D view; a 0.25 turn
        // leaves the radius at 4 and the distance slider at 3/14.
        UICamera.Hover(null, Vector2.zero);
        Input.SetAxis("Mouse ScrollWheel", 0.25f);
        TestScreen.Frames(1);
        Assert.Equal(4f, view.radius);
        Assert.Equal(3f / 14f, window.cameraDistance.sliderValue, 3);
        // The right button is held while the mouse moves 300 pixels right across separate frames,
        // turning the camera so its x ends between 2 and 4 from 0.
        Input.mousePosition = new Vector3(600f, 400f, 0f);
        Input.SetMouseButton(1, true);
        TestScreen.Frames(1);
        Input.mousePosition = new Vector3(900f, 400f, 0f);
        TestScreen.Frames(1);
        Input.SetMouseButton(1, false);
        TestScreen.Frames(1);
        Assert.InRange(Mathf.Abs(camera.position.x), 2f, 4f);
        float y = camera.position.y;
        // The height slider at its top raises the camera by 10 from where the turn left it.
        window.cameraHeight.sliderValue = 1f;
        Assert.Equal(y + 10f, camera.position.y, 3);
        // The distance slider at 0 brings the radius to its minimum.
        window.cameraDistance.sliderValue = 0f;
        Assert.Equal(view.radiusMin, view.radius);
        Transform model = Field<GameObject>(main.modelController, "_mainBaseRoot").transform;
        // Pitch 0.625 and roll 0.75 give the rotation Euler(90, 0, 45), compared to one decimal
        // place; reset object returns it to identity.
        window.objectPitch.sliderValue = 0.625f;
        window.objectRoll.sliderValue = 0.75f;
        Assert.Equal(0f, Quaternion.Angle(Quaternion.Euler(90f, 0f, 45f), model.localRotation), 1);
        Click(window.resetObject);
        Assert.Equal(0f, Quaternion.Angle(Quaternion.identity, model.localRotation), 1);
        TestScreen.NoExceptions();
    }

    static float[] Weights(UIItemBase group)
    {
        // A group's weights are the WeightGroup held in column 1 of its row.
        return group.GetData<Motion2.WeightGroup>(1).ToArray();
    }

    [Fact]
    public void WeightGroupsAreMadeEditedPickedAndDeleted()
    {
        GUIMain main = Open();
        UIWeightGroupWindow groups = main.weightGroupWindow;
        UIList3 joints = main.poseWindow.jointList;
        // Joint 0 is picked with the left button and joint 1 added with Ctrl and the right button,
        // making it the opposite-way pick.
        Click(joints.items[0]);
        Input.SetKey(KeyCode.LeftControl, true);
        TestScreen.Frames(1);
        Click(joints.items[1], 1);
        Input.SetKey(KeyCode.LeftControl, false);

        // A new group starts from the picked joints (the right-picked one weighs -1) and is named.
        Click(main.poseWindow, "newGroupButton");
        Answer(main, "legs");
        Assert.True(groups.IsOpened);
        // The new group's weights come from the picks: 1 for joint 0 and -1 for the right-picked
        // joint 1.
        Assert.Equal(new[] { 1f, -1f }, groups.jointList.GetColumns<float>(1));
        // The weight slider sets the picked joints' weight, the right-picked one's negated.
        Click(groups.jointList.items[0]);
        // Slider value 0.75 gives a weight of 5, so joint 1's label shows -5 and OK stores 5 and
        // -5.
        groups.weightControlWindow.slider.sliderValue = 0.75f;
        Assert.Equal("-5", groups.jointWeightViewer.weightLabelList[1].text);
        Click(groups.okButton);
        // OK adds the group after None, All and arms and leaves it picked.
        Assert.Equal(new[] { "None", "All", "arms", "legs" }, groups.groupList.GetColumns<string>(0));
        Assert.Equal(new[] { 5f, -5f }, Weights(groups.groupList.items[3]));
        Assert.Same(groups.groupList.items[3], groups.groupList.PickedItem);

        // A click on "arms" in the group list picks it: both joints move together by their
        // weights.
        Click(groups.groupList.items[2]);
        Assert.Equal(2, joints.PickedItems.Count);
        UIAngleAdditionWindow addition = main.poseWindow.GetComponentInChildren<UIAngleAdditionWindow>();
        // Moving the addition slider by 20 / SliderLength adds 20: under arms' weights joint 0
        // moves 20 and joint 1 moves 10.
        addition.slider.sliderValue += 20f / addition.SliderLength;
        Assert.Equal(new[] { 20f, 10f }, main.poseWindow.VirtualPose);
        // With four groups there is no index 9; the last log line shows the shortcut instead.
        Keys(KeyCode.LeftAlt, KeyCode.Alpha9);
        Assert.Equal("  Alt + 9", LastLog(main));

        // Opened again, the editor shows its weight field: a typed weight sets the picked joint's.
        Click(main.poseWindow, "editGroupButton");
        // Joint 1 is picked with the right button, so the typed -2 is stored negated: arms'
        // weights become 1 and 2.
        Click(groups.jointList.items[1], 1);
        UINumericInput weight = groups.weightControlWindow.GetComponentInChildren<UINumericInput>();
        Assert.True(weight.gameObject.activeInHierarchy);
        weight.text = "-2";
        weight.Submit();
        // The group is renamed to hands before OK saves both edits at once.
        Click(groups, "editGroupNameButton");
        Answer(main, "hands");
        Click(groups.okButton);
        Assert.Equal("hands", groups.groupList.items[2].GetData<string>(0));
        Assert.Equal(new[] { 1f, 2f }, Weights(groups.groupList.items[2]));

        // Deleting hands after confirmation leaves None, All and legs.
        Click(main.poseWindow, "deleteGroupButton");
        Click(main.confirmWindow.okButton);
        Assert.Equal(new[] { "None", "All", "legs" }, groups.groupList.GetColumns<string>(0));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void APagesComplianceAndAccelerationAreSetInItsParameterWindow()
    {
        GUIMain main = Open();
        // The parameter window opens on wave, the second page, with compliances 5 and 6 and
        // acceleration 32.
        Click(main.pageWindow.pageList3.items[1]);
        Click(main.pageWindow, "openParameterSettingsButton");
        UIControlParamWindow parameters = main.controlParamWindow;
        Assert.Equal(new[] { 5, 6 }, parameters.complianceList.GetColumns<int>(1));
        UIValueController softness = Field<UIValueController>(parameters, "_softnessController");
        UIValueController acceleration = Field<UIValueController>(parameters, "_accelerationLevelController");
        Assert.Equal(32f, acceleration.CtrlValue.Value);

        Click(parameters.complianceList.items[1]);
        // Two increases on the second compliance take it from 6 to 8.
        Click(softness.increaseButton);
        Click(softness.increaseButton);
        acceleration.numericInput.text = "20";
        acceleration.numericInput.Submit();
        // After the edits and before OK, IgnoredPageEvent is set; OK saves compliances 5 and 8 and
        // acceleration 20 to the page and clears it.
        Assert.True(main.IgnoredPageEvent);
        Click(parameters.okButton);
        Motion2.PageParam saved = PickedPage(main).parameter;
        Assert.Equal(new[] { 5, 8 }, saved.compliances.ToArray());
        Assert.Equal(20, saved.accelerationLevel);
        Assert.False(main.IgnoredPageEvent);
        TestScreen.NoExceptions();
    }
}
