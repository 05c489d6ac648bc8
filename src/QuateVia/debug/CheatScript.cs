using QuateVia;
using QuateVia.playerselector;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.debug
{
    public class CheatScript : MonoBehaviour
    {
        private AudioSource audioSource;

        [SerializeField] private GameObject numpad = null;
        [SerializeField] public GameObject buttons = null;

        // For highlighting cheat buttons
        private bool origButtonColorsSet;
        private ColorBlock origButtonColors;

        private void Awake()
        {
            // ExportProfileCheat and ToggleCheats play this source, so an AudioSource must sit on
            // the same GameObject.
            this.audioSource = GetComponent<AudioSource>();
        }

        private void Start()
        {
            // Applies the current cheat state at startup so the buttons match it before any
            // toggle.
            HighlightCheatButtons();
        }

        /// <summary>Opens numpad for security code. </summary>
        public void CheatButton1()
        {
            this.numpad.gameObject.SetActive(true);
        }

        /// <summary>Toggles the test robot when cheats are enabled. </summary>
        public void RobotCheatButton()
        {
            if (Ekapeli.CheatsEnabled)
            {
                Ekapeli.EkapeliInstance.ToggleTestRobot();
            }
        }

        /// <summary>Forwards the cheat command to the game module. </summary>
        public void ModuleCheatButton()
        {
            GameModule gameModule = FindObjectOfType<GameModule>();
            // Does nothing when no GameModule is found or cheats are off.
            if (gameModule && Ekapeli.CheatsEnabled) gameModule.ProcessModuleCheat();
        }

        /// <summary>Exports game profile data. </summary>
        public void ExportProfileCheat()
        {
            this.audioSource.Play();
            // Unlike the robot and module buttons, this runs without checking CheatsEnabled.
            ProfileExporter.ExportProfiles(doAnonymize: false);
        }

        /// <summary> Toggles Cheats on and off. </summary>
        public void ToggleCheats()
        {
            Ekapeli.CheatsEnabled = !Ekapeli.CheatsEnabled;
            if (Ekapeli.CheatsEnabled)
            {
                // The sound plays only when cheats are switched on, not off.
                this.audioSource.Play();
            }
            HighlightCheatButtons();
        }

        /// <summary> Highlight cheat buttons when cheats are in use. </summary>
        private void HighlightCheatButtons()
        {
            // The assigned panel is shown only while cheats are enabled.
            if (buttons != null) buttons.SetActive(Ekapeli.CheatsEnabled);
            // Get parent object for cheat buttons
            GameObject cheatButtonsParent = GameObject.Find("CheatButtons");

            // If it exists...
            if (cheatButtonsParent != null)
            {
                // change color of each button in the cheat button parent
                for (int i = 0; i < cheatButtonsParent.transform.childCount; i++)
                {
                    // GameObject.Find only returns active objects, so buttons under an inactive
                    // "CheatButtons" parent keep their colors.
                    Transform buttonTr = cheatButtonsParent.transform.GetChild(i);

                    ModifyColors(buttonTr);
                }
            }
        }

        /// <summary>Modifes color states for cheat buttons if they exist. </summary>
        private void ModifyColors(Transform buttonTr)
        {
            Button button = buttonTr.GetComponent<Button>();
            if (button != null)
            {
                // The first Button seen supplies the saved baseline alphas, and those alphas are
                // reused for every child button afterwards.
                ColorBlock colors = button.colors;

                // Store original color states if this is the first time executing these lines
                if (!origButtonColorsSet)
                {
                    // This is saved only once, so it holds the colors from before any highlighting
                    // and later toggles can restore them.
                    this.origButtonColors = colors;
                    this.origButtonColorsSet = true;
                }
                
                // Adjust color alphas

                colors.normalColor = AdjustAlpha(colors.normalColor, 0.25f, origButtonColors.normalColor.a);
                colors.highlightedColor = AdjustAlpha(colors.highlightedColor, 0.25f, origButtonColors.highlightedColor.a);
                colors.pressedColor = AdjustAlpha(colors.pressedColor, 0.25f, origButtonColors.pressedColor.a);
                colors.disabledColor = AdjustAlpha(colors.disabledColor, 0.25f, origButtonColors.disabledColor.a);

                // Finalize changes
                button.colors = colors;
            }
        }

        /// <summary> Simple helper function to return color with changed alpha with clamping </summary>
        private Color AdjustAlpha(Color col, float delta, float origA)
        {
            // With cheats on, alpha rises by 0.25 but never drops below the baseline. With cheats
            // off, it returns to the baseline. For example, a baseline of 0.5 gives 0.75 when on
            // and 0.5 again when off.
            Color ret = new Color(col.r, col.g, col.b, Mathf.Clamp01(col.a + delta));
            if (Ekapeli.CheatsEnabled) ret.a = Mathf.Max(origA, ret.a);
            else ret.a = origA;
            return ret;
        }

        /// <summary> Shows cheat console. </summary>
        public void ShowDebugConsole()
        {
            DebugCommands.ShowDebugConsole();
        }

        /// <summary> Skips the current level as passed. </summary>
        public void SuperPassLevel()
        {
            QuateVia.ingame.BaseTrialGame trialGame = GameModule.FindModule<QuateVia.ingame.BaseTrialGame>();
            if (trialGame != null)
            {
                trialGame.DoLevelSkip(true);
            }
        }

        /// <summary> Ends a level resulting in a failed level. </summary>
        public void EndAndFailLevel()
        {
            QuateVia.ingame.BaseTrialGame trialGame = GameModule.FindModule<QuateVia.ingame.BaseTrialGame>();
            if (trialGame != null)
            {
                trialGame.EndAndFailLevel();
            }
        }

        /// <summary>
        /// Queues assessment levels when the general dimension level chooser is in use.
        /// </summary>
        public void QueueAssessment()
        {
            if (QuateVia.game.GameSettings.levelSelection.levelChooser is QuateVia.levelchooser.GeneralDimensionLevelChooser)
            {
                if (((QuateVia.levelchooser.GeneralDimensionLevelChooser)QuateVia.game.GameSettings.levelSelection.levelChooser).QueueAssessmentLevels())
                {
                    QuateVia.levelselector.BaseLevelSelector levelSelector = GameModule.FindModule<QuateVia.levelselector.BaseLevelSelector>();
                    if (levelSelector != null)
                    {
                        // The next play levels are rebuilt only when queuing reports success and a
                        // level selector module exists.
                        levelSelector.RecreateNextPlayLevels(true);
                    }
                }
            }
        }

        public void ResetMonilukutaitoLevelChooser()
        {
            // Does nothing unless the active chooser is a MonilukutaitoLevelChooser.
            if (QuateVia.game.GameSettings.levelSelection.levelChooser is QuateVia.levelchooser.MonilukutaitoLevelChooser)
            {
                QuateVia.levelchooser.MonilukutaitoLevelChooser levelChooser = (QuateVia.levelchooser.MonilukutaitoLevelChooser)QuateVia.game.GameSettings.levelSelection.levelChooser;
                levelChooser.Reset();
            }
        }
    }
}
