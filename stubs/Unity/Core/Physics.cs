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
            // The hit point is the target's transform position and maxDistance is measured to it;
            // Unity reports where the ray meets a collider's surface. Here the target needs no
            // Collider at all.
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
        /// <summary>
        /// Raycast never reads this flag, unlike Unity, where a disabled collider is not hit.
        /// </summary>
        public bool enabled { get; set; } = true;
    }

    // A perspective camera with Unity's default field of view.
    public class Camera : Behaviour
    {
        public enum GateFitMode
        {
            Horizontal = 2
        }

        /// <summary>
        /// This is a fixed value with no fieldOfView property, whereas Unity's camera defaults to
        /// 60 but can be changed.
        /// </summary>
        private const float FieldOfView = 60f;

        public GateFitMode gateFit { get; set; } = GateFitMode.Horizontal;
        public Vector2 sensorSize { get; set; } = new Vector2(36f, 24f);

        // The first enabled camera tagged "MainCamera".
        public static Camera main
        {
            get
            {
                foreach (Object o in PlayerLoop.FindObjects(typeof(Camera)))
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

        private static float TanY
        {
            get { return (float)Math.Tan(FieldOfView * Mathf.Deg2Rad / 2f); }
        }

        // The direction (not normalised) through a screen point.
        private Vector3 ViewDirection(Vector3 screen)
        {
            Transform t = transform;
            float nx = screen.x / Screen.width * 2f - 1f;
            float ny = screen.y / Screen.height * 2f - 1f;
            return t.forward + t.right * (nx * TanY * Aspect) + t.up * (ny * TanY);
        }

        public Ray ScreenPointToRay(Vector3 pos)
        {
            return new Ray(transform.position, ViewDirection(pos));
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return transform.position + ViewDirection(position) * position.z;
        }

        internal Vector3 WorldToScreenPoint(Vector3 position)
        {
            Transform t = transform;
            Vector3 d = position - t.position;
            float z = Vector3.Dot(d, t.forward);
            float nx = z != 0f ? Vector3.Dot(d, t.right) / (z * TanY * Aspect) : 0f;
            float ny = z != 0f ? Vector3.Dot(d, t.up) / (z * TanY) : 0f;
            return new Vector3((nx + 1f) / 2f * Screen.width, (ny + 1f) / 2f * Screen.height, z);
        }
    }
}
