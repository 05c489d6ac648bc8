// Stand-in for the Unity player: not Unity's code. The user's input, which the Unity player takes
// from the mouse and keyboard: the stand-in draws nothing, so it comes as lines (standard input),
// read on a thread of their own and applied between frames, one line a frame:
//   click PATH      the user's click on the active object at that hierarchy path (e.g.
//                   PlayerSelector/PlayersCanvas/Scroll/Players/NewPlayer). An object of the world
//                   (a sprite, a 3D object) gets the mouse: the pointer at its screen point, from
//                   the camera in front of those that render it, and the left button down for a
//                   frame and up the next. A uGUI object (on a canvas, or a UI component) gets its
//                   pointer click through the event system: the stand-in lays out no canvas and
//                   the held canvases have no raycaster, so a pointer at its place would reach the
//                   world behind it. As a user clicks what the screen shows, the line waits until
//                   the object has been shown for half a second (30 frames): for an object of the
//                   world, on the screen, and for a sprite, faded in
//   key K1 [K2 ...] those keys (KeyCode names) go down together for a frame, then up
//   type TEXT       the typed text, as Input.inputString for a frame
//   wait SECONDS    the next line waits that long (in unscaled time), as a user waits for the screen
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;

namespace UnityPlayer
{
    public sealed class InputLines
    {
        private const int ShownFrames = 30;

        private readonly ConcurrentQueue<string> lines = new ConcurrentQueue<string>();
        private bool keysDown;
        private float waitUntil;
        private GameObject shown;
        private int shownSince;

        public InputLines(TextReader reader)
        {
            Thread thread = new Thread(() =>
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    lines.Enqueue(line);
                }
            });
            thread.IsBackground = true;
            thread.Start();
        }

        /// <summary>
        /// The object's screen point, from the camera in front (highest depth) of those that
        /// render its layer; false when the user does not see it there: off the screen, or a
        /// sprite still fading in.
        /// </summary>
        private static bool IsShownAt(GameObject target, out Vector2 point)
        {
            point = Vector2.zero;
            Camera[] cameras = Camera.allCameras;
            for (int i = cameras.Length - 1; i >= 0; i--)
            {
                if ((cameras[i].cullingMask & (1 << target.layer)) != 0)
                {
                    point = cameras[i].WorldToScreenPoint(target.transform.position);
                    SpriteRenderer sprite = target.GetComponent<SpriteRenderer>();
                    return point.x >= 0f && point.x <= Screen.width && point.y >= 0f && point.y <= Screen.height
                        && (sprite == null || sprite.color.a >= 1f);
                }
            }
            return false;
        }

        /// <summary>
        /// Before a frame: the next line, unless the keys or the button of the last one are still
        /// down, its wait is not over, or the object that it clicks is not shown yet.
        /// </summary>
        public void ApplyNext()
        {
            string line;
            if (keysDown)
            {
                keysDown = false;
                return;
            }
            if (Time.unscaledTime < waitUntil || !lines.TryPeek(out line))
            {
                return;
            }
            string[] words = line.Trim().Split(' ', 2);
            string rest = words.Length > 1 ? words[1] : string.Empty;
            switch (words[0])
            {
                case "click":
                    GameObject target = GameObject.Find(rest);
                    bool ui = target != null && (target.GetComponentInParent<Canvas>() != null || target.GetComponent<UIBehaviour>() != null);
                    Vector2 point = Vector2.zero;
                    if (target != null && !ui && !IsShownAt(target, out point))
                    {
                        target = null;
                    }
                    if (target != shown)
                    {
                        shown = target;
                        shownSince = Time.frameCount;
                    }
                    if (target == null)
                    {
                        // As a user waits for the screen in real time, the frames don't run ahead
                        // of the game's work on other threads (a player's data being loaded).
                        Thread.Sleep(1);
                    }
                    if (target == null || Time.frameCount - shownSince < ShownFrames)
                    {
                        return;
                    }
                    if (ui)
                    {
                        ExecuteEvents.ExecuteHierarchy(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
                    }
                    else
                    {
                        InputDriver.SetMousePosition(point);
                        InputDriver.ClickMouse(0);
                        keysDown = true;
                    }
                    break;
                case "key":
                    foreach (string name in rest.Split(' ', StringSplitOptions.RemoveEmptyEntries))
                    {
                        KeyCode key;
                        if (Enum.TryParse(name, out key))
                        {
                            InputDriver.TapKey(key);
                        }
                        else
                        {
                            Debug.LogWarning("No key " + name);
                        }
                    }
                    keysDown = true;
                    break;
                case "type":
                    InputDriver.TypeText(rest);
                    break;
                case "wait":
                    waitUntil = Time.unscaledTime + float.Parse(rest, System.Globalization.CultureInfo.InvariantCulture);
                    break;
                case "":
                    break;
                default:
                    Debug.LogWarning("Input line not understood: " + line);
                    break;
            }
            lines.TryDequeue(out line);
        }
    }
}
