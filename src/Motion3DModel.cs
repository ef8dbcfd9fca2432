/*
 * Wraps one loaded model, made of an emulating object and an optional standing object, as a list
 * of servo control tables indexed by joint. The constructor merges the two objects' tables.
 * Standing tables whose ID matches an emulating table are destroyed, and the rest are appended.
 * Everything is then sorted by ID so that table index i lines up with Joints[i] and with the
 * per-joint angle and resolution arrays. Each table's ID is then rewritten to its joint's changed
 * ID. Poses go through UpdatePose and SetJoint, which turn degrees into goal-position values
 * written into the tables.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Security.Cryptography;

using UnityEngine;

using Debug = UnityEngine.Debug;

public class Motion3DModel
{
    public List<CtrlTable> ControlTables { get; private set; }

    public List<Motion2.Joint> Joints { get; private set; }

    /// <summary>
    /// Builds a new array on each read holding every joint's changed ID in joint order, so writing
    /// into it does not change the joints.
    /// </summary>
    public int[] ChangedIDs
    {
        get
        {
            var array = new int[Joints.Count];
            for (var i = 0; i < Joints.Count; i++) array[i] = Joints[i].id2;
            return array;
        }
    }

    /// <summary>
    /// Also a fresh copy on each read; flags are changed only through SetEnable or SetEnables.
    /// </summary>
    public bool[] Enables
    {
        get
        {
            var array = new bool[Joints.Count];
            for (var i = 0; i < Joints.Count; i++) array[i] = Joints[i].enable;
            return array;
        }
    }

    /// <summary>
    /// Holds only the emulating object's tables, kept apart from ControlTables so IsRemovableID can
    /// tell base joints from standing-only ones. They are the same table objects, so the
    /// constructor's ID rewrite shows here too.
    /// </summary>
    public CtrlTable[] OriginCtrlTables { get; private set; }

    public float[]  AngleRanges    { get; private set; }
    public float[]  MaxAngles      { get; private set; }
    public float[]  MinAngles      { get; private set; }
    public int[]    Resolutions    { get; private set; }
    public int[]    ResolutionLengthes { get; private set; }

    /// <summary>
    /// Counts the merged control tables, not Joints, so the ID arrays given to the constructor must
    /// cover at least this many entries.
    /// </summary>
    public int JointCount { get { return ControlTables.Count; } }

    /// <summary>
    /// Reads and writes the emulating root's rigidbody isKinematic flag, so setting true freezes
    /// physics. With no root it reads false and writes are ignored.
    /// </summary>
    public bool RigidbodyActive
    {
        get
        {
            return _emulatingRoot != null ? _emulatingRoot.rigidbody.isKinematic : false;
        }
        set
        {
            if (_emulatingRoot != null) _emulatingRoot.rigidbody.isKinematic = value;
        }
    }

    public bool EmulatorActive
    {
        get
        {
            return _emulator != null
                ? _emulator.IsEnable
                : false;
        }
        set
        {
            if (_emulator != null) _emulator.IsEnable = value;
            // Waking the rigidbody lets a body that physics had put to sleep respond to the change
            // at once.
            if (_emulatingRoot != null) _emulatingRoot.rigidbody.WakeUp();
        }
    }

    private GameObject  _emulatingObject;
    private GameObject  _standingObject;
    private Transform   _emulatingRoot;
    private Transform   _standingRoot;
    private MotionEmulator2 _emulator;
    private int _version;

    public Motion3DModel(int version, MotionObject modelObjects, int[] IDs, int[] changedIDs, int[] mirrorIDs)
    {
        _version            = version;
        _emulatingObject    = modelObjects.Base;
        _standingObject     = modelObjects.Extension;
        // The roots are the parents of the two objects; SetPosition and SetRotation move these
        // roots, not the objects.
        _emulatingRoot      = (_emulatingObject != null)
                            ? _emulatingObject.transform.parent
                            : null;
        _emulator           = (_emulatingObject != null)
                            ? _emulatingObject.GetComponent<MotionEmulator2>()
                            : null;
        _standingRoot       = (_standingObject != null)
                            ? _standingObject.transform.parent
                            : null;

        // Collider setup walks ControlTables, so it has to run after the table merge has built
        // that list.
        _InitializeCtrlTable(IDs, changedIDs, mirrorIDs);
        _InitializeCollider();
    }

    //  public
    public bool CheckHardwareSpecification(int id2, int resolution, float angleRange)
    {
        // An id2 with no joint passes. A known one passes only when both angle range and
        // resolution match exactly, by float equality with no tolerance.
        var index = GetJointIndex(id2);
        if (0 <= index)
            return AngleRanges[index] == angleRange && Resolutions[index] == resolution;

        return true;
    }

    /// <summary>
    /// Linear search by changed ID that returns the first match or -1; it indexes Joints up to
    /// JointCount.
    /// </summary>
    public int GetJointIndex(int id2)
    {
        for (var i = 0; i < JointCount; i++)
        {
            if (Joints[i].id2 == id2)
            {
                return i;
            }
        }
        return -1;
    }

    public bool IsRemovableID(int id)
    {
        // Compares against the base tables' IDs, which _InitializeCtrlTable rewrote to the changed
        // IDs that the joint lists show and pass in.
        return Array.Find(OriginCtrlTables, (ct) => { return ct.ReadItemValue(ct.IdAddress) == id; })
            == null
            ;
    }

    public void Destroy()
    {
        GameObject.Destroy(_emulatingObject);
        GameObject.Destroy(_standingObject);
    }

    /// <summary>
    /// Pose value i goes to joint i, so the pose must not be longer than the joint list; disabled
    /// joints are skipped inside SetJoint.
    /// </summary>
    public void UpdatePose(float[] pose)
    {
        for (var i = 0; i < pose.Length; i++)
        {
            SetJoint(i, pose[i]);
        }

        if (_emulatingRoot != null)
        {
            _emulatingRoot.rigidbody.WakeUp();
        }
    }

    public void SetJoint(int ix, float degree)
    {
        // A disabled joint keeps whatever goal position it last had.
        if (!Joints[ix].enable)     return;

        var value = _ConvertDegreeToBinary(degree, MinAngles[ix], MaxAngles[ix], Resolutions[ix]);
        ControlTables[ix].WriteItemValue(ControlTables[ix].GoalPositionAddress, value);
    }

    public void SetEnable(int ix, bool enable)
    {
        Joints[ix].enable = enable;
    }

    public void SetEnables(bool[] enables)
    {
        // A length mismatch leaves every flag unchanged and reports nothing.
        if (Joints.Count != enables.Length) return;

        for (var i = 0; i < Joints.Count; i++)
        {
            Joints[i].enable = enables[i];
        }
    }

    public void SetPosition(Vector3 localPosition)
    {
        // Both roots take the same local position, but SetRotation turns only the emulating root.
        if (_emulatingRoot != null) _emulatingRoot.localPosition = localPosition;
        if (_standingRoot != null)  _standingRoot.localPosition  = localPosition;
    }

    public void SetRotation(Quaternion localRotation)
    {
        if (_emulatingRoot != null) _emulatingRoot.localRotation = localRotation;
    }

    //  private
    private List<CtrlTable> _SearchCtrlTables(GameObject modelObject)
    {
        var cts = new List<CtrlTable>(modelObject.GetComponentsInChildren<CtrlTable>());
        _SortByID1(cts);
        if (_version < 210)
        {
            // 旧バージョンのModelはEmulatorを再探索する
            foreach (var c in cts) c.RefreshEmulator();
        }

        return cts;
    }

    private void _SortByID1(List<CtrlTable> ctrlTables)
    {
        // Sorts by the stored ID, and equal IDs by layer number, giving duplicates on different
        // layers a fixed order.
        ctrlTables.Sort((ct1, ct2) =>
        {
            var result = ct1.ReadItemValue(ct1.IdAddress).CompareTo(ct2.ReadItemValue(ct2.IdAddress));
            if (result == 0)
            {
                result = ct1.gameObject.layer.CompareTo(ct2.gameObject.layer);
            }

            return result;
        });
    }

    private void _InitializeCtrlTable(int[] id1s, int[] id2s, int[] mirrorIDs)
    {
        var emulatings = _emulatingObject != null
            ? _SearchCtrlTables(_emulatingObject)
            : new List<CtrlTable>();
        var standings  = _standingObject != null
            ? _SearchCtrlTables(_standingObject)
            : new List<CtrlTable>();

        // A copy, so standing tables can be appended without changing emulatings or
        // OriginCtrlTables.
        ControlTables   = new List<CtrlTable>(emulatings);

        OriginCtrlTables = emulatings.ToArray();

        // For each emulating table, at most one standing table with the same ID is removed,
        // because the break stops at the first match.
        for (var i = emulatings.Count - 1; 0 <= i; i--)
        {
            var emulating = emulatings[i];
            var emulatingID = emulating.ReadItemValue(emulating.IdAddress);

            for (var ix2 = standings.Count - 1; 0 <= ix2; ix2--)
            {
                var standing = standings[ix2];
                var standingID = standing.ReadItemValue(standing.IdAddress);

                if (emulatingID == standingID)
                {
                    standings.Remove(standing);
                    // The table's grandparent is treated as the standing joint's root. Unity
                    // defers Destroy to the end of the frame, so detaching first removes it from
                    // the hierarchy at once and the UIGrid below does not lay it out.
                    var go = standing.transform.parent.parent.gameObject;
                    go.transform.parent = null;
                    GameObject.Destroy(go);
                    break;
                }
            }
        }

        foreach (var standing in standings)
        {
            ControlTables.Add(standing);
        }

        // Re-sorting interleaves the standing-only tables by ID, so index ct below matches the ID
        // arrays when those arrays are in the same ascending order.
        _SortByID1(ControlTables);

        Joints = new List<Motion2.Joint>();
        // id2s and mirrorIDs must be at least as long as id1s. partName is filled in by the loop
        // below.
        for (var i = 0; i < id1s.Length; i++)
        {
            Joints.Add(new Motion2.Joint(id1s[i], id2s[i], null, false, mirrorIDs[i]));
        }

        AngleRanges         = new float[JointCount];
        MinAngles           = new float[JointCount];
        MaxAngles           = new float[JointCount];
        Resolutions         = new int[JointCount];
        ResolutionLengthes  = new int[JointCount];
        for (int ct = 0, max = JointCount; ct < max; ct++)
        {
            var ctrlTable = ControlTables[ct];
            var ctrlId = ctrlTable.ReadItemValue(ctrlTable.IdAddress);
            // When sorted order disagrees with the arrays, the table's ID is looked up in id1s and
            // that joint's changed ID is written, so every table ID must appear in id1s. The joint
            // at ct still receives this table's servo data below.
            if (ctrlId != Joints[ct].id)
            {
                var index = Array.IndexOf(id1s, ctrlId);
                Debug.LogWarning(ctrlId + " != " + Joints[ct].id + ", but " + ctrlId + " == " + Joints[index].id);
                ctrlTable.WriteItemValue(ctrlTable.IdAddress, Joints[index].id2);
            }
            else
            {
                ctrlTable.WriteItemValue(ctrlTable.IdAddress, Joints[ct].id2);
            }

            // Joints whose table is off the "3D" layer lose their mirror pairing. The controller
            // copies its root's layer onto the model before construction, so that root decides
            // this.
            if (ctrlTable.gameObject.layer != LayerMask.NameToLayer("3D"))
                Joints[ct].mirrorID = -1;

            var part = ctrlTable.GetComponent<Part>();
            Joints[ct].partName = part == null ? string.Empty : part.name;

            AngleRanges[ct]         = ctrlTable.servo.angleRange;
            // The range is centred on zero: an angleRange of 300 gives -150 to 150.
            MinAngles[ct]           = ctrlTable.servo.angleRange * -0.5f;
            MaxAngles[ct]           = ctrlTable.servo.angleRange * 0.5f;
            Resolutions[ct]         = ctrlTable.servo.valueRange;
            ResolutionLengthes[ct]  = ctrlTable.servo.valueLength;

            // Every joint starts enabled; the controller's SetEnables call after construction
            // applies the saved flags.
            Joints[ct].enable = true;
        }

        // 関節の整列
        if (_standingObject != null)
        {
            var standingGrid            = _standingObject.AddComponent<UIGrid>();
            standingGrid.sorted         = true;
            // A negative cell width steps each cell toward negative x, with seven joints per line
            // before wrapping.
            standingGrid.cellWidth      = PlatformPluginsManager.IsMobile ? -50 : -45;
            standingGrid.cellHeight     = 70;
            standingGrid.maxPerLine     = 7;
            standingGrid.Reposition();
        }
    }

    private void _InitializeCollider()
    {
        // Every table gets a collider. A BoxCollider is added when there is none. A MeshCollider
        // is pointed at the table's own mesh and made convex, which needs a MeshFilter on the same
        // object.
        foreach (var ctrlTable in ControlTables)
        {
            var collider = ctrlTable.collider;
            if (collider == null)
            {
                collider = ctrlTable.gameObject.AddComponent<BoxCollider>();
            }
            else if (collider is MeshCollider)
            {
                var mc      = collider as MeshCollider;
                mc.sharedMesh = ctrlTable.GetComponent<MeshFilter>().sharedMesh;
                mc.convex   = true;
            }
        }

        if (_emulatingObject != null)
        {
            // MeshColliders on active objects in both trees are enabled and made convex, since
            // Unity does not support concave mesh colliders on non-kinematic rigidbodies.
            var colliders = _emulatingObject.GetComponentsInChildren<MeshCollider>();
            foreach (var c in colliders)
            {
                if (!c.enabled) c.enabled = true;
                if (!c.convex)  c.convex  = true;
            }
        }

        if (_standingObject != null)
        {
            var colliders = _standingObject.GetComponentsInChildren<MeshCollider>();
            foreach (var c in colliders)
            {
                if (!c.enabled) c.enabled = true;
                if (!c.convex)  c.convex  = true;
            }
        }
    }

    /// <summary>
    /// Maps degrees from -range/2..range/2 onto 0..resolution, so minDegree matters only through
    /// the range, and out-of-range input is not clamped. With range 300 and resolution 1024, 0
    /// gives 512, 75 gives 768 and 150 gives 1024.
    /// </summary>
    private int _ConvertDegreeToBinary(float degree, float minDegree, float maxDegree, int resolution)
    {
        var range   = maxDegree - minDegree;
        var result  = Mathf.RoundToInt((degree + range * 0.5f) * resolution / range);

        return result;
    }
}
