// Stand-in for the Unity player: not Unity's code. The user's input, which the Unity player takes
// from the mouse and keyboard: the stand-in draws nothing, so it comes as lines (standard input),
// read on a thread of their own and applied between frames, one line a frame:
//   click PATH      a pointer click through the event system on the active object at that
//                   hierarchy path (e.g. PlayerSelector/PlayersCanvas/Scroll/Players/NewPlayer),
//                   as a user clicks what the screen shows: the line waits until that object has
//                   been shown for half a second (30 frames)
//   key K1 [K2 ...] those keys (KeyCode names) go down together for a frame, then up
//   type TEXT       the typed text, as Input.inputString for a frame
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
        /// Before a frame: the next line, unless the keys of the last one are still down or the
        /// object that it clicks is not shown yet.
        /// </summary>
        public void ApplyNext()
        {
            string line;
            if (keysDown)
            {
                keysDown = false;
                return;
            }
            if (!lines.TryPeek(out line))
            {
                return;
            }
            string[] words = line.Trim().Split(' ', 2);
            string rest = words.Length > 1 ? words[1] : string.Empty;
            switch (words[0])
            {
                case "click":
                    GameObject target = GameObject.Find(rest);
                    if (target != shown)
                    {
                        shown = target;
                        shownSince = Time.frameCount;
                    }
                    if (target == null || Time.frameCount - shownSince < ShownFrames)
                    {
                        return;
                    }
                    ExecuteEvents.ExecuteHierarchy(target, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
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
