using UnityEngine;

namespace QuateVia.game
{
    /// <summary>
    /// A pointer (mouse or touch) event on the sender. Also sent as is while a pointer is over the sender.
    /// </summary>
    public class MouseEvent : BaseEvent
    {
        /// <summary>
        /// The camera through which the pointer hit the sender.
        /// </summary>
        public Camera camera;

        /// <summary>
        /// The pointer's screen position in pixels.
        /// </summary>
        public Vector3 position;

        /// <summary>
        /// True while the pointer is pressed.
        /// </summary>
        public bool isPressed;

        /// <summary>
        /// True when the press that this event belongs to started on the sender.
        /// </summary>
        public bool isStartingPress;
    }
}
