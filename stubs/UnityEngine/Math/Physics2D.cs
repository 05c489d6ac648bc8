// Stand-in for the Unity engine (UnityEngine.Physics2D): not Unity's code. Nothing is simulated
// (Simulate does nothing); the settings are held. OverlapPoint answers from the colliders that
// exist, by their shapes (BoxCollider2D, CircleCollider2D).
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        public const int DefaultRaycastLayers = ~(1 << 2);

        private static readonly HashSet<long> ignoredLayerPairs = new HashSet<long>();
        private static readonly List<KeyValuePair<Collider2D, Collider2D>> ignoredColliderPairs = new List<KeyValuePair<Collider2D, Collider2D>>();

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static float timeToSleep { get; set; } = 0.5f;
        public static bool autoSimulation { get; set; } = true;

        /// <summary>
        /// Always returns false and takes no step, even with autoSimulation off, where Unity runs
        /// the step and returns true.
        /// </summary>
        public static bool Simulate(float step)
        {
            return false;
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2)
        {
            IgnoreCollision(collider1, collider2, true);
        }

        public static void IgnoreCollision(Collider2D collider1, Collider2D collider2, bool ignore)
        {
            ignoredColliderPairs.RemoveAll(p => (p.Key == collider1 && p.Value == collider2) || (p.Key == collider2 && p.Value == collider1));
            if (ignore)
            {
                ignoredColliderPairs.Add(new KeyValuePair<Collider2D, Collider2D>(collider1, collider2));
            }
        }

        public static bool GetIgnoreCollision(Collider2D collider1, Collider2D collider2)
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

        /// <summary>The enabled collider on the layers whose shape holds the point; of several, the one of the lowest z.</summary>
        public static Collider2D OverlapPoint(Vector2 point, int layerMask = DefaultRaycastLayers)
        {
            Collider2D found = null;
            foreach (Collider2D collider in Object.FindObjectsOfType<Collider2D>())
            {
                if (collider == null || !collider.isActiveAndEnabled || ((1 << collider.gameObject.layer) & layerMask) == 0)
                {
                    continue;
                }
                if (collider.OverlapPointShape(point) && (found == null || collider.transform.position.z < found.transform.position.z))
                {
                    found = collider;
                }
            }
            return found;
        }

        private static long LayerPairKey(int layer1, int layer2)
        {
            int lo = Mathf.Min(layer1, layer2);
            int hi = Mathf.Max(layer1, layer2);
            return ((long)lo << 32) | (uint)hi;
        }
    }
}
