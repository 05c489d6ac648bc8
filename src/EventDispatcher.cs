/*
 * Attaches to a Unity game object and passes pointer, drag, visibility and UGUI button input on to
 * listeners registered by event type. An input source calls the public Notify methods with a touch
 * or drag and the camera it used. Each Notify method fills in an event object and raises the
 * matching C# event, or returns at once when no one is listening. Static helpers add, remove,
 * clear or query listeners on a game object through the generic event type, and adding a listener
 * creates and enables the component if needed. Clickability is shared state made of a serialized
 * flag, the UGUI Button cached in Start, and the registered components that SetClickable switches
 * together.
 */
using System;
using System.Collections.Generic;
using QuateVia.game;
using GraphoGame.input;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using Touch = GraphoGame.input.Touch;

/// <summary>
/// Event dispatcher.
/// This class is used on unity objects to
/// dispatch their GraphoGame events defined in game/MouseEvent.cs
/// through delegates that are added by other game components
/// </summary>
[DisallowMultipleComponent]
public class EventDispatcher : MonoBehaviour
{
    /// <summary>
    /// Default drag threshold in unscaled pixels, before the DPI multiplier in
    /// DragThresholdDistance is applied.
    /// </summary>
    private const int DEFAULT_DRAGGING_PIXEL_THRESHOLD = 10;

    /// <summary>
    /// Only MouseOver and uguiButtonPressed get a new event object each time they are raised. The
    /// other events reuse one pooled instance per event type, held in the fields below.
    /// </summary>
    public event GameEventListener<MouseEvent> MouseOver;
    public event GameEventListener<MouseDownEvent> MouseDown;
    public event GameEventListener<MouseUpEvent> MouseUp;
    public event GameEventListener<MouseClickedEvent> MouseClicked;
    public event GameEventListener<MouseEnterEvent> MouseEnter;
    public event GameEventListener<MouseExitEvent> MouseExit;
    public event GameEventListener<MouseDragStartedEvent> MouseDragStarted;
    public event GameEventListener<MouseDragEndedEvent> MouseDragEnded;
    public event GameEventListener<MouseDragUpdateEvent> MouseDragUpdated;
    public event GameEventListener<ItemAppearEvent> BecameVisible;
    /// <summary>
    /// Raised by OnUGUIButtonClicked, which AddEventListener hooks onto the Button's onClick. The
    /// parameterless NotifyMouseClicked also calls it.
    /// </summary>
    public event GameEventListener<UGUIButtonPressedEvent> uguiButtonPressed;

    /// <summary>
    /// Serialized switch for clicks, read by IsClickable and written by SetClickable. The cached
    /// UGUI button's interactable state can still veto clicks when this is true.
    /// </summary>
    [SerializeField]
    private bool isClickable = true;

    /// <summary>
    /// Inspector value in unscaled pixels. Callers should read DragThresholdDistance, which applies
    /// the DPI scaling.
    /// </summary>
    [SerializeField]
    private int dragThresholdDistance = DEFAULT_DRAGGING_PIXEL_THRESHOLD;

    /// <summary>
    /// Scales the serialized threshold by ScreenDPI.DPIMultiplier and rounds up. For example, 10
    /// with a multiplier of 1.25 gives 12.5, which becomes 13. The result is never smaller than the
    /// unrounded scaled value.
    /// </summary>
    public int DragThresholdDistance { get { return Mathf.CeilToInt(this.dragThresholdDistance * ScreenDPI.DPIMultiplier); } }

    /// <summary>
    /// Pooled event objects, overwritten on every notification of their type. A listener that keeps
    /// a reference will see the values change on the next event of that type.
    /// </summary>
    private MouseDownEvent mouseDownEvent = new MouseDownEvent();
    private MouseUpEvent mouseUpEvent = new MouseUpEvent();
    private MouseClickedEvent mouseClickedEvent = new MouseClickedEvent();
    private MouseEnterEvent mouseEnterEvent = new MouseEnterEvent();
    private MouseExitEvent mouseExitEvent = new MouseExitEvent();
    private MouseDragStartedEvent mouseDragStartedEvent = new MouseDragStartedEvent();
    private MouseDragEndedEvent mouseDragEndedEvent = new MouseDragEndedEvent();
    private MouseDragUpdateEvent mouseDragUpdateEvent = new MouseDragUpdateEvent();
    private ItemAppearEvent itemAppearEvent = new ItemAppearEvent();

