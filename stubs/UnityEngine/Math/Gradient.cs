// Stand-in for the Unity engine (UnityEngine.Gradient): not Unity's code. Colors and alphas are
// blended linearly between their keys and hold beyond the end keys; a new gradient is white and
// opaque from 0 to 1, as Unity's.
using System;

namespace UnityEngine
{
    [Serializable]
    public class Gradient
    {
        private GradientColorKey[] m_ColorKeys =
        {
            new GradientColorKey(Color.white, 0f),
            new GradientColorKey(Color.white, 1f),
        };

        private GradientAlphaKey[] m_AlphaKeys =
        {
            new GradientAlphaKey(1f, 0f),
            new GradientAlphaKey(1f, 1f),
        };

        public GradientColorKey[] colorKeys
        {
            get { return (GradientColorKey[])m_ColorKeys.Clone(); }
            set { m_ColorKeys = Sorted(value); }
        }

        public GradientAlphaKey[] alphaKeys
        {
            get { return (GradientAlphaKey[])m_AlphaKeys.Clone(); }
            set { m_AlphaKeys = Sorted(value); }
        }

        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            m_ColorKeys = Sorted(colorKeys);
            m_AlphaKeys = Sorted(alphaKeys);
        }

        private static GradientColorKey[] Sorted(GradientColorKey[] keys)
        {
            GradientColorKey[] copy = keys == null ? new GradientColorKey[0] : (GradientColorKey[])keys.Clone();
            Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
            return copy;
        }

        private static GradientAlphaKey[] Sorted(GradientAlphaKey[] keys)
        {
            GradientAlphaKey[] copy = keys == null ? new GradientAlphaKey[0] : (GradientAlphaKey[])keys.Clone();
            Array.Sort(copy, (a, b) => a.time.CompareTo(b.time));
            return copy;
        }

        public Color Evaluate(float time)
        {
            Color color = Color.white;
            int n = m_ColorKeys.Length;
            if (n > 0)
            {
                if (time <= m_ColorKeys[0].time)
                {
                    color = m_ColorKeys[0].color;
                }
                else if (time >= m_ColorKeys[n - 1].time)
                {
                    color = m_ColorKeys[n - 1].color;
                }
                else
                {
                    int i = 1;
                    while (m_ColorKeys[i].time < time)
                    {
                        i++;
                    }
                    GradientColorKey k0 = m_ColorKeys[i - 1];
                    GradientColorKey k1 = m_ColorKeys[i];
                    float t = k1.time > k0.time ? (time - k0.time) / (k1.time - k0.time) : 1f;
                    color = Color.LerpUnclamped(k0.color, k1.color, t);
                }
            }
            float alpha = 1f;
            int m = m_AlphaKeys.Length;
            if (m > 0)
            {
                if (time <= m_AlphaKeys[0].time)
                {
                    alpha = m_AlphaKeys[0].alpha;
                }
                else if (time >= m_AlphaKeys[m - 1].time)
                {
                    alpha = m_AlphaKeys[m - 1].alpha;
                }
                else
                {
                    int i = 1;
                    while (m_AlphaKeys[i].time < time)
                    {
                        i++;
                    }
                    GradientAlphaKey k0 = m_AlphaKeys[i - 1];
                    GradientAlphaKey k1 = m_AlphaKeys[i];
                    float t = k1.time > k0.time ? (time - k0.time) / (k1.time - k0.time) : 1f;
                    alpha = k0.alpha + (k1.alpha - k0.alpha) * t;
                }
            }
            color.a = alpha;
            return color;
        }
    }
}
