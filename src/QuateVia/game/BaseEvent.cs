using UnityEngine;

namespace QuateVia.game
{
    /// <summary>
    /// Base of the game events that an EventDispatcher sends to the listeners of its gameObject.
    /// </summary>
    public class BaseEvent
    {
        /// <summary>
        /// The gameObject whose dispatcher sent the event.
        /// </summary>
        public GameObject sender;
    }
}