    /// <summary>
    /// Start this instance.
    /// Register to touch handler
    /// </summary>
    private void Start()
    {
        // Registers this dispatcher with the shared TouchHandler instance, which is presumably
        // what calls the Notify methods. OnDestroy undoes this registration.
        Singleton<TouchHandler>.Instance.Register(this);

        // The button is cached only here, so IsClickable and SetClickable ignore the button before
        // Start runs.
        uGUIButton = GetComponent<UnityEngine.UI.Button>();
        if(QuateVia.Game.IsMobile)
        {
            // This is a global Unity input setting. It affects the whole application, not just
            // this object.
            UnityEngine.Input.multiTouchEnabled = false;
        }
    }

    /// <summary>
    /// Called when the gameObject is destroyed.
    /// Unregister from touch handler
    /// </summary>
    private void OnDestroy()
    {
        // Pairs with the registration in Start so the handler does not keep notifying a destroyed
        // dispatcher.
        TouchHandler.Unregister(this);
    }

    /// <summary>
    /// Notify that a drag was started
    /// </summary>
    /// <param name="startingDrag">The touch drag that started the dragging.</param>
    public void NotifyDragStarted(TouchHandler.TouchDrag startingDrag, Camera usedCamera)
    {
        // With no listeners, no event object is touched.
        if (MouseDragStarted == null)
        {
            return;
        }

        MouseDragStartedEvent evt = this.mouseDragStartedEvent;
        evt.sender = this.gameObject;
        evt.camera = usedCamera;
        // At drag start, the current position and the start position are the same sample, and the
        // current time equals the start time.
        evt.position = startingDrag.startedTouchDrag.position;
        evt.isPressed = true;
        evt.isStartingPress = true;
        evt.dragStartPosition = startingDrag.startedTouchDrag.position;
        evt.dragStartTime = startingDrag.startedTouchDrag.time;
        evt.dragCurrentTime = startingDrag.startedTouchDrag.time;

        MouseDragStarted(evt);
    }

    /// <summary>
    /// Determines whether this instance is dragging enabled.
    /// </summary>
    /// <returns>True if this instance is dragging enabled; otherwise, false.</returns>
    public bool IsDraggingEnabled()
    {
        // Dragging counts as enabled as soon as any one of the three drag events has a listener.
        return MouseDragStarted != null || MouseDragUpdated != null || MouseDragEnded != null;
    }

    /// <summary>
    /// Gives the average velocity over the buffered drag samples as movement per time unit. It
    /// reads lastTouchDrags[0], so the buffer must hold at least one entry.
    /// </summary>
    private static Vector2 GetAverageDragSpeed(TouchHandler.TouchDrag drag)
    {
        // The summed consecutive deltas telescope to the last sample minus the first. For samples
        // at x=0 at t=0, x=10 at t=0.1 and x=30 at t=0.3, the distance is 30 over 0.3, giving a
        // speed of (100, 0).
        Vector3 totalMovedDistance = Vector3.zero;
        float totalMovedTime = 0.0f;

        TouchHandler.TouchDragPosition lastDragPosition = drag.lastTouchDrags[0];
        for (int i = 1; i < drag.lastTouchDrags.Count; i++)
        {
            TouchHandler.TouchDragPosition nthDragPosition = drag.lastTouchDrags[i];
            totalMovedDistance += nthDragPosition.position - lastDragPosition.position;
            totalMovedTime += nthDragPosition.time - lastDragPosition.time;
            lastDragPosition = nthDragPosition;
        }

        // The z component is dropped. Only the screen-plane x and y of the movement go into the
        // speed.
        return new Vector2(totalMovedDistance.x, totalMovedDistance.y) / totalMovedTime;
    }

