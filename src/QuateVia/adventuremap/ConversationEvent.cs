/*
 * Maps trigger names from conversation text to UnityEvents assigned in the inspector.
 * HandleTrigger invokes the first entry whose name matches case-insensitively and reports whether
 * one matched.
 */
using UnityEngine;
using System;
using QuateVia;

namespace QuateVia.adventuremap
{
    [DisallowMultipleComponent]
    public class ConversationEvent : MonoBehaviour
    {
        [Serializable]
        public class ConversationEventTrigger
        {
            [Tooltip ("Trigger name given in conversation text ([L:trigger]) that calls this event.")]
            public string trigger;
            public UnityEngine.Events.UnityEvent conversationEvent;
        }

        [SerializeField]
        private ConversationEventTrigger[] eventTriggers;

        public bool HandleTrigger (string trigger)
        {
            if (eventTriggers != null && eventTriggers.Length > 0) {
                foreach (ConversationEventTrigger eventTrigger in eventTriggers) {
                    // Only the first match fires, so later entries with the same name are never
                    // invoked.
                    if (eventTrigger.trigger.EqualsIgnoreCase (trigger)) {
                        eventTrigger.conversationEvent.Invoke ();
                        return true;
                    }
                }
            }
            // Reached when the array is null or empty, or when no name matches.
            return false;
        }

    }
}
