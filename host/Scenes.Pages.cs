// The start (host): what the page screen needs that only the scene held: the pose window, the
// timeline, the weight group window and the control parameter window.
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
    static partial void SetUpPages(SceneBuilder scene, GUIMain main)
    {
        // The compiler sizes a page as its steps change (its main: the screen).
        scene.Add<MotionCompiler>();

        // The timeline runs left to right, a key sitting at its frame's pixel (1 / framePerPixel
        // pixels a frame).
        UITimeline timeline = (UITimeline)PageScreenField(main.pageWindow, "_timeline");
        timeline.direction = UIItemsRootControl.Direction.Horizontal;
        timeline.listItemPrefab = RowPrefab(scene, Row(typeof(UITimelineItem), 1));
        timeline.listItemPrefab.GetComponent<BoxCollider>().size = new Vector3(1f / timeline.framePerPixel, 40f, 1f);
        // Steps are copied, cut and pasted (Ctrl+C, X, V), and edits undone (Ctrl+Z).
        timeline.useCopyPaste = true;
        timeline.useCut = true;
        timeline.copiedFormat = "Step";

        // The pose window shows with the page window: one tab sets the picked joints' angle, the
        // other adds to the angles of several (picked with Ctrl, or weighted by a group); typed
        // values go to the slider window. A joint's angle is copied onto another.
        UIPoseWindow pose = main.poseWindow;
        main.pageWindow.openWithWindows = new Window[] { pose };
        main.pageWindow.closeWithWindows = new Window[] { pose };
        UIAngleAdditionWindow addition = (UIAngleAdditionWindow)PageScreenField(pose, "_angleAdditionWindow");
        UITabButtonGroup positioning = (UITabButtonGroup)PageScreenField(pose, "_positioningTab");
        Tabs(scene, positioning, pose.angleAssignmentWindow, addition);
        TypedInto(addition, scene);
        TypedInto(main.weightGroupWindow.weightControlWindow, scene);
        pose.jointList.useMultiPicker = true;
        pose.jointList.useCopyPaste = true;
        pose.jointList.copiedFormat = "Joint";

        // The page window's buttons: the page list window and in it a page's new, rename, delete
        // and duplicate; the list's sorts (the custom sort button is switched by its handler); the
        // picked page's control parameters.
        UIPageWindow pages = main.pageWindow;
        Button(scene, pages, "pageListWindowButton", main.OnClickPageListWindow);
        Button(scene, pages.pageEditWindow, "newPageButton", main.OnClickNewPage);
        Button(scene, pages.pageEditWindow, "renamePage3Button", main.OnClickRenamePage3);
        Button(scene, pages.pageEditWindow, "deletePage3Button", main.OnClickDeletePage3);
        Button(scene, pages.pageEditWindow, "duplicatePage3Button", main.OnClickDuplicatePage3);
        Button(scene, pages, "ascendingSortPageListButton", main.OnClickAscendingSortPageList);
        Button(scene, pages, "descendingSortPageListButton", main.OnClickDescendingSortPageList);
        pages.customSortButton.onClick = main.OnClickCustomSortPageList;
        Button(scene, pages, "openParameterSettingsButton", main.OnClickOpenParameterSettings);

        // The pose window's buttons: mirror and the symmetries of the picked joints, the two
        // positioning modes beside their tabs, and the weight groups' new, edit and delete; the
        // weight group window names the group it edits.
        Button(scene, pose, "mirrorButton", main.OnClickMirror);
        Button(scene, pose, "symmetricalizeYButton", main.OnClickSymmetricalizeY);
        Button(scene, pose, "symmetricalizeXButton", main.OnClickSymmetricalizeX);
        Button(scene, pose, "symmetricalizeXYButton", main.OnClickSymmetricalizeXY);
        Button(scene, positioning, "coarsePositioningModeButton", main.OnClickCoarsePositioningMode);
        Button(scene, positioning, "finePositioningModeButton", main.OnClickFinePositioningMode);
        Button(scene, pose, "newGroupButton", main.OnClickNewGroup);
        Button(scene, pose, "editGroupButton", main.OnClickEditGroup);
        Button(scene, pose, "deleteGroupButton", main.OnClickDeleteGroup);
        Button(scene, main.weightGroupWindow, "editGroupNameButton", main.OnClickEditGroupName);

        // The robot's models sit on the 3D layer, where its joints keep their mirror partners.
        foreach (string root in new[] { "_mainBaseRoot", "_mainExtensionRoot", "_offsetBaseRoot", "_offsetExtensionRoot" })
            ((GameObject)PageScreenField(main.modelController, root)).layer = LayerMask.NameToLayer("3D");

        // The control parameter window starts closed (its parts inactive): opening it shows its list.
        foreach (Transform part in main.controlParamWindow.transform) part.gameObject.SetActive(false);

        // The group editor opens with its weight field and slider.
        main.weightGroupWindow.openWithWindows = new Window[] { main.weightGroupWindow.weightControlWindow };

        // The weight shown under each joint's label.
        main.weightGroupWindow.jointWeightViewer.jointWeightPrefab.AddComponent<UILabel>();

        // The timeline's keys are picked with Ctrl or Shift and dragged to other frames; its
        // background, pressed or dragged, moves the cursor and, double-clicked, inserts a key.
        timeline.useMultiPicker = true;
        timeline.useDragdropOrScroll = true;
        UITimelineBackground timelineBackground = timeline.background.gameObject.AddComponent<UITimelineBackground>();
        timelineBackground.itemsRootControl = timeline;
        scene.Fill(timelineBackground);
        timeline.timelineBackgrounds = new[] { timelineBackground };

        // The weight group list shows in the pose window, and the group editor's joint list in the
        // editor: both start closed, so that opening their window shows their rows.
        UIList3 groups = main.weightGroupWindow.groupList;
        groups.transform.parent = pose.transform;
        groups.window = pose;
        groups.gameObject.SetActive(false);
        main.weightGroupWindow.jointList.gameObject.SetActive(false);
    }

    static object PageScreenField(object owner, string field)
    {
        return owner.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(owner);
    }

    /// <summary>The slider window takes what is typed into its number field; its + and - buttons
    /// step while held, and three buttons set its minimum, center and maximum.</summary>
    static void TypedInto(UISliderWindow window, SceneBuilder scene)
    {
        UINumericInput input = (UINumericInput)typeof(UISliderWindow).GetField("_numericInput", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(window);
        input.eventReceiver = window.gameObject;
        UICommonButton increase = Button(scene, window, "increaseButton", null);
        increase.onPressDown = window.PressIncreaseButton;
        increase.onPressUp = window.ReleaseIncreaseButton;
        UICommonButton decrease = Button(scene, window, "decreaseButton", null);
        decrease.onPressDown = window.PressDecreaseButton;
        decrease.onPressUp = window.ReleaseDecreaseButton;
        Button(scene, window, "setMinButton", window.SetMin);
        Button(scene, window, "setCenterButton", window.SetCenter);
        Button(scene, window, "setMaxButton", window.SetMax);
    }
}
