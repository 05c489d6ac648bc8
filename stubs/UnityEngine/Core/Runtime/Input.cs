// Stand-in for the Unity engine (UnityEngine.Input): not Unity's code. Keys, mouse buttons, pointer,
// touches, axes and typed text come from UnityEngine.StandIn.InputDriver (the player program or a
// test); a press or release shows in GetKeyDown/GetKeyUp for the one frame that follows it.
namespace UnityEngine
{
    public static class Input
    {
        public static bool GetKey(KeyCode key)
        {
            return StandIn.InputDriver.IsHeld(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return StandIn.InputDriver.WentDown(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return StandIn.InputDriver.WentUp(key);
        }

        public static bool GetMouseButton(int button)
        {
            return StandIn.InputDriver.IsHeld(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonDown(int button)
        {
            return StandIn.InputDriver.WentDown(KeyCode.Mouse0 + button);
        }

        public static bool GetMouseButtonUp(int button)
        {
            return StandIn.InputDriver.WentUp(KeyCode.Mouse0 + button);
        }

        /// <summary>
        /// Only the Down form of the virtual-button queries is offered; Unity's Input also has
        /// GetButton and GetButtonUp, and GetAxisRaw beside GetAxis.
        /// </summary>
        public static bool GetButtonDown(string buttonName)
        {
            return StandIn.InputDriver.ButtonDown(buttonName);
        }

        public static float GetAxis(string axisName)
        {
            return StandIn.InputDriver.Axis(axisName);
        }

        public static void ResetInputAxes()
        {
            StandIn.InputDriver.ResetAxes();
        }

        public static Vector3 mousePosition
        {
            get { return StandIn.InputDriver.s_MousePosition; }
        }

        public static Vector2 mouseScrollDelta
        {
            get { return StandIn.InputDriver.s_ScrollDelta; }
        }

        public static bool anyKey
        {
            get { return StandIn.InputDriver.AnyHeld; }
        }

        public static bool anyKeyDown
        {
            get { return StandIn.InputDriver.AnyDown; }
        }

        public static string inputString
        {
            get { return StandIn.InputDriver.s_InputString; }
        }

        public static int touchCount
        {
            get { return StandIn.InputDriver.s_Touches.Length; }
        }

        public static Touch[] touches
        {
            get { return (Touch[])StandIn.InputDriver.s_Touches.Clone(); }
        }

        public static Touch GetTouch(int index)
        {
            return StandIn.InputDriver.s_Touches[index];
        }

        public static bool multiTouchEnabled { get; set; } = true;

        public static DeviceOrientation deviceOrientation
        {
            get { return StandIn.InputDriver.DeviceOrientation; }
        }

    }
}
