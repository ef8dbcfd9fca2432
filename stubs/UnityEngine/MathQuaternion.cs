// Stand-in for the Unity engine's Quaternion (UnityEngine): unit quaternions for rotations, with
// the engine's conventions: angles in degrees; Euler(x, y, z) rotates about z first, then x, then y
// (q = qy * qx * qz); eulerAngles gives angles in 0..360; q * v rotates v; == is true when
// Dot(a, b) > 1 - 1e-6 (the same rotation, same sign).
using System;
using System.Globalization;

namespace UnityEngine
{
    public struct Quaternion
    {
        public const float kEpsilon = 1e-6f;

        public float x;
        public float y;
        public float z;
        public float w;

        public Quaternion(float x, float y, float z, float w)
        {
            this.x = x;
            this.y = y;
            this.z = z;
            this.w = w;
        }

        public static Quaternion identity { get { return new Quaternion(0f, 0f, 0f, 1f); } }

        public static float Dot(Quaternion a, Quaternion b)
        {
            return a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
        }

        public static Quaternion operator *(Quaternion lhs, Quaternion rhs)
        {
            return new Quaternion(
                lhs.w * rhs.x + lhs.x * rhs.w + lhs.y * rhs.z - lhs.z * rhs.y,
                lhs.w * rhs.y + lhs.y * rhs.w + lhs.z * rhs.x - lhs.x * rhs.z,
                lhs.w * rhs.z + lhs.z * rhs.w + lhs.x * rhs.y - lhs.y * rhs.x,
                lhs.w * rhs.w - lhs.x * rhs.x - lhs.y * rhs.y - lhs.z * rhs.z);
        }

        // Rotates the point: v' = q v q^-1, written out for a unit quaternion.
        public static Vector3 operator *(Quaternion rotation, Vector3 point)
        {
            float qx = rotation.x, qy = rotation.y, qz = rotation.z, qw = rotation.w;
            // t = 2 * cross(q.xyz, v)
            float tx = 2f * (qy * point.z - qz * point.y);
            float ty = 2f * (qz * point.x - qx * point.z);
            float tz = 2f * (qx * point.y - qy * point.x);
            // v' = v + w * t + cross(q.xyz, t)
            return new Vector3(
                point.x + qw * tx + (qy * tz - qz * ty),
                point.y + qw * ty + (qz * tx - qx * tz),
                point.z + qw * tz + (qx * ty - qy * tx));
        }

        public static bool operator ==(Quaternion lhs, Quaternion rhs) { return Dot(lhs, rhs) > 1f - kEpsilon; }
        public static bool operator !=(Quaternion lhs, Quaternion rhs) { return !(lhs == rhs); }

        public static Quaternion AngleAxis(float angle, Vector3 axis)
        {
            Vector3 n = axis.normalized;
            if (n.sqrMagnitude == 0f)
                return identity;
            float half = angle * Mathf.Deg2Rad * 0.5f;
            float s = (float)Math.Sin(half);
            return new Quaternion(n.x * s, n.y * s, n.z * s, (float)Math.Cos(half));
        }

        public static Quaternion Euler(float x, float y, float z)
        {
            Quaternion qx = AngleAxis(x, Vector3.right);
            Quaternion qy = AngleAxis(y, Vector3.up);
            Quaternion qz = AngleAxis(z, Vector3.forward);
            return qy * qx * qz;
        }

        public static Quaternion Euler(Vector3 euler)
        {
            return Euler(euler.x, euler.y, euler.z);
        }

        // Read from the rotation matrix R = Ry * Rx * Rz: R12 = -sin x, R02 = sin y cos x,
        // R22 = cos y cos x, R10 = cos x sin z, R11 = cos x cos z.
        public Vector3 eulerAngles
        {
            get
            {
                Quaternion q = Normalize(this);
                float r12 = 2f * (q.y * q.z - q.w * q.x);
                float ex, ey, ez;
                if (r12 < -0.999999f || r12 > 0.999999f)
                {
                    // Gimbal lock (x = +-90): z is taken as 0 and y carries the rest.
                    ex = r12 < 0f ? 90f : -90f;
                    float r00 = 1f - 2f * (q.y * q.y + q.z * q.z);
                    float r20 = 2f * (q.x * q.z - q.w * q.y);
                    ey = (float)Math.Atan2(-r20, r00) * Mathf.Rad2Deg;
                    ez = 0f;
                }
                else
                {
                    ex = (float)Math.Asin(-r12) * Mathf.Rad2Deg;
                    float r02 = 2f * (q.x * q.z + q.w * q.y);
                    float r22 = 1f - 2f * (q.x * q.x + q.y * q.y);
                    float r10 = 2f * (q.x * q.y + q.w * q.z);
                    float r11 = 1f - 2f * (q.x * q.x + q.z * q.z);
                    ey = (float)Math.Atan2(r02, r22) * Mathf.Rad2Deg;
                    ez = (float)Math.Atan2(r10, r11) * Mathf.Rad2Deg;
                }
                return new Vector3(WrapAngle(ex), WrapAngle(ey), WrapAngle(ez));
            }
        }

