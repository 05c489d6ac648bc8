// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// Raycasts the canvas on its object: the hits are the active raycastTarget graphics of this
    /// canvas whose RectTransform contains the screen point and whose raycast filters accept it,
    /// top-most (last drawn) first.
    /// </summary>
    [AddComponentMenu("Event/Graphic Raycaster")]
    [RequireComponent(typeof(Canvas))]
    public class GraphicRaycaster : BaseRaycaster
    {

        private Canvas m_Canvas;

        protected GraphicRaycaster()
        {
        }

        private Canvas canvas
        {
            get
            {
                if (m_Canvas == null)
                {
                    m_Canvas = GetComponent<Canvas>();
                }
                return m_Canvas;
            }
        }

        /// <summary>Overlay canvases are ordered by their sortingOrder before other raycasters.</summary>
        public override int sortOrderPriority
        {
            get
            {
                if (canvas != null && SortingCanvas(canvas).renderMode == RenderMode.ScreenSpaceOverlay)
                {
                    return SortingCanvas(canvas).sortingOrder;
                }
                return base.sortOrderPriority;
            }
        }

        /// <summary>The canvas whose sorting applies: the nearest one up from c that overrides sorting, else the root.</summary>
        private static Canvas SortingCanvas(Canvas c)
        {
            Canvas current = c;
            while (current != null && !current.overrideSorting && !current.isRootCanvas)
            {
                Transform parent = current.transform.parent;
                current = parent != null ? parent.GetComponentInParent<Canvas>() : null;
            }
            return current != null ? current : c;
        }

        /// <summary>No camera for an overlay canvas (or a camera canvas without one), else the canvas's camera.</summary>
        public override Camera eventCamera
        {
            get
            {
                Canvas c = canvas;
                if (c == null)
                {
                    return null;
                }
                if (c.renderMode == RenderMode.ScreenSpaceOverlay || (c.renderMode == RenderMode.ScreenSpaceCamera && c.worldCamera == null))
                {
                    return null;
                }
                return c.worldCamera != null ? c.worldCamera : Camera.main;
            }
        }

        /// <summary>
        /// Unlike Unity, this stub never skips graphics that face away from the camera
        /// (ignoreReversedGraphics) and never tests for blocking 2D or 3D objects in front of the
        /// canvas.
        /// </summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            Canvas c = canvas;
            if (c == null)
            {
                return;
            }
            Camera cam = eventCamera;
            Vector2 pointerPosition = eventData.position;

            List<Graphic> drawn = UIHierarchy.GetDrawnGraphics(c.rootCanvas);
            var hits = new List<KeyValuePair<Graphic, int>>();
            for (int depth = 0; depth < drawn.Count; depth++)
            {
                Graphic graphic = drawn[depth];
                if (!graphic.raycastTarget || graphic.rectTransform == null)
                {
                    continue;
                }
                if (graphic.canvas != c)
                {
                    continue;
                }
                if (!RectTransformUtility.RectangleContainsScreenPoint(graphic.rectTransform, pointerPosition, cam))
                {
                    continue;
                }
                if (graphic.Raycast(pointerPosition, cam))
                {
                    hits.Add(new KeyValuePair<Graphic, int>(graphic, depth));
                }
            }
            hits.Sort((g1, g2) => g2.Value.CompareTo(g1.Value));

            foreach (KeyValuePair<Graphic, int> hit in hits)
            {
                GameObject go = hit.Key.gameObject;
                float distance = 0;
                if (cam != null)
                {
                    Transform camTransform = cam.transform;
                    // Unity measures the distance along the pointer's ray to the graphic's plane.
                    // This stub uses the object's depth along the camera's forward axis and drops
                    // hits behind the camera.
                    distance = Vector3.Dot(camTransform.forward, go.transform.position - camTransform.position);
                    if (distance < 0)
                    {
                        continue;
                    }
                }
                var result = new RaycastResult
                {
                    gameObject = go,
                    module = this,
                    distance = distance,
                    screenPosition = pointerPosition,
                    index = resultAppendList.Count,
                    depth = hit.Value,
                    sortingLayer = SortingCanvas(c).sortingLayerID,
                    sortingOrder = SortingCanvas(c).sortingOrder,
                    worldPosition = go.transform.position
                };
                resultAppendList.Add(result);
            }
        }
    }
}