    /// <summary>
    /// Notify that a drag is updated / changed
    /// </summary>
    /// <param name="drag">The touch drag which is updated.</param>
    public void NotifyDragMove(TouchHandler.TouchDrag drag, Camera usedCamera)
    {
        // Returning early also skips the speed calculation when no listener wants it.
        if (MouseDragUpdated == null)
        {
            return;
        }

        // The Vector2 result widens to a Vector3 with z of 0, and the x and y are copied back into
        // dragSpeed below.
        Vector3 averageDragSpeed = GetAverageDragSpeed(drag);
        // The newest sample is the last entry of the buffer. It supplies the current position and
        // time.
        TouchHandler.TouchDragPosition lastDragPosition = drag.lastTouchDrags[drag.lastTouchDrags.Count - 1];

        MouseDragUpdateEvent evt = this.mouseDragUpdateEvent;
        evt.sender = this.gameObject;
        evt.camera = usedCamera;
        evt.position = lastDragPosition.position;
        evt.isPressed = true;
        evt.isStartingPress = true;
        // The start position and time stay fixed for the whole drag, taken from the sample that
        // began it.
        evt.dragStartPosition = drag.startedTouchDrag.position;
        evt.dragStartTime = drag.startedTouchDrag.time;
        evt.dragCurrentTime = lastDragPosition.time;
        evt.dragSpeed = new Vector2(averageDragSpeed.x, averageDragSpeed.y);

        MouseDragUpdated(evt);
    }

    /// <summary>
    /// Notify that a drag has ended / is released
    /// </summary>
    /// <param name="drag">The drag that has ended.</param>
    public void NotifyDragEnded(TouchHandler.TouchDrag drag, Camera usedCamera)
    {
        if (MouseDragEnded == null)
        {
            return;
        }

        // Uses the same buffer averaging as NotifyDragMove, so the ending speed reflects the
        // recent samples rather than only the final one.
        Vector3 averageDragSpeed = GetAverageDragSpeed(drag);
        TouchHandler.TouchDragPosition lastDragPosition = drag.lastTouchDrags[drag.lastTouchDrags.Count - 1];

        MouseDragEndedEvent evt = this.mouseDragEndedEvent;
        evt.sender = this.gameObject;
        evt.camera = usedCamera;
        evt.position = lastDragPosition.position;
        evt.isPressed = true;
        evt.isStartingPress = true;
        evt.dragStartPosition = drag.startedTouchDrag.position;
        evt.dragStartTime = drag.startedTouchDrag.time;
        evt.dragCurrentTime = lastDragPosition.time;
        evt.dragSpeed = new Vector2(averageDragSpeed.x, averageDragSpeed.y);

        MouseDragEnded(evt);
    }

    /// <summary>
    /// Notify that the mouse got released from being pressed
    /// </summary>
    /// <param name="touch">Touch.</param>
    public void NotifyMouseUp(Touch touch, Camera usedCamera)
    {
        if (MouseUp == null)
        {
            return;
        }

        // Pressed is false because this reports the release.
        MouseUpEvent evt = this.mouseUpEvent;
        evt.sender = this.gameObject;
        evt.camera = usedCamera;
        evt.position = touch.position;
        evt.isPressed = false;
        evt.isStartingPress = true;

        MouseUp(evt);
    }

    /// <summary>
    /// Notify that the mouse got pressed
    /// </summary>
    /// <param name="touch">Touch.</param>
    public void NotifyMouseDown(Touch touch, Camera usedCamera)
    {
        if (MouseDown == null)
        {
            return;
        }

        MouseDownEvent evt = this.mouseDownEvent;
        evt.sender = this.gameObject;
        evt.camera = usedCamera;
        evt.position = touch.position;
        evt.isPressed = true;
        evt.isStartingPress = true;

        MouseDown(evt);
    }

