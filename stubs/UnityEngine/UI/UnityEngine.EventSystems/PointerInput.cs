// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// The stand-in's pointer processing (not Unity API), run by the current EventSystem each
    /// frame: the touches from Input (pointerId = fingerId) or, without touches, the left mouse
    /// button and position (pointerId -1), sent to the UI the way Unity's standalone input module
    /// does.
    /// </summary>
    internal sealed class PointerInput
    {
        private const float DoubleClickTime = 0.3f;
        private const int MousePointerId = -1;

        private readonly EventSystem m_EventSystem;
        private readonly List<RaycastResult> m_RaycastResults = new List<RaycastResult>();
        private readonly Dictionary<int, PointerEventData> m_Pointers = new Dictionary<int, PointerEventData>();

        internal PointerInput(EventSystem eventSystem)
        {
            m_EventSystem = eventSystem;
        }

        /// <summary>One frame: the touches when there are any, else the mouse.</summary>
        internal void Process()
        {
            int touchCount = Input.touchCount;
            if (touchCount > 0)
            {
                for (int i = 0; i < touchCount; i++)
                {
                    ProcessTouch(Input.GetTouch(i));
                }
                return;
            }
            // Mouse events run here even when no mouse is present; Unity's standalone input module
            // runs them only when Input.mousePresent is true.
            ProcessMouse();
        }

        private PointerEventData GetPointer(int id, out bool created)
        {
            PointerEventData data;
            created = !m_Pointers.TryGetValue(id, out data);
            if (created)
            {
                data = new PointerEventData(m_EventSystem);
                data.pointerId = id;
                m_Pointers[id] = data;
            }
            return data;
        }

        private void ProcessMouse()
        {
            bool created;
            PointerEventData data = GetPointer(MousePointerId, out created);
            data.Reset();
            Vector2 position = Input.mousePosition;
            data.delta = created ? Vector2.zero : position - data.position;
            data.position = position;
            data.scrollDelta = Input.mouseScrollDelta;
            // Only the left button is read; Unity's standalone input module also processes the
            // right and middle buttons with their own pointer data, and sends move, submit and
            // cancel events, which nothing here does.
            data.button = PointerEventData.InputButton.Left;
            RaycastResult first = Raycast(data);

            bool released = Input.GetMouseButtonUp(0);
            ProcessPress(data, Input.GetMouseButtonDown(0), released);
            if (!released)
            {
                // Hover follows the raycast even while the cursor is locked; Unity's module treats
                // a locked cursor as over nothing and skips dragging then.
                HandlePointerExitAndEnter(data, first.gameObject);
                ProcessDrag(data, Input.GetMouseButton(0));
            }

            if (data.scrollDelta.sqrMagnitude > 0f)
            {
                GameObject scrollHandler = ExecuteEvents.GetEventHandler<IScrollHandler>(first.gameObject);
                ExecuteEvents.ExecuteHierarchy(scrollHandler, data, ExecuteEvents.scrollHandler);
            }
        }

        /// <summary>A touch is a pointer of its fingerId: pressed when it begins, released (and gone) when it ends.</summary>
        private void ProcessTouch(Touch touch)
        {
            bool created;
            PointerEventData data = GetPointer(touch.fingerId, out created);
            data.Reset();
            Vector2 position = touch.position;
            data.delta = created ? Vector2.zero : position - data.position;
            data.position = position;
            data.scrollDelta = Vector2.zero;
            data.button = PointerEventData.InputButton.Left;
            RaycastResult first = Raycast(data);

            bool pressed = touch.phase == TouchPhase.Began;
            bool released = touch.phase == TouchPhase.Ended || touch.phase == TouchPhase.Canceled;
            // Touch hover changes only on press and release here; Unity's module also updates
            // enter and exit on every frame that a held touch moves.
            if (pressed)
            {
                HandlePointerExitAndEnter(data, first.gameObject);
            }
            ProcessPress(data, pressed, released);
            if (released)
            {
                HandlePointerExitAndEnter(data, null);
                m_Pointers.Remove(touch.fingerId);
                return;
            }
            ProcessDrag(data, true);
        }

        private RaycastResult Raycast(PointerEventData data)
        {
            m_EventSystem.RaycastAll(data, m_RaycastResults);
            RaycastResult first = FindFirstRaycast(m_RaycastResults);
            data.pointerCurrentRaycast = first;
            m_RaycastResults.Clear();
            return first;
        }

        /// <summary>Ends the presses and drags in progress and leaves the hovered objects (the EventSystem is disabled).</summary>
        internal void Release()
        {
            // Unity's module, on deactivation, only sends exit events, drops the pointer data and
            // clears the selection; this sends pointer up and end drag as well and leaves the
            // selection as it is.
            foreach (PointerEventData data in new List<PointerEventData>(m_Pointers.Values))
            {
                if (data.pointerPress != null)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                }
                if (data.pointerDrag != null && data.dragging)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
                }
                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;
                data.pointerDrag = null;
                data.dragging = false;
                HandlePointerExitAndEnter(data, null);
            }
            m_Pointers.Clear();
        }

        private static RaycastResult FindFirstRaycast(List<RaycastResult> candidates)
        {
            foreach (RaycastResult candidate in candidates)
            {
                if (candidate.gameObject != null)
                {
                    return candidate;
                }
            }
            return new RaycastResult();
        }

        private void ProcessPress(PointerEventData data, bool pressed, bool released)
        {
            GameObject currentOverGo = data.pointerCurrentRaycast.gameObject;

            if (pressed)
            {
                data.eligibleForClick = true;
                data.delta = Vector2.zero;
                data.dragging = false;
                data.useDragThreshold = true;
                data.pressPosition = data.position;
                data.pointerPressRaycast = data.pointerCurrentRaycast;

                GameObject selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(currentOverGo);
                if (selectHandler != m_EventSystem.currentSelectedGameObject)
                {
                    m_EventSystem.SetSelectedGameObject(null, data);
                }

                GameObject newPressed = ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.pointerDownHandler);
                if (newPressed == null)
                {
                    newPressed = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                }

                float time = Time.unscaledTime;
                if (newPressed == data.lastPress && time - data.clickTime < DoubleClickTime)
                {
                    data.clickCount++;
                }
                else
                {
                    data.clickCount = 1;
                }
                data.clickTime = time;

                data.pointerPress = newPressed;
                data.rawPointerPress = currentOverGo;
                // No initializePotentialDrag event is sent on press; Unity's module sends it to
                // pointerDrag when there is one.
                data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(currentOverGo);
            }

            if (released)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);

                GameObject pointerUpHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(currentOverGo);
                if (data.pointerPress != null && data.pointerPress == pointerUpHandler && data.eligibleForClick)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
                }
                else if (data.pointerDrag != null && data.dragging)
                {
                    ExecuteEvents.ExecuteHierarchy(currentOverGo, data, ExecuteEvents.dropHandler);
                }

                data.eligibleForClick = false;
                data.pointerPress = null;
                data.rawPointerPress = null;

                if (data.pointerDrag != null && data.dragging)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
                }
                data.dragging = false;
                data.pointerDrag = null;

                if (currentOverGo != data.pointerEnter)
                {
                    HandlePointerExitAndEnter(data, null);
                    HandlePointerExitAndEnter(data, currentOverGo);
                }
            }
        }

        private void ProcessDrag(PointerEventData data, bool held)
        {
            if (data.pointerDrag == null || !held)
            {
                return;
            }
            if (data.delta.sqrMagnitude <= 0f && !data.dragging)
            {
                return;
            }

            if (!data.dragging)
            {
                float threshold = m_EventSystem.pixelDragThreshold;
                if (!data.useDragThreshold || (data.pressPosition - data.position).sqrMagnitude >= threshold * threshold)
                {
                    ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                    data.dragging = true;
                }
            }

            if (data.dragging && data.delta.sqrMagnitude > 0f)
            {
                if (data.pointerPress != data.pointerDrag)
                {
                    ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                    data.eligibleForClick = false;
                    data.pointerPress = null;
                    data.rawPointerPress = null;
                }
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
            }
        }

        /// <summary>Sends exit to the objects the pointer left and enter to those it reached, up to their common parent.</summary>
        private static void HandlePointerExitAndEnter(PointerEventData data, GameObject newEnterTarget)
        {
            if (newEnterTarget == null || data.pointerEnter == null)
            {
                foreach (GameObject hovered in data.hovered.ToArray())
                {
                    ExecuteEvents.Execute(hovered, data, ExecuteEvents.pointerExitHandler);
                }
                data.hovered.Clear();
                if (newEnterTarget == null)
                {
                    data.pointerEnter = null;
                    return;
                }
            }

            if (data.pointerEnter == newEnterTarget && newEnterTarget != null)
            {
                return;
            }

            GameObject commonRoot = FindCommonRoot(data.pointerEnter, newEnterTarget);

            if (data.pointerEnter != null)
            {
                Transform t = data.pointerEnter.transform;
                while (t != null)
                {
                    if (commonRoot != null && commonRoot.transform == t)
                    {
                        break;
                    }
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerExitHandler);
                    data.hovered.Remove(t.gameObject);
                    t = t.parent;
                }
            }

            data.pointerEnter = newEnterTarget;
            if (newEnterTarget != null)
            {
                Transform t = newEnterTarget.transform;
                while (t != null && t.gameObject != commonRoot)
                {
                    ExecuteEvents.Execute(t.gameObject, data, ExecuteEvents.pointerEnterHandler);
                    data.hovered.Add(t.gameObject);
                    t = t.parent;
                }
            }
        }

        private static GameObject FindCommonRoot(GameObject g1, GameObject g2)
        {
            if (g1 == null || g2 == null)
            {
                return null;
            }
            Transform t1 = g1.transform;
            while (t1 != null)
            {
                Transform t2 = g2.transform;
                while (t2 != null)
                {
                    if (t1 == t2)
                    {
                        return t1.gameObject;
                    }
                    t2 = t2.parent;
                }
                t1 = t1.parent;
            }
            return null;
        }
    }
}
