/*
 * Extends Unity's GraphicRaycaster to pick the mouse cursor from what lies under the pointer.
 * After the base raycast it sorts the hits nearest first and walks them until something blocks: a
 * Selectable, an enabled raycast-target Graphic, or a CanvasGroup that blocks raycasts. If that
 * first blocker is an enabled, interactable Selectable, the cursor becomes a hand; otherwise it
 * becomes an arrow. Each has a pressed variant used while a press is active. On Start it can also
 * register itself with GUIHandler.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

// custom disabling raycaster

namespace UnityEngine.UI
{
    /// <summary>
    /// Orders by ascending distance, then by descending depth, so among hits at equal distance the
    /// one drawn on top comes first; for example, depths 5 and 3 at distance 0 sort as 5, 3.
    /// </summary>
    struct RaycastResultComparer : IComparer<RaycastResult>
    {
        public int Compare(RaycastResult x, RaycastResult y)
        {
            int replyVal = x.distance.CompareTo(y.distance);
            if (replyVal == 0)
            {
                replyVal = y.depth.CompareTo(x.depth);
            }

            return replyVal;
        }
    }

    public class GraphoRaycaster : GraphicRaycaster
    {
        /// <summary>
        /// When off, this raycaster is left out of GUIHandler's registry but still performs its
        /// raycasts.
        /// </summary>
        [SerializeField] private bool registerAsRaycaster = true;

        protected override void Start()
        {
            base.Start();

            if (registerAsRaycaster)
            {
                QuateVia.ui.GUIHandler.RegisterRaycaster(this);
            }
        }

        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            // do the normal thing - intercepting some things along the way
            base.Raycast(eventData, resultAppendList);

            // Sorts the whole list in place, including entries appended before this call.
            resultAppendList.Sort(new RaycastResultComparer());

            bool hasInteractableElement = false;
            for (int i = 0; i < resultAppendList.Count; ++i)
            {
                // this list is already sorted by depth

                RaycastResult result = resultAppendList[i];
                // Selectable is checked before Graphic so a control's own image does not end the
                // scan before the control is seen; a non-interactable Selectable still stops the
                // scan.
                Selectable _selectable = result.gameObject.GetComponent<Selectable>();
                if (_selectable != null)
                {
                    // found a selectable, does it block?

                    if (_selectable.enabled && _selectable.IsInteractable())
                    {
                        // yes.
                        hasInteractableElement = true;
                    }

                    break;
                }

                Graphic _graphic = result.gameObject.GetComponent<Graphic>();
                if (_graphic != null && _graphic.enabled && _graphic.raycastTarget)
                {
                    // found a graphic, does it block?
                    break;
                }

                CanvasGroup _canvasGroup = result.gameObject.GetComponent<CanvasGroup>();
                if (_canvasGroup != null && _canvasGroup.blocksRaycasts)
                {
                    // found a canvas group, does it block?
                    break;
                }
            }

            if (hasInteractableElement)
            {
				// rawPointerPress is set while a press is in progress, which selects the grabbing
				// variant here and the closed-hand variant below.
				global::MouseCursorManager.cursorType = eventData.rawPointerPress != null ? global::MouseCursorManager.CursorType.HandGrabbing : global::MouseCursorManager.CursorType.Point;
            }
            else
            {
				global::MouseCursorManager.cursorType = eventData.rawPointerPress != null ? global::MouseCursorManager.CursorType.ClosedHand : global::MouseCursorManager.CursorType.Arrow;
            }
        }
    }
}
