// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    /// <summary>
    /// Helpers of the stand-in (not Unity API): the drawing order of the graphics under a canvas
    /// and the interactable state that CanvasGroups give.
    /// </summary>
    internal static class UIHierarchy
    {
        /// <summary>
        /// The graphics drawn under the canvas, in drawing order (the first drawn first): a
        /// depth-first walk of the active objects, parents before children, siblings in order.
        /// </summary>
        internal static List<Graphic> GetDrawnGraphics(Canvas canvas)
        {
            var result = new List<Graphic>();
            if (canvas != null && canvas.gameObject.activeInHierarchy)
            {
                Collect(canvas.transform, result);
            }
            return result;
        }

        private static void Collect(Transform t, List<Graphic> result)
        {
            if (!t.gameObject.activeInHierarchy)
            {
                return;
            }
            Graphic graphic = t.GetComponent<Graphic>();
            if (graphic != null && graphic.enabled)
            {
                result.Add(graphic);
            }
            for (int i = 0; i < t.childCount; i++)
            {
                Collect(t.GetChild(i), result);
            }
        }

        /// <summary>The graphic's index in its root canvas's drawing order, or -1 when it is not drawn.</summary>
        internal static int GetDepth(Graphic graphic)
        {
            Canvas canvas = graphic.canvas;
            if (canvas == null)
            {
                return -1;
            }
            return GetDrawnGraphics(canvas.rootCanvas).IndexOf(graphic);
        }

        /// <summary>False when a CanvasGroup at or above the object turns interaction off.</summary>
        internal static bool GroupsAllowInteraction(Component component)
        {
            var groups = new List<CanvasGroup>();
            Transform t = component.transform;
            while (t != null)
            {
                groups.Clear();
                t.GetComponents(groups);
                bool stop = false;
                foreach (CanvasGroup group in groups)
                {
                    if (!group.enabled)
                    {
                        continue;
                    }
                    if (!group.interactable)
                    {
                        return false;
                    }
                    if (group.ignoreParentGroups)
                    {
                        stop = true;
                    }
                }
                if (stop)
                {
                    break;
                }
                t = t.parent;
            }
            return true;
        }
    }
}
