/*
 * Handles trigger events on 3D objects that carry a CtrlTable. On a click it plays the button
 * sound, reads an id from the table and maps it to a joint index of the main model. It then hands
 * that index to one of two joint lists. Every other trigger does nothing beyond the base handling.
 */
using UnityEngine;

public class MotorClickObserver : Object3DObserver
{
    public GUIMain MotionGUI
    {
        get
        {
            return GUIMain.Main;
        }
    }

    public override void OnEvent(Object3D.Trigger trigger, GameObject object3D)
    {
        // The base handler runs before the CtrlTable check, so it runs for every trigger and every
        // object.
        base.OnEvent(trigger, object3D);
        CtrlTable ctrlTabe = object3D.GetComponent<CtrlTable>();
        if (ctrlTabe == null)
        {
            return;
        }
        switch (trigger)
        {
            case Object3D.Trigger.OnClick: {
                UIAudioManager.PlaySound(UIAudioManager.SoundType.CommonButton);
                var dgnId = ctrlTabe.ReadItemValue(ctrlTabe.IdAddress);
                var index = MotionGUI.modelController.MainModel.GetJointIndex(dgnId);
                // The open state of the weight group window's joint selector picks the target:
                // open sends the pick to the pose window's list, closed sends it to the weight
                // group window's own list.
                if (MotionGUI.weightGroupWindow.jointSelector.IsOpened)
                {
                    MotionGUI.poseWindow.jointList.PickProcess(index);
                }
                else
                {
                    MotionGUI.weightGroupWindow.jointList.PickProcess(index);
                }
            }
            break;

            case Object3D.Trigger.OnDoubleClick:
                break;
            case Object3D.Trigger.OnMouseOut:
                break;
            case Object3D.Trigger.OnMouseOver:
                break;
            case Object3D.Trigger.OnPress:
                break;
            case Object3D.Trigger.OnRelease:
                break;
            default:
                break;
        }
    }
}