    /// <summary>
    /// Notifies that the mouse clicked on this target
    /// </summary>
    public void NotifyMouseClicked()
    {
        // Clicks are dropped when the flag is off or the cached UGUI button is not interactable.
        if (IsClickable() == false)
        {
            return;
        }

        // Passes false to IsVisibleToPlayer. When that check fails, neither the MouseClicked
        // listeners nor the UGUI button listeners are notified.
        if (this.gameObject.IsVisibleToPlayer(false))
        {
            // Builds a touch at Vector2.zero and uses Camera.main, so the listeners get no real
            // pointer position for this programmatic click.
            NotifyMouseClicked(new Touch(0, TouchPhase.Began, Vector2.zero, true), Camera.main);
            // Also raises the UGUI button event, so one call reaches both the MouseClicked
            // listeners and the uguiButtonPressed listeners.
            OnUGUIButtonClicked();
        }
    }

    /// <summary>
    /// Notifies that the mouse clicked on this target
    /// </summary>
    /// <param name="touch">Touch.</param>
    public void NotifyMouseClicked(Touch touch, Camera usedCamera)
    {
        // Unlike the parameterless overload, this overload does not check IsClickable or
        // visibility.
        if (MouseClicked == null)
        {
            return;
        }

        MouseClickedEvent evt = this.mouseClickedEvent;
        evt.sender = this.gameObject;
        evt.camera = usedCamera;
        evt.position = touch.position;
        evt.isPressed = false;
        evt.isStartingPress = true;

        MouseClicked(evt);
    }
    /// <summary>
    /// Notify that some touch occurred
    /// </summary>
    /// <param name="touch">Touch.</param>
    /// <param name="started">If set to <c>true</c> started.</param>
    public void NotifyMouseOver(Touch touch, bool started, Camera usedCamera)
    {
        if (MouseOver == null)
        {
            return;
        }


        // A new event object is allocated for every hover notification, unlike the pooled objects
        // used by the other pointer events.
        MouseEvent evt = new MouseEvent();
        evt.sender = this.gameObject;
        evt.camera = usedCamera;
        evt.position = touch.position;
        // The pressed state comes from the touch itself, because hovering can happen with or
        // without a press.
        evt.isPressed = touch.mousePressed;
        // The caller decides whether this touch is the start of a press.
        evt.isStartingPress = started;

        MouseOver(evt);
    }

    /// <summary>
    /// Notify that some touch entered this target
    /// </summary>
    /// <param name="touch">Touch.</param>
    /// <param name="started">If set to <c>true</c> started.</param>
    public void NotifyMouseEnter(Touch touch, bool started, Camera usedCamera)
    {
        if (MouseEnter == null)
        {
            return;
        }

        MouseEnterEvent evt = this.mouseEnterEvent;
        evt.sender = this.gameObject;
        evt.camera = usedCamera;
        evt.position = touch.position;
        evt.isPressed = touch.mousePressed;
        // Passes the caller's started flag straight through, as NotifyMouseOver does.
        evt.isStartingPress = started;

        MouseEnter(evt);
    }

    /// <summary>
    /// Notify that some touch exited this target
    /// </summary>
    /// <param name="touch">Touch.</param>
    /// <param name="started">If set to <c>true</c> started.</param>
    public void NotifyMouseExit(Touch touch, bool started, Camera usedCamera)
    {
        if (MouseExit == null)
        {
            return;
        }

        MouseExitEvent evt = this.mouseExitEvent;
        evt.sender = this.gameObject;
        evt.camera = usedCamera;
        evt.position = touch.position;
        evt.isPressed = touch.mousePressed;
        evt.isStartingPress = started;

        MouseExit(evt);
    }

    /// <summary>
    /// Unity message, called when a renderer on this object becomes visible to any camera. Without
    /// a Renderer it is not called.
    /// </summary>
    private void OnBecameVisible()
    {
        if (BecameVisible == null)
        {
            return;
        }

        // Reuses the pooled appearance event, setting only its sender.
        ItemAppearEvent evt = itemAppearEvent;
        evt.sender = this.gameObject;

        BecameVisible(evt);
    }

