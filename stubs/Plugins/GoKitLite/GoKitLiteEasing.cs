// Stand-in for the Prime31 GoKitLite plug-in: not its code.
using System;

namespace Prime31.GoKitLite
{
    /// <summary>
    /// Ease functions with the signature of Func&lt;float, float, float&gt;: (elapsed time, duration)
    /// gives the eased progress, 0 at time 0 and 1 at the duration.
    /// </summary>
    public static class GoKitLiteEasing
    {
        const float HalfPi = (float)(Math.PI / 2);

        static float Progress(float t, float d)
        {
            if (d <= 0f)
                return 1f;
            float p = t / d;
            return p < 0f ? 0f : (p > 1f ? 1f : p);
        }

        static float InOut(Func<float, float> easeIn, float p)
        {
            if (p < 0.5f)
                return easeIn(p * 2f) * 0.5f;
            return 1f - easeIn((1f - p) * 2f) * 0.5f;
        }

        public static class Linear
        {
            public static float EaseNone(float t, float d)
            {
                return Progress(t, d);
            }
        }

        public static class Quadratic
        {
            static float In(float p) { return p * p; }

            public static float EaseIn(float t, float d) { return In(Progress(t, d)); }
            public static float EaseOut(float t, float d) { return 1f - In(1f - Progress(t, d)); }
            public static float EaseInOut(float t, float d) { return InOut(In, Progress(t, d)); }
        }

        public static class Cubic
        {
            static float In(float p) { return p * p * p; }

            public static float EaseIn(float t, float d) { return In(Progress(t, d)); }
            public static float EaseOut(float t, float d) { return 1f - In(1f - Progress(t, d)); }
            public static float EaseInOut(float t, float d) { return InOut(In, Progress(t, d)); }
        }

        public static class Quartic
        {
            static float In(float p) { return p * p * p * p; }

            public static float EaseIn(float t, float d) { return In(Progress(t, d)); }
            public static float EaseOut(float t, float d) { return 1f - In(1f - Progress(t, d)); }
            public static float EaseInOut(float t, float d) { return InOut(In, Progress(t, d)); }
        }

        public static class Quintic
        {
            static float In(float p) { return p * p * p * p * p; }

            public static float EaseIn(float t, float d) { return In(Progress(t, d)); }
            public static float EaseOut(float t, float d) { return 1f - In(1f - Progress(t, d)); }
            public static float EaseInOut(float t, float d) { return InOut(In, Progress(t, d)); }
        }

        public static class Sinusoidal
        {
            static float In(float p) { return 1f - (float)Math.Cos(p * HalfPi); }

            public static float EaseIn(float t, float d) { return In(Progress(t, d)); }
            public static float EaseOut(float t, float d) { return 1f - In(1f - Progress(t, d)); }
            public static float EaseInOut(float t, float d) { return InOut(In, Progress(t, d)); }
        }

        public static class Exponential
        {
            static float In(float p) { return p <= 0f ? 0f : (float)Math.Pow(2, 10 * (p - 1f)); }

            public static float EaseIn(float t, float d) { return In(Progress(t, d)); }
            public static float EaseOut(float t, float d) { return 1f - In(1f - Progress(t, d)); }
            public static float EaseInOut(float t, float d) { return InOut(In, Progress(t, d)); }
        }

        public static class Circular
        {
            static float In(float p) { return 1f - (float)Math.Sqrt(1f - p * p); }

            public static float EaseIn(float t, float d) { return In(Progress(t, d)); }
            public static float EaseOut(float t, float d) { return 1f - In(1f - Progress(t, d)); }
            public static float EaseInOut(float t, float d) { return InOut(In, Progress(t, d)); }
        }

        public static class Back
        {
            // The overshoot: the eased value dips about 10% below 0 before rising.
            const float S = 1.70158f;

            static float In(float p) { return p * p * ((S + 1f) * p - S); }

            public static float EaseIn(float t, float d) { return In(Progress(t, d)); }
            public static float EaseOut(float t, float d) { return 1f - In(1f - Progress(t, d)); }
            public static float EaseInOut(float t, float d) { return InOut(In, Progress(t, d)); }
        }

        public static class Elastic
        {
            // A decaying spring: 0 and 1 at the ends, oscillating in between.
            static float In(float p)
            {
                if (p <= 0f || p >= 1f)
                    return p <= 0f ? 0f : 1f;
                const float period = 0.3f;
                return -(float)(Math.Pow(2, 10 * (p - 1f)) * Math.Sin((p - 1f - period / 4f) * (2 * Math.PI) / period));
            }

            public static float EaseIn(float t, float d) { return In(Progress(t, d)); }
            public static float EaseOut(float t, float d) { return 1f - In(1f - Progress(t, d)); }
            public static float EaseInOut(float t, float d) { return InOut(In, Progress(t, d)); }
        }
    }
}
