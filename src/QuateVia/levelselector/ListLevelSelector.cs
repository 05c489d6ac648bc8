/*
 * Builds a list menu with one button per level stream and, for the selected stream, a pool of
 * level buttons showing each level's name, icon, tooltip, try count and passed color. Start
 * creates the stream buttons and reselects the stream kept in a static index, so the choice
 * carries over to the next instance of this selector. Clicking a level calls StartLevel; a level
 * whose module is Generic first opens a module chooser, whose buttons apply settings for the
 * chosen module and call StartLevel again. With cheats enabled, a long press on a level starts a
 * robot loop instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using QuateVia.levels;
using QuateVia.Analysis;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.player;
using QuateVia.playerselector;

namespace QuateVia.levelselector
{
    public class ListLevelSelector : BaseLevelSelector
    {
        /// <summary>
        /// Shared level catalog, read from GameLevels.Instance in Start.
        /// </summary>
        private GameLevels levels;
        /// <summary>
        /// Stream names in button order; an index here is also the child index of that stream's
        /// button under streamButtonsPanel, which Start relies on when reselecting.
        /// </summary>
        private IList<string> streams;

        [Header("ListLevelSelector")]
        public GameObject streamSelectionButtonPrefab;

        public GameObject levelSelectionButtonPrefab;
        public Color selectedStreamButtonColor = Color.cyan;
        public GameObject moduleChooserPrefab;
        public GameObject moduleChooseButtonPrefab;

        [SerializeField]
        private Sprite missingLevelIconSprite;

        public RectTransform streamButtonsPanel;
        public RectTransform levelButtonsPanel;

        [SerializeField]
        private ScrollRect streamScrollRect;

        [Header("Colors")]
        [SerializeField]
        private Color passedColor = Color.green;

        [SerializeField]
        private Color normalButtonColor = Color.white;

        /// <summary>
        /// Taken from the first stream button before any passed color is applied; every stream
        /// button comes from the same prefab, so it serves as the color for unpassed, unselected
        /// streams.
        /// </summary>
        private Color defaultStreamButtonColor;
        /// <summary>
        /// Currently highlighted stream button; null until Start makes its first SelectStream call.
        /// </summary>
        private Button selectedStreamButton;
        /// <summary>
        /// Created on the first Generic level and reused afterwards.
        /// </summary>
        private GameObject moduleChooser;
        private PlayedLevels playedLevels;
        /// <summary>
        /// Static, so it is shared by all instances and outlives this one; Start reselects this
        /// stream, starting from index 0.
        /// </summary>
        private static int lastSelectedStreamIndex = 0;

        protected override void Start()
        {
            base.Start();
            levels = GameLevels.Instance;

            streams = levels.GetStreamNamesList();
            // The current player's record, used for passed colors and try counts.
            playedLevels = PlayerHandler.CurrentPlayer.playedLevels;
            for (int i = 0; i < streams.Count; i++)
            {
                var streamName = streams[i];
                GameObject streamButton = Instantiate(streamSelectionButtonPrefab);
                streamButton.GetComponentInChildren<TMP_Text>().text = streamName;
                streamButton.transform.SetParent(streamButtonsPanel, false);
                Button button = streamButton.GetComponent<Button>();
                SetStreamClickEvent(button, streamName);
                streamButton.name = streamName;
                GameLevelStream stream = levels.GetStream(streamName);
                if (i == 0)
                {
                    defaultStreamButtonColor = button.image.color;
                }

                if (playedLevels.IsStreamPassed(stream))
                {
                    button.image.color = passedColor;
                }
            }
            // Requires at least one stream, and requires the stream buttons to be the only
            // children of streamButtonsPanel, in stream order.
            Button lastButton = streamButtonsPanel.GetChild(lastSelectedStreamIndex).GetComponent<Button>();
            SelectStream(lastButton, streams[lastSelectedStreamIndex]);

            // Scrolls only when the stream is past the fifth button; with 10 streams and index 6
            // the position is 6 / 6 = 1, the right end, and index 5 gives 5 / 6 ≈ 0.83.
            if (lastSelectedStreamIndex > 4)
            {
                streamScrollRect.horizontalNormalizedPosition = lastSelectedStreamIndex / (float) (streams.Count - 4);
            }
        }

        private void SetStreamClickEvent(Button button, string streamName)
        {
            // The lambda captures this call's button and name, so each stream button selects its
            // own stream.
            button.onClick.AddListener(() => SelectStream(button, streamName));
        }


        private void SetLevelClickEvent(Button button, GameLevel level)
        {
            // Level buttons are reused across streams, so old listeners are removed first; without
            // this a click would also start levels from streams shown earlier.
            button.onClick.RemoveAllListeners();

            button.onClick.AddListener(() => StartLevel(level));

            LongPressEventTrigger longPressEventTrigger = button.GetComponent<LongPressEventTrigger>();
            longPressEventTrigger.onLongPress.RemoveAllListeners();
            longPressEventTrigger.onCancel.RemoveAllListeners();

            // The long-press trigger is switched back on each time a level is assigned to the
            // button.
            longPressEventTrigger.enabled = true;

            // The long press does nothing unless cheats are enabled.
            longPressEventTrigger.onLongPress.AddListener(() =>
            {
                if (Ekapeli.CheatsEnabled)
                {
                    StartRobotLoop(level);
                }
            });
        }

        private void StartRobotLoop(GameLevel level)
        {
            Ekapeli.EkapeliInstance.SetRobotLevelLoop(level);
            // Disabling this component happens before the level starts, as it does in StartLevel.
            enabled = false;
            if (level.moduleSettings.gameModule == IngameModule.Generic)
            {
                //Copy to avoid unnecessary side effect from Ekapeli winning
                GameLevel copy = level.DeepCopy();
                genericModuleChooser.ChooseGenericModule(copy);
                StartLevel(copy, true);
            }
            else
            {
                // Passes true as the second argument, where the normal click path passes false.
                StartLevel(level, true);
            }
        }

        /// <summary>
        /// Selects a stream and makes buttons of stream's levels
        /// </summary>
        public void SelectStream(Button streamButton, string streamName)
        {
            // Reselecting the highlighted stream is ignored, so its level buttons are not rebuilt.
            if (streamButton == selectedStreamButton)
            {
                return;
            }

            // Restores the previous button's color: the passed color if its stream is passed,
            // otherwise the default; the stream is looked up by the button's name, which Start set
            // to the stream name.
            if (selectedStreamButton != null)
            {
                if (playedLevels.IsStreamPassed(levels.GetStream(selectedStreamButton.name)))
                {
                    selectedStreamButton.image.color = passedColor;
                }
                else
                {
                    selectedStreamButton.image.color = defaultStreamButtonColor;
                }
            }

            selectedStreamButton = streamButton;
            selectedStreamButton.image.color = selectedStreamButtonColor;

            // Stored so the next selector instance reopens on this stream.
            lastSelectedStreamIndex = streams.IndexOf(streamName);
            GameLevelStream stream = levels.CopyStream(streamName, true);
            // Counted before the loop, so buttons created in this call are not touched by the hide
            // loop below.
            int levelButtonCount = levelButtonsPanel.childCount;
            for (int j = 0; j < stream.streamLevels.Count; j++)
            {
                GameLevel level = stream.streamLevels[j];
                GameObject levelButton;
                // Existing buttons are reused by position and new ones are created only for the
                // surplus; with 3 buttons and 5 levels, children 0–2 are reused and two buttons
                // are instantiated.
                if (j >= levelButtonCount)
                {
                    levelButton = Instantiate(levelSelectionButtonPrefab);
                    levelButton.transform.SetParent(levelButtonsPanel, false);
                }
                else
                {
                    levelButton = levelButtonsPanel.GetChild(j).gameObject;
                    levelButton.SetActive(true);
                }

                levelButton.GetComponentInChildren<TMP_Text>().text = level.LevelName;
                // Only the first picture is used; a null sprite falls back to
                // missingLevelIconSprite.
                Sprite sprite = level.GetLevelPicture()[0];
                levelButton.transform.Find("LevelIcon").GetComponent<Image>().sprite =
                    (sprite != null) ? sprite : missingLevelIconSprite;

                TouchTooltipTrigger tooltip = levelButton.GetComponentInChildren<TouchTooltipTrigger>();
                if (tooltip != null)
                {
                    tooltip.tooltipText = level.description;
                }

                // Tries are looked up by the level's full name, passes by the level itself.
                int timesPlayed = playedLevels.GetTimesTried(level.FullName);
                int timesPassed = playedLevels.GetTimesPassed(level);

                bool isTimesTried = timesPlayed > 0;
                bool isPassed = timesPassed > 0;
                // The try counter is taken as the button's third child and is hidden while the
                // level has never been tried.
                GameObject timesIconObject = levelButton.transform.GetChild(2).gameObject;
                timesIconObject.GetComponent<TMP_Text>().text = timesPlayed.ToString();
                timesIconObject.SetActive(isTimesTried);

                levelButton.GetComponent<Image>().color = isPassed ? passedColor : normalButtonColor;


                SetLevelClickEvent(levelButton.GetComponent<Button>(), level);
            }

            //Hide extra buttons
            for (int j = stream.streamLevels.Count; j < levelButtonCount; j++)
            {
                // With 5 buttons and 3 levels, children 3 and 4 are hidden and their click
                // listeners cleared.
                GameObject levelButton = levelButtonsPanel.GetChild(j).gameObject;
                levelButton.SetActive(false);
                levelButton.GetComponent<Button>().onClick.RemoveAllListeners();
            }
        }

        /// <summary>
        /// In LIST mode leaving goes back to the player selector, otherwise to the level selector;
        /// either way it reports the exit as handled.
        /// </summary>
        public override bool ExitModule()
        {
            if (game.GameSettings.levelSelection.levelSelector == LevelSelectorType.LIST)
            {
                PlayerSelector.StartPlayerSelector();
            }
            else
            {
                StartLevelSelector();
            }

            return true;
        }

        protected internal override void ProcessLevelCheat()
        {
            // Acts only when the configured selector type is LIST, sending the player back to the
            // player selector.
            if (game.GameSettings.levelSelection.levelSelector != LevelSelectorType.LIST)
            {
                return;
            }

            PlayerSelector.StartPlayerSelector();
        }

        public override void StartLevel(GameLevel level)
        {
            // A Generic level does not start here; it opens the module chooser, and the chosen
            // module's button calls back into this method.
            if (level.settings.moduleSettings.gameModule == IngameModule.Generic)
            {
                // A Generic level needs at least one candidate module, otherwise an
                // InvalidOperationException is thrown.
                if (level.settings.moduleSettings.possibleGameModules == null ||
                    level.settings.moduleSettings.possibleGameModules.Length <= 0)
                {
                    throw new InvalidOperationException("No possible modules for " + level.FullName);
                }

                if (moduleChooser == null)
                {
                    moduleChooser = Instantiate(moduleChooserPrefab);
                }

                moduleChooser.SetActive(true);
                RectTransform oldButtonContainer =
                    (RectTransform) moduleChooser.transform.FindTransformInChildren("ModuleButtons");

                // Unity's Destroy takes effect at the end of the frame, so childCount stays stable
                // while this loop removes the previous level's module buttons.
                for (int i = 0; i < oldButtonContainer.childCount; i++)
                {
                    Destroy(oldButtonContainer.GetChild(i).gameObject);
                }

                moduleChooser.transform.Find("Text").GetComponent<TMP_Text>().text =
                    "Choose module for " + level.FullName;

                var possibleModules = level.settings.moduleSettings.possibleGameModules;
                foreach (var module in possibleModules)
                {
                    string moduleName = module.ToString();
                    GameObject moduleButton = Instantiate(moduleChooseButtonPrefab);

                    Image image = moduleButton.GetComponent<Image>();
                    string overrideIcon = module.GetOverrideLevelIcon();
                    // Without an override the icon path comes from the module name, for example a
                    // module named Foo uses LevelIcons/Foo.png.
                    if (overrideIcon == null)
                    {
                        overrideIcon = "LevelIcons/" + moduleName + ".png";
                    }

                    // Any failure to load the icon falls back to the Generic icon.
                    try
                    {
                        image.sprite = ResourceList.Instance.GetSprite(overrideIcon);
                    }
                    catch
                    {
                        image.sprite = ResourceList.Instance.GetSprite("LevelIcons/Generic.png");
                    }

                    moduleButton.GetComponentInChildren<TMP_Text>().text = moduleName;

                    RectTransform rectTransform = (RectTransform) moduleButton.transform;
                    rectTransform.SetParent(oldButtonContainer, false);
                    SetModuleButtonListener(moduleButton.GetComponent<Button>(), level, module);
                }
            }
            else
            {
                // Non-Generic levels start right away, and an open module chooser is hidden.
                base.StartLevel(level, false);
                if (moduleChooser != null)
                {
                    moduleChooser.SetActive(false);
                }
            }

            // Runs in both branches, so the selector is disabled even when only the chooser was
            // opened.
            enabled = false;
        }

        private void SetModuleButtonListener(Button button, GameLevel level, IngameModule module)
        {
            button.onClick.AddListener(() => StartLevelWithModule(level, module));
        }

        private void StartLevelWithModule(GameLevel level, IngameModule module)
        {
            // Settings are first reset for the chosen module, then the level's raw override data
            // is applied on top before the level goes through StartLevel again.
            level.settings.SetBaseSettings(module);
            level.settings.ApplyOverrideSettings(level.overrideSettingsRawData);

            StartLevel(level);
        }
    }
}
