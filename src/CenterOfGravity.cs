/*
 * Averages the world positions and euler rotations of a list of transforms into a center pose.
 * Reading CenterPosition or CenterRotation recomputes the average, and with debug on Update also
 * recomputes both every frame. Each recompute moves debugTransform to the result when one is set.
 * Awake records the object's starting local pose as offsets, which other components read.
 */
using UnityEngine;
using System.Collections.Generic;

public class CenterOfGravity : MonoBehaviour
{
    public List<Transform> transforms;

    public Transform debugTransform;
    public bool debug = false;

    public Vector3 offsetPosition = Vector3.zero;
    public Vector3 offsetRotation = Vector3.zero;

    private Vector3 _centerPosition;
    private Vector3 _centerRotation;

    private bool _doneUpdate = false;

    public Vector3 CenterPosition
    {
        get
        {
            // Recomputed on every read, so the value always follows the transforms' current
            // positions, at a cost that grows with the list.
            _CalculatePosition();
            return _centerPosition;
        }
    }

    public Vector3 CenterRotation
    {
        get
        {
            _CalculateRotation();
            return _centerRotation;
        }
    }

    void Awake()
    {
        // These assignments replace any offsets set in the inspector with the object's starting
        // local pose.
        offsetPosition = transform.localPosition;
        offsetRotation = transform.localRotation.eulerAngles;
    }

    void Update()
    {
        if (debug)
        {
            _CalculatePosition();
            _CalculateRotation();
        }
    }

    private void _CalculatePosition()
    {
        Vector3 position = Vector3.zero;
        foreach (Transform transform in transforms)
        {
            position += transform.position;
        }
        // An empty list divides zero by zero, giving NaN components.
        _centerPosition = position / transforms.Count;
        if (debugTransform != null)
        {
            debugTransform.position = _centerPosition;
        }
    }

    private void _CalculateRotation()
    {
        Vector3 rotation = Vector3.zero;
        // Each angle is taken as the shortest turn from the first one, so angles either side of 180
        // average near 180, not near 0.
        Vector3 reference = transforms.Count > 0 ? transforms[0].rotation.eulerAngles : Vector3.zero;
        foreach (Transform transform in transforms)
        {
            Vector3 euler = transform.rotation.eulerAngles;
            // Example: reference 350 and another angle 10 give DeltaAngle 20, so 370 is added;
            // (350 + 370) / 2 = 360, which BoundAngle turns into 0.
            rotation += reference + new Vector3(Mathf.DeltaAngle(reference.x, euler.x), Mathf.DeltaAngle(reference.y, euler.y), Mathf.DeltaAngle(reference.z, euler.z));
        }
        _centerRotation = BoundAngeVector3( rotation / transforms.Count );
        if (debugTransform != null)
        {
            debugTransform.eulerAngles = _centerRotation;
        }
    }

    public static Vector3 BoundAngeVector3(Vector3 angle)
    {
        return new Vector3(BoundAngle(angle.x), BoundAngle(angle.y), BoundAngle(angle.z));
    }

    /// <summary>
    /// Wraps by a single turn only: 200 becomes -160 and -200 becomes 160, but 600 becomes 240 and
    /// stays outside ±180.
    /// </summary>
    public static float BoundAngle(float angle)
    {
        if (angle > 180)
        {
            angle -= 360;
        }
        if (angle < -180)
        {
            angle += 360;
        }
        return angle;
    }
}
