/*
 * Turns a tap on the word area into a placed pin. The tap is converted to a world point, and the
 * task checks it against the split points. On success, the unplaced pin with the smallest x is
 * moved into the used-pins container and animated to the returned position. A flag set by the drag
 * handlers makes a drag in progress suppress the tap, and nothing happens once no unplaced pins
 * remain.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ingame.segmentation
{
    public class WordClickListener : MonoBehaviour, IPointerClickHandler, IBeginDragHandler, IEndDragHandler, IDragHandler 
    {
        public SegmentationTask segmentationModule;
        private bool dragging = false;
        private Camera guiCam;

        void Start()
        {
            guiCam = Game.GetGUICamera();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (dragging)
                return;

            if (guiCam == null || eventData == null)
                return;

            if (segmentationModule.pinContainer.childCount <= 0)
                return;

            var tapPosition = guiCam.ScreenToWorldPoint(eventData.position);
            // Zeroing z puts the tap on the z = 0 plane whatever the camera's depth is.
            tapPosition.z = 0;

            int nearestSplitPointIndex;
            Vector3 position;
            if (segmentationModule.HandlePinPosition(tapPosition, -1, out nearestSplitPointIndex, out position))
            {
                // Picks the pin with the smallest world x, and ties keep the first; pins at x 3,
                // -1 and 2 give index 1.
                int nearestXPin = 0;
                float minX = float.MaxValue;
                for (int i = 0; i < segmentationModule.pinContainer.childCount; i++)
                {
                    float curX = segmentationModule.pinContainer.GetChild(i).position.x;
                    if (curX < minX)
                    {
                        minX = curX;
                        nearestXPin = i;
                    }
                }

                Pin pinScript = segmentationModule.pinContainer.GetChild(nearestXPin).GetComponent<Pin>();
                pinScript.positioned = true;
                // Reparenting with worldPositionStays true keeps the pin where it is, and taking
                // it out of pinContainer lowers childCount, so once every pin is placed later taps
                // stop at the check above.
                pinScript.transform.SetParent(segmentationModule.usedPinsContainer, true);
                pinScript.pinIndex = nearestSplitPointIndex;
                pinScript.AnimateIntoPlace(position);
                segmentationModule.AddUsedPin(pinScript);
                segmentationModule.UpdateWisp();
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            dragging = true;
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            dragging = false;
        }

        /// <summary>
        /// The empty body is still needed because Unity sends begin-drag and end-drag events only
        /// to objects that also handle drag.
        /// </summary>
        public void OnDrag(PointerEventData eventData)
        {
        }
    }
}
