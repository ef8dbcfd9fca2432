/*
 * Builds a robot skeleton scene from XML and writes it back. One loader takes a `/Robot` document
 * (general info plus nested `object` elements). It builds the objects under a temporary root,
 * moves every `BaseComponent` into a flat `skin` container, wraps each control table in a new
 * `SkeletonJoint`, renumbers duplicate IDs and matches horns to servos. The other loader reads a
 * `/DesignRoot` document (image, hierarchy, skin, gait), which `Save` also writes. Both start with
 * `ResetRobot` and share the `joints` list, `_gaitSkins`, the `skin` container and the static
 * `Common.GUID` counter. File loads run as coroutines, then a completion step checks
 * `_loadFailed`, sets camera values and raises `onLoaded`.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// Root node of the skeleton; joints and skins use its fixed ID 255 as the parent ID meaning
/// "attached to the robot itself".
/// </summary>
public class SkeletonRobot : SkeletonNode
{
    /// <summary>
    /// Skins whose "gait" marker objects drive `MotionEmulator2`; set by `_LoadGaits` or `SetGait`
    /// and saved as guid points by `_SaveGait`.
    /// </summary>
    private List<SkeletonSkin> _gaitSkins;

    /// <summary>
    /// Source text read by `LoadSknInUnityEditor`.
    /// </summary>
    public TextAsset xml;

    /// <summary>
    /// Design name; filled by every loader, cleared by `ResetRobot` and written as the `DesignRoot`
    /// name attribute.
    /// </summary>
    public string name;
    public string author;
    public string description;

    [HideInInspector]
    public Texture2D image;

    /// <summary>
    /// Camera position from `/Robot/General/View`; only used, with `viewLookAtPos`, to derive
    /// `rotationAngle`.
    /// </summary>
    [HideInInspector]
    public Vector3 viewPos;

    [HideInInspector]
    public Vector3 viewLookAtPos;

    /// <summary>
    /// Set from the `controller` attribute, or during the `/Robot` load to the object name of any
    /// part whose category is "controller" (the last one wins).
    /// </summary>
    public string controller;

    /// <summary>
    /// Container that holds the loaded parts; recreated by `_ReleaseHierachy` or `_LoadSkins` on
    /// each load.
    /// </summary>
    public Transform skin;

    /// <summary>
    /// Raised after a path-based load finishes building, joints and camera values included.
    /// </summary>
    public Action onLoaded;

    // Called instead of onLoaded when the file does not read; the robot stays as it was.
    public Action onLoadFailed;

    /// <summary>
    /// Raised at the end of every `ResetRobot`, so also at the start of each load.
    /// </summary>
    public Action onClosed;

    /// <summary>
    /// When false, loads drop fixers whose key lacks "horn" and cables other than the battery key.
    /// </summary>
    public bool viewConnector;

    /// <summary>
    /// Joints of the current robot; replaced by `_LoadJoints`, or filled and then sorted by ID in
    /// `_RebuildDeviceMap`.
    /// </summary>
    public List<SkeletonJoint> joints = new List<SkeletonJoint>();

    /// <summary>
    /// Yaw in degrees, a multiple of 90, applied to the loaded `/Robot` root; `ResetRobot` does not
    /// clear it, so a file without a View element reuses the previous value.
    /// </summary>
    private float rotationAngle;

    /// <summary>
    /// Set when a file-path load cannot read its XML; read and cleared by `_FailedToLoad`.
    /// </summary>
    private bool _loadFailed;

    /// <summary>
    /// Height computed by `CalculateCameraDistance`: 60% of the way from the lowest to the highest
    /// point.
    /// </summary>
    private float _cameraHeight;

    /// <summary>
    /// Distance computed by `CalculateCameraDistance`, clamped to the range 6..15.
    /// </summary>
    private float _cameraRadius;

    /// <summary>
    /// Created lazily and cached by `GetCenterOnChildren`.
    /// </summary>
    private Transform _centerOnChildren;

    public float CameraHeight
    {
        get { return _cameraHeight; }
    }

    public float CameraRadius
    {
        get { return _cameraRadius; }
    }

    public override int ID
    {
        // Always 255; the saved hierarchy root and parent lookups rely on this value.
        get { return 0xff; }
        // Setting is ignored apart from a warning.
        set { Debug.LogWarning("Robot ID is fixed!"); }
    }

    /// <summary>
    /// Static, so every instance shares the last element passed to `LoadSknInMotionEditor`.
    /// </summary>
    public static XmlElement xmlData = null;

    #region Loading

    /// <summary>
    /// Chains the file coroutine and a completion step on one runner. `_RebuildDeviceMap` must run
    /// before `HornAssignment`, because `HornAssignment` finds the `SkeletonJoint` on each servo's
    /// parent, and `_RebuildDeviceMap` creates that parent.
    /// </summary>
    public void LoadDgnAsync(string path)
    {
        new CoroutineRunner(this)
            .Add(_LoadDgnByPath(path))
            .Add(() =>
            {
                // On a read failure this raises `onLoadFailed` and stops, so nothing is built and
                // `onLoaded` is not raised.
                if (_FailedToLoad()) return;
                _RebuildDeviceMap();
                HornAssignment();
                // Camera values depend on the control tables' final world positions, so this runs
                // last.
                CalculateCameraDistance();

                if (onLoaded != null)
                {
                    onLoaded();
                }
            })
            .RunCoroutine();
    }

    /// <summary>
    /// (View) Do clear robot object, all setting data and gait data.
    /// </summary>
    public void ResetRobot()
    {
        // Gait markers and the emulator are removed first, before the children they may sit under
        // are destroyed.
        ResetGait();

        // Children are collected first because destroying them while enumerating the transform
        // would change the list being walked.
        var destroyList = new List<Transform>();

        if (CachedTransform != null)
        {
            foreach (Transform child in CachedTransform)
            {
                destroyList.Add(child);
            }
        }
        else
        {
            foreach (Transform child in transform)
            {
                destroyList.Add(child);
            }
        }

        foreach (var trans in destroyList)
        {
            // Immediate destruction, so the new hierarchy a load builds in the same frame never
            // overlaps with the old one.
            DestroyImmediate(trans.gameObject);
        }

        joints.Clear();
        skins.Clear();

        name = string.Empty;
        author = string.Empty;
        description = string.Empty;
        image = null;

        // Restarts the guid counter, so the next file's objects without a valid guid are numbered
        // from 0 upward.
        Common.GUID = 0;

        if (onClosed != null)
        {
            onClosed();
        }
    }

    /// <summary>
    /// Moves the loaded parts out of the temporary root. It adds a `skin` container under the
    /// robot, calls `SaveChildren` on each `Horn` while the loaded nesting is still intact, and
    /// then reparents every `BaseComponent` directly under the container. Setting
    /// `Transform.parent` keeps each part's world pose, so nested parts become siblings without
    /// moving.
    /// </summary>
    private void _ReleaseHierachy(Transform trans)
    {
        var skinGo = new GameObject();
        skinGo.name = "skin";
        skinGo.transform.parent = CachedTransform;
        skinGo.transform.localPosition = Vector3.zero;
        skinGo.transform.localRotation = Quaternion.identity;
        skinGo.transform.localScale = Vector3.one;
        // The container takes the robot's layer.
        skinGo.layer = skinGo.transform.parent.gameObject.layer;
        skin = skinGo.transform;

        var horns = trans.GetComponentsInChildren<Horn>();
        foreach (var horn in horns)
        {
            horn.SaveChildren();
        }

        BaseComponent[] comps = null;

        comps = trans.GetComponentsInChildren<BaseComponent>();

        foreach (var comp in comps)
        {
            comp.transform.parent = skinGo.transform;
        }

        //Clear LoadDgn  graphic Object
        Destroy(trans.gameObject);
    }

    /// <summary>
    /// Wraps each control table in a new "joint" object at its servo's world pose. The table
    /// (renamed "body") and the servo are moved under that joint, and a billboard point is added. A
    /// second pass then gives duplicate IDs the next free number, and the list is sorted by ID at
    /// the end.
    /// </summary>
    private void _RebuildDeviceMap()
    {
        var robot = CachedTransform;

        // Maps each ID read from a control table to the first table that carried it.
        var guidTable = new Hashtable();
        var ctrlTables = robot.GetComponentsInChildren<CtrlTable>();
        foreach (var ctrlTable in ctrlTables)
        {
            var joint = new GameObject();
            joint.name = "joint";

            var servo = ctrlTable.servo.transform;

            joint.transform.parent = CachedTransform;
            // World pose is copied from the servo, so the joint's pivot is the servo.
            joint.transform.position = servo.position;
            joint.transform.rotation = servo.rotation;
            joint.transform.localScale = servo.localScale;
            joint.layer = joint.transform.parent.gameObject.layer;
            var skeletonJoint = joint.AddComponent<SkeletonJoint>();
            skeletonJoint.body = ctrlTable;
            skeletonJoint.horn = ctrlTable.servo;

            ctrlTable.transform.parent = joint.transform; // 所有控制表的父節點為SkeletonJoint, 再加一個BillboardPoint的空節點

            ctrlTable.name = "body";
            joints.Add(skeletonJoint);

            if(ctrlTable.servo != null)
            {
                ctrlTable.servo.transform.parent = joint.transform; // 把馬達移到骨架下
            }

            var bilboardPoint = _CreateObject("bilboardPoint", skeletonJoint.transform);
            bilboardPoint.localScale = Vector3.one;
            bilboardPoint.localRotation = Quaternion.identity;
            // The billboard point sits on the joint axis, at the body's local depth.
            bilboardPoint.localPosition = new Vector3(0, 0, skeletonJoint.body.transform.localPosition.z);
            skeletonJoint.bilboardPoint = bilboardPoint;

            var id = ctrlTable.ReadItemValue(ctrlTable.IdAddress);
            // Only the first table with a given ID claims it; later duplicates are left for the
            // second pass.
            if (!guidTable.ContainsKey(id))
            {
                guidTable.Add(id, ctrlTable);
            }
        }

        // Example: three tables read IDs 1, 1, 2. Pass one registers 1 and 2. Here the second
        // table with ID 1 finds 1 taken and then 2 taken, so it is written 3.
        foreach (var ctrlTable in ctrlTables)
        {
            var id = ctrlTable.ReadItemValue(ctrlTable.IdAddress);
            int newId = id;

            //Robot port conflict or id assigned
            if (guidTable.ContainsValue(ctrlTable)) continue;

            while (guidTable.ContainsKey(newId))
            {
                newId++;
            }

            if (id != newId)
            {
                // The control table is only written when the ID actually changed.
                ctrlTable.WriteItemValue(ctrlTable.IdAddress, newId);
            }

            guidTable.Add(newId, ctrlTable);
        }

        _Sort(joints);
    }

    private static void _Sort(List<SkeletonJoint> joints)
    {
        joints.Sort((j1, j2) =>
        {
            return j1.ID.CompareTo(j2.ID);
        });
    }

    /// <summary>
    /// Pairs each `ServoController` with the first unassigned `Horn` closer than one unit of the
    /// robot's x scale. For each pair it links horn and joint, derives the joint's assembly
    /// position from the horn part's rotation relative to the body, sets goal and saved position to
    /// it, and attaches the horn part and the horn's children as horn-side skins.
    /// </summary>
    public void HornAssignment()
    {
        var robot = CachedTransform;

        /* Use device controller to assemble horn parts */

        var joints = robot.GetComponentsInChildren<ServoController>();

        //defined a horns
        var horns = new List<Horn>();
        horns.AddRange(robot.GetComponentsInChildren<Horn>());
        Debug.Log("Horn : " + horns.Count);

        // Squared distances avoid a square root. Example: `lossyScale.x` 0.1 gives 0.01, so a horn
        // matches only if it lies within 0.1 world units.
        var sqrScale = robot.lossyScale.x*robot.lossyScale.x;
        foreach (var joint in joints)
        {
            foreach (var hornNode in horns)
            {
                var diff = joint.transform.position - hornNode.transform.position;
                if (diff.sqrMagnitude < sqrScale) //Using equation to judge could be faster then using build-in function.
                {
                    var hornTrans = hornNode.transform.parent;
                    var hornPart = hornTrans.GetComponent<Part>();
                    var skeletonJoint = joint.transform.parent.GetComponent<SkeletonJoint>();
                    var bodyPart = skeletonJoint.PartComponent;

                    hornNode.joint = skeletonJoint.transform;
                    joint.hornPart = hornTrans;

                    // The temporary object takes the horn part's rotation (identity local).
                    // Reparenting it keeps its world rotation, so its local rotation becomes the
                    // horn's rotation relative to the body.
                    var testObj = new GameObject();
                    testObj.transform.parent = hornTrans;
                    testObj.transform.localRotation = Quaternion.identity;
                    testObj.transform.parent = skeletonJoint.body.transform;
                    var euler = testObj.transform.localRotation.eulerAngles;

                    // The first axis whose angle is nonzero after rounding to three decimals is
                    // used. Z is the fallback, so an all-zero rotation also goes to the z case.
                    if (Math.Round(euler.x, 3) != 0)
                    {
                        skeletonJoint.AssemblyPosition = MotorDataHelper.Instance.GetInitValue(bodyPart.key, hornPart.key, euler.x);
                    }
                    else if (Math.Round(euler.y, 3) != 0)
                    {
                        skeletonJoint.AssemblyPosition = MotorDataHelper.Instance.GetInitValue(bodyPart.key, hornPart.key, euler.y);
                    }
                    else
                    {
                        skeletonJoint.AssemblyPosition = MotorDataHelper.Instance.GetInitValue(bodyPart.key, hornPart.key, euler.z);
                    }

                    // Goal and saved pose both start at the assembly pose.
                    joint.GoalValue = skeletonJoint.AssemblyPosition;
                    skeletonJoint.SavedPosition = skeletonJoint.AssemblyPosition;
                                        
                    Object.Destroy(testObj);

                    var skeletonSkin = hornTrans.GetComponent<SkeletonSkin>();
                    // `isHorn` is held false during `AddSkin` and set true only before `MoveSkin`;
                    // keep this order.
                    skeletonSkin.isHorn = false;
                    skeletonSkin.ParentType = AttachType.Horn;
                    skeletonJoint.AddSkin(skeletonSkin);
                    skeletonSkin.isHorn = true;
                    skeletonSkin.MoveSkin();

                    foreach (var child in hornNode.children)
                    {
                        child.isHorn = false;
                        child.ParentType = AttachType.Horn;
                        skeletonJoint.AddSkin(child);
                        child.isHorn = true;
                        child.MoveSkin();
                    }
                    // The `break` right after `Remove` ends the inner enumeration before the
                    // modified list is touched again. Removal makes each horn match at most one
                    // servo.
                    horns.Remove(hornNode);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Same pairing as `HornAssignment` but with no assembly-position computation, and a horn with
    /// null `children` is allowed; `LoadSknInUnityEditor` uses this one.
    /// </summary>
    public void HornAssignment2()
    {
        var robot = CachedTransform;

        /* Use device controller to assemble horn parts */

        var joints = robot.GetComponentsInChildren<ServoController>();

        //defined a horns
        var horns = new List<Horn>();
        horns.AddRange(robot.GetComponentsInChildren<Horn>());
        Debug.Log("Horn : " + horns.Count);

        var sqrScale = robot.lossyScale.x * robot.lossyScale.x;
        foreach (var joint in joints)
        {
            foreach (var hornNode in horns)
            {
                var diff = joint.transform.position - hornNode.transform.position;
                if (diff.sqrMagnitude < sqrScale) //Using equation to judge could be faster then using build-in function.
                {
                    var hornTrans = hornNode.transform.parent;
                    var skeletonJoint = joint.transform.parent.GetComponent<SkeletonJoint>();

                    hornNode.joint = skeletonJoint.transform;
                    joint.hornPart = hornTrans;

                    var skeletonSkin = hornTrans.GetComponent<SkeletonSkin>();
                    skeletonSkin.isHorn = false;
                    skeletonSkin.ParentType = AttachType.Horn;
                    skeletonJoint.AddSkin(skeletonSkin);
                    skeletonSkin.isHorn = true;
                    skeletonSkin.MoveSkin();

                    if (hornNode.children != null)
                    {
                        foreach (var child in hornNode.children)
                        {
                            child.isHorn = false;
                            child.ParentType = AttachType.Horn;
                            skeletonJoint.AddSkin(child);
                            child.isHorn = true;
                            child.MoveSkin();
                        }
                    }
                    horns.Remove(hornNode);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// Takes the world-space bounding box of the robot origin and every control table. Camera
    /// height comes from its vertical extent, and the radius from its largest span scaled back by
    /// the robot's x scale.
    /// </summary>
    public void CalculateCameraDistance()
    {
        var min = CachedTransform.position;
        var max = CachedTransform.position;

        var joints = GetComponentsInChildren<CtrlTable>();

        foreach (var joint in joints)
        {
            if (joint.transform.position.x < min.x)
                min.x = joint.transform.position.x;
            if (joint.transform.position.y < min.y)
                min.y = joint.transform.position.y;
            if (joint.transform.position.z < min.z)
                min.z = joint.transform.position.z;

            if (joint.transform.position.x > max.x)
                max.x = joint.transform.position.x;
            if (joint.transform.position.y > max.y)
                max.y = joint.transform.position.y;
            if (joint.transform.position.z > max.z)
                max.z = joint.transform.position.z;
        }

        var rangeX = max.x - min.x;

        // The Y and Z spans are reduced by fixed cosine factors before the largest span is chosen.
        var rangeY = (max.y - min.y) * Mathf.Cos(0.5183628f);

        var rangeZ = (max.z - min.z) * Mathf.Cos(1.0367256f);

        const float offsetRatio = 0.6f;

        // Example: min.y 0 and max.y 10 give a height of 6.
        var centerY = max.y * offsetRatio + min.y * (1 - offsetRatio);

        // Example: the largest span is 200 at scale 1, giving (200 + 100) / 32 = 9.375. A span of
        // 50 gives 4.69, which the clamp below raises to 6.
        var rad = (Mathf.Max(rangeX, rangeY, rangeZ) / CachedTransform.lossyScale.x + 100f) / 32f;

        if (rad < 6.0f) rad = 6.0f;

        else if (rad > 15f) rad = 15.0f;

        _cameraHeight = centerY;
        _cameraRadius = rad;
    }

    #endregion

    #region Saving

    /// <summary>
    /// An empty path writes nothing. The whole document is built in memory first, and write errors
    /// are logged, not thrown.
    /// </summary>
    public void Save(string path)
    {
        if (string.IsNullOrEmpty(path)) return;

        Debug.Log("Save Path : " + path);

        var xmldoc = new XmlDocument();
        _Save(xmldoc);
        if (xmldoc == null) Debug.LogError("xmldoc is null");
        try
        {
            xmldoc.Save(path);
        }
        catch (Exception ex)
        {
            Debug.LogError(ex.Message);
        }
    }

    private void _Save(XmlDocument xmldoc)
    {
        // The declaration must be the document's first node, so it is appended before the root.
        xmldoc.AppendChild(MakeXmlDecl(xmldoc));
        xmldoc.AppendChild(MakeDesignRoot(xmldoc));
    }

    public XmlDeclaration MakeXmlDecl(XmlDocument xmldoc)
    {
        var xmldecl = xmldoc.CreateXmlDeclaration("1.0", null, null);
        xmldecl.Encoding = "UTF-8";
        xmldecl.Standalone = "yes";
        return xmldecl;
    }

    /// <summary>
    /// Writes the name and controller attributes, then the image, hierarchy, skin and gait
    /// children; the skeleton loaders find these children by name.
    /// </summary>
    public XmlElement MakeDesignRoot(XmlDocument xmldoc)
    {
        XmlAttribute xmlAttr;

        var xmlDesignRoot = xmldoc.CreateElement("DesignRoot");

        xmlAttr = xmldoc.CreateAttribute("name");
        xmlAttr.Value = string.IsNullOrEmpty(name) ? string.Empty : name;
        xmlDesignRoot.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("controller");
        xmlAttr.Value = controller;
        xmlDesignRoot.Attributes.Append(xmlAttr);

        _SavePreview(xmldoc, xmlDesignRoot, image);
        _SaveJoints(xmldoc, xmlDesignRoot, joints);
        // Skins are gathered fresh from the hierarchy, not taken from the inherited `skins` list.
        _SaveSkins(xmldoc, xmlDesignRoot, GetComponentsInChildren<SkeletonSkin>());
        _SaveGait(xmldoc, xmlDesignRoot, _gaitSkins);

        return xmlDesignRoot;
    }

    /// <summary>
    /// Writes one point per gait skin, holding its component guid; `_LoadGaits` matches these guids
    /// back to loaded components.
    /// </summary>
    private void _SaveGait(XmlDocument xmldoc, XmlElement xmlDesignRoot, List<SkeletonSkin> gaitSkins)
    {
        var xmlGait = xmldoc.CreateElement("gait");
        for (var i = 0; i < gaitSkins.Count; i++)
        {
            var baseComp = gaitSkins[i].GetComponent<BaseComponent>();
            var xmlPoint = xmldoc.CreateElement("point");

            var xmlAttr = xmldoc.CreateAttribute("guid");
            xmlAttr.Value = baseComp.guid.ToString();
            xmlPoint.Attributes.Append(xmlAttr);

            xmlGait.AppendChild(xmlPoint);
        }
        xmlDesignRoot.AppendChild(xmlGait);
    }

    /// <summary>
    /// The root element carries key "Root" and id 255, matching the robot's fixed `ID`; each joint
    /// is a child of it.
    /// </summary>
    private void _SaveJoints(XmlDocument xmldoc, XmlElement xmlDesignRoot, List<SkeletonJoint> joints)
    {
        var xmlHierarchy = xmldoc.CreateElement("hierarchy");

        var xmlAttr = xmldoc.CreateAttribute("key");
        xmlAttr.Value = "Root";
        xmlHierarchy.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("id");
        xmlAttr.Value = "255";
        xmlHierarchy.Attributes.Append(xmlAttr);

        foreach (var joint in joints)
        {
            _SaveJoint(xmldoc, xmlHierarchy, joint);
        }

        xmlDesignRoot.AppendChild(xmlHierarchy);
    }

    private void _SaveSkins(XmlDocument xmldoc, XmlElement xmlDesignRoot, SkeletonSkin[] skeletonSkins)
    {
        var xmlSkin = xmldoc.CreateElement("skin");

        var xmlAttr = xmldoc.CreateAttribute("count");
        // `count` is the number of skins passed in; `_SaveSkin` may still skip those without a
        // `BaseComponent`.
        xmlAttr.Value = skeletonSkins != null ? skeletonSkins.Length.ToString() : "0";
        xmlSkin.Attributes.Append(xmlAttr);

        foreach (var skin in skeletonSkins)
        {
            _SaveSkin(xmldoc, xmlSkin, skin);
        }
        xmlDesignRoot.AppendChild(xmlSkin);
    }

    /// <summary>
    /// An absent image leaves the element empty, which `_LoadPreview` reads back as no image.
    /// </summary>
    private void _SavePreview(XmlDocument xmldoc, XmlElement xmlDesignRoot, Texture2D image)
    {
        var xmlImage = xmldoc.CreateElement("image");

        if (image != null)
        {
            xmlImage.InnerXml = Convert.ToBase64String(image.EncodeToPNG());
        }

        xmlDesignRoot.AppendChild(xmlImage);
    }

    /// <summary>
    /// Writes one joint: ID, mirror ID, parent ID, attach side, fixed flag, assembly pose (value0)
    /// and saved pose (value1). It also writes a body child with the actuator key and the body's
    /// local pose, and a horn child with the horn part key and the joint's own local pose.
    /// `_LoadJoints` applies these poses back to the same transforms.
    /// </summary>
    private void _SaveJoint(XmlDocument xmldoc, XmlElement xmlParent, SkeletonJoint joint)
    {
        XmlAttribute xmlAttr;
        var jTrans = joint.transform;
        var servo = joint.horn;

        var xmlJoint = xmldoc.CreateElement("joint");
        
        xmlAttr = xmldoc.CreateAttribute("id");
        xmlAttr.Value = joint.ID.ToString();
        xmlJoint.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("mirror");
        xmlAttr.Value = joint.MirrorID.ToString();
        xmlJoint.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("parent");
        xmlAttr.Value = joint.ParentNode.ID.ToString();
        xmlJoint.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("bodyOrhorn");
        // "True" means the joint hangs on its parent's body, "False" on its horn; `bool.Parse`
        // reads it back on load.
        xmlAttr.Value = joint.ParentType == AttachType.Body ? bool.TrueString : bool.FalseString;
        xmlJoint.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("fixed");
        xmlAttr.Value = servo.fixedBody.ToString();
        xmlJoint.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("value0");
        // `_LoadJoints` reads value0 back as `GoalPosition`.
        xmlAttr.Value = joint.AssemblyPosition.ToString();
        xmlJoint.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("value1");
        xmlAttr.Value = joint.SavedPosition.ToString();
        xmlJoint.Attributes.Append(xmlAttr);
            
        //save body
        var xmlBody = xmldoc.CreateElement("body");
        var bodyComp = joint.PartComponent;
        if (bodyComp != null)
        {
            var bodyTrans = bodyComp.transform;

            xmlAttr = xmldoc.CreateAttribute("key");
            xmlAttr.Value = bodyComp.key;
            xmlBody.Attributes.Append(xmlAttr);
            
            xmlAttr = xmldoc.CreateAttribute("pos");
            xmlAttr.Value = Common.VectorToString(bodyTrans.localPosition);
            xmlBody.Attributes.Append(xmlAttr);

            xmlAttr = xmldoc.CreateAttribute("rot");
            xmlAttr.Value = Common.QuaternionToString(bodyTrans.localRotation);
            xmlBody.Attributes.Append(xmlAttr);
        }
        xmlJoint.AppendChild(xmlBody);
            
        //save horn
        var xmlHorn = xmldoc.CreateElement("horn");
        // `hornPart` is assigned by `HornAssignment`, so this save expects horns to have been
        // matched.
        var hornComp = servo.hornPart.GetComponent<Part>();
        if (hornComp != null)
        {
            xmlAttr = xmldoc.CreateAttribute("key");
            xmlAttr.Value = hornComp.key;
            xmlHorn.Attributes.Append(xmlAttr);

            xmlAttr = xmldoc.CreateAttribute("pos");
            // These are the joint transform's pose relative to its parent, not the horn part's
            // pose.
            xmlAttr.Value = Common.VectorToString(jTrans.localPosition);
            xmlHorn.Attributes.Append(xmlAttr);

            xmlAttr = xmldoc.CreateAttribute("rot");
            xmlAttr.Value = Common.QuaternionToString(jTrans.localRotation);
            xmlHorn.Attributes.Append(xmlAttr);
        }
        xmlJoint.AppendChild(xmlHorn);

        xmlParent.AppendChild(xmlJoint);
    }

    /// <summary>
    /// Writes one skin as an `object` element. The type comes from the component class, and the
    /// attach side and parent ID come from the skin's `ParentType` and `ParentID`. Local position
    /// and rotation are written as text through `Common`.
    /// </summary>
    private void _SaveSkin(XmlDocument xmldoc, XmlElement xmlParent, SkeletonSkin skin)
    {
        XmlAttribute xmlAttr;
        var trans = skin.transform;
        var baseComp = skin.GetComponent<BaseComponent>();

        // Skins without a `BaseComponent` are left out of the file.
        if (baseComp == null)
            return;

        var xmlSkin = xmldoc.CreateElement("object");

        xmlAttr = xmldoc.CreateAttribute("type");
        // Defaults to "part"; the cable check runs last, so it wins if both matched.
        var type = "part";
        if (baseComp is Fixer) type = "fixer";
        if (baseComp is Cable) type = "cable";
        xmlAttr.Value = type;
        xmlSkin.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("category");
        xmlAttr.Value = string.IsNullOrEmpty(baseComp.category) ? string.Empty : baseComp.category;
        xmlSkin.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("key");
        xmlAttr.Value = string.IsNullOrEmpty(baseComp.key) ? string.Empty : baseComp.key;
        xmlSkin.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("guid");
        xmlAttr.Value = baseComp.guid.ToString();
        xmlSkin.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("bodyOrhorn");
        // look up query
        var look_skin = skin;
        var look_ptrans = trans.parent;
        while (look_skin == null && look_ptrans != transform)
        {
            look_skin = look_ptrans.GetComponent<SkeletonSkin>();
            look_ptrans = look_ptrans.parent;
        }
        xmlAttr.Value = look_skin != null && look_skin.ParentType == AttachType.Horn ? false.ToString() : true.ToString();
        xmlSkin.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("parent");
        // With no skin found, the parent is the robot root, 255.
        xmlAttr.Value = look_skin != null ? look_skin.ParentID.ToString() : "255";
        xmlSkin.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("pos");
        xmlAttr.Value = Common.VectorToString(trans.localPosition);
        xmlSkin.Attributes.Append(xmlAttr);

        xmlAttr = xmldoc.CreateAttribute("rot");
        xmlAttr.Value = Common.QuaternionToString(trans.localRotation);
        xmlSkin.Attributes.Append(xmlAttr);

        xmlParent.AppendChild(xmlSkin);
    }

    #endregion

    #region Loading Async

    /// <summary>
    /// Reads the file with external resolution turned off. If reading throws, it sets `_loadFailed`
    /// and stops before `ResetRobot`, so the current robot stays in place.
    /// </summary>
    protected IEnumerator _LoadDgnByPath(string path)
    {
        if (string.IsNullOrEmpty(path)) yield break;
        var xmldoc = new XmlDocument();
        xmldoc.XmlResolver = null;
        try
        {
            xmldoc.Load(path);
        }
        catch(Exception ex)
        {
            Debug.Log(ex.Message);
            _loadFailed = true;
            yield break;
        }
        // Waits for the nested build coroutine, so the runner's next step sees a finished robot.
        yield return StartCoroutine(_LoadDgnAsync(xmldoc));
    }

    /// <summary>
    /// Same as the path version, but read errors are only logged and `_loadFailed` is not set.
    /// </summary>
    protected IEnumerator _LoadDgnByTextAsset(TextAsset asset)
    {
        if (asset == null) yield break;
        var xmldoc = new XmlDocument();
        try
        {
            var strReader = new StringReader(asset.text);
            xmldoc.Load(XmlReader.Create(strReader));
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            yield break;
        }
        yield return StartCoroutine(_LoadDgnAsync(xmldoc));
    }

    /// <summary>
    /// Resets, reads the general fields, view and image, and builds every object under a temporary
    /// "Robot" root, one top-level object per frame. It then rotates and attaches the root, waits a
    /// frame and flattens the parts into the `skin` container.
    /// </summary>
    protected IEnumerator _LoadDgnAsync(XmlDocument xmldoc)
    {
        ResetRobot();

        // The General element must exist; its attributes are read without a null check on the
        // element.
        var xmlGeneral = (XmlElement) xmldoc.SelectSingleNode("/Robot/General");
        name = xmlGeneral.Attributes["name"] != null ? xmlGeneral.Attributes["name"].Value : string.Empty;
        author = xmlGeneral.Attributes["author"] != null ? xmlGeneral.Attributes["author"].Value : string.Empty;
        description = xmlGeneral.Attributes["desc"] != null ? xmlGeneral.Attributes["desc"].Value : string.Empty;

        //View
        var xmlView = (XmlElement)xmldoc.SelectSingleNode("/Robot/General/View");
        if (xmlView != null)
        {
            viewPos = Common.StringToVector(xmlView.Attributes["position"].Value);
            viewLookAtPos = Common.StringToVector(xmlView.Attributes["target"].Value);
            // Examples: direction (10,0,0) is 90° from forward, x not negative, so -90 + 180 = 90.
            // Direction (-3,0,0) gives 90 + 180 = 270. Direction (-1,0,-5), about 169°, rounds to
            // 180 and gives 360, wrapped to 0.
            var direction = viewPos - viewLookAtPos;
            var angle = Vector3.Angle(direction.normalized, Vector3.forward);
            var normal = (float)Math.Round(angle / 90) * 90f;
            var variation = direction.x < 0 ? normal + 180 : -normal + 180;
            rotationAngle = ((variation) >= 360) ? variation - 360 : variation;
        }

        //General
        var xmlImage = (XmlElement)xmldoc.SelectSingleNode("/Robot/General/Image");
        if (xmlImage != null && !string.IsNullOrEmpty(xmlImage.InnerXml))
        {
            if (image == null)
                image = new Texture2D(160, 160, TextureFormat.ARGB32, false);
            // `LoadImage` replaces the 160x160 placeholder with the decoded image's size.
            image.LoadImage(Convert.FromBase64String(xmlImage.InnerXml));
        }

        var robot = new GameObject();
        robot.name = "Robot";

        var xmlNodes = xmldoc.SelectNodes("/Robot/Objects/object");
        if (xmlNodes != null)
        {
            foreach (XmlElement child in xmlNodes)
            {
                _LoadObject(child, robot.transform);
                // Yielding after each top-level object spreads a large file over several frames.
                yield return null;
            }
        }

        // The rotation is applied before parenting; parenting keeps world pose, and then local
        // position and scale are reset.
        robot.transform.Rotate(Vector3.up, rotationAngle, Space.Self);
        robot.transform.parent = transform;
        robot.transform.localPosition = Vector3.zero;
        robot.transform.localScale = Vector3.one;

        // `Destroy` calls made in `_LoadObject` take effect only at the end of a frame; this wait
        // keeps those objects out of the component search in `_ReleaseHierachy`.
        yield return null;

        _ReleaseHierachy(robot.transform);
    }

    /// <summary>
    /// Creates one object on the "3D" layer at the file's local pose. It takes a guid and adds a
    /// component by type, with the asset loaded from Resources. It then applies control table
    /// defaults or adds a body skin, and recurses into nested objects. Nested objects under an
    /// excluded, destroyed object are created but then destroyed along with it.
    /// </summary>
    protected void _LoadObject(XmlElement xmlObject, Transform parent)
    {
        var option = LoadOption.Skeleton;
        var noComponent = false;

        var go = new GameObject();
        go.layer = LayerMask.NameToLayer("3D");
        go.transform.parent = parent;
        go.transform.localPosition = Common.StringToVector(xmlObject.Attributes["position"].Value);
        go.transform.localRotation = Common.StringToQuaternion(xmlObject.Attributes["rotation"].Value);

        var type = xmlObject.Attributes["type"].Value;
        int guid;
        try
        {
            // A parsed guid pushes the counter past it. Example: guid 5 sets `Common.GUID` to 6,
            // and a following object with no guid takes 6 and leaves 7.
            guid = int.Parse(xmlObject.Attributes["guid"].Value);
            //update guid max on upload, otherwise upload duplicate guids will effect each other.
            if (guid >= Common.GUID) Common.GUID = guid + 1;
        }
        catch (Exception)
        {
            guid = Common.GUID++;
        }

        if (type.Equals("part"))
        {
            try
            {
                var key = xmlObject.Attributes["key"].Value;

                //Exception
                if (key == "bio_WA_gr" || key == "bp_F55")
                {
                    noComponent = true;
                    Destroy(go);
                }
                else
                {
                    var partComp = go.AddComponent<Part>();
                    partComp.guid = guid;
                    go.AddComponent<MeshCollider>();
                    var category = xmlObject.Attributes["category"].Value;
                    var path = "XML/Part/" + category + "/" + xmlObject.Attributes["key"].Value;
                    partComp.xml = (TextAsset) Resources.Load(path, typeof (TextAsset));
                    // A missing asset is only logged; `Load` is still called.
                    if (partComp.xml == null) Debug.Log("Can not find " + path + ", guid : " + guid);
                    partComp.Load(option);

                    // Recorded as the design's controller name.
                    if (category.ToLower().Equals("controller"))
                    {
                        controller = partComp.name;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in this branch, such as a missing attribute or a failed load, is
                // logged with the guid; the object keeps whatever was already added.
                Debug.Log("Error : " + ex.Message + ", guid : " + guid);
            }
        }
        else if (type.Equals("fixer"))
        {
            var fixerComp = go.AddComponent<Fixer>();
            fixerComp.guid = guid;
            var posKey = xmlObject.Attributes["key"].Value;

            if (viewConnector) //Load Connector
            {
                var path = "XML/Fixer/" + posKey;
                fixerComp.xml = (TextAsset)Resources.Load(path, typeof(TextAsset));
                if (fixerComp.xml == null) Debug.Log("Can not find " + path + ", guid : " + guid);
                fixerComp.Load(option);
            }
            else
            {
                /* Delete unused fixers, eg. connectors */
                //Exception
                if (posKey.ToLower().Contains("horn"))
                {

                    var path = "XML/Fixer/" + posKey;
                    fixerComp.xml = (TextAsset)Resources.Load(path, typeof(TextAsset));
                    if (fixerComp.xml == null) Debug.Log("Can not find " + path + ", guid : " + guid);
                    fixerComp.Load(option);
                }
                else
                {
                    noComponent = true;
                    Destroy(go);
                }
            }
        }
        else if (type.Equals("cable"))
        {
            var cableKey = xmlObject.Attributes["key"].Value;
            // Cables load only with connectors shown, or for the battery key.
            if (viewConnector || cableKey.Equals("dream_Li_ionBattery_w"))
            {
                var cableComp = go.AddComponent<Cable>();
                cableComp.guid = guid;
                go.AddComponent<MeshCollider>();
                var path = "XML/Cable/" + cableKey;
                cableComp.xml = (TextAsset) Resources.Load(path, typeof (TextAsset));
                if (cableComp.xml == null) Debug.Log("Can not find " + path + ", guid : " + guid);
                cableComp.Load(option);
            }
            else
            {
                noComponent = true;
                Destroy(go);
            }
        }
        else if (type == "group")
        {
            // Groups get no component; their members arrive through the recursion below.
            go.name = "Group";
        }

        var xmlDefaults = xmlObject.SelectNodes("item");
        // An object with `item` elements never receives a skin. Its defaults apply only if it
        // carries a `CtrlTable`.
        if (xmlDefaults.Count > 0)
        {
            var ctrlTable = go.GetComponent<CtrlTable>();
            if (ctrlTable != null)
            {
                foreach (XmlElement xmlDefault in xmlDefaults)
                {
                    var itemCtrl = ctrlTable.GetItem(int.Parse(xmlDefault.Attributes["address"].Value));
                    itemCtrl.initValue = int.Parse(xmlDefault.Attributes["default"].Value);
                    // `Reset` is called after the new default is set, so the item takes the file's
                    // default.
                    itemCtrl.Reset();
                }
            }
        }
        else if (go != null && !noComponent && go.renderer != null)
        {
            // Rendered objects become body-side skins of the robot itself.
            var skin2 = go.AddComponent<SkeletonSkin>();
            skin2.Parent = this;
            skin2.Parent.AddSkin(skin2);
            skin2.ParentType = AttachType.Body;
            skin2.SaveMaterial();
        }

        var subGroups = xmlObject.SelectNodes("object");
        foreach (XmlElement child in subGroups)
        {
            _LoadObject(child, go.transform);
        }
    }

    #endregion

    #region Loading For SknLoader

    /// <summary>
    /// Synchronously loads `xml` in Motion mode, matches horns and rebuilds the gait. It then
    /// writes each joint's ID into its control table's ID item and hands mirror IDs to
    /// `OldSkeletonRobot`. It strips joints, billboard points, skins and mesh colliders, turns all
    /// children 90° about the vertical axis around the robot position, disables the emulator and
    /// finally removes this component.
    /// </summary>
    public void LoadSknInUnityEditor()
    {
        Debug.Log(xml);
        var xmldoc = new XmlDocument();
        xmldoc.XmlResolver = null;
        try
        {
            // A parse error is only logged; the code below then reads from the empty document.
            xmldoc.LoadXml(xml.text);
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
        }

        LoadSknInMotionEditor((XmlElement)xmldoc.SelectSingleNode("/DesignRoot"));

        HornAssignment2();
        RefreshGait();

        gameObject.name = name;

        var skeletonJoints = GetComponentsInChildren<SkeletonJoint>();

        var mirrorTable = new SortedDictionary<int, int>();

        for (var i = 0; i < skeletonJoints.Length; i++)
        {
            var joint = skeletonJoints[i];
            var ctrlTable = joint.body;
            for (int j = 0; j < ctrlTable.items.Length; j++)
            {
                if (ctrlTable.items[j].address == ctrlTable.IdAddress)
                {
                    ctrlTable.items[j].initValue = joint.ID;
                    // Joint IDs must be unique here; a duplicate makes `Add` throw.
                    mirrorTable.Add(joint.ID, joint.MirrorID);
                    break;
                }
            }

            var servo = joint.body.servo;
            // Clears the reference that `HornAssignment2` set, before the joint is removed.
            servo.hornPart = null;

            DestroyImmediate(joint.bilboardPoint.gameObject);
            DestroyImmediate(joint);
        }

        var skins = GetComponentsInChildren<SkeletonSkin>();
        foreach (var skin in skins)
        {
            DestroyImmediate(skin);
        }

        var colliders = GetComponentsInChildren<MeshCollider>();
        foreach (var col in colliders)
        {
            DestroyImmediate(col);
        }


        /* Apply new setting value */
        var motionCom = GetComponent<OldSkeletonRobot>();

        if(motionCom == null) motionCom = gameObject.AddComponent<OldSkeletonRobot>();

        motionCom.refreshNow = true;

        motionCom.mirrorIDs = new List<int>();

        // Sorted by key, so the list follows ascending joint ID. Example: joint 3 mirrors 4 and
        // joint 1 mirrors 2, giving [2, 4].
        foreach (var mirrorID in mirrorTable.Values)
        {
            motionCom.mirrorIDs.Add(mirrorID);
        }

        // The children are copied first because reparenting changes the child indices.
        var transGroup = new List<Transform>();
        for (var i = 0; i < CachedTransform.childCount; i++)
        {
            transGroup.Add(CachedTransform.GetChild(i));
        }

        var center = new GameObject().transform;
        center.position = CachedTransform.position;
        // Children keep their world pose when attached at -90°. Setting the pivot back to identity
        // then turns them all by +90° about Y around the robot position.
        center.rotation = Quaternion.Euler(0, -90, 0);

        for (var i = 0; i < transGroup.Count; i++)
        {
            transGroup[i].parent = center;
        }

        center.rotation = Quaternion.identity;

        for (var i = 0; i < transGroup.Count; i++)
        {
            transGroup[i].parent = CachedTransform;
        }

        DestroyImmediate(center.gameObject);

        // `RefreshGait` above added this emulator, so it exists here.
        GetComponent<MotionEmulator2>().IsEnable = false;

        // The component removes itself, so it must not be used after this call.
        DestroyImmediate(this);
    }

    /// <summary>
    /// Synchronous load in Motion mode; the element is also kept in the static `xmlData`.
    /// </summary>
    public void LoadSknInMotionEditor(XmlElement xmlElem)
    {
        xmlData = xmlElem;
        _LoadSKN(xmlElem, SkeletonLoadOption.Motion);
    }

    /// <summary>
    /// Load the path of model file (.skn) asynchronously, Also it will make collider.
    /// </summary>
    /// <param name="path"></param>
    public void LoadSknInSkeletonEditor(string path)
    {
        // Loads in Edit mode, which gives each part a mesh collider, then runs the completion step
        // once the coroutine ends.
        new CoroutineRunner(this)
            .Add(_LoadSknAsync(path, SkeletonLoadOption.Edit))
            .Add(() =>
            {
                if (_FailedToLoad()) return;
                // HornAssignment puts each saved pose at the assembly pose; the file's (value1) stays.
                var savedPositions = joints.ConvertAll(joint => joint.SavedPosition);
                HornAssignment();
                // `HornAssignment` leaves the order of `joints` unchanged, so index i still names
                // the same joint.
                for (var i = 0; i < joints.Count; i++) joints[i].SavedPosition = savedPositions[i];
                CalculateCameraDistance();

                if (onLoaded != null)
                {
                    onLoaded();
                }
            })
            .RunCoroutine();
    }

    /// <summary>
    /// Reads the file with external resolution turned off; on failure it sets `_loadFailed` and
    /// leaves the robot as it was.
    /// </summary>
    private IEnumerator _LoadSknAsync(string path, SkeletonLoadOption skeletonLoadOption)
    {
        if (string.IsNullOrEmpty(path)) yield break;
        var xmldoc = new XmlDocument();
        xmldoc.XmlResolver = null;
        try
        {
            xmldoc.Load(path);
        }
        catch (Exception ex)
        {
            Debug.Log(ex.Message);
            _loadFailed = true;
            yield break;
        }

        var designRoot = (XmlElement)xmldoc.SelectSingleNode("/DesignRoot");
        yield return StartCoroutine(_LoadSknAsync(designRoot, skeletonLoadOption));
    }

    /// <summary>
    /// Same stages as `_LoadSKN`, one frame apart. Joints must be assigned to the field before
    /// skins, because `_LoadSkins` parents skins under joints through `_FindParentTransform` and
    /// `_FindNode`. Gaits come after skins because they match guids on components already in the
    /// hierarchy.
    /// </summary>
    private IEnumerator _LoadSknAsync(XmlElement xmlElem, SkeletonLoadOption loadOption)
    {
        ResetRobot();

        name = xmlElem.Attributes["name"].Value;
        controller = xmlElem.Attributes["controller"].Value;

        image = _LoadPreview(xmlElem["image"]);
        yield return null;

        joints = _LoadJoints(xmlElem["hierarchy"], loadOption);
        yield return null;

        skin = _LoadSkins(xmlElem["skin"], loadOption);
        yield return null;

        _gaitSkins = _LoadGaits(xmlElem["gait"], GetComponentsInChildren<BaseComponent>());

        _LoadCollider(loadOption);
    }

    /// <summary>
    /// Synchronous version of the `DesignRoot` load, with the same stage order.
    /// </summary>
    private void _LoadSKN(XmlElement xmlElem, SkeletonLoadOption loadOption)
    {
        ResetRobot();
        
        name = xmlElem.Attributes["name"].Value;
        controller = xmlElem.Attributes["controller"].Value;

        image = _LoadPreview(xmlElem["image"]);
        joints = _LoadJoints(xmlElem["hierarchy"], loadOption);
        skin = _LoadSkins(xmlElem["skin"], loadOption);

        _gaitSkins = _LoadGaits(xmlElem["gait"], GetComponentsInChildren<BaseComponent>());

        _LoadCollider(loadOption);
    }

    /// <summary>
    /// Only Motion mode merges colliders, per joint and then for the robot; Edit mode relies on the
    /// mesh colliders added per part.
    /// </summary>
    private void _LoadCollider(SkeletonLoadOption loadOption)
    {
        if (loadOption == SkeletonLoadOption.Motion)
        {
            foreach (var joint in joints)
            {
                joint.CombineCollider();
            }

            CombineCollider();
        }
    }

    /// <summary>
    /// Each point's guid is matched to the first component with that guid. Points with no match are
    /// dropped, and a match without a `SkeletonSkin` adds null.
    /// </summary>
    private List<SkeletonSkin> _LoadGaits(XmlElement gait, BaseComponent[] baseComponents)
    {
        var gaitSkins = new List<SkeletonSkin>();
        foreach (XmlNode point in gait.ChildNodes)
        {
            var guid = int.Parse(point.Attributes["guid"].Value);
            foreach (var baseComp in baseComponents)
            {
                if (baseComp.guid == guid)
                {
                    gaitSkins.Add(baseComp.GetComponent<SkeletonSkin>());
                    break;
                }
            }
        }
        return gaitSkins;
    }

    /// <summary>
    /// Loads each skin element from Resources under the `skin` container. It then parents it to the
    /// body or horn of the joint named by its parent ID, or leaves it in the container when no
    /// joint matches, and applies its local pose. Example path: type "part", category "Frame", key
    /// "k" gives "XML/part/Frame/k"; an empty category drops that segment.
    /// </summary>
    private Transform _LoadSkins(XmlElement skin, SkeletonLoadOption skeletonLoadOption)
    {
        var skins = _CreateObject("skin", transform);

        skins.parent = transform;
        skins.localScale = Vector3.one;
        skins.localPosition = Vector3.zero;
        skins.localRotation = Quaternion.identity;

        foreach (XmlNode skinNode in skin.ChildNodes)
        {
            var isHorn = false;
            var type = skinNode.Attributes["type"].Value;
            var cate = skinNode.Attributes["category"].Value;
            var key = skinNode.Attributes["key"].Value;
            var guid = int.Parse(skinNode.Attributes["guid"].Value);


            var path = string.IsNullOrEmpty(cate) ? string.Format("XML/{0}/{1}", type, key) : string.Format("XML/{0}/{1}/{2}", type, cate, key);
            var assembly = (TextAsset)Resources.Load(path, typeof(TextAsset));
            if (assembly == null)
            {
                Debug.LogError("Can not find " + path + ":" + key);
            }

            Transform trans = null;
            // Parts always load; cables need connectors shown or the battery key. Fixers never
            // load in Motion mode and otherwise need connectors shown or a "horn" key; only fixers
            // get `isHorn`.
            if (type == "part")
            {
                trans = _LoadPart(key, assembly, guid, skeletonLoadOption);
            }
            else if (type == "cable" && (viewConnector || key == "dream_Li_ionBattery_w"))
            {
                trans = _LoadCable(key, assembly, guid, skeletonLoadOption);
            }
            else if (type == "fixer" && skeletonLoadOption != SkeletonLoadOption.Motion)
            {
                if (viewConnector || key.ToLower().Contains("horn"))
                {
                    trans = _LoadFixer(key, assembly, guid, skeletonLoadOption);
                    isHorn = true;
                }
            }

            if (trans != null)
            {
                var bodyOrHorn = bool.Parse(skinNode.Attributes["bodyOrhorn"].Value);
                var parent = int.Parse(skinNode.Attributes["parent"].Value);
                var trans2 = _FindParentTransform(joints, bodyOrHorn, parent);

                trans.parent = trans2 != null ? trans2 : skins;
                trans.localScale = Vector3.one;
                trans.localPosition = _StringToVector3(skinNode.Attributes["pos"].Value);
                trans.localRotation = _StringToQuaternion(skinNode.Attributes["rot"].Value);

                var skinComp = trans.gameObject.AddComponent<SkeletonSkin>();
                // `_FindNode` falls back to the robot itself, so a skin always has a parent node.
                skinComp.Parent = _FindNode(parent);
                skinComp.Parent.AddSkin(skinComp);
                skinComp.ParentType = bodyOrHorn ? AttachType.Body : AttachType.Horn;
                skinComp.SaveMaterial();
                // Skins attached to the robot root (255) are never marked as horn.
                skinComp.isHorn = parent != 0xff ? isHorn : false;
            }
        }

        // In Motion mode every port is removed except those whose key contains "eye".
        if (skeletonLoadOption == SkeletonLoadOption.Motion)
        {
            var ports = GetComponentsInChildren<Port>();
            foreach (var port in ports)
            {
                if (port.key.ToLower().Contains("eye")) continue;
                Destroy(port.gameObject);
            }
        }

        return skins;
    }

    /// <summary>
    /// First creates every joint under the robot, loading its actuator body, servo, IDs and poses,
    /// and records each joint's parent data. A second pass then attaches each joint to its parent's
    /// body or horn, so a parent may appear later in the file than its child.
    /// </summary>
    private List<SkeletonJoint> _LoadJoints(XmlElement skeleton, SkeletonLoadOption skeletonLoadOption)
    {
        var result = new List<SkeletonJoint>();

        var key = skeleton.Attributes["key"].Value;
        var id = int.Parse(skeleton.Attributes["id"].Value);
        Debug.Log(string.Format("Load SKN - Robot : Name={0}, Controller={1}, Key={2}, ID={3}", name, controller, key, id));

        var parents = new List<int>();
        var bodyhorns = new List<bool>();
        var positions = new List<Vector3>();
        var rotations = new List<Quaternion>();

        foreach (XmlNode xmlJoint in skeleton.ChildNodes)
        {
            var xmlBody = xmlJoint["body"];
            var xmlHorn = xmlJoint["horn"];

            var graObj = _CreateObject("joint", transform);
            var joint = graObj.gameObject.AddComponent<global::SkeletonJoint>();
            // A missing mirror attribute gives -1.
            joint.MirrorID = xmlJoint.Attributes["mirror"] == null ? -1 : int.Parse(xmlJoint.Attributes["mirror"].Value);

            /* Load Body Trans */
            var body = _CreateObject("body", graObj);
            var bodyPart = body.gameObject.AddComponent<Part>();

            // Bodies are always loaded from the Actuator category.
            var path = "XML/Part/Actuator/" + xmlBody.Attributes["key"].Value;
            bodyPart.xml = (TextAsset)Resources.Load(path, typeof(TextAsset));

            if (bodyPart.xml == null)
            {
                Debug.Log("Can not find " + path);
            }

            bodyPart.Load(LoadOption.Skeleton);

            if (skeletonLoadOption == SkeletonLoadOption.Edit)
            {
                body.gameObject.AddComponent<MeshCollider>();
            }

            body.localPosition = _StringToVector3(xmlBody.Attributes["pos"].Value);
            body.localRotation = _StringToQuaternion(xmlBody.Attributes["rot"].Value);

            var ctrlTable = bodyPart.GetComponent<CtrlTable>();

            joint.body = ctrlTable;
            joint.horn = ctrlTable.servo;
            joint.horn.fixedBody = bool.Parse(xmlJoint.Attributes["fixed"].Value);
            // A missing value1 gives a saved position of 512.
            joint.SavedPosition = xmlJoint.Attributes["value1"] == null ? 512 : int.Parse(xmlJoint.Attributes["value1"].Value);

            // The servo is placed at the joint's origin, which is the joint's pivot.
            var hornObj = ctrlTable.servo.transform;
            hornObj.parent = graObj;
            hornObj.localPosition = Vector3.zero;
            hornObj.localRotation = Quaternion.identity;

            joint.ID = int.Parse(xmlJoint.Attributes["id"].Value);
            joint.GoalPosition = int.Parse(xmlJoint.Attributes["value0"].Value);

            var bilboardPoint = _CreateObject("bilboardPoint", graObj);
            bilboardPoint.localScale = Vector3.one;
            bilboardPoint.localRotation = Quaternion.identity;
            bilboardPoint.localPosition = new Vector3(0, 0, joint.body.transform.localPosition.z);
            joint.bilboardPoint = bilboardPoint;

            result.Add(joint);
            parents.Add(int.Parse(xmlJoint.Attributes["parent"].Value));
            bodyhorns.Add(bool.Parse(xmlJoint.Attributes["bodyOrhorn"].Value));
            positions.Add(_StringToVector3(xmlHorn.Attributes["pos"].Value));
            rotations.Add(_StringToQuaternion(xmlHorn.Attributes["rot"].Value));
        }

        for (var i = 0; i < result.Count; i++)
        {
            var child = result[i].transform;
            var hp = parents[i];
            var c = _FindParentTransform(result, bodyhorns[i], hp);
            // A parent ID that matches no joint, such as 255, leaves the joint on the robot. The
            // local pose is set after parenting, so it is read relative to the new parent.
            child.parent = c != null ? c : transform;
            child.localScale = Vector3.one;
            child.localPosition = positions[i];
            child.localRotation = rotations[i];
        }

        return result;
    }

    /// <summary>
    /// Creates the part under the robot with the given asset and guid; in Edit mode it adds a mesh
    /// collider. The caller reparents it and sets its pose.
    /// </summary>
    private Transform _LoadPart(string name, TextAsset assembly, int guid, SkeletonLoadOption skeletonLoadOption)
    {
        var graObj = _CreateObject(name, transform);
        var partComp = graObj.gameObject.AddComponent<Part>();
        partComp.guid = guid;
        partComp.xml = assembly;
        partComp.Load(LoadOption.Skeleton);
        if (skeletonLoadOption == SkeletonLoadOption.Edit)
        {
            partComp.gameObject.AddComponent<MeshCollider>();
        }

        return graObj;
    }

    private Transform _LoadCable(string name, TextAsset assembly, int guid, SkeletonLoadOption skeletonLoadOption)
    {
        var graphicObj = _CreateObject(name, transform);
        var cableComp = graphicObj.gameObject.AddComponent<Cable>();
        cableComp.guid = guid;
        cableComp.xml = assembly;
        cableComp.Load(LoadOption.Skeleton);

        if (skeletonLoadOption == SkeletonLoadOption.Edit)
        {
            cableComp.gameObject.AddComponent<MeshCollider>();
        }
        return graphicObj;
    }

    private Transform _LoadFixer(string name, TextAsset assembly, int guid, SkeletonLoadOption skeletonLoadOption)
    {
        var graphicObj = _CreateObject(name, transform);
        var fixerComp = graphicObj.gameObject.AddComponent<Fixer>();
        fixerComp.guid = guid;
        fixerComp.xml = assembly;
        fixerComp.Load(LoadOption.Skeleton);

        if (skeletonLoadOption == SkeletonLoadOption.Edit)
        {
            fixerComp.gameObject.AddComponent<MeshCollider>();
        }
        return graphicObj;
    }

    /// <summary>
    /// Returns null for a missing or empty element; otherwise `LoadImage` resizes the texture to
    /// the decoded image.
    /// </summary>
    private Texture2D _LoadPreview(XmlElement xmlImage)
    {
        if (xmlImage != null && !string.IsNullOrEmpty(xmlImage.InnerXml))
        {
            var texture = new Texture2D(160, 160, TextureFormat.ARGB32, false);
            texture.LoadImage(Convert.FromBase64String(xmlImage.InnerXml));
            return texture;
        }
        return null;
    }

    #endregion

    #region Motion and Gait

    /// <summary>
    /// (View) Do clear gait of robot.
    /// </summary>
    public void ResetGait()
    {
        transform.localRotation = Quaternion.identity;
        var motion = GetComponent<MotionEmulator2>();
        if (motion != null)
        {
            if (motion.transforms != null)
            {
                for (var i = 0; i < motion.transforms.Length; i++)
                {
                    if(motion.transforms[i] == null) continue;

                    if (Application.isEditor && !Application.isPlaying)
                    {
                        DestroyImmediate(motion.transforms[i].gameObject);
                    }
                    else
                    {
                        Destroy(motion.transforms[i].gameObject);
                    }
                }
            }

            if (!Application.isEditor || Application.isPlaying)
            {
                Destroy(motion);
            }
        }
    }

    /// <summary>
    /// Rebuilds the gait markers from the current gait list.
    /// </summary>
    public void RefreshGait()
    {
        SetGait(_gaitSkins);
    }

    /// <summary>
    /// Copies the skins into a new list, so later changes to the caller's sequence do not affect
    /// the gait. It adds an enabled `MotionEmulator2` if none exists, destroys the old markers and
    /// gives the emulator one new "gait" marker per skin.
    /// </summary>
    public void SetGait(IEnumerable<SkeletonSkin> skeletonSkins)
    {
        transform.localRotation = Quaternion.identity;

        _gaitSkins = new List<SkeletonSkin>(skeletonSkins);

        var motion = GetComponent<MotionEmulator2>();

        if (motion == null)
        {
            motion = gameObject.AddComponent<MotionEmulator2>();
            motion.target = motion.transform;
            motion.IsEnable = true;
        }

        if (motion != null)
        {
            if (motion.transforms != null)
            {
                for (var i = 0; i < motion.transforms.Length; i++)
                {
                    if (motion.transforms[i] == null) continue;

                    if (Application.isEditor && !Application.isPlaying)
                    {
                        DestroyImmediate(motion.transforms[i].gameObject);
                    }
                    else
                    {
                        Destroy(motion.transforms[i].gameObject);
                    }
                }
            }

            var transGroup = new List<Transform>();

            for (var i = 0; i < _gaitSkins.Count; i++)
            {
                // Created under the robot with identity rotation and then reparented, which keeps
                // the marker oriented like the robot. Its position and scale are then reset to the
                // skin's origin.
                var gaitInfo = _CreateObject("gait", CachedTransform);
                gaitInfo.localRotation = Quaternion.identity;
                gaitInfo.parent = _gaitSkins[i].transform;
                gaitInfo.localScale = Vector3.one;
                gaitInfo.localPosition = Vector3.zero;

                transGroup.Add(gaitInfo);
            }
            motion.transforms = transGroup.ToArray();
        }
    }

    /// <summary>
    /// Returns the live list, not a copy.
    /// </summary>
    public List<SkeletonSkin> GetGait()
    {
        return _gaitSkins;
    }
    #endregion

    #region Private Functions

    /// <summary>
    /// Returns false when nothing failed. Otherwise it clears the flag so the next load starts
    /// clean, raises `onLoadFailed` and returns true.
    /// </summary>
    private bool _FailedToLoad()
    {
        if (!_loadFailed) return false;
        _loadFailed = false;
        if (onLoadFailed != null) onLoadFailed();
        return true;
    }

    /// <summary>
    /// Returns the joint with the given ID, or the robot itself when none matches.
    /// </summary>
    private SkeletonNode _FindNode(int nodeID)
    {
        for (var i = 0; i < joints.Count; i++)
        {
            if (joints[i].ID == nodeID)
                return joints[i];
        }
        return this;
    }

    /// <summary>
    /// Returns the matched joint's body or horn transform, or null when no joint has the ID.
    /// </summary>
    private Transform _FindParentTransform(List<SkeletonJoint> joints, bool bodyOrHorn, int id)
    {
        for (var i = 0; i < joints.Count; i++)
        {
            if (id == joints[i].ID)
            {
                return bodyOrHorn ? joints[i].body.transform : joints[i].horn.transform;
            }
        }
        return null;
    }

    private static Transform _CreateObject(string name, Transform parent)
    {
        // The new object takes the parent's layer. Its local pose follows from keeping its world
        // pose at parenting, so callers set local position, rotation and scale themselves.
        return new GameObject(name) { layer = parent.gameObject.layer, transform = { parent = parent } }.transform;
    }

    private static Vector3 _StringToVector3(string data)
    {
        // Fields are parsed in the invariant culture, as Common writes them.
        var sp = Tool.SplitComma(data);
        // Fewer than three fields or a non-numeric field makes this throw.
        return new Vector3(float.Parse(sp[0], CultureInfo.InvariantCulture), float.Parse(sp[1], CultureInfo.InvariantCulture), float.Parse(sp[2], CultureInfo.InvariantCulture));
    }

    private static Quaternion _StringToQuaternion(string data)
    {
        var sp = Tool.SplitComma(data);
        // The four fields are used in x, y, z, w order.
        return new Quaternion(float.Parse(sp[0], CultureInfo.InvariantCulture), float.Parse(sp[1], CultureInfo.InvariantCulture), float.Parse(sp[2], CultureInfo.InvariantCulture), float.Parse(sp[3], CultureInfo.InvariantCulture));
    }

    /// <summary>
    /// The pivot is created once, and its position is the mean world position of the robot's
    /// children at that moment. The new pivot is itself a child at the robot origin, so it is
    /// counted. Example: children at x 2 and 4 plus the pivot at 0 average to 2.
    /// </summary>
    public Transform GetCenterOnChildren()
    {
        if (_centerOnChildren == null)
        {
            _centerOnChildren = _CreateObject("CenterOnChidren", CachedTransform);
            _centerOnChildren.localScale = Vector3.one;
            _centerOnChildren.localPosition = Vector3.zero;
            _centerOnChildren.localRotation = Quaternion.identity;

            var childrenList = new List<Transform>();

            var cnt = CachedTransform.childCount;
            var sum = Vector3.zero;
            foreach (Transform child in CachedTransform)
            {
                childrenList.Add(child);
                sum += child.position;
            }
            sum /= cnt;
            _centerOnChildren.position = sum;
        }
        return _centerOnChildren;
    }
    #endregion

    /// <summary>
    /// Edit adds a mesh collider to each loaded part. Motion merges colliders, skips fixers and
    /// drops ports other than eye ports.
    /// </summary>
    protected enum SkeletonLoadOption
    {
        None = 0,
        Edit = 1,
        Motion = 2,
    }
}
