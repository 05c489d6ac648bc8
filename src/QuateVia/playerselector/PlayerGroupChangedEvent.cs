/*
 * Serializable UnityEvent subclasses passing a long or a bool, assignable in the inspector.
 */
using UnityEngine;
using UnityEngine.Events;

namespace QuateVia.playerselector
{
    [System.Serializable]
    public class PlayerGroupChangedEvent : UnityEvent<long>
    { }

    [System.Serializable]
    public class PlayerGroupsAvailableEvent : UnityEvent<bool>
    { }
}
