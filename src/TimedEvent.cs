/*
 * Invoke starts a coroutine that runs calls in array order, waiting each item's delay before
 * firing its event, so the delays add up. For example, delays 1 and 2 fire at 1 s and 3 s. Each
 * Invoke runs independently of the others.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.Events;

public class TimedEvent : MonoBehaviour
{

    [System.Serializable]
    public class TimedEventItem
    {
        public float delay;
        public UnityEvent eventItem;
    }

    public TimedEventItem[] calls;

    void Start()
    {

    }

    void Update()
    {

    }

    public void Invoke()
    {
        StartCoroutine(InvokeInternal());
    }

    IEnumerator InvokeInternal()
    {
        foreach (var call in calls)
        {
            yield return new WaitForSeconds(call.delay);
            call.eventItem.Invoke();
        }
    }
}
