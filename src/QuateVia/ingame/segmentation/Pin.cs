/*
 * A draggable UI pin for a segmentation task. During a drag, each pointer move asks the task
 * whether the point snaps to a slot; the pin then jumps to the slot and records its index, or else
 * follows the pointer. When the drag ends, the task adds or removes the pin and updates the wisp.
 * Pins left unplaced, or placed pins that are clicked, tween back to containerPosition. Pins sort
 * by pinIndex.
 */
using System;
using Prime31.GoKitLite;
using UnityEngine;
using UnityEngine.EventSystems;

namespace QuateVia.ingame.segmentation
{
    // Draggable pin
    public class Pin : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IComparable<Pin>, IPointerClickHandler
    {
        /// <summary>
        /// Must be assigned before any drag, since every handler calls into it.
        /// </summary>
        public SegmentationTask segmentationModule;

        private Camera guiCam;

        /// <summary>
        /// OnPointerClick returns early while this is true.
        /// </summary>
        private bool dragged;

        /// <summary>
        /// Zero means no tween is recorded; only AnimateIntoPlace stores an id here.
        /// </summary>
        private int tweenId;

        public int pinIndex { get; set; }

        public Vector3 containerPosition { get; set; }

        public bool positioned { get; set; }

        void Awake()
        {
            guiCam = Game.GetGUICamera();
            // -1 marks a pin that has no slot yet.
            pinIndex = -1;
            positioned = false;
        }

        void OnDestroy()
        {
            if (tweenId != 0 && GoKitLite.HasInstance)
            {
                GoKitLite.instance.stopTween(tweenId, false);
            }
        }

        public void OnBeginDrag(PointerEventData eventData)
        {
            dragged = true;
            // Passing true keeps the world position, so the pin does not jump when it is
            // reparented.
            transform.SetParent(segmentationModule.usedPinsContainer, true);
        }

        public void OnDrag(PointerEventData eventData)
        {
            dragged = true;
            positioned = false;
            Vector3 worldPos = guiCam.ScreenToWorldPoint(eventData.position);
            worldPos.z = 0;
            Vector3 newPos;
            int newIndex;
            // The task receives the current index and reports whether this point snaps.
            positioned = segmentationModule.HandlePinPosition(worldPos, pinIndex, out newIndex, out newPos);
            if (positioned)
            {
                pinIndex = newIndex;
                transform.position = newPos;
            }
            else
            {
                transform.position = worldPos;
                // Zeroing the local z keeps the pin on its parent's plane.
                Vector3 localPos = transform.localPosition;
                localPos.z = 0;
                transform.localPosition = localPos;
            }
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            // Uses the result of the last OnDrag.
            if (positioned)
            {
                segmentationModule.AddUsedPin(this);
            }
            else
            {
                segmentationModule.RemoveUsedPin(this);
                BackToContainer();
            }

            segmentationModule.UpdateWisp();
            dragged = false;
        }

        public int CompareTo(Pin other)
        {
            if (other == null)
            {
                // A null pin sorts after any real pin.
                return -1;
            }

            return pinIndex.CompareTo(other.pinIndex);
        }

        public void BackToContainer()
        {
            float magnitude = (containerPosition - transform.position).magnitude;
            // Distance divided by 5 with a floor of 0.25 seconds; distance 0.5 gives 0.25 and
            // distance 10 gives 2.
            float t = Mathf.Max(0.25f, magnitude / 5f);
            // Stays disabled so clicks are ignored until the completion handler re-enables it.
            enabled = false;
            // A full turn in a randomly chosen direction.
            Vector3 targetRot = new Vector3(0, 0, UnityEngine.Random.value > 0.5f ? 360f : -360f);
            TweenFlow flow = new TweenFlow().add(0f, () => GoKitLite.instance.localRotationTo(transform, t, targetRot, true).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut))
                .add(0f, () => GoKitLite.instance.positionTo(transform, t, containerPosition, false).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut))
                .setCompletionHandler(delegate
                {
                    enabled = true;
                    transform.SetParent(segmentationModule.pinContainer, true);
                });

            StartCoroutine(flow.start());
        }

        public void AnimateIntoPlace(Vector3 pos)
        {
            float magnitude = (pos - transform.position).magnitude;
            // There is no floor here, so a distance of 3.5 gives 0.5 seconds.
            float t = magnitude / 7f;
            enabled = false;
            tweenId = GoKitLite.instance.positionTo(transform, t, pos, false).setEaseFunction(GoKitLiteEasing.Cubic.EaseInOut).setCompletionHandler(delegate
            {
                enabled = true;
            }).getId();
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only a placed, idle, enabled pin is sent back by a click.
            if (dragged || !positioned || !enabled)
            {
                return;
            }

            segmentationModule.RemoveUsedPin(this);
            BackToContainer();
            segmentationModule.UpdateWisp();
        }
    }
}
