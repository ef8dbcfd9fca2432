/*
 * Drives the main screen as a user would to open, convert, save, close and create motion projects,
 * and to load and save offsets, then checks the lists and models that result. Each test writes its
 * input files into the data folder, sends key shortcuts and clicks, and waits on frames until a
 * condition holds. The helpers keep one order of steps: send the shortcut, confirm closing any
 * loaded project, pick the file in the file window, then wait for loading to end. The legacy
 * writers build .mtn text and memory images byte by byte, each with its own checksum. Every test
 * ends by asserting that no exception was logged.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;
using static TestScreen;

/// <summary>Project files through the main screen's file handlers, on the desktop branch that
/// uses the in-app file window.</summary>
public class ProjectFileTests
{
    /// <summary>Picks the file in the file window's list (it opens in the data folder, where the
    /// tests write their files), as a user does, and presses OK.</summary>
    static void ChooseFile(GUIMain main, string fileName)
    {
        // Two frames let the window that the previous click or shortcut asked for open before its
        // state is checked.
        TestScreen.Frames(2);
        Assert.True(main.fileWindow.IsOpened);
        // The row is matched on the Name column of the file list. First throws if no row has that
        // name, so a file missing from the listed folder fails the test here.
        Click(main.fileWindow.fileList.items.First(row => row.GetData<string>((int)UIFileWindow.FileItem.Name) == fileName));
        Click(main.fileWindow.okButton);
    }

    /// <summary>
    /// Tests write to the folder the file window opens in, so ChooseFile can find a file by its
    /// bare name.
    /// </summary>
    static string DataFile(string name)
    {
        return Path.Combine(Application.dataPath, name);
    }

    /// <summary>Opens the file with Open, as a user does (agreeing to close the open project),
    /// and waits for it to load.</summary>
    static void Open(GUIMain main, string fileName)
    {
        Keys(KeyCode.LeftControl, KeyCode.O);
        // A confirm window asking to close the project appears only when a model is loaded. On a
        // fresh screen there is none to click.
        if (main.modelController.IsReady) Click(main.confirmWindow.okButton);
        ChooseFile(main, fileName);
        // Waiting for the home window's name alone is not enough, because the progress window may
        // still be filling the lists. The extra frames let the other windows refresh.
        TestScreen.Until(() => main.homeWindow.GetFileName() == fileName && !main.progressWindow.IsOpened);
        TestScreen.Frames(5);
    }

    /// <summary>An edit: the first page renamed through the page list.</summary>
    static void RenameFirstPage(GUIMain main, string name)
    {
        TestScreen.Click(main.pageWindow, "pageListWindowButton");
        // Page actions work on the picked row, so row 0 is selected before Rename is pressed.
        Click(main.pageWindow.pageList3.items[0]);
        TestScreen.Click(main.pageWindow, "renamePage3Button");
        main.promptWindow.textEditor.SetText(name, 18);
        Click(main.promptWindow.okButton);
        // The prompt's OK has already applied the new name. Cancel only closes the edit window,
        // and the reopened files in SavesInPlaceAndAsThenClosesAndReopens still show "rest".
        Click(main.pageWindow.pageEditWindow.cancelButton);
    }

    /// <summary>
    /// Opens a plain project and one with a skeleton for a given controller, then reopens the first
    /// under a comma-decimal culture.
    /// </summary>
    [Fact]
    public void OpensProjectsOfBothVersions()
    {
        GUIMain main = TestScreen.Start();
        TestProjects.Write(DataFile("arm.mtnx"));
        TestProjects.WriteWithSkeleton(DataFile("skeleton arm.mtnx"), "OpenCM9.04");

        Open(main, "arm.mtnx");
        Assert.True(main.pageWindow.IsOpened);
        Assert.Equal(TestProjects.Pages, Names(main.pageWindow.pageList3));
        Assert.Equal(new[] { TestProjects.Flow }, Names(main.flowWindow.flowList));
        // The group list always starts with the two fixed rows "None" and "All", ahead of the
        // project's own groups.
        Assert.Equal(new[] { "None", "All", TestProjects.Group }, Names(main.weightGroupWindow.groupList));
        Assert.Equal(new[] { TestProjects.Bucket }, Names(main.bucketWindow.bucketList));
        Assert.Equal(new[] { 1, 2 }, main.modelController.MainModel.Joints.Select(j => j.id));
        Assert.Equal("Starter Arm", main.DesignName);

        Open(main, "skeleton arm.mtnx");
        Assert.Equal(210, main.Version);
        Assert.Equal("OpenCM9.04", main.ControllerName);
        Assert.Equal(TestProjects.Pages, Names(main.pageWindow.pageList3));
        Assert.Equal(new[] { "XL-320", "XL-320" }, main.modelController.MainModel.Joints.Select(j => j.partName));
        // Loading the skeleton project puts one skeleton robot in the scene, with a joint for each
        // of the project's two servos.
        Assert.Equal(2, Object.FindObjectOfType<SkeletonRobot>().joints.Count);

        // Where the decimal mark is a comma, the file's points are still decimal points.
        CultureInfo culture = CultureInfo.CurrentCulture;
        // In de-DE, float parsing that follows the current culture would read "1.5" wrongly.
        // Loading while this culture is set checks that the file is read with invariant rules.
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try {
            Open(main, "arm.mtnx");
        } finally {
            // The culture is restored in finally so that a failed load cannot leave later tests
            // parsing under de-DE.
            CultureInfo.CurrentCulture = culture;
        }
        // The check runs after the restore, but the values were parsed while de-DE was current.
        // 1.5 coming through intact means the decimal point was honoured.
        Assert.Equal(new[] { 1f, 1.5f }, main.flowWindow.flowList.items[0].GetData<Motion2.Flow>(1).unitList.Select(u => u.mainSpeed));
        Assert.Equal(new[] { 1f, 0.5f }, main.weightGroupWindow.groupList.items[2].GetData<Motion2.WeightGroup>(1));
        TestScreen.NoExceptions();
    }

    // A legacy motion (.mtn): one page "wave" of two steps on joints 1 and 2 (of 26; the others
    // off), 0.4 s each, the second followed by a 0.24 s pause.
    static readonly int[][] LegacySteps = { Legacy(512, 512), Legacy(614, 410) };

    static int[] Legacy(int joint1, int joint2)
    {
        // Index n holds joint n, and unused joints rest at 512. Index 0 matches the leading 0 of
        // the enable line.
        int[] positions = Enumerable.Repeat(512, 26).ToArray();
        positions[1] = joint1;
        positions[2] = joint2;
        return positions;
    }

    static void WriteLegacyText(string path)
    {
        // The enable line reads "0 1 1" followed by 23 zeros, 26 entries in all, so only joints 1
        // and 2 are on. Each step line lists 26 positions, then the pause and the time in seconds.
        string text = "type=motion\nversion=1.01\n"
            + "enable=0 1 1" + string.Concat(Enumerable.Repeat(" 0", 23)) + "\n"
            + "motor_type=" + string.Join(" ", Enumerable.Repeat("0", 26)) + "\n"
            + "page_begin\nname=wave\ncompliance=" + string.Join(" ", Enumerable.Repeat("5", 26)) + "\n"
            + "play_param=0 0 1 1.0 32\n"
            + "step=" + string.Join(" ", LegacySteps[0]) + " 0.000 0.400\n"
            + "step=" + string.Join(" ", LegacySteps[1]) + " 0.240 0.400\n"
            + "page_end\n";
        // The checksum covers exactly these UTF-8 bytes, so any change to the text above changes
        // the two trailing bytes.
        byte[] bytes = Encoding.UTF8.GetBytes(text);
        ushort sum = 0;
        // The ushort sum wraps past 65535, so only the low 16 bits of the byte total are kept.
        foreach (byte b in bytes) sum += b;
        sum = (ushort)(0xFFFF - sum);
        // The two checksum bytes are appended high byte first. For example, a sum of 0x1234 stores
        // 0xFFFF − 0x1234 = 0xEDCB as the bytes ED, CB.
        File.WriteAllBytes(path, bytes.Concat(new[] { (byte)(sum >> 8), (byte)sum }).ToArray());
    }

    /// <summary>The same motion as a controller's memory image (a 512-byte header, then 512-byte
    /// pages), of the given size.</summary>
    static void WriteLegacyImage(string path, int size)
    {
        // Everything outside the single page stays zero, including the 512-byte header and every
        // page after the first. Both image sizes therefore differ only in trailing zeros.
        byte[] image = new byte[size];
        byte[] page = new byte[512];
        // The name "wave" takes bytes 0 to 3, and the zero bytes after it end the name.
        Encoding.UTF8.GetBytes("wave").CopyTo(page, 0);
        page[15] = 1;      // repeat
        page[16] = 10;     // times in 8 ms ticks
        page[20] = 2;      // steps
        page[22] = 32;     // speed 1
        page[24] = 32;     // acceleration
        // Bytes 32 to 57 hold one byte per joint. Here they are all set to the same value.
        for (int j = 0; j < 26; j++) page[32 + j] = 0x55;
        // Each step takes 64 bytes starting at 0x40: 26 little-endian words at offsets 0 to 51,
        // then the pause byte at 62 and the time byte at 63. Step 1 therefore starts at 0x80.
        for (int i = 0; i < 2; i++) {
            for (int j = 0; j < 26; j++) {
                // Every joint except 1 and 2 gets bit 0x4000 set, matching the enable line of the
                // text form. Joint 0 in step 0 becomes 512 | 0x4000 = 0x4200, stored as the bytes
                // 00, 42.
                int value = LegacySteps[i][j] | (j == 1 || j == 2 ? 0 : 0x4000);
                page[0x40 + 64 * i + 2 * j] = (byte)value;
                page[0x40 + 64 * i + 2 * j + 1] = (byte)(value >> 8);
            }
            // Only the second step pauses. Its value of 30 matches the text form's 0.240 s, just
            // as the step time of 50 matches 0.400 s.
            page[0x40 + 64 * i + 62] = (byte)(i == 1 ? 30 : 0);
            page[0x40 + 64 * i + 63] = 50;
        }
        byte sum = 0;
        // page[31] is still zero while this sum is taken, so once it is written the page's bytes
        // add up to 0xFF modulo 256. For example, a sum of 0x12 stores 0xED.
        foreach (byte b in page) sum += b;
        page[31] = (byte)(0xFF - sum);
        // The page goes right after the 512-byte header, at byte 512.
        page.CopyTo(image, 512);
        File.WriteAllBytes(path, image);
    }

    /// <summary>Opens a legacy file, agrees to convert it, and applies the built-in design the
    /// New window offers first.</summary>
    static void Convert(GUIMain main, string fileName)
    {
        Keys(KeyCode.LeftControl, KeyCode.O);
        if (main.modelController.IsReady) Click(main.confirmWindow.okButton);
        ChooseFile(main, fileName);
        // A legacy file does not load at once. The program first asks whether to convert it, and
        // this wait catches that question.
        TestScreen.Until(() => main.confirmWindow.IsOpened);
        Assert.StartsWith("The version of the file is not compatible", main.confirmWindow.textViewer.Text);
        Click(main.confirmWindow.okButton);
        // Agreeing to convert opens the New window's design picker rather than loading anything
        // yet.
        Assert.True(main.newWindow.returnWindow.IsOpened);
        Click(main.newWindow.applyButton);
        // The New window closing together with the model being ready marks the end of the
        // conversion.
        TestScreen.Until(() => main.modelController.IsReady && !main.progressWindow.IsOpened && !main.newWindow.returnWindow.IsOpened);
        TestScreen.Frames(5);
    }

    static void AssertConverted(GUIMain main)
    {
        // The converted page keeps its legacy name with its number in front, and one flow and one
        // motion group are built around it.
        Assert.Equal(new[] { "1 wave" }, Names(main.pageWindow.pageList3));
        Assert.Equal(new[] { "1 wave" }, Names(main.flowWindow.flowList));
        Assert.Equal(new[] { "motion group (1)" }, Names(main.bucketWindow.bucketList));
        Assert.Equal("Starter Arm", main.DesignName);
        Motion2.Page page = main.pageWindow.pageList3.items[0].GetData<Motion2.Page>(1);
        // The times add up step by step: 50 for the first step, 50 + 50 = 100 for the second, then
        // 100 + 30 for the pause gives 130.
        Assert.Equal(new[] { 50, 100, 130 }, page.stepList.Select(s => s.frame));
        // Joint 1 moves from 512 to 614, which is 102 steps. At 300° over 1024 steps, 102 × 300 /
        // 1024 ≈ 29.88. Joint 2 goes the other way by the same amount.
        Assert.Equal(new[] { 29.88f, -29.88f }, page.stepList[1].pose.angleList);
        // A converted project has no file of its own, so saving it needs a name first.
        Assert.Equal(string.Empty, main.homeWindow.GetFileName());
    }

    /// <summary>
    /// Converts the hand-built text motion with the design the New window offers first.
    /// </summary>
    [Fact]
    public void ConvertsALegacyTextMotion()
    {
        GUIMain main = TestScreen.Start();
        WriteLegacyText(DataFile("old.mtn"));
        Convert(main, "old.mtn");
        AssertConverted(main);
        TestScreen.NoExceptions();
    }

    /// <summary>
    /// Both image sizes must convert to the same project. For the second conversion, Convert also
    /// confirms closing the project the first one loaded.
    /// </summary>
    [Fact]
    public void ConvertsLegacyMemoryImagesOfBothSizes()
    {
        GUIMain main = TestScreen.Start();
        WriteLegacyImage(DataFile("player.mtn"), 65536);
        WriteLegacyImage(DataFile("manager.mtn"), 131072);
        Convert(main, "player.mtn");
        AssertConverted(main);
        Convert(main, "manager.mtn");
        AssertConverted(main);
        TestScreen.NoExceptions();
    }

    /// <summary>
    /// Edits a project, saves it in place and under a new name, closes it, and reopens both files.
    /// </summary>
    [Fact]
    public void SavesInPlaceAndAsThenClosesAndReopens()
    {
        GUIMain main = TestScreen.Start();
        string arm = TestProjects.Write(DataFile("arm.mtnx"));
        Open(main, "arm.mtnx");
        RenameFirstPage(main, "rest");
        // The page parameters' OK saves a copy aside; a save in place removes it.
        TestScreen.Click(main.pageWindow, "openParameterSettingsButton");
        Click(main.controlParamWindow.okButton);
        // Pressing OK in the parameters window alone writes the aside copy.
        Assert.True(File.Exists(GUIMain.AutoSavePath));

        Keys(KeyCode.LeftControl, KeyCode.S);
        Assert.Equal("Succeed to save file.", LastLog(main));
        Assert.False(File.Exists(GUIMain.AutoSavePath));
        // The project already has a file, so Ctrl+S writes it without asking for a name.
        Assert.False(main.fileWindow.IsOpened);

        Keys(KeyCode.LeftControl, KeyCode.LeftShift, KeyCode.S);
        TestScreen.Frames(2);
        Assert.True(main.fileWindow.IsOpened);
        // Only the base name is typed. Save As adds the .mtnx extension, as the next assertion
        // shows.
        main.fileWindow.textEditor.SetText("copy");
        Click(main.fileWindow.okButton);
        Assert.Equal("copy.mtnx", main.homeWindow.GetFileName());
        // Both files were written after the rename, so their texts must match exactly.
        Assert.Equal(File.ReadAllText(arm), File.ReadAllText(DataFile("copy.mtnx")));

        TestScreen.Click(main, "closeButton");
        // Closing asks for confirmation, and once confirmed it empties the lists and reopens the
        // New window.
        Click(main.confirmWindow.okButton);
        TestScreen.Frames(2);
        Assert.Empty(Names(main.pageWindow.pageList3));
        Assert.Empty(Names(main.flowWindow.flowList));
        Assert.True(main.newWindow.IsOpened);
        Assert.Equal(string.Empty, main.homeWindow.GetFileName());
        Assert.Equal("Closed the motion project file.", LastLog(main));

        foreach (string file in new[] { "arm.mtnx", "copy.mtnx" }) {
            Open(main, file);
            Assert.Equal(new[] { "rest", "wave" }, Names(main.pageWindow.pageList3));
            Motion2.Flow flow = main.flowWindow.flowList.items[0].GetData<Motion2.Flow>(1);
            // The flow's units follow the renamed page, because they show its new name rather than
            // the one they were saved with.
            Assert.Equal(new[] { "rest", "wave" }, flow.unitList.Select(u => u.main.name));
            Assert.Equal(new[] { 1f, 1.5f }, flow.unitList.Select(u => u.mainSpeed));
            Assert.Equal("rest", flow.unitList[1].exit.name);
            Assert.Equal(new[] { "None", "All", TestProjects.Group }, Names(main.weightGroupWindow.groupList));
            Assert.Equal(new[] { TestProjects.Bucket }, Names(main.bucketWindow.bucketList));
            Assert.Equal(new[] { 2 }, main.bucketWindow.bucketList.items[0].GetData<Motion2.Bucket>(1).CallFlows[0].exitIndices);
            Motion2.Page wave = main.pageWindow.pageList3.items[1].GetData<Motion2.Page>(1);
            Assert.Equal(new[] { 0, 40, 80 }, wave.stepList.Select(step => step.frame));
            Assert.Equal(new[] { 45f, -45f }, wave.stepList[1].pose.angleList);
        }
        TestScreen.NoExceptions();
    }

    /// <summary>
    /// Only the number of leading arguments counts: joint ids run from 1 up to that count, and
    /// every joint is an AX-12A. The last argument is written as the angle attribute.
    /// </summary>
    static void WriteOffsets(string path, params string[] jointsAndAngles)
    {
        string joints = string.Concat(Enumerable.Range(1, jointsAndAngles.Length - 1).Select(id => "<joint motor=\"AX-12A\" id=\"" + id + "\" id2=\"" + id + "\" />"));
        File.WriteAllText(path, "<?xml version=\"1.0\" encoding=\"utf-8\" standalone=\"yes\"?>\n<Root version=\"2.0.0\">"
            + "<DesignRoot name=\"Starter Arm\"><skeleton>" + joints + "</skeleton></DesignRoot>"
            + "<OffsetsRoot><offsets angle=\"" + jointsAndAngles[jointsAndAngles.Length - 1] + "\" /></OffsetsRoot></Root>\n");
    }

    /// <summary>
    /// Loads offsets from .ofsx and legacy .ofs files and saves them, checking that the project's
    /// own file name never changes.
    /// </summary>
    [Fact]
    public void OpensAndSavesOffsets()
    {
        GUIMain main = TestScreen.Start();
        TestProjects.Write(DataFile("arm.mtnx"));
        WriteOffsets(DataFile("arm.ofsx"), "1", "2", "5.00 -3.50");
        WriteOffsets(DataFile("three.ofsx"), "1", "2", "3", "1.00 2.00 3.00");
        // A legacy offset image: from byte 192 a word per servo ID, ID n at 17n steps (4.98n degrees).
        byte[] legacy = new byte[512];
        // Only the low byte of each word is set. ID 1 gets 17 steps and ID 2 gets 34, and 34 × 300
        // / 1024 ≈ 9.96°.
        for (int j = 0; j < 26; j++) legacy[192 + 2 * j] = (byte)(17 * j);
        File.WriteAllBytes(DataFile("old.ofs"), legacy);
        Open(main, "arm.mtnx");
        TestScreen.Click(main.mainTabGroup, "homeTabButton");
        TestScreen.Click(main.homeWindow, "offsetTabButton");
        // The offset window opens a frame or two after its tab is pressed.
        TestScreen.Frames(2);
        Assert.True(main.offsetWindow.IsOpened);

        Click(main.offsetWindow.loadFromButton);
        ChooseFile(main, "arm.ofsx");
        // The project has two joints, so the two-joint file is taken as it stands.
        Assert.Equal(new[] { 5f, -3.5f }, main.offsetWindow.OffsetDelta);

        Click(main.offsetWindow.saveToFileButton);
        TestScreen.Frames(2);
        // As with Save As, the .ofsx extension is added to the typed name, and the file is
        // reloaded below as "saved.ofsx".
        main.fileWindow.textEditor.SetText("saved");
        Click(main.fileWindow.okButton);
        Assert.Equal("Succeed to save file.", LastLog(main));
        Keys(KeyCode.LeftControl, KeyCode.S);
        // Saving offsets to a file leaves the project's file name as it was.
        Assert.Equal("arm.mtnx", main.homeWindow.GetFileName());
        Click(main.offsetWindow.resetOffsetPoseButton);
        Assert.Equal(new[] { 0f, 0f }, main.offsetWindow.OffsetDelta);
        Click(main.offsetWindow.loadFromButton);
        ChooseFile(main, "saved.ofsx");
        Assert.Equal(new[] { 5f, -3.5f }, main.offsetWindow.OffsetDelta);

        // Offsets for another joint count are refused.
        Click(main.offsetWindow.loadFromButton);
        ChooseFile(main, "three.ofsx");
        // The three-joint file changes nothing, so the earlier offsets remain.
        Assert.Equal(new[] { 5f, -3.5f }, main.offsetWindow.OffsetDelta);

        // A legacy file is converted once the user agrees.
        Click(main.offsetWindow.loadFromButton);
        ChooseFile(main, "old.ofs");
        Assert.True(main.confirmWindow.IsOpened);
        Click(main.confirmWindow.okButton);
        // Values are rounded to two places because the conversion gives 17 × 300 / 1024 =
        // 4.98046875.
        Assert.Equal(new[] { 4.98, 9.96 }, main.offsetWindow.OffsetDelta.Select(angle => System.Math.Round(angle, 2)));

        // The project keeps its own file: Save writes it in place.
        Keys(KeyCode.LeftControl, KeyCode.S);
        Assert.Equal("Succeed to save file.", LastLog(main));
        Assert.Equal("arm.mtnx", main.homeWindow.GetFileName());
        // Converting the legacy offsets makes no project file named after it.
        Assert.False(File.Exists(DataFile("old.mtnx")));

        // A new project not saved yet keeps no file: the earlier project opens again.
        TestScreen.Click(main.homeWindow, "newTabButton");
        Click(main.newWindow.applyButton);
        // A project is loaded, so applying a new design first asks to close it.
        Click(main.confirmWindow.okButton);
        Select(main, "Empty File");
        TestScreen.Click(main.mainTabGroup, "homeTabButton");
        TestScreen.Click(main.homeWindow, "offsetTabButton");
        Click(main.offsetWindow.loadFromButton);
        ChooseFile(main, "arm.ofsx");
        Open(main, "arm.mtnx");
        TestScreen.NoExceptions();
    }

    /// <summary>Picks the row of the open selection window with the given text and presses OK.</summary>
    static void Select(GUIMain main, string option)
    {
        // The selection window opens a frame or two after Apply.
        TestScreen.Frames(2);
        Assert.True(main.selectionWindow.IsOpened);
        Click(main.selectionWindow.list.items.First(row => row.GetData<string>(0) == option));
        Click(main.selectionWindow.okButton);
        // The three conditions together mark the new project as built and shown.
        TestScreen.Until(() => main.modelController.IsReady && !main.progressWindow.IsOpened && main.pageWindow.IsOpened);
        TestScreen.Frames(5);
    }

    [Fact]
    public void NewProjectsFromABuiltInDesignEmptyOrFromItsExample()
    {
        GUIMain main = TestScreen.Start();
        // The new window opens on its built-in robot tab.
        Assert.Equal((int)GUIMain.NewTab.BuiltInModel, main.newWindow.newMotionModeTab.GetCurrentTabIndex());
        Assert.Equal("Starter Arm", main.newWindow.designModelList.PickedItem.GetData<string>(0));
        Click(main.newWindow.applyButton);
        // Applying a built-in design asks whether to start empty or from the design's example.
        Assert.Equal(new[] { "Empty File", "Starter Arm Wave" }, Names(main.selectionWindow.list));
        Select(main, "Starter Arm Wave");
        Assert.Equal(new[] { "wave" }, Names(main.pageWindow.pageList3));
        Assert.Equal(new[] { "wave" }, Names(main.flowWindow.flowList));
        Assert.Equal(new[] { "motion group (1)" }, Names(main.bucketWindow.bucketList));
        Assert.Equal("Starter Arm", main.DesignName);
        Assert.Equal(string.Empty, main.homeWindow.GetFileName());

        TestScreen.Click(main.mainTabGroup, "homeTabButton");
        TestScreen.Click(main.homeWindow, "newTabButton");
        Click(main.newWindow.applyButton);
        Click(main.confirmWindow.okButton);
        Select(main, "Empty File");
        // An empty project still gets one page and one flow, with default numbered names.
        Assert.Equal(new[] { "motion unit (1)" }, Names(main.pageWindow.pageList3));
        Assert.Equal(new[] { "motion (1)" }, Names(main.flowWindow.flowList));
        Assert.Equal(new[] { "None", "All" }, Names(main.weightGroupWindow.groupList));
        Assert.Equal(new[] { 1, 2 }, main.modelController.MainModel.Joints.Select(j => j.id));
        // The empty project takes the built-in design's two joints and its controller.
        Assert.Equal("CM-530", main.ControllerName);
        TestScreen.NoExceptions();
    }

    [Fact]
    public void NewProjectFromASkeletonFile()
    {
        GUIMain main = TestScreen.Start();
        TestProjects.WriteSkeleton(DataFile("arm.skn"));
        // Switches the New window to the tab that takes a skeleton file.
        Click(main.newWindow.newMotionModeTab.tabList[(int)GUIMain.NewTab.SkeletonModel]);
        // A file that does not read as a skeleton is an error, picked and applied.
        File.WriteAllText(DataFile("bad.skn"), "<DesignRoot name=");
        TestScreen.Click(main.newWindow, "openSKNButton");
        ChooseFile(main, "bad.skn");
        Assert.Equal("Failed to load file.", LastLog(main));
        // Applying with no skeleton loaded logs a second failure and starts no progress window.
        Click(main.newWindow.applyButton);
        Assert.False(main.progressWindow.IsOpened);
        // Column 2 of the logger holds the message text. The last two rows are the load failure
        // and the apply failure.
        string[] logs = main.logger.list.GetColumns<string>(2);
        Assert.Equal(new[] { "Failed to load file.", "Failed to load file." }, logs.Skip(logs.Length - 2));
        TestScreen.NoExceptions();
        TestScreen.Click(main.newWindow, "openSKNButton");
        ChooseFile(main, "arm.skn");
        // Loading a good skeleton fills the joint list with each joint's id and motor name.
        Assert.Equal(new[] { 1, 2 }, main.newWindow.sknJointList.GetColumns<int>(0));
        Assert.Equal(new[] { "AX-12A", "AX-12A" }, main.newWindow.sknJointList.GetColumns<string>(1));

        Click(main.newWindow.applyButton);
        TestScreen.Until(() => main.modelController.IsReady && !main.progressWindow.IsOpened && main.pageWindow.IsOpened);
        TestScreen.Frames(5);
        Assert.Equal(210, main.Version);
        Assert.Equal("CM-530", main.ControllerName);
        Assert.Equal(new[] { 1, 2 }, main.modelController.MainModel.Joints.Select(j => j.id));
        // The loaded skeleton sets each joint as the other's mirror.
        Assert.Equal(new[] { 2, 1 }, main.modelController.MainModel.Joints.Select(j => j.mirrorID));
        Assert.Equal(new[] { "motion unit (1)" }, Names(main.pageWindow.pageList3));
        Assert.Equal(string.Empty, main.homeWindow.GetFileName());

        // Saved as a project, Save writes it in place, also after a skeleton file is picked again.
        Keys(KeyCode.LeftControl, KeyCode.S);
        main.fileWindow.textEditor.SetText("robot");
        Click(main.fileWindow.okButton);
        Assert.Equal("robot.mtnx", main.homeWindow.GetFileName());
        TestScreen.Click(main.mainTabGroup, "homeTabButton");
        TestScreen.Click(main.homeWindow, "newTabButton");
        Click(main.newWindow.newMotionModeTab.tabList[(int)GUIMain.NewTab.SkeletonModel]);
        TestScreen.Click(main.newWindow, "openSKNButton");
        ChooseFile(main, "arm.skn");
        // Loading a skeleton again in the New window without applying it leaves the current
        // project and its file. Ctrl+S therefore saves in place without asking.
        Keys(KeyCode.LeftControl, KeyCode.S);
        Assert.False(main.fileWindow.IsOpened);
        Assert.Equal("Succeed to save file.", LastLog(main));
        Assert.Equal("robot.mtnx", main.homeWindow.GetFileName());
        TestScreen.NoExceptions();
    }

    [Fact]
    public void AnEditIsSavedAsideAndOpensFromThere()
    {
        GUIMain main = TestScreen.Start();
        TestProjects.Write(DataFile("arm.mtnx"));
        Open(main, "arm.mtnx");
        RenameFirstPage(main, "rest");
        TestScreen.Click(main.pageWindow, "openParameterSettingsButton");
        Click(main.controlParamWindow.okButton);
        // The aside copy keeps the project's file name, inside Output/temp under the data folder.
        Assert.Equal(Path.Combine(Application.dataPath, "Output/temp/arm.mtnx"), GUIMain.AutoSavePath);

        // The project is closed unsaved; the copy set aside (in the output folder) has the edit.
        TestScreen.Click(main, "closeButton");
        Click(main.confirmWindow.okButton);
        Keys(KeyCode.LeftControl, KeyCode.O);
        TestScreen.Frames(2);
        // The file window opens in the data folder, so it steps into Output and then temp before
        // ChooseFile picks the copy.
        Click(main.fileWindow.fileList.items.First(row => row.GetData<string>((int)UIFileWindow.FileItem.Name) == "Output"));
        Click(main.fileWindow.fileList.items.First(row => row.GetData<string>((int)UIFileWindow.FileItem.Name) == "temp"));
        ChooseFile(main, "arm.mtnx");
        // The copy has the same name as the original, so waiting on the name alone cannot tell the
        // two apart. The list checks below show it is the edited copy.
        TestScreen.Until(() => main.homeWindow.GetFileName() == "arm.mtnx" && !main.progressWindow.IsOpened);
        TestScreen.Frames(5);
        // The rename made before closing is in the copy, even though the project was never saved.
        Assert.Equal(new[] { "rest", "wave" }, Names(main.pageWindow.pageList3));
        Assert.Equal(new[] { TestProjects.Flow }, Names(main.flowWindow.flowList));
        Assert.Equal(new[] { TestProjects.Bucket }, Names(main.bucketWindow.bucketList));
        TestScreen.NoExceptions();
    }

    [Fact]
    public void HarmlessMistakesEndInAMessage()
    {
        GUIMain main = TestScreen.Start();
        // With no project loaded, both Save and Close log a message and open no window.
        Keys(KeyCode.LeftControl, KeyCode.S);
        Assert.Equal("Project file is not open.", LastLog(main));
        TestScreen.Click(main, "closeButton");
        Assert.Equal("Project file is not open.", LastLog(main));
        Assert.False(main.fileWindow.IsOpened);

        TestProjects.Write(DataFile("arm.mtnx"));
        File.WriteAllText(DataFile("notes.mtn"), "not a motion");
        Open(main, "arm.mtnx");
        Keys(KeyCode.LeftControl, KeyCode.O);
        // Opening is refused only after the user confirms closing, and the file is picked. The
        // message names the project without its extension.
        Click(main.confirmWindow.okButton);
        ChooseFile(main, "arm.mtnx");
        TestScreen.Frames(2);
        Assert.Equal("Already loaded. arm", LastLog(main));

        // A file that is not a project is offered for conversion; declined, the open project stays.
        Keys(KeyCode.LeftControl, KeyCode.O);
        Click(main.confirmWindow.okButton);
        ChooseFile(main, "notes.mtn");
        TestScreen.Until(() => main.confirmWindow.IsOpened);
        // Declining the conversion leaves the loaded project, its lists and its file name as they
        // were.
        Click(main.confirmWindow.cancelButton);
        TestScreen.Frames(2);
        Assert.False(main.progressWindow.IsOpened);
        Assert.Equal(TestProjects.Pages, Names(main.pageWindow.pageList3));
        Assert.Equal("arm.mtnx", main.homeWindow.GetFileName());
        Keys(KeyCode.LeftControl, KeyCode.S);
        Assert.Equal("Succeed to save file.", LastLog(main));
        // The declined file is never rewritten, and the following save goes to arm.mtnx only.
        Assert.Equal("not a motion", File.ReadAllText(DataFile("notes.mtn")));
        TestScreen.NoExceptions();
    }
}
