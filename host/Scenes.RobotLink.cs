// The start (host), robot link: what the connect window, the commanders and the robot buttons need
// that only the scene held.
using UnityEngine;

public static partial class Scenes
{
    static partial void SetUpRobotLink(SceneBuilder scene, GUIMain main)
    {
        // The commanders are scene objects the program finds (MotionPacketCommander.Instance,
        // MotionStringCommander.Instance); no field holds them.
        scene.Add<MotionPacketCommander>();
        scene.Add<MotionStringCommander>();
        // The new-project window's button that takes the motor list from the connected robot.
        main.newWindow.gettingConnectedRobotButton.onClick = main.OnClickGettingDataFromConnectedRobot;
        // The connection state button opens the connect window; the pose window's auto-sync button
        // switches the sync mode, and its torque button toggles the joints' torque.
        main.connectionStateButton.onClick = main.OnClickOpenConnectWindow;
        main.poseWindow.autoSyncModeButton.onClick = main.OnClickSwtichingSyncMode;
        Button(scene, main.poseWindow, "torqueButton", main.OnClickTorque);
    }
}
