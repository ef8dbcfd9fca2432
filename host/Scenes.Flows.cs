// The start (host): what the flow screen, the bucket screen and the player need that only the
// scene held.
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
    static partial void SetUpFlows(SceneBuilder scene, GUIMain main)
    {
        // The player animates the flow window's diagram and the page window's timeline.
        MotionPlayer player = main.player;
        player.diagram = main.flowWindow.flowDiagram;
        player.timeline = (UITimeline)typeof(UIPageWindow).GetField("_timeline", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(main.pageWindow);

        // Its play buttons toggle when clicked. Play, stop and exit act on the screen shown (the
        // page or the flow).
        player.playPageButton.autoChangeState = true;
        player.playFlowButton.autoChangeState = true;
        Button(scene, player, "playButton", main.OnClickPlay);
        Button(scene, player, "stopButton", main.OnClickStop);
        Button(scene, player, "exitButton", main.OnClickExit);

        // The unit editors: a tab for the page and one for the parameters (speed, loop, and the
        // call-site switch, which toggles when clicked).
        foreach (UIPageFlowWindow window in new[] { main.flowWindow.currentFlowEditWindow, main.flowWindow.exitFlowEditWindow }) {
            UITabButtonGroup tabs = (UITabButtonGroup)_unitEditorField("_tabGroup").GetValue(window);
            Tabs(scene, tabs, scene.AddChild<Window>(window, "pageWindow"), scene.AddChild<Window>(window, "parameterWindow"));
            ((UIToggleButton)_unitEditorField("_callSiteButton").GetValue(window)).autoChangeState = true;
        }

        // The diagram runs left to right, its return marker following the units, a unit a quarter
        // of its view wide; units are copied, cut and pasted as the diagram's own rows.
        UIFlowDiagram diagram = main.flowWindow.flowDiagram;
        diagram.direction = UIItemsRootBase.Direction.Horizontal;
        diagram.keyDirection = UIItemsRootBase.Direction.Horizontal;
        diagram.listItemPrefab = RowPrefab(scene, Row(typeof(UIFlowDiagramItem), 7));
        diagram.listItemPrefab.GetComponent<BoxCollider>().size = new Vector3(100f, 40f, 1f);
        diagram.useCopyPaste = true;
        diagram.useCut = true;
        diagram.copiedFormat = "FlowUnit";
        // Units are reordered by dragging them, as are the bucket editor's added flows; the return
        // marker's head is pressed and dragged onto the unit the flow returns to.
        diagram.useDragdropOrScroll = true;
        main.bucketWindow.addedFlowList.useDragdropOrScroll = true;
        UICommonButton head = ((GameObject)PageScreenField(diagram.indicator, "_head")).AddComponent<UICommonButton>();
        scene.Fill(head);
        head.onPressDown = diagram.indicator.OnPressPoint;
        head.onPressUp = diagram.indicator.OnReleasePoint;

        // The flow window's buttons: the flow list window and in it a flow's new, rename, delete
        // and duplicate; the list's sorts (the custom sort button is switched by its handler); a
        // unit's insert, and the picked unit's remove, edit, parameters and exit page; the picked
        // page of either page list edited on the page screen.
        UIFlowWindow flows = main.flowWindow;
        Button(scene, flows, "flowListWindowButton", main.OnClickFlowListWindow);
        Button(scene, flows.flowEditWindow, "newFlowButton", main.OnClickNewFlow);
        Button(scene, flows.flowEditWindow, "renameFlowButton", main.OnClickRenameFlow);
        Button(scene, flows.flowEditWindow, "deleteFlowButton", main.OnClickDeleteFlow);
        Button(scene, flows.flowEditWindow, "duplicateFlowButton", main.OnClickDuplicateFlow);
        Button(scene, flows, "ascendingSortFlowListButton", main.OnClickAscendingSortFlowList);
        Button(scene, flows, "descendingSortFlowListButton", main.OnClickDescendingSortFlowList);
        flows.customSortButton.onClick = main.OnClickCustomSortFlowList;
        Button(scene, flows, "insertUnitButton", main.OnClickInsertUnit);
        flows.removeMainUnit.onClick = main.OnClickRemoveUnit;
        flows.editMainUnit.onClick = main.OnClickEditCurrentPage;
        Button(scene, flows, "editLinkedParametersButton", main.OnClickEditLinkedParameters);
        flows.insertExitUnit.onClick = main.OnClickInsertOrRemoveExitPage;
        flows.removeExitUnit.onClick = main.OnClickInsertOrRemoveExitPage;
        flows.editExitUnit.onClick = main.OnClickEditExitPage;
        Button(scene, flows, "editExitParametersButton", main.OnClickEditExitParameters);
        Button(scene, flows, "editPageButton", main.OnClickEditPage);
        Button(scene, flows, "editPage2Button", main.OnClickEditPage2);

        // The bucket window's buttons: a motion group's new, edit, delete, duplicate and download
        // to the robot; its editor's rename, and a flow added to it or removed.
        UIBucketWindow buckets = main.bucketWindow;
        Button(scene, buckets, "newBucketButton", main.OnClickNewBucket);
        Button(scene, buckets, "editBucketButton", main.OnClickEditBucket);
        Button(scene, buckets, "deleteBucketButton", main.OnClickDeleteBucket);
        Button(scene, buckets, "duplicateBucketButton", main.OnClickDuplicateBucket);
        Button(scene, buckets, "downloadBucketButton", main.OnClickDownloadBucket);
        Button(scene, buckets.candidateFlowWindow, "renameBucketButton", main.OnClickRenameBucket);
        Button(scene, buckets.candidateFlowWindow, "addFlowButton", main.OnClickAddFlow);
        Button(scene, buckets.candidateFlowWindow, "removeFlowButton", main.OnClickRemoveFlow);
    }

    static FieldInfo _unitEditorField(string name)
    {
        return typeof(UIPageFlowWindow).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
