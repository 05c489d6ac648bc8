// Stand-in for the Unity engine (UnityEngine.Physics): not Unity's code. Nothing is simulated
// (Simulate does nothing); Raycast answers from the colliders that exist, by their shapes
// (BoxCollider, SphereCollider, CharacterController, MeshCollider).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics
    {
        public const int IgnoreRaycastLayer = 1 << 2;
        public const int DefaultRaycastLayers = ~IgnoreRaycastLayer;
        public const int AllLayers = ~0;

        /// <summary>
        /// These pairs are only stored and read back. Nothing is simulated, so no contact is ever
        /// skipped, unlike Unity, where ignored pairs stop colliding.
        /// </summary>
        private static readonly HashSet<long> ignoredLayerPairs = new HashSet<long>();
        private static readonly List<KeyValuePair<Collider, Collider>> ignoredColliderPairs = new List<KeyValuePair<Collider, Collider>>();

        public static Vector3 gravity { get; set; } = new Vector3(0f, -9.81f, 0f);
        public static bool autoSimulation { get; set; } = true;
        public static bool queriesHitTriggers { get; set; } = true;

        public static void Simulate(float step)
        {
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2)
        {
            IgnoreCollision(collider1, collider2, true);
        }

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore)
        {
            ignoredColliderPairs.RemoveAll(p => (p.Key == collider1 && p.Value == collider2) || (p.Key == collider2 && p.Value == collider1));
            if (ignore)
            {
                ignoredColliderPairs.Add(new KeyValuePair<Collider, Collider>(collider1, collider2));
            }
        }

        public static bool GetIgnoreCollision(Collider collider1, Collider collider2)
        {
            return ignoredColliderPairs.Exists(p => (p.Key == collider1 && p.Value == collider2) || (p.Key == collider2 && p.Value == collider1));
        }

        public static void IgnoreLayerCollision(int layer1, int layer2)
        {
            IgnoreLayerCollision(layer1, layer2, true);
        }

        public static void IgnoreLayerCollision(int layer1, int layer2, bool ignore)
        {
            long key = LayerPairKey(layer1, layer2);
            if (ignore)
            {
                ignoredLayerPairs.Add(key);
            }
            else
            {
                ignoredLayerPairs.Remove(key);
            }
        }

        public static bool GetIgnoreLayerCollision(int layer1, int layer2)
        {
            return ignoredLayerPairs.Contains(LayerPairKey(layer1, layer2));
        }

        private static long LayerPairKey(int layer1, int layer2)
        {
            int lo = Mathf.Min(layer1, layer2);
            int hi = Mathf.Max(layer1, layer2);
            return ((long)lo << 32) | (uint)hi;
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hitInfo;
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            return Raycast(new Ray(origin, direction), out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            RaycastHit hitInfo;
            return Raycast(ray, out hitInfo, maxDistance, layerMask, queryTriggerInteraction);
        }

        public static bool Raycast(Ray ray, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = new RaycastHit();
            if (ray.direction.sqrMagnitude < 0.5f)
            {
                return false;
            }
            bool hitTriggers = queryTriggerInteraction == QueryTriggerInteraction.Collide
                || (queryTriggerInteraction == QueryTriggerInteraction.UseGlobal && queriesHitTriggers);
            bool found = false;
            foreach (Collider collider in Object.FindObjectsOfType<Collider>())
            {
                if (collider == null || !collider.IsQueryable)
                {
                    continue;
                }
                if (((1 << collider.gameObject.layer) & layerMask) == 0)
                {
                    continue;
                }
                if (collider.isTrigger && !hitTriggers)
                {
                    continue;
                }
                RaycastHit hit;
                float limit = found ? hitInfo.distance : maxDistance;
                if (collider.RaycastShape(ray, limit, out hit) && (!found || hit.distance < hitInfo.distance))
                {
                    hitInfo = hit;
                    found = true;
                }
            }
            return found;
        }
    }
}
