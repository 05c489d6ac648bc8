using UnityEngine;

namespace QuateVia.ValtaNix.math
{
    /// <summary>
    /// Easing curves between two values.
    /// </summary>
    public static class Mathfx
    {
        /// <summary>
        /// Eases out on a sine curve: fast at the start and slowing down towards end. value runs
        /// from 0 (start) to 1 (end).
        /// </summary>
        public static float Sinerp(float start, float end, float value)
        {
            return Mathf.Lerp(start, end, Mathf.Sin(value * Mathf.PI * 0.5f));
        }
    }
}