        static float WrapAngle(float a)
        {
            a = Mathf.Repeat(a, 360f);
            return a >= 360f ? 0f : a;
        }

        public static Quaternion Inverse(Quaternion rotation)
        {
            float n = Dot(rotation, rotation);
            if (n == 0f)
                return rotation;
            return new Quaternion(-rotation.x / n, -rotation.y / n, -rotation.z / n, rotation.w / n);
        }

        public static float Angle(Quaternion a, Quaternion b)
        {
            float d = Math.Min(Math.Abs(Dot(a, b)), 1f);
            return d > 1f - kEpsilon ? 0f : (float)Math.Acos(d) * 2f * Mathf.Rad2Deg;
        }

        static Quaternion Normalize(Quaternion q)
        {
            float m = (float)Math.Sqrt(Dot(q, q));
            if (m < float.Epsilon)
                return identity;
            return new Quaternion(q.x / m, q.y / m, q.z / m, q.w / m);
        }

        public static Quaternion FromToRotation(Vector3 fromDirection, Vector3 toDirection)
        {
            Vector3 f = fromDirection.normalized;
            Vector3 t = toDirection.normalized;
            float d = Vector3.Dot(f, t);
            if (d >= 1f - 1e-6f)
                return identity;
            if (d <= -1f + 1e-6f)
            {
                // Opposite directions: half a turn about any axis perpendicular to f.
                Vector3 axis = Vector3.Cross(Vector3.right, f);
                if (axis.sqrMagnitude < 1e-6f)
                    axis = Vector3.Cross(Vector3.up, f);
                return AngleAxis(180f, axis);
            }
            Vector3 c = Vector3.Cross(f, t);
            return Normalize(new Quaternion(c.x, c.y, c.z, 1f + d));
        }

        public static Quaternion LookRotation(Vector3 forward, Vector3 upwards)
        {
            Vector3 f = forward.normalized;
            // A zero forward vector returns identity silently here, while Unity also logs a
            // message that the look rotation viewing vector is zero.
            if (f.sqrMagnitude == 0f)
                return identity;
            Vector3 r = Vector3.Cross(upwards, f);
            if (r.sqrMagnitude < 1e-12f)
                return FromToRotation(Vector3.forward, f);
            r = r.normalized;
            Vector3 u = Vector3.Cross(f, r);
            // Rotation matrix with columns r, u, f.
            return FromBasis(r.x, u.x, f.x, r.y, u.y, f.y, r.z, u.z, f.z);
        }

        // Quaternion of the rotation matrix [m00 m01 m02; m10 m11 m12; m20 m21 m22].
        internal static Quaternion FromBasis(float m00, float m01, float m02, float m10, float m11, float m12, float m20, float m21, float m22)
        {
            Quaternion q;
            float trace = m00 + m11 + m22;
            if (trace > 0f)
            {
                float s = (float)Math.Sqrt(trace + 1f) * 2f;
                q = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, 0.25f * s);
            }
            else if (m00 > m11 && m00 > m22)
            {
                float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
                q = new Quaternion(0.25f * s, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
            }
            else if (m11 > m22)
            {
                float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
                q = new Quaternion((m01 + m10) / s, 0.25f * s, (m12 + m21) / s, (m02 - m20) / s);
            }
            else
            {
                float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
                q = new Quaternion((m02 + m20) / s, (m12 + m21) / s, 0.25f * s, (m10 - m01) / s);
            }
            return Normalize(q);
        }

        public override bool Equals(object other)
        {
            if (!(other is Quaternion))
                return false;
            Quaternion q = (Quaternion)other;
            return x.Equals(q.x) && y.Equals(q.y) && z.Equals(q.z) && w.Equals(q.w);
        }

        public override int GetHashCode() { return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2) ^ (w.GetHashCode() >> 1); }

        public override string ToString() { return ToString("F1"); }

        public string ToString(string format)
        {
            return "(" + x.ToString(format, CultureInfo.InvariantCulture) + ", " + y.ToString(format, CultureInfo.InvariantCulture)
                + ", " + z.ToString(format, CultureInfo.InvariantCulture) + ", " + w.ToString(format, CultureInfo.InvariantCulture) + ")";
        }
    }
}
