// Stand-in for UnityEngine.Physics and RaycastHit: ray and sphere casts against the colliders of active objects, nearest hit first.
namespace UnityEngine
{
    public struct RaycastHit
    {
        public Vector3 point { get; internal set; }
        public float distance { get; internal set; }
        public Collider collider { get; internal set; }
        /// <summary>UV at the hit on a MeshCollider (weights of the hit triangle's corners); zero on other colliders.</summary>
        public Vector2 textureCoord { get; internal set; }
    }

    public static class Physics
    {
        /// <summary>Every layer but 2, "Ignore Raycast".</summary>
        public const int DefaultRaycastLayers = ~(1 << 2);

        public static bool Raycast(Ray ray, out RaycastHit hitInfo)
        {
            return Cast(ray.origin, ray.direction, 0, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, 0, out hitInfo, maxDistance, layerMask);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(origin, direction, 0, out hitInfo, maxDistance, layerMask);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo)
        {
            return Cast(ray.origin, ray.direction, radius, out hitInfo, float.PositiveInfinity, DefaultRaycastLayers);
        }

        public static bool SphereCast(Ray ray, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            return Cast(ray.origin, ray.direction, radius, out hitInfo, maxDistance, layerMask);
        }

        // The nearest hit among the enabled colliders of active objects on the mask's layers (triggers included).
        static bool Cast(Vector3 origin, Vector3 direction, float radius, out RaycastHit hitInfo, float maxDistance, int layerMask)
        {
            hitInfo = new RaycastHit();
            if (direction.sqrMagnitude == 0) return false;
            Vector3 d = direction.normalized;
            bool found = false;
            float best = maxDistance;
            foreach (Collider c in Object.FindObjectsOfType<Collider>())
            {
                if (!c.enabled || !c.gameObject.activeInHierarchy || (layerMask & (1 << c.gameObject.layer)) == 0) continue;
                RaycastHit h;
                if (c.Cast(origin, d, radius, best, out h) && (!found || h.distance < best))
                {
                    hitInfo = h;
                    best = h.distance;
                    found = true;
                }
            }
            return found;
        }
    }
}
