/*
 * Drives the skeleton editor screen end to end, as a user would, through clicks, typed text and
 * mouse drags. The scenarios cover tabs, saving and reopening files, joint IDs and mirrors, joint
 * links, skinning, pose tests, skins, the camera and gait points. Each scenario writes a design
 * file from the Design template into Application.dataPath and opens it through the in-app file
 * window. The screen then loads a model behind a progress window. The helpers wait on the editor's
 * IsReady flag and that window before anything is checked, because actions taken during a load
 * would act on the previous model. Each test ends with TestScreen.NoExceptions so that an
 * exception logged along the way fails it.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;
using static TestScreen;

public class SkeletonEditorTests
{
    // A design of two servos, each turning a frame on its horn, on a base frame.
    static string Design(int id1, int id2)
    {
        // Each servo's ID comes from the default value of its item, so Design(3, 5) yields joints
        // with IDs 3 and 5. The frames with guids 2 and 4 share positions with the servos at guids
        // 1 and 3, which makes them the servos' horns; only the F3 at guid 0 stays free.
        return "<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<Robot><General name=\"Arm\" author=\"\" desc=\"\" /><Objects>\n"
            + "<object type=\"part\" category=\"Frame\" key=\"F3\" guid=\"0\" position=\"0,0,0\" rotation=\"0,0,0,1\" />\n"
            + "<object type=\"part\" category=\"Actuator\" key=\"AX-12A\" guid=\"1\" position=\"0,1,0\" rotation=\"0,0,0,1\"><item address=\"3\" default=\"" + id1 + "\" /></object>\n"
            + "<object type=\"part\" category=\"Frame\" key=\"F2\" guid=\"2\" position=\"0,1,0\" rotation=\"0,0,0,1\" />\n"
            + "<object type=\"part\" category=\"Actuator\" key=\"AX-12A\" guid=\"3\" position=\"0,4,0\" rotation=\"0,0,0,1\"><item address=\"3\" default=\"" + id2 + "\" /></object>\n"
            + "<object type=\"part\" category=\"Frame\" key=\"F2\" guid=\"4\" position=\"0,4,0\" rotation=\"0,0,0,1\" />\n"
            + "</Objects></Robot>\n";
    }

    /// <summary>
    /// Reaches the editor from the main screen's home window and accepts the confirm dialog. It
    /// finds the editor by type, because the scene switch creates it.
    /// </summary>
    static SkeletonEditorGUI OpenSkeletonEditor()
    {
        GUIMain main = TestScreen.Start();
        TestScreen.Click(main.homeWindow, "openSkeletonEditorButton");
        Click(main.confirmWindow.okButton);
        // The editor object exists only after the switch, so it is looked up after the wait rather
        // than held from before the click.
        TestScreen.Until(() => Object.FindObjectOfType<SkeletonEditorGUI>() != null);
        SkeletonEditorGUI editor = Object.FindObjectOfType<SkeletonEditorGUI>();
        // A few frames let the new screen finish its start-up before tests press its buttons.
        TestScreen.Frames(5);
        return editor;
    }

    /// <summary>A click on the screen's tab.</summary>
    static void Tab(SkeletonEditorGUI editor, SkeletonEditorGUI.MainTab tab)
    {
        // The MainTab value is cast to its index in tabList, so the enum's order must match the
        // tab group's order.
        Click(editor.mainTabGroup.tabList[(int)tab]);
    }

    /// <summary>Picks the file in the in-app file window, as a user does, and presses OK.</summary>
    static void ChooseFile(SkeletonEditorGUI editor, string fileName)
    {
        TestScreen.Frames(2);
        UIList3 files = editor.fileWindow.fileList;
        // First throws if no listed file has that name, so a missing file fails here rather than
        // later at OK.
        Click(files.items.First(item => item.GetData<string>((int)UIFileWindow.FileItem.Name) == fileName));
        Click(editor.fileWindow.okButton);
    }

    /// <summary>Types the name in the in-app file window's save box and presses OK.</summary>
    static void SaveAs(SkeletonEditorGUI editor, string name)
    {
        TestScreen.Frames(2);
        // Sets the save name directly instead of typing it, then confirms; the window adds the
        // .skn extension, as the later file paths show.
        editor.fileWindow.CurrentSaveName = name;
        Click(editor.fileWindow.okButton);
    }

    static void WaitForModel(SkeletonEditorGUI editor)
    {
        // Both conditions are needed: IsReady alone can already be true from the previous model
        // while a new load is still showing progress.
        TestScreen.Until(() => editor.IsReady && !editor.progressWindow.IsOpened);
    }

    /// <summary>Opens a skeleton file with the Open button and waits for it to load.</summary>
    static void OpenSkeleton(SkeletonEditorGUI editor, string fileName)
    {
        // Waiting first for the progress window to open keeps WaitForModel from passing at once on
        // the model that was loaded before.
        TestScreen.Click(editor, "openSKNButton");
        ChooseFile(editor, fileName);
        TestScreen.Until(() => editor.progressWindow.IsOpened);
        WaitForModel(editor);
    }

    static SkeletonEditorGUI OpenDesign(int id1 = 1, int id2 = 2)
    {
        SkeletonEditorGUI editor = OpenSkeletonEditor();
        // The file window lists Application.dataPath, so the design must be written there before
        // the Open button is pressed.
        File.WriteAllText(Path.Combine(Application.dataPath, "arm.dgn"), Design(id1, id2));
        TestScreen.Click(editor, "openDGNButton");
        ChooseFile(editor, "arm.dgn");
        WaitForModel(editor);
        return editor;
    }

    static string[] Lines(string file)
    {
        // Sorting the lines makes a comparison of two saved files ignore the order in which
        // elements were written.
        return File.ReadAllLines(file).OrderBy(line => line).ToArray();
    }

    [Fact]
    public void SwitchesToTheSkeletonEditorItsTabsAndBack()
    {
        // With no model loaded, pressing PoseTest must leave the screen on Home.
        SkeletonEditorGUI editor = OpenSkeletonEditor();
        // Nothing loaded: the tabs stay on Home.
        Tab(editor, SkeletonEditorGUI.MainTab.PoseTest);
        Assert.True(editor.homeWindow.IsOpened);
        Assert.Equal("Home Menu", editor.subTitle.text);

        File.WriteAllText(Path.Combine(Application.dataPath, "arm.dgn"), Design(1, 2));
        TestScreen.Click(editor, "openDGNButton");
        ChooseFile(editor, "arm.dgn");
        WaitForModel(editor);
        // A design load opens the ID settings window, which is the Home tab's content once a model
        // exists.
        Assert.True(editor.idSettingsWindow.IsOpened);
        Tab(editor, SkeletonEditorGUI.MainTab.JointLink);
        Assert.Equal("Joint Link", editor.subTitle.text);
        Tab(editor, SkeletonEditorGUI.MainTab.Skinning);
        Assert.Equal("Skinning", editor.subTitle.text);
        Tab(editor, SkeletonEditorGUI.MainTab.PoseTest);
        Assert.True(editor.supportPointWindow.IsOpened);
        Assert.False(editor.skinningWindow.IsOpened);
        Tab(editor, SkeletonEditorGUI.MainTab.Home);
        Assert.Equal("Home Menu", editor.subTitle.text);

        // This check comes before the switch back, because the motion editor logs errors of its
        // own that this test expects.
        TestScreen.NoExceptions();

        TestScreen.Click(editor, "openMotionEditorButton");
        Click(editor.confirmWindow.okButton);
        // The switch is complete only when the main GUI exists again and no skeleton editor
        // remains.
        TestScreen.Until(() => GUIMain.Main != null && Object.FindObjectOfType<SkeletonEditorGUI>() == null);
        TestScreen.Frames(5);
        Assert.True(GUIMain.Main.homeWindow.IsOpened);
        // The motion editor wakes again and opens its command line's file: here the test runner's
        // own argument, which is no file.
        Assert.All(Debug.errors, e => Assert.Contains(System.Environment.GetCommandLineArgs()[1], e));
    }

    [Fact]
    public void ASkeletonSavedFromADesignOpensAgainTheSame()
    {
        // The servos keep the IDs the design gives them.
        SkeletonEditorGUI editor = OpenDesign(3, 5);
        // The joint IDs follow the servo order of the design: 3 and then 5.
        Assert.Equal(new[] { 3, 5 }, editor.robot.joints.Select(j => j.ID));
        // A servo from a design starts at assembly position 512.
        Assert.Equal(512, editor.robot.joints[0].AssemblyPosition);
        // This sets only the first joint's mirror, directly, so after the reload the second joint
        // still reads -1 (no mirror), unlike the change window, which sets both joints.
        editor.robot.joints[0].MirrorID = 5;

        // A design has no skeleton file yet: Save asks for a name.
        TestScreen.Click(editor, "saveButton");
        SaveAs(editor, "arm");
        string skn = Path.Combine(Application.dataPath, "arm.skn");
        string[] saved = Lines(skn);
        Assert.Equal("Succeed to save file.", LastLog(editor));

        OpenSkeleton(editor, "arm.skn");
        Assert.Equal(new[] { 3, 5 }, editor.robot.joints.Select(j => j.ID));
        Assert.Equal(new[] { 5, -1 }, editor.robot.joints.Select(j => j.MirrorID));
        Assert.Equal(new[] { 512, 512 }, editor.robot.joints.Select(j => j.AssemblyPosition));
        // The three skins are the design's three frames: the base frame and the two horn frames.
        Assert.Equal(3, editor.robot.GetComponentsInChildren<SkeletonSkin>().Length);
        Assert.Equal("arm.skn", editor.homeWindow.GetFileName());

        // A skeleton or design file that does not read leaves the open skeleton as it was.
        File.WriteAllText(Path.Combine(Application.dataPath, "bad.skn"), "<DesignRoot name=");
        File.WriteAllText(Path.Combine(Application.dataPath, "bad.dgn"), "<Robot>");
        foreach (string button in new[] { "openSKNButton", "openDGNButton" })
        {
            TestScreen.Click(editor, button);
            ChooseFile(editor, button == "openSKNButton" ? "bad.skn" : "bad.dgn");
            // A failed load still opens and closes the progress window, so the test waits for it
            // to close before reading the log.
            TestScreen.Until(() => !editor.progressWindow.IsOpened);
            Assert.Equal("Failed to load file.", LastLog(editor));
            Assert.Equal("arm.skn", editor.homeWindow.GetFileName());
            Assert.Equal(new[] { 3, 5 }, editor.robot.joints.Select(j => j.ID));
        }

        // Now Save writes the open skeleton in place, and Save As under a new name, as it was
        // (the skins in another order).
        File.Delete(skn);
        TestScreen.Click(editor, "saveButton");
        Assert.Equal(saved, Lines(skn));
        TestScreen.Click(editor, "saveAsButton");
        SaveAs(editor, "arm2");
        Assert.Equal(saved, Lines(Path.Combine(Application.dataPath, "arm2.skn")));

        // A design's controller part names the skeleton's controller.
        string controller = "<object type=\"part\" category=\"Controller\" key=\"OpenCM9.04\" guid=\"5\" position=\"0,0,0\" rotation=\"0,0,0,1\" />\n";
        // Inserts the controller part as the first object in the Objects list, then checks that
        // the saved skeleton takes its key as the controller attribute.
        File.WriteAllText(Path.Combine(Application.dataPath, "mini.dgn"), Design(1, 2).Replace("<Objects>\n", "<Objects>\n" + controller));
        TestScreen.Click(editor, "openDGNButton");
        ChooseFile(editor, "mini.dgn");
        WaitForModel(editor);
        TestScreen.Click(editor, "saveAsButton");
        SaveAs(editor, "mini");
        Assert.Contains("controller=\"OpenCM9.04\"", File.ReadAllText(Path.Combine(Application.dataPath, "mini.skn")));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void PlacesKeepTheirDecimalsWhereTheDecimalMarkIsAComma()
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        // German formatting uses a comma as its decimal mark, so any number the editor writes or
        // parses through the current culture would lose or misread 4.5. The finally block restores
        // the culture for the tests that follow.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try {
            // The top servo and its frame sit at 4.5, the frame turned by a fraction.
            SkeletonEditorGUI editor = OpenSkeletonEditor();
            // Only the frame at guid 4 ends in " />" after its rotation, so this replace moves
            // that frame to 4.5 and turns it by the unit quaternion (0, 0.6, 0, 0.8).
            string design = Design(1, 2).Replace("\"0,4,0\" rotation=\"0,0,0,1\" />", "\"0,4.5,0\" rotation=\"0,0.6,0,0.8\" />");
            // The servo at guid 3 still reads "0,4,0" because its element has a child, and this
            // second replace moves it to 4.5 as well.
            File.WriteAllText(Path.Combine(Application.dataPath, "arm.dgn"), design.Replace("\"0,4,0\"", "\"0,4.5,0\""));
            TestScreen.Click(editor, "openDGNButton");
            ChooseFile(editor, "arm.dgn");
            WaitForModel(editor);
            TestScreen.Click(editor, "saveButton");
            SaveAs(editor, "arm");
            OpenSkeleton(editor, "arm.skn");
            // The third argument compares to three decimal places, which allows for float rounding
            // after the save and reload.
            Assert.Equal(4.5f, editor.robot.joints[1].transform.position.y, 3);
            // After the round trip, the frame is found by guid and its quaternion's y must still
            // be 0.6.
            Assert.Equal(0.6f, editor.robot.GetComponentsInChildren<BaseComponent>().First(part => part.guid == 4).transform.rotation.y, 3);
        } finally {
            CultureInfo.CurrentCulture = culture;
        }
        TestScreen.NoExceptions();
    }

    [Fact]
    public void JointIDsChangeWithinRangeSwapAndMirrorBothWays()
    {
        SkeletonEditorGUI editor = OpenDesign();
        IDSettingsWindow ids = editor.idSettingsWindow;
        IDChangeWindow change = ids.idChangeWindow;
        SkeletonJoint first = editor.robot.joints[0];
        // A joint's label over the 3D view picks its row, and back.
        UI3DButton[] labels = ids.billboardWindow.GetComponentsInChildren<UI3DButton>();
        // The labels show the joint IDs, in the same order as the list rows.
        Assert.Equal(new[] { "1", "2" }, labels.Select(l => l.button.label.text));
        // Clicking label index 1 picks list row 1, and picking row 0 marks label 0 as Selected1,
        // so the selection runs both ways.
        Click(labels[1].button.gameObject, 0);
        Assert.Equal(1, ids.idList.PickedItem.ItemIndex);
        Click(ids.idList.items[0]);
        Assert.Equal(SelectedState.Selected1, labels[0].button.SelectedState);

        // ID 1 becomes 2: the joint that had 2 takes 1.
        TestScreen.Click(ids, "editIDButton");
        // Asking for ID 2, which the other joint already holds, swaps the two IDs instead of
        // creating a duplicate.
        change.idInput.text = "2";
        Click(change.okButton);
        Assert.Equal(2, first.ID);
        Assert.Equal(new[] { 1, 2 }, editor.robot.joints.Select(j => j.ID));
        // The list is rebuilt in ID order, and the picked row follows the edited joint to its new
        // ID, 2.
        Assert.Equal(new[] { "1", "2" }, editor.idSettingsWindow.idList.items.Select(i => i.GetData<int>(0).ToString()));
        Assert.Equal("2", ids.idList.PickedItem.GetData<int>(0).ToString());

        TestScreen.Click(ids, "editIDButton");
        // ID 26 is rejected with a log message, and the joint keeps ID 2.
        change.idInput.text = "26";
        Click(change.okButton);
        Assert.Equal("Invalid ID!", LastLog(editor));
        Assert.Equal(2, first.ID);

        // Joint 2 mirrors joint 1, and joint 1 joint 2.
        TestScreen.Click(ids, "editIDButton");
        // Tab 1 of the change window edits the mirror instead of the ID.
        Click(change.tab.tabList[1]);
        change.mirrorInput.text = "1";
        Click(change.okButton);
        // Setting joint ID 2's mirror to 1 also sets joint ID 1's mirror to 2.
        Assert.Equal(new[] { 2, 1 }, editor.robot.joints.Select(j => j.MirrorID));
        Assert.Equal("Mirror ID has been changed.", LastLog(editor));

        TestScreen.Click(ids, "editIDButton");
        // The view shows the picked joint's current mirror.
        Assert.Equal("1", change.mirrorView.text);
        Click(change.tab.tabList[1]);
        // The picked joint itself has ID 2, so naming 2 as its mirror is rejected.
        change.mirrorInput.text = "2";
        Click(change.okButton);
        Assert.Equal("Invalid Mirror ID!", LastLog(editor));

        // With no row picked, the edit button only logs a message and does not open the change
        // window.
        ids.idList.ResetPickedItems();
        TestScreen.Click(ids, "editIDButton");
        Assert.Equal("Please try again after selecting the joint.", LastLog(editor));
        Assert.False(change.IsOpened);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void JointsLinkToAnotherJointsHornOrBody()
    {
        SkeletonEditorGUI editor = OpenDesign();
        Tab(editor, SkeletonEditorGUI.MainTab.JointLink);
        SkeletonJoint joint1 = editor.robot.joints[0], joint2 = editor.robot.joints[1];
        UI3DButton[] billboards = editor.jointLinkWindow.billboardWindow.GetComponentsInChildren<UIJointBilboard>();
        // There are three billboards for two joints; per the comment below, indexes 1 and 2 are
        // the labels of joints 1 and 2.
        Assert.Equal(3, billboards.Length);

        // Joint 2 hangs from joint 1 (dragged from joint 1's label onto joint 2's): on its horn.
        TestScreen.Frames(1);
        // The drag follows the UI event order: hover the source, press, hover the target at its
        // screen point, then release. Input's button state is set alongside each UICamera press.
        UICamera.Hover(billboards[1].gameObject, Vector2.zero);
        Input.SetMouseButton(0, true);
        UICamera.Press(true);
        UICamera.Hover(billboards[2].gameObject, editor.root3D.cameraUI.WorldToScreenPoint(billboards[2].transform.position));
        Input.SetMouseButton(0, false);
        UICamera.Press(false);
        Assert.Same(joint1, joint2.ParentNode);
        Assert.Equal(AttachType.Horn, joint2.ParentType);
        // The tree shows joint 2 under joint 1, under the root.
        NTree<DataListItem> node1 = editor.jointLinkWindow.linkTree.RootNode.GetChild(0);
        // Both the root's first child and its grandchild hold their joint in the NODE column.
        Assert.Same(joint1, node1.Data.attributes[(int)UI_JointLinkTreeView.Column.NODE]);
        Assert.Same(joint2, node1.GetChild(0).Data.attributes[(int)UI_JointLinkTreeView.Column.NODE]);

        // A click on joint 1's label frees its body: what hangs from it moves to its body.
        Click(billboards[1].button);
        // The click on joint 1's label clears FixedBody, and this moves joint 2's attachment from
        // the horn to the body.
        Assert.False(joint1.FixedBody);
        Assert.Equal(AttachType.Body, joint2.ParentType);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void PartsAttachToAJointsBodyOrTheRobot()
    {
        SkeletonEditorGUI editor = OpenDesign();
        Tab(editor, SkeletonEditorGUI.MainTab.Skinning);
        PartListWindow parts = editor.skinningWindow.partListWindow;
        JointListWindow jointList = editor.skinningWindow.jointListWindow;
        // Only the base frame is free to link (the other frames are horns).
        Assert.Equal(new[] { "F3" }, parts.totalPartList.items.Select(i => i.GetData<string>(1)));
        SkeletonSkin baseFrame = parts.totalPartList.items[0].GetData<SkeletonSkin>(2);

        Click(parts.totalPartList.items[0]);
        Assert.True(jointList.IsOpened);
        // Joint list row 1 corresponds to robot.joints[0], as the assertion below checks.
        Click(jointList.jointList.items[1]);
        Assert.True(jointList.jointTypeWindow.IsOpened);
        // Radio button 0 selects the body, which shows up below as AttachType.Body.
        Click(jointList.jointTypeWindow.radioButtons[0]);
        Click(jointList.confirmButton);
        Assert.Same(editor.robot.joints[0], baseFrame.Parent);
        Assert.Equal(AttachType.Body, baseFrame.ParentType);
        // The skin is reparented two levels under the joint's body transform, so its parent's
        // parent is the body.
        Assert.Same(editor.robot.joints[0].body.transform, baseFrame.transform.parent.parent);

        // The filter lists the picked joint's parts.
        TestScreen.Click(parts, "filterButton");
        Assert.True(parts.remainedPartWindow.IsOpened);
        Assert.Equal(new[] { "F3" }, parts.remainedPartList.items.Select(i => i.GetData<string>(1)));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void PoseTestSetsSavesLoadsResetsAndSweepsJoints()
    {
        SkeletonEditorGUI editor = OpenDesign();
        Tab(editor, SkeletonEditorGUI.MainTab.PoseTest);
        SupportPointWindow pose = editor.supportPointWindow;
        SkeletonJoint joint = editor.robot.joints[0];
        // With one joint picked on entry, the tab shows the value window.
        Assert.True(pose.valueWindow.IsOpened);

        // Submitting the value sets the joint's goal, its horn's goal and list column 1 all at
        // once.
        pose.valueWindow.controller._numericInput.onSubmit("600");
        Assert.Equal(600, joint.GoalPosition);
        Assert.Equal(600, joint.horn.GoalValue);
        Assert.Equal("600", pose.jointList.items[0].GetData<int>(1).ToString());
        Click(pose.savePoseButton);
        // Reset returns the joint to 512, and Load brings back the 600 that was saved just before.
        Click(pose.resetButton);
        Assert.Equal(512, joint.GoalPosition);
        Click(pose.loadPoseButton);
        Assert.Equal(600, joint.GoalPosition);

        // The sweep moves each joint and ends with the toggle off, back at the saved pose.
        TestScreen.Click(pose, "testToggleButton");
        TestScreen.Frames(10);
        // After ten frames the sweep has moved the joint below 512, away from both its saved value
        // and its assembly value.
        Assert.True(joint.GoalPosition < 512);
        TestScreen.Until(() => !pose.testToggleButton.IsChecked);
        Assert.Equal(600, joint.GoalPosition);

        // A box dragged around the joints' labels picks both rows (one row alone shows the value
        // window).
        Input.mousePosition = Vector3.zero;
        Input.SetMouseButton(0, true);
        TestScreen.Frames(1);
        Input.mousePosition = new Vector3(Screen.width, Screen.height, 0f);
        TestScreen.Frames(1);
        Input.SetMouseButton(0, false);
        TestScreen.Frames(1);
        Assert.Equal(2, pose.jointList.PickedItems.Count);
        Assert.False(pose.valueWindow.IsOpened);

        // The gait map cycles through its kinds.
        Assert.Equal("Biped Robot", pose.gaitTypeButton.label.text);
        Click(pose.gaitTypeButton);
        Assert.Equal("Quadruped Robot", pose.gaitTypeButton.label.text);

        // Leaving the tab puts the robot back into its assembly pose.
        Tab(editor, SkeletonEditorGUI.MainTab.Home);
        // The pose tab's goal of 600 does not survive leaving the tab: the joint returns to 512.
        Assert.Equal(512, joint.GoalPosition);

        // The saved pose is kept in the skeleton file.
        TestScreen.Click(editor, "saveAsButton");
        SaveAs(editor, "posed");
        OpenSkeleton(editor, "posed.skn");
        Tab(editor, SkeletonEditorGUI.MainTab.PoseTest);
        // After the reload, Load still restores 600, so the saved pose was written to posed.skn.
        Click(pose.loadPoseButton);
        Assert.Equal(600, editor.robot.joints[0].GoalPosition);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void SkinsHideAndShowAndTheCameraResets()
    {
        SkeletonEditorGUI editor = OpenDesign();
        SkeletonSkin[] skins = editor.robot.GetComponentsInChildren<SkeletonSkin>();
        // Single requires exactly one non-horn skin, which in this design is the base frame at
        // guid 0.
        SkeletonSkin baseFrame = skins.Single(s => !s.isHorn);
        // Skins show after a load; the skin toggle hides them (horns aside) and shows them again.
        Assert.True(baseFrame.renderer.enabled);
        TestScreen.Click(editor.skinToggleButton);
        Assert.False(editor.skinToggleButton.IsChecked);
        Assert.False(baseFrame.renderer.enabled);
        Assert.All(skins.Where(s => s.isHorn), s => Assert.True(s.renderer.enabled));
        TestScreen.Click(editor.skinToggleButton);
        Assert.True(baseFrame.renderer.enabled);

        // The 3D view's buttons zoom and lift the camera; reset puts it back.
        UI3DCameraController view = editor.root3D.camera3DController;
        // The slider value, the camera height and the camera position are recorded first so that
        // reset can be compared against them.
        float height = view.heightSlider.sliderValue, cameraHeight = view.height;
        Vector3 position = editor.root3D.camera3D.transform.position;
        TestScreen.Click(view, "zoomInButton");
        TestScreen.Click(view, "cameraUpButton");
        // The camera radius starts at the robot's CameraRadius, so one zoom in brings it below
        // that value.
        Assert.True(view.radius < editor.robot.CameraRadius);
        Assert.True(view.heightSlider.sliderValue > height);
        Assert.True(view.height > cameraHeight);
        TestScreen.Click(view, "zoomOutButton");
        // Two zooms out and two moves down after one of each leave the camera one step farther and
        // one step lower than at the start.
        TestScreen.Click(view, "zoomOutButton");
        TestScreen.Click(view, "cameraDownButton");
        TestScreen.Click(view, "cameraDownButton");
        Assert.True(view.radius > editor.robot.CameraRadius);
        Assert.True(view.heightSlider.sliderValue < height);
        TestScreen.Click(view, "reset3DCameraButton");
        Assert.Equal(editor.robot.CameraRadius, view.radius);
        Assert.Equal(height, view.heightSlider.sliderValue);
        // Reset must restore the exact position as well as the radius and the slider.
        Assert.Equal(position, editor.root3D.camera3D.transform.position);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void GaitPointsComeFromTheSkeletonAndAMarkDoubleClickedGoes()
    {
        SkeletonEditorGUI editor = OpenDesign();
        TestScreen.Click(editor, "saveAsButton");
        SaveAs(editor, "arm");
        string skn = Path.Combine(Application.dataPath, "arm.skn");
        // The base frame and joint 1's horn frame are the robot's two feet.
        File.WriteAllText(skn, File.ReadAllText(skn).Replace("<gait />", "<gait><point guid=\"0\" /><point guid=\"2\" /></gait>"));
        OpenSkeleton(editor, "arm.skn");
        Tab(editor, SkeletonEditorGUI.MainTab.PoseTest);
        SupportPointWindow pose = editor.supportPointWindow;
        Assert.Equal("Biped Robot", pose.gaitTypeButton.label.text);
        // The grid's marks are its buttons other than OK and Cancel.
        UICommonButton[] marks = pose.gridWindow.GetComponentsInChildren<UICommonButton>()
            .Where(b => b != pose.gridWindow.okButton && b != pose.gridWindow.cancelButton).ToArray();
        // The marks are labelled by their index in the gait (0 and 1), while the gait itself holds
        // guids 0 and 2.
        Assert.Equal(new[] { "0", "1" }, marks.Select(m => m.label.text));
        Assert.Equal(new[] { 0, 2 }, editor.robot.GetGait().Select(s => s.GetComponent<BaseComponent>().guid));
        // The motion emulator gets one transform for each gait point.
        Assert.Equal(2, editor.robot.GetComponent<MotionEmulator2>().transforms.Length);

        // The position is stored before the double click, because that click removes the mark; the
        // drop later aims at this same spot.
        Vector3 firstPoint = marks[0].transform.position;
        // Two clicks in a row count as a double click and remove point 0, which leaves only guid
        // 2.
        Click(marks[0]);
        Click(marks[0]);
        Assert.Equal(new[] { 2 }, editor.robot.GetGait().Select(s => s.GetComponent<BaseComponent>().guid));
        TestScreen.Click(editor, "saveButton");
        // Stripping carriage returns makes the check independent of the platform's line endings;
        // the indentation is the one the save writes.
        Assert.Contains("<gait>\n    <point guid=\"2\" />\n  </gait>", File.ReadAllText(skn).Replace("\r", ""));

        // The base frame, grabbed in the 3D view and dropped on the map's first point, marks it
        // again; the pointer resting on its mark shows the frame's name.
        SkeletonSkin baseFrame = editor.robot.GetComponentsInChildren<SkeletonSkin>().Single(s => s.GetComponent<BaseComponent>().guid == 0);
        // The frame is picked through the 3D camera, but the map's point lies in the UI camera's
        // space, so each screen position uses its own camera.
        Input.mousePosition = editor.root3D.camera3D.WorldToScreenPoint(baseFrame.transform.position);
        Input.SetMouseButton(0, true);
        TestScreen.Frames(1);
        Input.mousePosition = editor.root3D.cameraUI.WorldToScreenPoint(firstPoint);
        TestScreen.Frames(1);
        Input.SetMouseButton(0, false);
        TestScreen.Frames(1);
        // Dropping the frame on the first point puts guid 0 back in front of guid 2.
        Assert.Equal(new[] { 0, 2 }, editor.robot.GetGait().Select(s => s.GetComponent<BaseComponent>().guid));
        UICommonButton mark = pose.gridWindow.GetComponentsInChildren<UICommonButton>().Single(b => b.label.text == "0");
        UILabel tooltip = Object.FindObjectOfType<UITooltip>().text;
        UICamera.Hover(mark.gameObject, Vector2.zero);
        // The tooltip shows the frame's key, F3, for the mark under the pointer.
        TestScreen.Until(() => tooltip.text == "F3", 2f);
        TestScreen.NoExceptions();
    }
}
