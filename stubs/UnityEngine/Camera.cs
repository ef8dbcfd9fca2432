// Stand-in for the engine's UnityEngine.Camera: its settings and the projection between world,
// viewport and screen (Screen.width x Screen.height pixels), perspective or orthographic, from the
// camera's transform. Nothing is rendered.
using System;

namespace UnityEngine
{
    public class Camera : Behaviour
    {
        public float depth;
        public int cullingMask = -1;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f;
        // Normalized viewport rectangle.
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public Rect pixelRect
        {
            get { return new Rect(rect.x * Screen.width, rect.y * Screen.height, rect.width * Screen.width, rect.height * Screen.height); }
        }

        public float aspect
        {
            get
            {
                Rect r = pixelRect;
                return r.height > 0f ? r.width / r.height : 1f;
            }
        }

        // Half the view's height and width at distance 1 (perspective) or in all (orthographic).
        void HalfExtents(out float halfWidth, out float halfHeight)
        {
            halfHeight = orthographic ? orthographicSize : (float)Math.Tan(fieldOfView * 0.5f * Math.PI / 180.0);
            halfWidth = halfHeight * aspect;
        }

        // Viewport x, y in 0..1 across the view; z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 p = Quaternion.Inverse(t.rotation) * (position - t.position);
            float hw, hh;
            HalfExtents(out hw, out hh);
            float scale = orthographic ? 1f : p.z;
            return new Vector3((p.x / (scale * hw) + 1f) * 0.5f, (p.y / (scale * hh) + 1f) * 0.5f, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            float hw, hh;
            HalfExtents(out hw, out hh);
            float scale = orthographic ? 1f : position.z;
            Vector3 p = new Vector3((position.x * 2f - 1f) * hw * scale, (position.y * 2f - 1f) * hh * scale, position.z);
            return t.position + t.rotation * p;
        }

        public Vector3 ViewportToScreenPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3(r.x + position.x * r.width, r.y + position.y * r.height, position.z);
        }

        public Vector3 ScreenToViewportPoint(Vector3 position)
        {
            Rect r = pixelRect;
            return new Vector3((position.x - r.x) / r.width, (position.y - r.y) / r.height, position.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            return ViewportToScreenPoint(WorldToViewportPoint(position));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(ScreenToViewportPoint(position));
        }

        // A ray from the near plane through the point, away from the camera.
        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            Vector3 direction = orthographic ? transform.forward : (origin - transform.position).normalized;
            return new Ray(origin, direction);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(ScreenToViewportPoint(position));
        }
    }
}
