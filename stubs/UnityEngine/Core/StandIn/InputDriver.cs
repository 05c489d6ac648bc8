// Stand-in for the Unity engine: not Unity's code. The stand-in's input API for the player program
// and the tests (not a Unity type). Calls made between frames take effect at the start of the next
// frame; GetKeyDown/GetKeyUp (and GetMouseButtonDown/Up, GetButtonDown/Up, inputString) hold for
// that one frame.
//   InputDriver.PressKey(KeyCode) / ReleaseKey(KeyCode) / TapKey(KeyCode)  (tap: down this coming
//       frame, up the frame after)
//   InputDriver.PressMouse(button) / ReleaseMouse(button) / ClickMouse(button)
//   InputDriver.SetMousePosition(Vector3), SetScrollDelta(Vector2)
//   InputDriver.SetTouches(params Touch[])  (kept until changed)
//   InputDriver.SetAxis(name, value)  (GetAxis; "Horizontal"/"Vertical" also follow the arrow keys)
//   InputDriver.PressButton(name) / ReleaseButton(name) / TapButton(name)  (GetButtonDown: a virtual
//       button; "Submit" also follows Return, "Cancel" Escape, "Fire1" the left mouse button)
//   InputDriver.TypeText(text)  (Input.inputString for the next frame; as in Unity, a key going down
//       adds to it too: Return and KeypadEnter "\n", Backspace "\b")
//   InputDriver.DeviceOrientation
//   InputDriver.Reset()
using System;
using System.Collections.Generic;

namespace UnityEngine.StandIn
{
    public static class InputDriver
    {
        private enum EventKind
        {
            KeyDown,
            KeyUp,
            ButtonDown,
            ButtonUp,
            Text
        }

        private struct PendingEvent
        {
            public EventKind Kind;
            public KeyCode Key;
            public string Name;
        }

        private static readonly object s_Lock = new object();
        private static readonly List<PendingEvent> s_Pending = new List<PendingEvent>();
        private static readonly List<PendingEvent> s_NextFrame = new List<PendingEvent>();
        private static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        private static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        private static readonly HashSet<string> s_ButtonsHeld = new HashSet<string>();
        private static readonly HashSet<string> s_ButtonsDown = new HashSet<string>();
        private static readonly HashSet<string> s_ButtonsUp = new HashSet<string>();
        private static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();

        internal static Vector3 s_MousePosition;
        internal static Vector2 s_ScrollDelta;
        internal static string s_InputString = string.Empty;
        internal static Touch[] s_Touches = new Touch[0];
        private static string s_TypedPending = string.Empty;

        public static DeviceOrientation DeviceOrientation { get; set; } = DeviceOrientation.LandscapeLeft;

        public static void PressKey(KeyCode key)
        {
            Add(EventKind.KeyDown, key, null, false);
        }

        public static void ReleaseKey(KeyCode key)
        {
            Add(EventKind.KeyUp, key, null, false);
        }

        public static void TapKey(KeyCode key)
        {
            Add(EventKind.KeyDown, key, null, false);
            Add(EventKind.KeyUp, key, null, true);
        }

        public static void PressMouse(int button)
        {
            PressKey(KeyCode.Mouse0 + button);
        }

        public static void ReleaseMouse(int button)
        {
            ReleaseKey(KeyCode.Mouse0 + button);
        }

        public static void ClickMouse(int button)
        {
            TapKey(KeyCode.Mouse0 + button);
        }

        public static void SetMousePosition(Vector3 position)
        {
            s_MousePosition = position;
        }

        public static void SetScrollDelta(Vector2 delta)
        {
            s_ScrollDelta = delta;
        }

        public static void SetTouches(params Touch[] touches)
        {
            s_Touches = touches ?? new Touch[0];
        }

        public static void SetAxis(string name, float value)
        {
            lock (s_Lock)
            {
                s_Axes[name] = value;
            }
        }

        public static void PressButton(string name)
        {
            Add(EventKind.ButtonDown, KeyCode.None, name, false);
        }

        public static void ReleaseButton(string name)
        {
            Add(EventKind.ButtonUp, KeyCode.None, name, false);
        }

        public static void TapButton(string name)
        {
            Add(EventKind.ButtonDown, KeyCode.None, name, false);
            Add(EventKind.ButtonUp, KeyCode.None, name, true);
        }

        public static void TypeText(string text)
        {
            Add(EventKind.Text, KeyCode.None, text, false);
        }

        public static void Reset()
        {
            lock (s_Lock)
            {
                s_Pending.Clear();
                s_NextFrame.Clear();
                s_Held.Clear();
                s_Down.Clear();
                s_Up.Clear();
                s_ButtonsHeld.Clear();
                s_ButtonsDown.Clear();
                s_ButtonsUp.Clear();
                s_Axes.Clear();
                s_MousePosition = default(Vector3);
                s_ScrollDelta = default(Vector2);
                s_InputString = string.Empty;
                s_TypedPending = string.Empty;
                s_Touches = new Touch[0];
                DeviceOrientation = DeviceOrientation.LandscapeLeft;
            }
        }

