/*
 * Orbits this object around a target and keeps it facing the target. Holding the right mouse
 * button and dragging changes the polar and elevation angles. The scroll wheel changes the radius
 * within radiusMin and radiusMax. Each frame the angles and radius are converted to an offset and
 * added to the target's position. CartesianToSpherical is the inverse conversion.
 */
using UnityEngine;

public class LookAtDraggableObject : MonoBehaviour
{
    public Transform target;
    public float radius = 1000f;
    public float radiusMin = 500f;
    public float radiusMax = 2500f;

    private float _halfPI = Mathf.PI / 2;
    /// <summary>
    /// A starting polar of -π/2 gives cos 0 and sin -1, placing the camera on the target's -z side.
    /// The starting elevation of 0.165π is about 30 degrees above the horizon.
    /// </summary>
    private float _polar = -Mathf.PI / 2;
    private float _elevation = 0.165f * Mathf.PI;

    public bool halfOrFull = false;
    public float boundraryOffset = 0.05f;

    private Vector3 _prevPos;
    private Vector3 _outputPos;

    void Update()
    {
        float scroll = Input.GetAxis("Mouse ScrollWheel");
        if (Input.GetMouseButtonDown(1))
        {
            // Resetting on press keeps the first drag frame from jumping by the distance the mouse
            // moved while the button was up.
            _prevPos = Input.mousePosition;
        }

        if (Input.GetMouseButton(1))
        {
            Vector3 mousePos = Input.mousePosition;
            Vector3 deltaMouse = mousePos - _prevPos;

            _prevPos = mousePos;

            // 500 pixels of drag turn the view by one radian.
            float deltaX = deltaMouse.x / 500f;
            float deltaY = deltaMouse.y / 500f;

            _polar -= deltaX;
            _elevation -= deltaY;
            // When true, the elevation may go below the horizon. When false, it stays between
            // boundraryOffset and π/2 − boundraryOffset, which is [0.05, 1.5208] with the
            // defaults, so the view never reaches a pole.
            if (halfOrFull)
            {
                _elevation = Mathf.Clamp(_elevation, -_halfPI + boundraryOffset, _halfPI - boundraryOffset);
            }
            else
            {
                _elevation = Mathf.Clamp(_elevation, boundraryOffset, _halfPI - boundraryOffset);
            }
        }

        if (scroll != 0)
        {
            // With the defaults, each unit of scroll changes the radius by (500 + 2500) / 2 =
            // 1500.
            radius -= scroll * (radiusMin + radiusMax) * 0.5f;
            radius = Mathf.Clamp(radius, radiusMin, radiusMax);
        }
       
        SphericalToCartesian(radius, _polar, _elevation, out _outputPos);
        this.transform.position = _outputPos + target.position;
        this.transform.LookAt(target.position);
    }

    //radius : 중심과의 거리 
    //polar : 지평선과 경도 
    //elevation : 위선 
    public static void SphericalToCartesian(float radius, float polar, float elevation, out Vector3 outCart)
    {
        // Y is up, and elevation is measured from the horizontal plane. Example: radius 1000,
        // polar 0 and elevation 0 give (1000, 0, 0).
        float a = radius * Mathf.Cos(elevation);
        outCart.x = a * Mathf.Cos(polar);
        outCart.y = radius * Mathf.Sin(elevation);
        outCart.z = a * Mathf.Sin(polar);
    }

    public static void CartesianToSpherical(Vector3 cartCoords, out float outRadius, out float outPolar, out float outElevation)
    {
        // Replacing zero x avoids dividing by zero below; the polar angle then comes out as about
        // ±π/2.
        if (cartCoords.x == 0)
        {
            cartCoords.x = Mathf.Epsilon;
        }
        outRadius = Mathf.Sqrt(cartCoords.x * cartCoords.x + cartCoords.y * cartCoords.y + cartCoords.z * cartCoords.z);
        outPolar = Mathf.Atan(cartCoords.z / cartCoords.x);
        // Atan only returns angles from -π/2 to π/2, so adding π covers negative x, and the polar
        // range becomes (-π/2, 3π/2).
        if (cartCoords.x < 0)
        {
            outPolar += Mathf.PI;
        }
        outElevation = Mathf.Asin(cartCoords.y / outRadius);
    }
}
