// Stand-in for the Unity engine (UnityEngine.Physics2D): not Unity's code. Nothing is simulated
// (Simulate does nothing); the settings are held.
using System.Collections.Generic;

namespace UnityEngine
{
    public static class Physics2D
    {
        private static readonly HashSet<long> ignoredLayerPairs = new HashSet<long>();
        private static readonly List<KeyValuePair<Collider2D, Collider2D>> ignoredColliderPairs = new List<KeyValuePair<Collider2D, Collider2D>>();

        public static Vector2 gravity { get; set; } = new Vector2(0f, -9.81f);
        public static float timeToSleep { get; set; } = 0.5f;
        public static bool autoSimulation { get; set; } = true;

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

        private static long LayerPairKey(int layer1, int layer2)
        {
            int lo = Mathf.Min(layer1, layer2);
            int hi = Mathf.Max(layer1, layer2);
            return ((long)lo << 32) | (uint)hi;
        }
    }
}