        private static void Add(EventKind kind, KeyCode key, string name, bool nextFrame)
        {
            lock (s_Lock)
            {
                PendingEvent e = new PendingEvent { Kind = kind, Key = key, Name = name };
                if (nextFrame)
                {
                    s_NextFrame.Add(e);
                }
                else
                {
                    s_Pending.Add(e);
                }
            }
        }

        /// <summary>Applies what was pressed or released since the last frame.</summary>
        internal static void BeginFrame()
        {
            lock (s_Lock)
            {
                s_Down.Clear();
                s_Up.Clear();
                s_ButtonsDown.Clear();
                s_ButtonsUp.Clear();
                s_InputString = string.Empty;
                foreach (PendingEvent e in s_Pending)
                {
                    switch (e.Kind)
                    {
                        case EventKind.KeyDown:
                            if (s_Held.Add(e.Key))
                            {
                                s_Down.Add(e.Key);
                                s_InputString += KeyText(e.Key);
                            }
                            break;
                        case EventKind.KeyUp:
                            if (s_Held.Remove(e.Key))
                            {
                                s_Up.Add(e.Key);
                            }
                            break;
                        case EventKind.ButtonDown:
                            if (s_ButtonsHeld.Add(e.Name))
                            {
                                s_ButtonsDown.Add(e.Name);
                            }
                            break;
                        case EventKind.ButtonUp:
                            if (s_ButtonsHeld.Remove(e.Name))
                            {
                                s_ButtonsUp.Add(e.Name);
                            }
                            break;
                        case EventKind.Text:
                            s_InputString += e.Name;
                            break;
                    }
                }
                s_Pending.Clear();
                s_Pending.AddRange(s_NextFrame);
                s_NextFrame.Clear();
            }
        }

        /// <summary>What a key going down adds to Input.inputString besides typed text.</summary>
        private static string KeyText(KeyCode key)
        {
            switch (key)
            {
                case KeyCode.Return:
                case KeyCode.KeypadEnter:
                    return "\n";
                case KeyCode.Backspace:
                    return "\b";
                default:
                    return string.Empty;
            }
        }

        internal static bool IsHeld(KeyCode key)
        {
            return s_Held.Contains(key);
        }

        internal static bool WentDown(KeyCode key)
        {
            return s_Down.Contains(key);
        }

        internal static bool WentUp(KeyCode key)
        {
            return s_Up.Contains(key);
        }

        internal static bool AnyHeld
        {
            get { return s_Held.Count > 0; }
        }

        internal static bool AnyDown
        {
            get { return s_Down.Count > 0; }
        }

        /// <summary>
        /// Each name maps to one key only. Unity's default Input Manager also maps other keys and
        /// joystick buttons to several of these names, such as left Ctrl to Fire1. Unity throws for
        /// a button name it does not define. Here such a name gives KeyCode.None, so ButtonDown is
        /// true only when that name went down through PressButton or TapButton.
        /// </summary>
        private static KeyCode ButtonKey(string name)
        {
            switch (name)
            {
                case "Submit":
                    return KeyCode.Return;
                case "Cancel":
                    return KeyCode.Escape;
                case "Fire1":
                    return KeyCode.Mouse0;
                case "Fire2":
                    return KeyCode.Mouse1;
                case "Fire3":
                    return KeyCode.Mouse2;
                case "Jump":
                    return KeyCode.Space;
                default:
                    return KeyCode.None;
            }
        }

        internal static bool ButtonDown(string name)
        {
            KeyCode key = ButtonKey(name);
            return s_ButtonsDown.Contains(name) || (key != KeyCode.None && s_Down.Contains(key));
        }

        internal static float Axis(string name)
        {
            lock (s_Lock)
            {
                float value;
                if (s_Axes.TryGetValue(name, out value))
                {
                    return value;
                }
            }
            // Held keys give -1, 0 or 1 at once, with no ramp. Unity's default Input Manager gives
            // GetAxis a sensitivity and a gravity, so its value moves toward these over several
            // frames.
            if (name == "Horizontal")
            {
                return (s_Held.Contains(KeyCode.RightArrow) || s_Held.Contains(KeyCode.D) ? 1f : 0f)
                    - (s_Held.Contains(KeyCode.LeftArrow) || s_Held.Contains(KeyCode.A) ? 1f : 0f);
            }
            if (name == "Vertical")
            {
                return (s_Held.Contains(KeyCode.UpArrow) || s_Held.Contains(KeyCode.W) ? 1f : 0f)
                    - (s_Held.Contains(KeyCode.DownArrow) || s_Held.Contains(KeyCode.S) ? 1f : 0f);
            }
            if (name == "Mouse ScrollWheel")
            {
                return s_ScrollDelta.y;
            }
            // A name with no value set through SetAxis, and none of the three names above, gives 0
            // here. Unity throws an ArgumentException for an axis that is not set up in the Input
            // Manager.
            return 0f;
        }

        internal static void ResetAxes()
        {
            lock (s_Lock)
            {
                s_Axes.Clear();
                s_Held.Clear();
                s_ButtonsHeld.Clear();
            }
        }

    }
}
