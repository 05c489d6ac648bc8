/*
 * Runs a picture identification trial. The MODEL item supplies the picture on the picture panel,
 * and every other item becomes a clickable answer button in a layout. GenerateTrial builds the
 * buttons, evens out their text sizes, shows both panels and plays the instruction when a target
 * answer has a sound. Clicks go to the item behaviour, and the answer layout is frozen after a
 * click or a cancel so buttons keep their places. Start must run before GenerateTrial because it
 * fetches the factory and layout, and the picture panel is hidden whenever a trial finishes.
 */
using QuateVia.adaptation;
using QuateVia.Analysis;
using QuateVia.game;
using QuateVia.sound;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using QuateVia.ingame.sectionpicking;
using QuateVia.ingame.lettertracing;
using UnityEngine.Events;
using QuateVia.levels;

namespace QuateVia.ingame.pictureidentification
{
    public class PictureIdentificationGame : BaseTrialGame
    {
        [Header("Picture Identification Game")]
        [SerializeField]
        GameObject picturePanel;
        [SerializeField]
        Image picture;
        [SerializeField]
        RectTransform answerPanel;

        LayoutGroup answerLayout;

        UIItemFactory itemFactory;

        /// <summary>
        /// Uses the named testing level only for the bonus game ID. For any other ID, or when that
        /// lookup gives null, it builds a two-group level inline, with a MODEL picture, a target
        /// with a sound and two distractors in each group.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = null;
            switch (LaunchConfig.Instance.gameID)
            {
                case GameID.PictureIdentificationGame_BonusGame:
                    level = GameLevels.Instance.GetLevel("Testing:PictureIdentification");
                    break;
            }

            if (level == null)
            {
                level = new GameLevel("PictureIdentification");
                // The inline level has no sound folder and sets the itemOccurs adaptation
                // parameter to 3.
                level.settings.trialSettings.soundFolder = null;
                level.adaptationSettings.AddAdaptationParam(SoundAssemblyAdaptation.AdaptationParams.itemOccurs, 3);

                // Raw lines are added in order, and each group's items follow its group marker.
                level.AddContentRawData("group:");

                level.AddContentRawData("model image=\"worm\" itemType=\"MODEL\"");

                level.AddContentRawData("worm sound=\"mato\" target=\"true\"");
                level.AddContentRawData("bee text=\"bee\"");
                level.AddContentRawData("bird");

                level.AddContentRawData("group:");

                level.AddContentRawData("model image=\"tree\" itemType=\"MODEL\"");

                level.AddContentRawData("tree sound=\"puu\" target=\"true\"");
                level.AddContentRawData("true");
                level.AddContentRawData("trumpet");
            }

            ApplyFeedbackTestSettings(level);

            return level;
        }

        protected override void Awake()
        {
            base.Awake();

            picturePanel.SetActive(false);
            // Subscribed once in Awake, so every finished trial hides the picture panel.
            trialBehaviour.trialEvents.TrialFinishedEvent += OnTrialFinished;
        }

        void OnTrialFinished()
        {
            picturePanel.SetActive(false);
        }

        protected override void Start()
        {
            base.Start();

            itemFactory = (UIItemFactory)trialItemFactory;
            answerLayout = answerPanel.GetComponentInChildren<LayoutGroup>();
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            var trialItems = activeTrial.Items;

            // Re-enabled each trial because ItemClicked and CancelTrial switch it off.
            answerLayout.enabled = true;

            // The items canvas is re-enabled here in case OnSetTrialItemsVisible hid it.
            var canvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
            if (canvas != null)
                canvas.enabled = true;

            bool showInstruction = false;

            List<TMPro.TMP_Text> textMeshComponents = new List<TMPro.TMP_Text>(trialItems.Count);

            foreach (var trialItem in trialItems)
            {
                trialItem.FindImage(adaptation.levelSettings.trialSettings.imageFolder);
                if (trialItem.itemType == ItemType.MODEL)
                {
                    // A MODEL item without an image clears the picture and is skipped. When
                    // several MODEL items have images, the last one's sprite is shown.
                    if (string.IsNullOrEmpty(trialItem.Image))
                    {
                        Debug.LogWarning("MODEL item should have image set!");
                        picture.sprite = null;
                        continue;
                    }
                    picture.sprite = ResourceList.Instance.GetSprite(trialItem.Image);
                    
                }
                else
                {
                    // The instruction plays only if at least one target answer has its own item
                    // sound.
                    if (!showInstruction && trialItem.isTarget && trialItem.HasItemSound)
                    {
                        showInstruction = true;
                    }

                    var itemObj = itemFactory.CreateItem(trialItem) as UITrialObject;
                    itemObj.GetComponent<CanvasGroup>().alpha = 1;
                    var button = itemObj.GetComponentInChildren<Button>();
                    // Clearing before adding leaves exactly one click handler on the button.
                    button.onClick.RemoveAllListeners();
                    button.onClick.AddListener(() => ItemClicked(itemObj));

                    itemObj.gameObject.StopPulseAnimation();

                    if (!string.IsNullOrEmpty(trialItem.RichText))
                    {
                        textMeshComponents.Add(itemObj.text);
                    }
                }
            }

            // The layout is rebuilt first so the text components have their final sizes when
            // NormalizeTextSizeTMP evens them out.
            LayoutRebuilder.ForceRebuildLayoutImmediate(answerPanel);
            ItemTextResizer.NormalizeTextSizeTMP(textMeshComponents, true);

            answerPanel.gameObject.SetActive(true);
            picturePanel.SetActive(true);

            if (showInstruction)
            {
                SetTrialInstruction();
                PlayTrialInstruction(0);
            }
            
            return trialItems;
        }

        public void OnSetTrialItemsVisible(List<BaseTrialObject> items, bool visible)
        {
            // Note: disable Canvas in the demo/example mode in Editor
            var canvas = itemFactory.ItemsGroup.GetComponent<Canvas>();
            if (canvas != null)
                canvas.enabled = visible;
        }

        void ItemClicked(UITrialObject trialObject)
        {
            var ev = new BaseEvent();
            ev.sender = trialObject.gameObject;
            itemBehaviour.ItemClicked(ev);

            // The plain click effect plays only when neither correct nor wrong trial feedback is
            // configured.
            if (!trialBehaviour.feedback.HasCorrectTrialFeedback && !trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                SoundEngine.Instance.PlayClickEffect();
            }

            answerLayout.enabled = false; // make sure objects don't change positions if sound instruction, for example, is played
        }

        protected override void CancelTrial()
        {
            base.CancelTrial();

            // Freezes the layout on cancel, just as ItemClicked does.
            answerLayout.enabled = false;
        }
    }
}