    /// <summary>
    /// Removes all event listeners.
    /// New event listeners need to be registered afterwards to disptach events again.
    /// </summary>
    /// <param name="gameObject">Game object.</param>
    public static void Reset(GameObject gameObject)
    {
        // A game object without a dispatcher has no listeners, so there is nothing to clear.
        EventDispatcher component = gameObject.GetComponent<EventDispatcher>();
        if (component == null)
        {
            return;
        }
        component.RemoveAll();
    }

    /// <summary>
    /// Removes all the event listeners.
    /// </summary>
    public void RemoveAll()
    {
        // Assigning null inside the declaring class drops every subscriber of that event at once.
        this.BecameVisible = null;
        this.MouseEnter = null;
        this.MouseExit = null;
        this.MouseDown = null;
        this.MouseUp = null;
        this.MouseClicked = null;
        this.MouseOver = null;
    }

    /// <summary>
    /// Removes an event listener for some game object.
    /// </summary>
    /// <param name="gameObject">Game object to remove the event listener for.</param>
    /// <param name="listener">The event listener to remove.</param>
    /// <typeparam name="T">The event listener type.</typeparam>
    public static void RemoveEventListener<T>(GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent
    {
        // A game object with no dispatcher is left unchanged, and no component is added.
        EventDispatcher component = gameObject.GetComponent<EventDispatcher>();
        if (component == null)
        {
            return;
        }

        Type eventType = typeof(T);

        // ItemEvent and ItemAppearEvent both map to the single BecameVisible event.
        if (eventType == typeof (ItemEvent))
        {
            // An as cast gives null when the delegate cannot be converted, and removing null from
            // an event changes nothing.
            component.BecameVisible -= listener as GameEventListener<ItemAppearEvent>;
        }
        else if (eventType == typeof(ItemAppearEvent))
        {
            component.BecameVisible -= listener as GameEventListener<ItemAppearEvent>;
        }

        else if (eventType == typeof (MouseEvent))
        {
            // MouseEvent works as a group type and covers all six pointer events, but not the drag
            // events.
            component.MouseEnter -= listener as GameEventListener<MouseEnterEvent>;
            component.MouseExit -= listener as GameEventListener<MouseExitEvent>;
            component.MouseDown -= listener as GameEventListener<MouseDownEvent>;
            component.MouseUp -= listener as GameEventListener<MouseUpEvent>;
            component.MouseClicked -= listener as GameEventListener<MouseClickedEvent>;
            component.MouseOver -= listener as GameEventListener<MouseEvent>;
        }
        else if (eventType == typeof (MouseEnterEvent))
        {
            component.MouseEnter -= listener as GameEventListener<MouseEnterEvent>;
        }
        else if (eventType == typeof (MouseExitEvent))
        {
            component.MouseExit -= listener as GameEventListener<MouseExitEvent>;
        }
        else if (eventType == typeof (MouseDownEvent))
        {
            component.MouseDown -= listener as GameEventListener<MouseDownEvent>;
        }
        else if (eventType == typeof (MouseUpEvent))
        {
            component.MouseUp -= listener as GameEventListener<MouseUpEvent>;
        }
        else if (eventType == typeof (MouseClickedEvent))
        {
            component.MouseClicked -= listener as GameEventListener<MouseClickedEvent>;
        }


        else if (eventType == typeof (MouseDragEvent))
        {
            // MouseDragEvent is the group type for the three drag events.
            component.MouseDragStarted -= listener as GameEventListener<MouseDragStartedEvent>;
            component.MouseDragUpdated -= listener as GameEventListener<MouseDragUpdateEvent>;
            component.MouseDragEnded -= listener as GameEventListener<MouseDragEndedEvent>;
        }
        else if (eventType == typeof (MouseDragStartedEvent))
        {
            component.MouseDragStarted -= listener as GameEventListener<MouseDragStartedEvent>;
        }
        else if (eventType == typeof (MouseDragUpdateEvent))
        {
            component.MouseDragUpdated -= listener as GameEventListener<MouseDragUpdateEvent>;
        }
        else if (eventType == typeof (MouseDragEndedEvent))
        {
            component.MouseDragEnded -= listener as GameEventListener<MouseDragEndedEvent>;
        }

        else
        {
            // Any event type not matched above throws instead of being ignored.
            throw new Exception("Event type " + eventType + " not implemented yet!");
        }
    }

    /// <summary>
    /// Removes the event listeners. Pass which kind of listeners to remove as Type
    /// </summary>
    /// <param name="gameObject">Game object the event listeners are for.</param>
    /// <typeparam name="T">The event type of event listeners to remove.</typeparam>
    public static void RemoveEventListeners<T>(GameObject gameObject) where T : BaseEvent
    {
        // Like RemoveEventListener, this does not create a dispatcher when one is missing.
        EventDispatcher component = gameObject.GetComponent<EventDispatcher>();

        if (component == null)
        {
            return;
        }

        Type eventType = typeof(T);

        if (eventType == typeof (ItemEvent))
        {
            // Clears every subscriber of the matched event or events, not just one listener.
            component.BecameVisible = null;
        }
        else if (eventType == typeof(ItemAppearEvent))
        {
            component.BecameVisible = null;
        }

        else if (eventType == typeof (MouseEvent))
        {
            // The group type clears all six pointer events together.
            component.MouseEnter = null;
            component.MouseExit = null;
            component.MouseDown = null;
            component.MouseUp = null;
            component.MouseClicked = null;
            component.MouseOver = null;
        }
        else if (eventType == typeof (MouseEnterEvent))
        {
            component.MouseEnter = null;
        }
        else if (eventType == typeof (MouseExitEvent))
        {
            component.MouseExit = null;
        }
        else if (eventType == typeof (MouseDownEvent))
        {
            component.MouseDown = null;
        }
        else if (eventType == typeof (MouseUpEvent))
        {
            component.MouseUp = null;
        }
        else if (eventType == typeof (MouseClickedEvent))
        {
            component.MouseClicked = null;
        }

        else if (eventType == typeof (MouseDragEvent))
        {
            component.MouseDragStarted = null;
            component.MouseDragUpdated = null;
            component.MouseDragEnded = null;
        }
        else if (eventType == typeof (MouseDragStartedEvent))
        {
            component.MouseDragStarted = null;
        }
        else if (eventType == typeof (MouseDragUpdateEvent))
        {
            component.MouseDragUpdated = null;
        }
        else if (eventType == typeof (MouseDragEndedEvent))
        {
            component.MouseDragEnded = null;
        }

        else if (eventType == typeof (UGUIButtonPressedEvent))
        {
            // Only the C# event is cleared. OnUGUIButtonClicked stays attached to the Button's
            // onClick and then finds no listeners.
            component.uguiButtonPressed = null;
        }

        else
        {
            throw new Exception("Event type " + eventType + " not implemented yet!");
        }
    }

    /// <summary>
    /// Adds a new event listener for some event type
    /// </summary>
    /// <param name="gameObject">Game object,</param>
    /// <param name="listener">The event listener to add.</param>
    /// <typeparam name="T">The event type.</typeparam>
    public static void AddEventListener<T>(GameObject gameObject, GameEventListener<T> listener) where T : BaseEvent
    {
        // A null listener is rejected before any component is added to the game object.
        if (listener == null)
        {
            Debug.LogWarning("Adding null event listener");
            return;
        }

        EventDispatcher component = gameObject.GetComponent<EventDispatcher>();

        if (component == null)
        {
            // Creates the dispatcher on first use. Its Start then registers it with the
            // TouchHandler and caches the button.
            component = gameObject.AddComponent<EventDispatcher>();
        }
        // Enables the component even if it had been disabled, so adding a listener always leaves
        // an active dispatcher.
        component.enabled = true;

        Type eventType = typeof(T);

        if (eventType == typeof (ItemEvent))
        {
            // If the as cast gives null, combining null into the event leaves the subscriber list
            // unchanged.
            component.BecameVisible += listener as GameEventListener<ItemAppearEvent>;
        }
        else if (eventType == typeof(ItemAppearEvent))
        {
            component.BecameVisible += listener as GameEventListener<ItemAppearEvent>;
        }

        else if (eventType == typeof (MouseEvent))
        {
            // The single MouseEvent listener is offered to all six pointer events, each through an
            // as cast to that event's delegate type.
            component.MouseEnter += listener as GameEventListener<MouseEnterEvent>;
            component.MouseExit += listener as GameEventListener<MouseExitEvent>;
            component.MouseDown += listener as GameEventListener<MouseDownEvent>;
            component.MouseUp += listener as GameEventListener<MouseUpEvent>;
            component.MouseClicked += listener as GameEventListener<MouseClickedEvent>;
            component.MouseOver += listener as GameEventListener<MouseEvent>;
        }
        else if (eventType == typeof (MouseEnterEvent))
        {
            component.MouseEnter += listener as GameEventListener<MouseEnterEvent>;
        }
        else if (eventType == typeof (MouseExitEvent))
        {
            component.MouseExit += listener as GameEventListener<MouseExitEvent>;
        }
        else if (eventType == typeof (MouseDownEvent))
        {
            component.MouseDown += listener as GameEventListener<MouseDownEvent>;
        }
        else if (eventType == typeof (MouseUpEvent))
        {
            component.MouseUp += listener as GameEventListener<MouseUpEvent>;
        }
        else if (eventType == typeof (MouseClickedEvent))
        {
            component.MouseClicked += listener as GameEventListener<MouseClickedEvent>;
        }

        else if (eventType == typeof (MouseDragEvent))
        {
            component.MouseDragStarted += listener as GameEventListener<MouseDragStartedEvent>;
            component.MouseDragUpdated += listener as GameEventListener<MouseDragUpdateEvent>;
            component.MouseDragEnded += listener as GameEventListener<MouseDragEndedEvent>;
        }
        else if (eventType == typeof (MouseDragStartedEvent))
        {
            component.MouseDragStarted += listener as GameEventListener<MouseDragStartedEvent>;
        }
        else if (eventType == typeof (MouseDragUpdateEvent))
        {
            component.MouseDragUpdated += listener as GameEventListener<MouseDragUpdateEvent>;
        }
        else if (eventType == typeof (MouseDragEndedEvent))
        {
            component.MouseDragEnded += listener as GameEventListener<MouseDragEndedEvent>;
        }

        else if (eventType == typeof (UGUIButtonPressedEvent))
        {
            // This reads the Button directly, because the cached uGUIButton is set only in Start
            // and may not exist yet.
            var button = gameObject.GetComponent<UnityEngine.UI.Button>();
            if (button == null)
            {
                // The exception is thrown after the dispatcher has been added and enabled.
                throw new Exception("No UGUI button to add event to");
            }
            // Removing before adding keeps OnUGUIButtonClicked attached to onClick only once,
            // however many listeners are added.
            button.onClick.RemoveListener(component.OnUGUIButtonClicked);
            button.onClick.AddListener(component.OnUGUIButtonClicked);
            component.uguiButtonPressed += listener as GameEventListener<UGUIButtonPressedEvent>;
        }

        else
        {
            // Any event type not matched above throws, even though the dispatcher may already have
            // been created.
            throw new Exception("Event type " + eventType + " not implemented yet!");
        }
    }

    /// <summary>
    /// Act when UGUI button was clicked
    /// </summary>
    public void OnUGUIButtonClicked()
    {
        if (uguiButtonPressed != null)
        {
            // A new event object is created for every press, and the sender is its only field set
            // here.
            var eventToNotify = new UGUIButtonPressedEvent();
            eventToNotify.sender = this.gameObject;
            uguiButtonPressed(eventToNotify);
        }
    }

    /// <summary>
    /// Checks whether an event listener of some type is registered for a specified game object.
    /// </summary>
    /// <param name="gameObject">The game object.</param>
    /// <typeparam name="T">The event type to check the event listener for.</typeparam>
    /// <returns>True, if specified event listener is registered for the game object.</returns>
    public static bool ExistsEventListener<T>(GameObject gameObject) where T : BaseEvent
    {
        // A game object without a dispatcher reports no listeners and does not throw.
        EventDispatcher component = gameObject.GetComponent<EventDispatcher>();

        if (component == null)
        {
            return false;
        }

        Type eventType = typeof(T);

        // ItemEvent and ItemAppearEvent query the same BecameVisible event.
        if (eventType == typeof (ItemEvent))
            return component.BecameVisible != null;
        if (eventType == typeof (ItemAppearEvent))
            return component.BecameVisible != null;

        // The group query is true when any one of the six pointer events has a listener.
        if (eventType == typeof (MouseEvent))
            return component.MouseEnter != null || component.MouseExit != null ||
                   component.MouseDown != null || component.MouseUp != null ||
                   component.MouseClicked != null || component.MouseOver != null;
        if (eventType == typeof (MouseEnterEvent))
            return component.MouseEnter != null;
        if (eventType == typeof (MouseExitEvent))
            return component.MouseExit != null;
        if (eventType == typeof (MouseDownEvent))
            return component.MouseDown != null;
        if (eventType == typeof (MouseUpEvent))
            return component.MouseUp != null;
        if (eventType == typeof (MouseClickedEvent))
            return component.MouseClicked != null;

        // True when any one of the three drag events has a listener, the same test as
        // IsDraggingEnabled.
        if (eventType == typeof (MouseDragEvent))
            return component.MouseDragStarted != null || component.MouseDragUpdated != null || component.MouseDragEnded != null;
        if (eventType == typeof (MouseDragStartedEvent))
            return component.MouseDragStarted != null;
        if (eventType == typeof (MouseDragUpdateEvent))
            return component.MouseDragUpdated != null;
        if (eventType == typeof (MouseDragEndedEvent))
            return component.MouseDragEnded != null;

        // Any event type not matched above throws.
        throw new Exception("Event type " + eventType + " not implemented yet!");
    }

    /// <summary>
    /// Sets whether the dispatcher is clickable or not.
    /// </summary>
    /// <param name="value">Value.</param>
    public void SetClickable(bool value)
    {
        // The flag, the button's interactable state and each registered component are all set to
        // the same value together.
        this.isClickable = value;
        if (this.uGUIButton != null)
        {
            this.uGUIButton.interactable = value;
        }
        if (this.clickableItemComponents != null)
        {
            // Each registered component is enabled or disabled to match. A component added later
            // keeps its own enabled state until the next SetClickable call.
            for (int i = 0; i < this.clickableItemComponents.Count; i++)
            {
                this.clickableItemComponents[i].enabled = value;
            }
        }
    }

    /// <summary>
    /// Determines whether this instance is clickable.
    /// </summary>
    /// <returns>True if this instance is clickable; otherwise, false.</returns>
    public bool IsClickable()
    {
        // Both conditions must hold. With no cached button, only the flag decides.
        return this.isClickable && (this.uGUIButton == null || this.uGUIButton.IsInteractable());
    }

    /// <summary>
    /// Lazily created by RegisterClickableItemComponent, so it stays null until a component is
    /// registered.
    /// </summary>
    private List<MonoBehaviour> clickableItemComponents;
    private UnityEngine.UI.Button uGUIButton;

    /// <summary>
    /// Registers a way to disable clicking on gameObject by disabling component.
    /// </summary>
    public static void RegisterClickableItemComponent(GameObject gameObject, MonoBehaviour component)
    {
        // Like AddEventListener, this creates and enables a dispatcher when the game object has
        // none.
        EventDispatcher dispatcher = gameObject.GetComponent<EventDispatcher>();
        if (dispatcher == null)
        {
            dispatcher = gameObject.AddComponent<EventDispatcher>();
        }
        dispatcher.enabled = true;
        if (dispatcher.clickableItemComponents == null)
        {
            dispatcher.clickableItemComponents = new List<MonoBehaviour>();
        }
        // The Contains check keeps each component in the list only once, so repeated registration
        // does not add duplicates.
        if (!dispatcher.clickableItemComponents.Contains(component))
        {
            dispatcher.clickableItemComponents.Add(component);
        }
    }
}
