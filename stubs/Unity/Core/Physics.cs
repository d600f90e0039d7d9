// Stand-in for the Unity engine: Camera, rays and Physics.Raycast. There is no real physics: the
// object the console clicked is what a raycast of that frame hits.
using System;

namespace UnityEngine
{
    // Only the origin matters here: a raycast hits the clicked object whatever the direction.
    public struct Ray
    {
        internal readonly Vector3 origin;

        public Ray(Vector3 origin, Vector3 direction)
        {
            this.origin = origin;
        }
    }

    public struct RaycastHit
    {
        internal Transform hitTransform;

        public Vector3 point { get; internal set; }

        public Transform transform
        {
            get { return hitTransform; }
        }
    }

    public struct LayerMask
    {
        private int mask;

        public static implicit operator int(LayerMask mask)
        {
            return mask.mask;
        }

        public static implicit operator LayerMask(int intVal)
        {
            LayerMask m;
            m.mask = intVal;
            return m;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            GameObject target = Input.TouchTarget;
            if ((object)target == null || !target.activeInHierarchy || (layerMask & (1 << target.layer)) == 0)
                return false;
            Vector3 point = target.transform.position;
            float distance = Vector3.Distance(ray.origin, point);
            if (distance > maxDistance)
                return false;
            hitInfo.hitTransform = target.transform;
            hitInfo.point = point;
            return true;
        }
    }

    public class Collider : Component
    {
        public bool enabled { get; set; } = true;
    }

    public class Camera : Behaviour
    {
        public enum GateFitMode
        {
            None = 0,
            Vertical = 1,
            Horizontal = 2,
            Fill = 3,
            Overscan = 4
        }

        public float fieldOfView { get; set; } = 60f;
        public bool orthographic { get; set; }
        public float orthographicSize { get; set; } = 5f;
        public GateFitMode gateFit { get; set; } = GateFitMode.Horizontal;
        public Vector2 sensorSize { get; set; } = new Vector2(36f, 24f);

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Object o in PlayerLoop.FindObjects(typeof(Camera), false))
                {
                    Camera c = (Camera)o;
                    if (c.enabled && c.gameObject.CompareTag("MainCamera"))
                        return c;
                }
                return null;
            }
        }

        private float Aspect
        {
            get { return (float)Screen.width / Screen.height; }
        }

        // Offsets (in camera units) of a screen point from the view's centre.
        private void ViewOffsets(Vector3 screen, out float dx, out float dy)
        {
            float nx = screen.x / Screen.width * 2f - 1f;
            float ny = screen.y / Screen.height * 2f - 1f;
            if (orthographic)
            {
                dx = nx * orthographicSize * Aspect;
                dy = ny * orthographicSize;
            }
            else
            {
                float tanY = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
                dx = nx * tanY * Aspect;
                dy = ny * tanY;
            }
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            Transform t = transform;
            float dx, dy;
            ViewOffsets(pos, out dx, out dy);
            if (orthographic)
                return new Ray(t.position + t.right * dx + t.up * dy, t.forward);
            return new Ray(t.position, t.forward + t.right * dx + t.up * dy);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            Transform t = transform;
            float dx, dy;
            ViewOffsets(position, out dx, out dy);
            if (orthographic)
                return t.position + t.right * dx + t.up * dy + t.forward * position.z;
            return t.position + (t.forward + t.right * dx + t.up * dy) * position.z;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float z = Vector3.Dot(d, t.forward);
            float x = Vector3.Dot(d, t.right);
            float y = Vector3.Dot(d, t.up);
            float nx, ny;
            if (orthographic)
            {
                nx = x / (orthographicSize * Aspect);
                ny = y / orthographicSize;
            }
            else
            {
                float tanY = (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
                nx = z != 0f ? x / (z * tanY * Aspect) : 0f;
                ny = z != 0f ? y / (z * tanY) : 0f;
            }
            return new Vector3((nx + 1f) / 2f * Screen.width, (ny + 1f) / 2f * Screen.height, z);
        }
    }
}
