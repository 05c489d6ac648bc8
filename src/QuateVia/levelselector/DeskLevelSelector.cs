/*
 * Desk-style level selector built around one level button. On start it either shows the next
 * level's name and starts a level on click, or shows the diploma when the chooser returns no
 * level. The sticker book is hidden or wired to open its scene, depending on the UI settings.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.levels;
using System.Collections.Generic;
using QuateVia.ZalnenorTools.Localization;
using TMPro;
using game = QuateVia.game;
using QuateVia;


namespace QuateVia.levelselector
{
    public class DeskLevelSelector : BaseLevelSelector
    {
        [Header("DeskLevelSelector")]
        public GameObject levelButton;
        public TextMeshProUGUI headerText;
        public TextMeshProUGUI playerNameText;
        public TextMeshProUGUI contentText;

        public Sprite diploma;
        public GameObject stickerBook;


        protected override void Start()
        {
            base.Start();

            if (!game.GameSettings.uiSettings.showStickerBook)
            {
                stickerBook.SetActive(false);
            }
            else
            {
                stickerBook.AddEventListener<game.MouseClickedEvent>((e) =>
                {
                    OpenStickerBook();
                });
            }
            
            GameLevel nextLevel = GetNextLevel();
            if (nextLevel != null)
            {
                // The header's translator is switched off before the level name is written into
                // the same text.
                headerText.GetComponent<ComponentTranslator>().enabled = false;
                headerText.text = nextLevel.VisibleName;

                levelButton.AddEventListener<game.MouseClickedEvent>((e) =>
                {
                    // StartNextLevel consults the level queue, so the level it starts can differ
                    // from the name shown in the header.
                    StartNextLevel();
                });
            }
            else
            {
                // When there are no levels to play, show the diploma instead
                Image image = levelButton.GetComponent<Image>();
                if (image != null)
                {
                    image.sprite = diploma;
                }

                playerNameText.gameObject.SetActive(true);
                contentText.gameObject.SetActive(true);

                // No click listener is added in this branch, and the transition is turned off so
                // the button shows no press feedback.
                levelButton.GetComponent<Button>().transition = Selectable.Transition.None;
            }
        }


        public GameLevel GetNextLevel()
        {
            // Unlike FindNextPlayLevels, this asks the chooser directly and ignores the level
            // queue; null means no level is left to play.
            List<GameLevel> availableLevels = game.GameSettings.levelSelection.levelChooser.FindNextPlayLevels(1, genericModuleChooser);
            if (availableLevels != null && availableLevels.Count > 0)
            {
                return availableLevels[0];
            }
            return null;
        }

        private void OpenStickerBook()
        {
            Game.Instance.ActivateModule(SceneName.StickerBook);
        }


        protected internal override void ProcessLevelCheat()
        {
            Game.Instance.ActivateModule(SceneName.ListLevelSelector);
        }
    }
}
