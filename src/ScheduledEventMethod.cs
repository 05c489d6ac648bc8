/*
 * Callback signature, with no parameters, for a scheduled event.
 */
using UnityEngine;
public delegate void ScheduledEventMethod();
