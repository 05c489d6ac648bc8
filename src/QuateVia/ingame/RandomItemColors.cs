/*
 * Supplies item colours from two fixed palettes: a random pick from a four-colour set, a random
 * pick from the seven niceColors, or the next niceColors entry in turn.
 */
using System;
using UnityEngine;

namespace QuateVia.ingame {

    public class RandomItemColors {

        private static Color[] colors = { Color.blue, Color.cyan, Color.magenta, Color.yellow };

        // r, g, b
        private static Color[] niceColors = {
            new Color(255f/255, 246f/255, 99f/255),  // yellow
            new Color(255f/255, 191f/255, 108f/255), // orange
            new Color(99f/255, 255f/255, 178f/255),  // mint
            new Color(140f/255, 250f/255, 243f/255),  // cyan
            new Color(99f/255, 194f/255, 255f/255),  // sky blue
            new Color(190f/255, 144f/255, 255f/255), // purple
            new Color(255f/255, 153f/255, 157f/255)  // pink
        };
        
        /// <summary>
        /// Shared by every caller of GetNextNiceColor and incremented on each call; the modulo
        /// wraps it, so the eighth call returns the first colour again.
        /// </summary>
        internal static int niceColorIndex = 0;

        internal static Color GetRandomColor() {
            // Random.Range with int bounds excludes the upper bound, so the index stays within
            // 0..Length-1.
            return colors[UnityEngine.Random.Range(0, colors.Length)];
        }

        internal static Color GetNiceRandomColor() {
            return niceColors[UnityEngine.Random.Range(0, niceColors.Length)];
        }

        internal static Color GetNextNiceColor() {
            return niceColors[niceColorIndex++ % niceColors.Length];
        }
    }

}
