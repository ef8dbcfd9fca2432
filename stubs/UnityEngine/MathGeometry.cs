// Stand-in for the Unity engine's Rect, RectOffset, Bounds, Ray and RaycastHit (UnityEngine):
// rectangles (x, y, width, height; Contains includes the min edges and excludes the max edges),
// padding offsets, axis-aligned boxes (center and extents), rays and ray hits.
using System.Globalization;

namespace UnityEngine
{
    public struct Rect
    {
        float _x;
        float _y;
        float _width;
        float _height;

        public Rect(float left, float top, float width, float height)
        {
            _x = left;
            _y = top;
            _width = width;
            _height = height;
        }

        public float x { get { return _x; } set { _x = value; } }
        public float y { get { return _y; } set { _y = value; } }
        public float width { get { return _width; } set { _width = value; } }
        public float height { get { return _height; } set { _height = value; } }

        public float xMin { get { return _x; } }
        public float yMin { get { return _y; } }
        public float xMax { get { return _x + _width; } }
        public float yMax { get { return _y + _height; } }

        public bool Contains(Vector3 point)
        {
            return point.x >= xMin && point.x < xMax && point.y >= yMin && point.y < yMax;
        }

        public static bool operator ==(Rect lhs, Rect rhs)
        {
            return lhs._x == rhs._x && lhs._y == rhs._y && lhs._width == rhs._width && lhs._height == rhs._height;
        }

        public static bool operator !=(Rect lhs, Rect rhs) { return !(lhs == rhs); }

        public override bool Equals(object other)
        {
            return other is Rect && this == (Rect)other;
        }

        public override int GetHashCode() { return _x.GetHashCode() ^ (_width.GetHashCode() << 2) ^ (_y.GetHashCode() >> 2) ^ (_height.GetHashCode() >> 1); }

        public override string ToString()
        {
            return "(x:" + _x.ToString("F2", CultureInfo.InvariantCulture) + ", y:" + _y.ToString("F2", CultureInfo.InvariantCulture)
                + ", width:" + _width.ToString("F2", CultureInfo.InvariantCulture) + ", height:" + _height.ToString("F2", CultureInfo.InvariantCulture) + ")";
        }
    }

    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;

        public RectOffset()
        {
        }
    }

    public struct Bounds
    {
        Vector3 _center;
        Vector3 _extents;

        public Bounds(Vector3 center, Vector3 size)
        {
            _center = center;
            _extents = size * 0.5f;
        }

        public Vector3 center { get { return _center; } }
        public Vector3 extents { get { return _extents; } }
        public Vector3 size { get { return _extents * 2f; } }
        public Vector3 min { get { return _center - _extents; } }
        public Vector3 max { get { return _center + _extents; } }

        public void SetMinMax(Vector3 min, Vector3 max)
        {
            _extents = (max - min) * 0.5f;
            _center = min + _extents;
        }

        // Edges included.
        public bool Contains(Vector3 point)
        {
            Vector3 lo = min, hi = max;
            return point.x >= lo.x && point.x <= hi.x && point.y >= lo.y && point.y <= hi.y && point.z >= lo.z && point.z <= hi.z;
        }

        public override bool Equals(object other)
        {
            if (!(other is Bounds))
                return false;
            Bounds b = (Bounds)other;
            return _center.Equals(b._center) && _extents.Equals(b._extents);
        }

        public override int GetHashCode() { return _center.GetHashCode() ^ (_extents.GetHashCode() << 2); }

        public override string ToString()
        {
            return "Center: " + _center.ToString() + ", Extents: " + _extents.ToString();
        }
    }

    public struct Ray
    {
        Vector3 _origin;
        Vector3 _direction;

        // The direction is stored normalized.
        public Ray(Vector3 origin, Vector3 direction)
        {
            _origin = origin;
            _direction = direction.normalized;
        }

        public Vector3 origin { get { return _origin; } }
        public Vector3 direction { get { return _direction; } }

        public override string ToString()
        {
            return "Origin: " + _origin.ToString() + ", Dir: " + _direction.ToString();
        }
    }

    // Filled in by Physics.Raycast (the collider is set there, inside this assembly).
    public struct RaycastHit
    {
        Collider _collider;

        public Collider collider
        {
            get { return _collider; }
            internal set { _collider = value; }
        }

        /// <summary>
        /// This stub always gives the collider's own transform, unlike Unity, which gives the
        /// transform of the collider's attached Rigidbody when there is one.
        /// </summary>
        public Transform transform
        {
            get { return _collider != null ? _collider.transform : null; }
        }
    }
}
