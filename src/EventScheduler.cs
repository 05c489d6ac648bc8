/*
 * Runs delayed callbacks on its own clock, which Update advances by Time.deltaTime before firing
 * whatever is due. Weak events keep only a WeakReference to the delegate and are dropped silently
 * once it is collected; strong events hold the delegate and can be cancelled with the struct that
 * ScheduleEvent returns. An entry fires once, on the first Update where timer >= TimeToCall, and
 * is then removed; in each frame weak events are handled before strong ones. Instance lazily
 * attaches the component to the GameController-tagged object, or to a new object if none is found,
 * and OnDestroy clears the static so the next access rebuilds it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class EventScheduler : MonoBehaviour
{
    static EventScheduler instance;

    public static EventScheduler Instance
    {
        get
        {
            if (instance == null)
            {
                GameObject gameObject;
                gameObject = GameObject.FindGameObjectWithTag("GameController");
                if (gameObject == null)
                {
                    // This should not happen. SceneSetup component should create the Game Controller
                    // with EventScheduler component.
                    gameObject = new GameObject("EventScheduler");
                }

                instance = gameObject.AddOrGetComponent<EventScheduler>();
            }

            return instance;
        }
    }

    public static bool HasInstance
    {
        get
        {
            return instance != null;
        }
    }

    private void OnDestroy()
    {
        instance = null;
    }
    #region Weak Events

    /// <summary>
    /// TimeToCall values are absolute on this clock: a delay of 2 scheduled at timer 5.5 fires on
    /// the first Update that reaches 7.5.
    /// </summary>
    float timer = 0f;
    LinkedList<ScheduledWeakEvent> scheduledWeakEvents = new LinkedList<ScheduledWeakEvent>();

    internal void ScheduleWeakEvent(ScheduledEventMethod eventMethod, float delay)
    {
        var scheduledEvent = new ScheduledWeakEvent();

        // Only the delegate object is weakly held, so the event lasts only while something else
        // keeps that same delegate instance reachable.
        scheduledEvent.eventRef = new WeakReference(eventMethod);
        scheduledEvent.TimeToCall = timer + delay;

        scheduledWeakEvents.AddLast(scheduledEvent);
    }

    #endregion

    #region Strong Events (Must be removed manually)

    public struct ScheduledEvent
    {
        public ScheduledEventMethod eventMethod;
        public float TimeToCall;
    }

    List<ScheduledEvent> scheduledEvents = new List<ScheduledEvent>();

    internal ScheduledEvent ScheduleEvent(ScheduledEventMethod eventMethod, float delay)
    {
        var scheduledEvent = new ScheduledEvent();
        scheduledEvent.eventMethod = eventMethod;
        scheduledEvent.TimeToCall = timer + delay;

        scheduledEvents.Add(scheduledEvent);
        // Removal matches field by field, so an entry with the same delegate and the same
        // TimeToCall also matches; the first match is removed.
        return scheduledEvent;
    }

    internal void RemoveScheduledEvent(ScheduledEvent s)
    {
        scheduledEvents.Remove(s);
    }

    #endregion

    /// <summary>
    /// Resets event scheduler. Call when scene ending to make sure
    /// that we do not have delayed events running when new scene opens.
    /// </summary>
    internal void Clear()
    {
        scheduledEvents.Clear();
        scheduledWeakEvents.Clear();
    }

    void Update ()
    {
        timer += Time.deltaTime;

        HandleWeakEvents();
        HandleEvents();
    }

    void HandleEvents()
    {
        // Walking backwards keeps RemoveAt(i) from shifting entries not yet visited; events that a
        // callback adds land past i and wait for the next frame.
        for (int i = scheduledEvents.Count - 1; i >= 0; i--)
        {
            var s = scheduledEvents[i];
            
            if (timer >= s.TimeToCall)
            {
                s.eventMethod();
                scheduledEvents.RemoveAt(i);
            }
        }
    }

    void HandleWeakEvents()
    {
        var ev = scheduledWeakEvents.First;

        while (ev != null)
        {
            // Read before Remove, which detaches the node and clears its Next.
            var next = ev.Next;
            var scheduledEvent = ev.Value;
            var reference = ev.Value.eventRef;
                
            // Check reference validity
            if (reference == null || reference.IsAlive == false)
            {
                scheduledWeakEvents.Remove(ev);
            }
            else if (timer >= scheduledEvent.TimeToCall)
            {
                // Invoke
                ScheduledEventMethod eventMethod = (ScheduledEventMethod)reference.Target;
                eventMethod();
                scheduledWeakEvents.Remove(ev);
            }

            ev = next;
        }
    }


    public void ScheduleNextFrame(Action action)
    {
        StartCoroutine(NextFrameRoutine(action));
    }

    IEnumerator NextFrameRoutine(Action action)
    {
        // Resumes on the following frame, after that frame's Update.
        yield return null;
        action.Invoke();
    }

    public struct ScheduledWeakEvent
    {
        public WeakReference eventRef;
        public float TimeToCall;
    }
}
