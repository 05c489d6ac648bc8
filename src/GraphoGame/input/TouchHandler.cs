using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace GraphoGame.input
{
    /// <summary>
    /// Reads the pointers from Input every frame while GInput.inputEnabled (the touches, else the
    /// left mouse button) and sends each EventDispatcher that registered itself the mouse events of
    /// the pointer on it: enter/exit/over, down, up, click (a press released over the dispatcher it
    /// started on, when no drag came of it) and drag start/update/end (a press that moved past the
    /// dispatcher's drag threshold, when it listens to drags).
    /// The dispatcher under a pointer is found from the UI first (the EventSystem's raycasters):
    /// a UI element over the pointer takes it, and gives it to the first dispatcher on it or its
    /// parents, else to none. Otherwise the cameras cast a ray through the pointer, the one in front
    /// (highest depth) first, each over the layers it renders; the first collider hit takes it in
    /// the same way, else a 2D collider under the pointer (of several, the one of the lowest z).
    /// </summary>
    public class TouchHandler : MonoBehaviour
    {
        /// <summary>
        /// How many of the latest drag positions are kept for the drag speed.
        /// </summary>
        private const int DRAG_POSITIONS_KEPT = 5;

        /// <summary>
        /// A pointer position of a drag at a time.
        /// </summary>
        public class TouchDragPosition
        {
            public Vector3 position;
            public float time;

            public TouchDragPosition(Vector3 position, float time)
            {
                this.position = position;
                this.time = time;
            }
        }

        /// <summary>
        /// A press that may become a drag: where and when it started, and its latest positions,
        /// oldest first (the first of them the start).
        /// </summary>
        public class TouchDrag
        {
            public TouchDragPosition startedTouchDrag;
            public List<TouchDragPosition> lastTouchDrags = new List<TouchDragPosition>();

            public TouchDrag(Vector3 position, float time)
            {
                this.startedTouchDrag = new TouchDragPosition(position, time);
                this.lastTouchDrags.Add(this.startedTouchDrag);
            }

            public void Add(Vector3 position, float time)
            {
                this.lastTouchDrags.Add(new TouchDragPosition(position, time));
                if (this.lastTouchDrags.Count > DRAG_POSITIONS_KEPT)
                {
                    this.lastTouchDrags.RemoveAt(0);
                }
            }
        }

        /// <summary>
        /// What one pointer (finger or mouse) is on and pressed since frames.
        /// </summary>
        private class PointerState
        {
            public EventDispatcher over;
            public Camera overCamera;
            public EventDispatcher pressed;
            public Camera pressedCamera;
            public TouchDrag drag;
            public bool dragging;
        }

        private static TouchHandler instance;

        private readonly List<EventDispatcher> dispatchers = new List<EventDispatcher>();
        private readonly Dictionary<int, PointerState> pointers = new Dictionary<int, PointerState>();
        private readonly List<Touch> frameTouches = new List<Touch>();
        private readonly List<RaycastResult> uiHits = new List<RaycastResult>();

        private void Awake()
        {
            instance = this;
        }

        private void OnDestroy()
        {
            if (instance == this)
            {
                instance = null;
            }
        }

        /// <summary>
        /// Sends the dispatcher the events of the pointers on it from now on.
        /// </summary>
        public void Register(EventDispatcher dispatcher)
        {
            if (!this.dispatchers.Contains(dispatcher))
            {
                this.dispatchers.Add(dispatcher);
            }
        }

        /// <summary>
        /// Static so that a dispatcher being destroyed does not create the handler.
        /// </summary>
        public static void Unregister(EventDispatcher dispatcher)
        {
            if (instance != null)
            {
                instance.dispatchers.Remove(dispatcher);
            }
        }

        private void Update()
        {
            // While the game's input is off (a modal dialog, a scene load), pointers reach no one.
            if (!GInput.inputEnabled)
            {
                return;
            }
            ReadTouches();
            for (int i = 0; i < this.frameTouches.Count; i++)
            {
                HandleTouch(this.frameTouches[i]);
            }
        }

        /// <summary>
        /// The touches of this frame, else the mouse with its left button.
        /// </summary>
        private void ReadTouches()
        {
            this.frameTouches.Clear();
            if (Input.touchCount > 0)
            {
                UnityEngine.Touch[] touches = Input.touches;
                for (int i = 0; i < touches.Length; i++)
                {
                    UnityEngine.Touch touch = touches[i];
                    bool pressed = touch.phase != TouchPhase.Ended && touch.phase != TouchPhase.Canceled;
                    this.frameTouches.Add(new Touch(touch.fingerId, touch.phase, touch.position, pressed));
                }
                return;
            }

            TouchPhase phase;
            if (Input.GetMouseButtonDown(0))
            {
                phase = TouchPhase.Began;
            }
            else if (Input.GetMouseButtonUp(0))
            {
                phase = TouchPhase.Ended;
            }
            else
            {
                phase = TouchPhase.Moved;
            }
            this.frameTouches.Add(new Touch(-1, phase, Input.mousePosition, Input.GetMouseButton(0)));
        }

        private void HandleTouch(Touch touch)
        {
            PointerState state;
            if (!this.pointers.TryGetValue(touch.fingerId, out state))
            {
                state = new PointerState();
                this.pointers[touch.fingerId] = state;
            }

            Camera camera;
            EventDispatcher target = FindDispatcher(touch.position, out camera);

            if (state.over != target)
            {
                if (IsLive(state.over))
                {
                    state.over.NotifyMouseExit(touch, state.pressed == state.over, state.overCamera);
                }
                state.over = target;
                state.overCamera = camera;
                if (target != null)
                {
                    target.NotifyMouseEnter(touch, state.pressed == target, camera);
                }
            }
            if (target != null)
            {
                target.NotifyMouseOver(touch, state.pressed == target, camera);
            }

            switch (touch.phase)
            {
                case TouchPhase.Began:
                    state.pressed = target;
                    state.pressedCamera = camera;
                    state.drag = new TouchDrag(touch.position, Time.unscaledTime);
                    state.dragging = false;
                    if (target != null)
                    {
                        target.NotifyMouseDown(touch, camera);
                    }
                    break;

                case TouchPhase.Moved:
                case TouchPhase.Stationary:
                    if (touch.mousePressed && state.drag != null)
                    {
                        HandlePressMoved(state, touch);
                    }
                    break;

                case TouchPhase.Ended:
                case TouchPhase.Canceled:
                    HandleRelease(state, touch, target);
                    if (touch.fingerId >= 0)
                    {
                        // A lifted finger is over nothing any more.
                        if (IsLive(state.over))
                        {
                            state.over.NotifyMouseExit(touch, false, state.overCamera);
                        }
                        this.pointers.Remove(touch.fingerId);
                    }
                    break;
            }
        }

        private void HandlePressMoved(PointerState state, Touch touch)
        {
            TouchDragPosition last = state.drag.lastTouchDrags[state.drag.lastTouchDrags.Count - 1];
            if (last.position == touch.position)
            {
                return;
            }
            state.drag.Add(touch.position, Time.unscaledTime);

            EventDispatcher pressed = state.pressed;
            if (!IsLive(pressed))
            {
                return;
            }
            if (!state.dragging)
            {
                if (!pressed.IsDraggingEnabled())
                {
                    return;
                }
                float distance = Vector3.Distance(state.drag.startedTouchDrag.position, touch.position);
                if (distance < pressed.DragThresholdDistance)
                {
                    return;
                }
                state.dragging = true;
                pressed.NotifyDragStarted(state.drag, state.pressedCamera);
            }
            pressed.NotifyDragMove(state.drag, state.pressedCamera);
        }

        private void HandleRelease(PointerState state, Touch touch, EventDispatcher target)
        {
            EventDispatcher pressed = state.pressed;
            Camera pressedCamera = state.pressedCamera;
            bool dragging = state.dragging;
            TouchDrag drag = state.drag;
            state.pressed = null;
            state.pressedCamera = null;
            state.drag = null;
            state.dragging = false;

            if (!IsLive(pressed))
            {
                return;
            }
            if (dragging)
            {
                if (drag.lastTouchDrags[drag.lastTouchDrags.Count - 1].position != touch.position)
                {
                    drag.Add(touch.position, Time.unscaledTime);
                }
                pressed.NotifyDragEnded(drag, pressedCamera);
            }
            pressed.NotifyMouseUp(touch, pressedCamera);
            if (!dragging && target == pressed && touch.phase == TouchPhase.Ended && pressed.IsClickable())
            {
                pressed.NotifyMouseClicked(touch, pressedCamera);
            }
        }

        /// <summary>
        /// The registered, enabled dispatcher under the screen position, and the camera that sees
        /// it there; null when the pointer is on nothing or on something without one.
        /// </summary>
        private EventDispatcher FindDispatcher(Vector3 position, out Camera camera)
        {
            camera = null;
            EventSystem eventSystem = EventSystem.current;
            if (eventSystem != null)
            {
                PointerEventData pointer = new PointerEventData(eventSystem);
                pointer.position = position;
                this.uiHits.Clear();
                eventSystem.RaycastAll(pointer, this.uiHits);
                if (this.uiHits.Count > 0)
                {
                    RaycastResult hit = this.uiHits[0];
                    camera = hit.module != null ? hit.module.eventCamera : null;
                    return RegisteredDispatcherOf(hit.gameObject);
                }
            }

            Camera[] cameras = Camera.allCameras;
            for (int i = cameras.Length - 1; i >= 0; i--)
            {
                RaycastHit hit;
                if (Physics.Raycast(cameras[i].ScreenPointToRay(position), out hit, Mathf.Infinity, cameras[i].cullingMask))
                {
                    camera = cameras[i];
                    return RegisteredDispatcherOf(hit.collider.gameObject);
                }
                Collider2D hit2D = Physics2D.OverlapPoint(cameras[i].ScreenToWorldPoint(position), cameras[i].cullingMask);
                if (hit2D != null)
                {
                    camera = cameras[i];
                    return RegisteredDispatcherOf(hit2D.gameObject);
                }
            }
            return null;
        }

        private EventDispatcher RegisteredDispatcherOf(GameObject hitObject)
        {
            if (hitObject == null)
            {
                return null;
            }
            EventDispatcher dispatcher = hitObject.GetComponentInParent<EventDispatcher>();
            if (dispatcher == null || !dispatcher.isActiveAndEnabled || !this.dispatchers.Contains(dispatcher))
            {
                return null;
            }
            return dispatcher;
        }

        private static bool IsLive(EventDispatcher dispatcher)
        {
            return dispatcher != null && dispatcher.isActiveAndEnabled;
        }
    }
}
