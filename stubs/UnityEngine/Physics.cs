// Stand-in for the Unity engine's physics queries: named layers, box colliders and a ray cast
// against them.
namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal, Ignore, Collide }

    public static class LayerMask
    {
        /// <summary>The layers as a project's settings name them: the engine's own, then the game's.</summary>
        private static readonly string[] Names =
            { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "", "terrain", "piece", "static_solid", "Default_small" };

        public static int NameToLayer(string layerName) => System.Array.IndexOf(Names, layerName);

        public static int GetMask(params string[] layerNames)
        {
            int mask = 0;
            foreach (string n in layerNames)
            {
                int layer = NameToLayer(n);
                if (layer >= 0) mask |= 1 << layer;
            }
            return mask;
        }
    }

    /// <summary>An axis-aligned box around the object's position.</summary>
    public class BoxCollider : Component
    {
        public Vector3 center { get; set; }
        public Vector3 size { get; set; } = new Vector3(1f, 1f, 1f);
        public bool isTrigger { get; set; }

        internal bool Hit(Vector3 origin, Vector3 direction, float maxDistance)
        {
            Vector3 c = transform.position + center, h = size / 2f;
            // An origin inside the box counts as a hit, and maxDistance is measured in lengths of
            // direction. Unity skips colliders the ray starts in and measures in world units.
            float near = 0f, far = maxDistance;
            return Slab(origin.x, direction.x, c.x - h.x, c.x + h.x, ref near, ref far)
                && Slab(origin.y, direction.y, c.y - h.y, c.y + h.y, ref near, ref far)
                && Slab(origin.z, direction.z, c.z - h.z, c.z + h.z, ref near, ref far);
        }

        private static bool Slab(float o, float d, float min, float max, ref float near, ref float far)
        {
            if (Mathf.Abs(d) < 1e-6f) return o >= min && o <= max;
            float t1 = (min - o) / d, t2 = (max - o) / d;
            near = Mathf.Max(near, Mathf.Min(t1, t2));
            far = Mathf.Min(far, Mathf.Max(t1, t2));
            return near <= far;
        }
    }

    public static class Physics
    {
        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance, int layerMask, QueryTriggerInteraction queryTriggerInteraction)
        {
            foreach (BoxCollider box in Resources.FindObjectsOfTypeAll<BoxCollider>())
            {
                if (!box.gameObject.activeInHierarchy || (layerMask & 1 << box.gameObject.layer) == 0) continue;
                // UseGlobal hits triggers here just as Collide does, whereas Unity follows the
                // Physics.queriesHitTriggers setting.
                if (box.isTrigger && queryTriggerInteraction == QueryTriggerInteraction.Ignore) continue;
                if (box.Hit(origin, direction, maxDistance)) return true;
            }
            return false;
        }
    }
}
