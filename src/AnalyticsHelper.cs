/*
 * Forwards a named event with optional data to Unity Analytics; calls are dropped unless
 * USE_ANALYTICS is defined.
 */
using System.Collections.Generic;
using UnityEngine.Analytics;

public static class AnalyticsHelper
{
    [System.Diagnostics.Conditional("USE_ANALYTICS")]
    public static void CustomEvent(string eventName, IDictionary<string, object> eventData = null)
    {
        AnalyticsEvent.Custom(eventName, eventData);
    }
}
