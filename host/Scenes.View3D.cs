// The start (host): what the motion editor's 3D view needs that only the scene held: the camera
// the controller turns and the 3D window's sliders, the model roots under the 3D root and the observer that
// makes a click on a motor pick its joint.
using UnityEngine;

public static partial class Scenes
{
    static partial void SetUpView3D(SceneBuilder scene, GUIMain main)
    {
        // A right-drag and the wheel turn and zoom the 3D camera; the 3D window's height and
        // distance sliders are the camera's (joined in CameraButtons), its roll and pitch sliders
        // turn the model.
        Root3D root3D = main.root3D;
        UI3DCameraController camera = root3D.camera3DController;
        camera.camera3D = root3D.camera3D;
        UIOnThe3DWindow window = main.onThe3DWindow;
        Object.DestroyImmediate(camera.heightSlider.gameObject);
        Object.DestroyImmediate(camera.distanceSlider.gameObject);
        camera.heightSlider = window.cameraHeight;
        camera.distanceSlider = window.cameraDistance;
        window.objectRoll.onValueChange = main.modelController.RotateRoll;
        window.objectPitch.onValueChange = main.modelController.RotatePitch;

        // The robot's models sit under the 3D root, whose colliders report to the motor observer.
        foreach (string root in new[] { "_mainBaseRoot", "_mainExtensionRoot", "_offsetBaseRoot", "_offsetExtensionRoot" })
            ((GameObject)PageScreenField(main.modelController, root)).transform.parent = root3D.object3D;
        Object.DestroyImmediate(root3D.object3DObserver.gameObject);
        root3D.object3DObserver = scene.AddChild<MotorClickObserver>(root3D, "object3DObserver");
    }
}
