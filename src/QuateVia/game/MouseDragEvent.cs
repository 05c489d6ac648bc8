using UnityEngine;

namespace QuateVia.game
{
    /// <summary>
    /// A drag of a press that started over the sender.
    /// </summary>
    public class MouseDragEvent : MouseEvent
    {
        /// <summary>
        /// The screen position where the drag's press started.
        /// </summary>
        public Vector3 dragStartPosition;

        /// <summary>
        /// Time.unscaledTime when the drag's press started.
        /// </summary>
        public float dragStartTime;

        /// <summary>
        /// Time.unscaledTime of the drag position this event reports.
        /// </summary>
        public float dragCurrentTime;

        /// <summary>
        /// The average speed of the drag's recent movement, in pixels per (unscaled) second.
        /// </summary>
        public Vector2 dragSpeed;
    }
}
