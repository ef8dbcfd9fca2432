// The start (host): the design database the scenes held (controllers, their servo models, the
// built-in robot designs with an example motion), and the two design helpers' tables, in their
// plainest form: only what the jobs need.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

public static partial class Scenes
{
    static partial void SetUpDesigns(SceneBuilder scene)
    {
        MotionMotorDesign ax12 = Motor("AX-12A", 1024, 300f);
        MotionMotorDesign xl320 = Motor("XL-320", 1024, 300f);

        DesignDatabase database = scene.Add<DesignDatabase>();
        // The text-protocol controller and the packet-protocol one: page slots, where page 0 is
        // downloaded to, and the oldest firmware they accept (the stand-in controller reports
        // "1.20" and 40).
        database.deviceCategoryList.Add(Controller("CM-530", 1.2f, 127, ax12));
        database.deviceCategoryList.Add(Controller("OpenCM9.04", 40f, 255, xl320));
        database.designCategoryList.Add(new MotionDesignCategory {
            key = "Starter", controllerKey = "CM-530", texture = new Texture2D(2, 2), texture2 = new Texture2D(2, 2),
            designList = new List<MotionRobotDesign> {
                Robot("Starter Arm", ax12, Resources.Load<TextAsset>("Examples/Starter Arm Wave")),
            },
        });
        database.designCategoryList.Add(new MotionDesignCategory {
            key = "Mini", controllerKey = "OpenCM9.04", texture = new Texture2D(2, 2), texture2 = new Texture2D(2, 2),
            designList = new List<MotionRobotDesign> { Robot("Mini Arm", xl320) },
        });

        DGNDataHelper pictures = scene.Add<DGNDataHelper>();
        pictures.names = new[] { "Starter Arm", "Mini Arm" };
        pictures.textures = new[] { new Texture2D(2, 2), new Texture2D(2, 2) };

        MotorDataHelper motors = scene.Add<MotorDataHelper>();
        motors.motorData = new List<MotorData> {
            new MotorData { id = 0, key = ax12.dgnKey },
            new MotorData { id = 1, key = xl320.dgnKey },
        };
        motors.hornData = new List<HornData>();

        // The roots the robot's models are put under fall under physics (the motion editor's).
        foreach (MotionModelController models in scene.root.GetComponentsInChildren<MotionModelController>(true)) {
            foreach (string root in new[] { "_mainBaseRoot", "_offsetBaseRoot" })
                ((GameObject)typeof(MotionModelController).GetField(root, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(models)).AddComponent<Rigidbody>();
            // The 3D camera (the one joint labels follow) looks at the robot's layer.
            models.root3D.camera3D.gameObject.layer = LayerMask.NameToLayer("3D");
        }
        // The file window is kept closed (its parts inactive) until a file is asked for, so that
        // opening it shows its lists.
        foreach (UIFileWindow files in scene.root.GetComponentsInChildren<UIFileWindow>(true)) {
            foreach (Transform part in files.transform) part.gameObject.SetActive(false);
        }
        // The label over each joint of the loaded robot that picks it.
        foreach (UIJointSelectWindow selectors in scene.root.GetComponentsInChildren<UIJointSelectWindow>(true)) {
            if (selectors.jointSelectorPrefab.GetComponent<UI3DButton>() == null)
                selectors.jointSelectorPrefab = Billboard<UI3DButton, UISelectButton>(scene, LayerMask.NameToLayer("2D GUI"));
        }
    }

    static MotionDeviceCategory Controller(string key, float minimumVersion, int storageCount, params MotionMotorDesign[] motors)
    {
        return new MotionDeviceCategory {
            key = key, minimumVersion = minimumVersion, storageCount = storageCount, address = 0,
            deviceList = new List<MotionMotorDesign>(motors),
        };
    }

    /// <summary>A servo model and its prefab: the control table (with its servo) two levels down,
    /// as the 3D model takes a standing motor's root from it.</summary>
    static MotionMotorDesign Motor(string key, int resolution, float angleRange)
    {
        GameObject prefab = EngineHost.CreatePrefab(key);
        GameObject holder = new GameObject("motor");
        holder.transform.parent = prefab.transform;
        holder.layer = LayerMask.NameToLayer("3D");
        MotorPart(holder, key, 0, resolution, angleRange);
        return new MotionMotorDesign { key = key, uiName = key, dgnKey = key, prefab = prefab, resolution = resolution, angleRange = angleRange };
    }

    /// <summary>A servo body under parent: a Part named as the servo model, its control table (the
    /// older register layout: ID, torque, goal position and speed) and the servo that turns it.</summary>
    static CtrlTable MotorPart(GameObject parent, string partName, int id, int resolution, float angleRange)
    {
        GameObject body = new GameObject(partName);
        body.transform.parent = parent.transform;
        body.layer = LayerMask.NameToLayer("3D");
        Part part = body.AddComponent<Part>();
        part.key = partName;
        part.name = partName;
        part.mesh = new Mesh();
        part.subMaterials = new Material[0];
        body.GetComponent<MeshFilter>().sharedMesh = part.mesh;
        body.AddComponent<BoxCollider>();
        CtrlTable table = body.AddComponent<CtrlTable>();
        table.addressType = AddressType.Dynamixel1;
        table.items = new[] {
            new CtrlItem(3, "ID", id, 0, 252),
            new CtrlItem(24, "Torque Enable", 0, 0, 1),
            new CtrlItem(30, "Goal Position", resolution / 2, 0, resolution - 1),
            new CtrlItem(32, "Moving Speed", 0, 0, 1023),
        };
        GameObject horn = new GameObject("horn");
        horn.transform.parent = body.transform;
        ServoController servo = horn.AddComponent<ServoController>();
        servo.angleRange = angleRange;
        servo.valueRange = resolution;
        servo.maxValue = resolution - 1;
        servo.centerValue = resolution / 2;
        table.servo = servo;
        return table;
    }

    /// <summary>A built-in robot: two servos of one model (IDs 1 and 2, each the other's mirror)
    /// on a base, and the example motions it ships with.</summary>
    static MotionRobotDesign Robot(string key, MotionMotorDesign motor, params TextAsset[] examples)
    {
        GameObject prefab = EngineHost.CreatePrefab(key);
        OldSkeletonRobot skeleton = prefab.AddComponent<OldSkeletonRobot>();
        skeleton.mirrorIDs = new List<int> { 2, 1 };
        for (int id = 1; id <= 2; id++) {
            GameObject link = new GameObject("link" + id);
            link.transform.parent = prefab.transform;
            link.transform.localPosition = new Vector3(0f, 4f * id, 0f);
            MotorPart(link, motor.key, id, motor.resolution, motor.angleRange);
        }
        skeleton.RefreshJointData();
        return new MotionRobotDesign { key = key, prefab = prefab, examples = examples };
    }
}
