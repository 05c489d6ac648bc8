using System.Collections.Generic;
using System.Text;
using QuateVia.player;
using QuateVia.Protobuf.Analysis;
using UnityEngine;

namespace QuateVia.debug
{
    /// <summary>
    /// The Ctrl key commands of the game (Ctrl+D debug console, Ctrl+F FPS meter, Ctrl+R test
    /// robot), the FPS meter and the dimension adaptation state display. Ekapeli adds it to the
    /// persistent object; the key commands run only while cheats are enabled.
    /// </summary>
    public class DebugCommands : MonoBehaviour
    {
        private const string DEBUG_CONSOLE_PREFAB = "Prefabs/DebugConsole";
        private const float FPS_UPDATE_INTERVAL = 0.5f;

        private static bool showDimensionAdaptationState = false;

        private List<BaseDebugCommand> commands = new List<BaseDebugCommand>();

        private bool showFPS = false;
        private int framesInInterval = 0;
        private float intervalTime = 0f;
        private float fps = 0f;

        private void Awake()
        {
            commands.Add(new BaseDebugCommand(ShowDebugConsole, KeyCode.D, KeyCode.LeftControl));
            commands.Add(new BaseDebugCommand(ToggleFPSMeter, KeyCode.F, KeyCode.LeftControl));
            commands.Add(new BaseDebugCommand(ToggleTestRobot, KeyCode.R, KeyCode.LeftControl));
        }

        private void Update()
        {
            if (Ekapeli.CheatsEnabled)
            {
                foreach (BaseDebugCommand command in commands)
                {
                    command.Update();
                }
            }

            if (showFPS)
            {
                // Frames are counted in unscaled time so a paused game still shows its frame rate.
                framesInInterval++;
                intervalTime += Time.unscaledDeltaTime;
                if (intervalTime >= FPS_UPDATE_INTERVAL)
                {
                    fps = framesInInterval / intervalTime;
                    framesInInterval = 0;
                    intervalTime = 0f;
                }
            }
        }

        private void OnGUI()
        {
            if (showFPS)
            {
                UnityEngine.GUI.Label(new Rect(10, 10, 200, 25), string.Format("FPS: {0:0.0}", fps));
            }

            if (showDimensionAdaptationState && PlayerHandler.CurrentPlayer != null)
            {
                List<ProtoDimensionAdaptationState> states = PlayerHandler.CurrentPlayer.analysisData.DimensionAdaptationStates;
                if (states != null && states.Count > 0)
                {
                    StringBuilder sb = new StringBuilder("Dimensions:");
                    foreach (short dimension in states[states.Count - 1].dimensions)
                    {
                        sb.Append(' ');
                        sb.Append(dimension);
                    }
                    UnityEngine.GUI.Label(new Rect(10, 35, 600, 25), sb.ToString());
                }
            }
        }

        /// <summary>
        /// Opens the debug console from its prefab, unless one is already open.
        /// </summary>
        public static void ShowDebugConsole()
        {
            if (DebugConsole.instance != null)
                return;

            GameObject prefab = Resources.Load<GameObject>(DEBUG_CONSOLE_PREFAB);
            if (prefab == null)
            {
                Debug.LogError("Debug console prefab " + DEBUG_CONSOLE_PREFAB + " not found");
                return;
            }
            Instantiate(prefab);
        }

        /// <summary>
        /// Shows or hides the latest dimension adaptation state of the current player on screen.
        /// </summary>
        public static void ShowDimensionAdaptationState(bool show)
        {
            showDimensionAdaptationState = show;
        }

        public void ToggleFPSMeter()
        {
            showFPS = !showFPS;
            framesInInterval = 0;
            intervalTime = 0f;
        }

        private void ToggleTestRobot()
        {
            Ekapeli.EkapeliInstance.ToggleTestRobot();
        }
    }
}
