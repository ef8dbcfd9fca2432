// Stand-in for the engine's colliders, Rigidbody and Physics.Raycast: colliders are boxes in
// world space (a BoxCollider's box, a MeshCollider's mesh bounds) and a ray hits the nearest box
// of an enabled collider on an active object in the layer mask. There is no simulation.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Collider : Component
    {
        public bool enabled = true;

        // The collider's box in the object's local space; false when it has none.
        internal virtual bool LocalBox(out Bounds box)
        {
            box = new Bounds(Vector3.zero, Vector3.zero);
            return false;
        }
    }

    public class BoxCollider : Collider
    {
        public Vector3 center = Vector3.zero;
        public Vector3 size = Vector3.one;

        // A new box fits the mesh of the object, if it has one.
        internal override void OnAdded()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null && filter.sharedMesh != null)
            {
                Bounds b = filter.sharedMesh.bounds;
                center = b.center;
                size = b.size;
            }
        }

        internal override bool LocalBox(out Bounds box)
        {
            box = new Bounds(center, size);
            return true;
        }
    }

    public class MeshCollider : Collider
    {
        public Mesh sharedMesh;
        public bool convex;

        // A new mesh collider takes the mesh of the object's MeshFilter.
        internal override void OnAdded()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            if (filter != null)
                sharedMesh = filter.sharedMesh;
        }

        internal override bool LocalBox(out Bounds box)
        {
            if (sharedMesh == null)
                return base.LocalBox(out box);
            box = sharedMesh.bounds;
            return true;
        }
    }

    public class Rigidbody : Component
    {
        public bool isKinematic;

        // Bodies never sleep here: nothing is simulated.
        public void WakeUp()
        {
        }
    }

    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Raycast(ray, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float distance, int layerMask)
        {
            hitInfo = new RaycastHit();
            Vector3 origin = ray.origin;
            Vector3 direction = ray.direction.normalized;
            bool hit = false;
            float nearest = distance;
            foreach (GameObject go in EngineHost.s_GameObjects)
            {
                if (go.m_Destroyed || (layerMask & (1 << go.layer)) == 0 || !go.activeInHierarchy)
                    continue;
                foreach (Component c in go.m_Components)
                {
                    Collider col = c as Collider;
                    Bounds box;
                    if (col == null || !col.enabled || !col.LocalBox(out box))
                        continue;
                    Bounds world = Mesh.TransformBounds(go.transform.localToWorldMatrix, box);
                    float t;
                    if (Slab(origin, direction, world, out t) && t <= nearest)
                    {
                        nearest = t;
                        hit = true;
                        hitInfo.collider = col;
                    }
                }
            }
            return hit;
        }

        // Where a ray starting outside the box enters it (a ray starting inside does not hit).
        static bool Slab(Vector3 origin, Vector3 direction, Bounds box, out float enter)
        {
            Vector3 min = box.min;
            Vector3 max = box.max;
            float[] o = { origin.x, origin.y, origin.z };
            float[] d = { direction.x, direction.y, direction.z };
            float[] lo = { min.x, min.y, min.z };
            float[] hi = { max.x, max.y, max.z };
            enter = float.NegativeInfinity;
            float exit = float.PositiveInfinity;
            for (int axis = 0; axis < 3; axis++)
            {
                if (Math.Abs(d[axis]) < 1e-12f)
                {
                    if (o[axis] < lo[axis] || o[axis] > hi[axis])
                        return false;
                    continue;
                }
                float t1 = (lo[axis] - o[axis]) / d[axis], t2 = (hi[axis] - o[axis]) / d[axis];
                enter = Math.Max(enter, Math.Min(t1, t2));
                exit = Math.Min(exit, Math.Max(t1, t2));
                if (enter > exit)
                    return false;
            }
            return enter >= 0f;
        }
    }
}
