// Stand-in for the Unity engine: not Unity's code. The stand-in's own deterministic noise for
// Mathf.PerlinNoise.
namespace UnityEngine
{
    internal static class PerlinNoiseTable
    {
        private static readonly int[] Permutation = BuildPermutation();

        private static int[] BuildPermutation()
        {
            // A fixed shuffle of 0..255 (a small linear congruential generator with a fixed seed), doubled.
            int[] p = new int[256];
            for (int i = 0; i < 256; i++)
            {
                p[i] = i;
            }
            uint s = 0x2545F491u;
            for (int i = 255; i > 0; i--)
            {
                s = s * 1664525u + 1013904223u;
                int j = (int)((s >> 8) % (uint)(i + 1));
                int t = p[i];
                p[i] = p[j];
                p[j] = t;
            }
            int[] doubled = new int[512];
            for (int i = 0; i < 512; i++)
            {
                doubled[i] = p[i & 255];
            }
            return doubled;
        }

        private static float Fade(float t)
        {
            return t * t * t * (t * (t * 6f - 15f) + 10f);
        }

        private static float Grad(int hash, float x, float y)
        {
            switch (hash & 7)
            {
                case 0: return x + y;
                case 1: return -x + y;
                case 2: return x - y;
                case 3: return -x - y;
                case 4: return x;
                case 5: return -x;
                case 6: return y;
                default: return -y;
            }
        }

        internal static float Noise(float x, float y)
        {
            float fx = Mathf.Floor(x);
            float fy = Mathf.Floor(y);
            int xi = (int)((long)fx & 255);
            int yi = (int)((long)fy & 255);
            x -= fx;
            y -= fy;
            float u = Fade(x);
            float v = Fade(y);
            int[] p = Permutation;
            int a = p[xi] + yi;
            int b = p[xi + 1] + yi;
            float n00 = Grad(p[a], x, y);
            float n10 = Grad(p[b], x - 1f, y);
            float n01 = Grad(p[a + 1], x, y - 1f);
            float n11 = Grad(p[b + 1], x - 1f, y - 1f);
            float nx0 = n00 + u * (n10 - n00);
            float nx1 = n01 + u * (n11 - n01);
            float n = nx0 + v * (nx1 - nx0);
            // This stub clamps the result to [0, 1]; Unity's PerlinNoise may return values
            // slightly below 0 or above 1.
            return Mathf.Clamp01((n + 1f) * 0.5f);
        }
    }
}
