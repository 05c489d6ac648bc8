/*
 * Adds a listener to a delegate chain after removing one earlier copy of it. Delegates are
 * immutable, so the caller must store the returned chain.
 */
using System;
using UnityEngine;

namespace QuateVia
{
    public static class DelegateHelper
    {
        public static Delegate RegisterEvent(this Delegate eventHandler, Delegate newListener)
        {
            if (eventHandler != null)
            {
                eventHandler = Delegate.Remove(eventHandler, newListener);
            }
            eventHandler = Delegate.Combine(eventHandler, newListener);
            return eventHandler;
        }
    }
}
