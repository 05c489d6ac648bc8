// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System.Collections.Generic;

namespace UnityEngine.Analytics
{
    /// <summary>Standard and custom analytics events: nothing is sent; every call reports Ok.</summary>
    public static class AnalyticsEvent
    {
        public static AnalyticsResult Custom(string eventName, IDictionary<string, object> eventData = null)
        {
            return AnalyticsResult.Ok;
        }
    }
}
