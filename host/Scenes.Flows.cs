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

        // Its play buttons toggle when clicked.
        player.playPageButton.autoChangeState = true;
        player.playFlowButton.autoChangeState = true;

        // The unit editors: a tab for the page and one for the parameters (speed, loop, and the
        // call-site switch, which toggles when clicked).
        foreach (UIPageFlowWindow window in new[] { main.flowWindow.currentFlowEditWindow, main.flowWindow.exitFlowEditWindow }) {
            UITabButtonGroup tabs = (UITabButtonGroup)_unitEditorField("_tabGroup").GetValue(window);
            Tabs(scene, tabs, scene.AddChild<Window>(window, "pageWindow"), scene.AddChild<Window>(window, "parameterWindow"));
            ((UIToggleButton)_unitEditorField("_callSiteButton").GetValue(window)).autoChangeState = true;
        }

        // The diagram runs left to right, its return marker following the units; units are
        // copied, cut and pasted as the diagram's own rows.
        UIFlowDiagram diagram = main.flowWindow.flowDiagram;
        diagram.direction = UIItemsRootBase.Direction.Horizontal;
        diagram.keyDirection = UIItemsRootBase.Direction.Horizontal;
        diagram.useCopyPaste = true;
        diagram.useCut = true;
        diagram.copiedFormat = "FlowUnit";

        // Units are reordered by dragging them, as are the bucket editor's added flows; the return
        // marker's head is pressed and dragged onto the unit the flow returns to.
        diagram.useDragdropOrScroll = true;
        main.bucketWindow.addedFlowList.useDragdropOrScroll = true;
        GameObject head = (GameObject)typeof(UIDiagramIndicator).GetField("_head", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(diagram.indicator);
        UICommonButton headButton = head.AddComponent<UICommonButton>();
        scene.Fill(headButton);
        headButton.onPressDown = diagram.indicator.OnPressPoint;
        headButton.onPressUp = diagram.indicator.OnReleasePoint;
    }

    static FieldInfo _unitEditorField(string name)
    {
        return typeof(UIPageFlowWindow).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic);
    }
}
