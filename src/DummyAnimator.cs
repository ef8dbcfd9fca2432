/*
 * Poses every other CenterOfGravity in the scene as a reflection of the main one's center. Start
 * records the offset between this object and the main center once. Each frame the main center is
 * converted into its own local space, and each client gets the negated offset plus its own start
 * offset. The client is then rotated by the negated rotation difference, shifted back so the
 * rotation leaves its center in place, and lifted so the center stays above the ground height plus
 * groundOffset.
 */
using UnityEngine;

public class DummyAnimator : MonoBehaviour
{
    public CenterOfGravity  centerOfGravity;
    public CenterOfGravity[] clientCenterOfGravitys;

    public Transform        ground;
    public float            groundOffset = 10;

    private Vector3         _distance = Vector3.zero;

    private float kScale = 10f;

    void Awake()
    {
        // The result includes the main centerOfGravity as well, which is why the loop in Update
        // skips it.
        clientCenterOfGravitys = FindObjectsOfType(typeof(CenterOfGravity)) as CenterOfGravity[];
    }

    void Start()
    {
        // Taken once, then scaled by kScale (10) and subtracted from every client position each
        // frame.
        _distance = transform.position - centerOfGravity.CenterPosition;
    }

    void Update()
    {
        var centerPosition = centerOfGravity.CenterPosition;
        var centerRotation = centerOfGravity.CenterRotation;

        if (this.centerOfGravity.transform != null)
        {
            var offsetPosition = centerOfGravity.transform.InverseTransformPoint(centerPosition);
            var offsetRotation = centerOfGravity.transform.InverseTransformDirection(centerRotation);

           
            if (clientCenterOfGravitys != null)
            {
                foreach (var client in clientCenterOfGravitys)
                {
                    if (client == centerOfGravity)
                    {
                        continue;
                    }
                    client.transform.localPosition = -offsetPosition + client.offsetPosition - (_distance * kScale);

                    var cPosition = client.CenterPosition;

                    // calculate the rotation which closed to the static center of gravity.
                    client.transform.localRotation = Quaternion.Euler(-CenterOfGravity.BoundAngeVector3(offsetRotation - client.offsetRotation));

                    // recalculate the rotation center of gravity position.
                    var crPosition = client.CenterPosition;
                    // Rotation turns the client about its pivot and moves its averaged center.
                    // Example: a center moved by (0, 2, 0) pushes the client by (0, -2, 0).
                    client.transform.position -= (crPosition - cPosition);

                    var centerOfGravityPosition = client.CenterPosition;
                    // Example: ground y 0, groundOffset 10 and a center at y 4 lift the client by
                    // 6.
                    if (centerOfGravityPosition.y < ground.transform.position.y + groundOffset)
                    {
                        client.transform.position += Vector3.up * ((ground.transform.position.y + groundOffset) - centerOfGravityPosition.y);
                    }
                }
            }
        }
    }
}
