using UnityEngine;

namespace GraphoGame.input
{
    /// <summary>
    /// One pointer of a frame, a finger or the mouse, as the TouchHandler hands it to the
    /// EventDispatcher.
    /// </summary>
    public struct Touch
    {
        /// <summary>
        /// The finger's id, or -1 for the mouse.
        /// </summary>
        public int fingerId;

        public TouchPhase phase;

        /// <summary>
        /// The screen position in pixels.
        /// </summary>
        public Vector3 position;

        /// <summary>
        /// True while the finger touches or the mouse button is held.
        /// </summary>
        public bool mousePressed;

        public Touch(int fingerId, TouchPhase phase, Vector3 position, bool mousePressed)
        {
            this.fingerId = fingerId;
            this.phase = phase;
            this.position = position;
            this.mousePressed = mousePressed;
        }
    }
}
