/*
 * Runs a pair-matching card game. Each trial's items become face-down cards, and a small state
 * machine decides what a click does. Button clicks go through the item behaviour back into
 * HandleCardClick: the first card is remembered and the second triggers CheckPair. A match locks
 * both cards and counts a pair, while a mismatch turns both cards down after a pause. Once half
 * the card count is matched, the trial either waits for the done button or ends. Update drives
 * every card's hover and flip animation each frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using QuateVia.game;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using TMPro;

namespace QuateVia.ingame.memorygame
{
	public class MemoryGame : BaseTrialGame
    {
        /// <summary>
        /// Idle means no card is face up in the current turn and PickedCard means one is. Waiting
        /// blocks all clicks during a check, during the turn-down pause and after the last pair.
        /// </summary>
        private enum GameState
        {
            Idle,
            PickedCard,
            Waiting
        };

        [Header("MemoryGame")]
        public RectTransform contentGrid;
        [SerializeField] private GameObject levelCanvas;
        [SerializeField] private GameObject doneButton;
        public Sprite cardBackground, cardExposed;
        [SerializeField] private AudioClip cardClickSound;
        private GameState state = GameState.Idle;

        private List<MemoryGameItemObject> cardObjects = new List<MemoryGameItemObject>();

        public override GameLevel GetLevelForTesting()
        {
            // Looks up the testing level only when the launch is the memory game. If that lookup
            // yields nothing, it builds a fallback level with firstTrialPairs 2, lastTrialPairs 4
            // and eight content entries, five of them with sounds.
            GameLevel testLevel = null;
            switch (LaunchConfig.Instance.gameID)
            {
                case GameID.MemoryGame:
                    testLevel = GameLevels.Instance.GetLevel("Testing:MemoryGame"); 
                    break;
                default:
                    break;
            }
            
            if (testLevel == null)
            {
                testLevel = new GameLevel("MemoryGame");
                testLevel.adaptationSettings.AddAdaptationParam(global::QuateVia.adaptation.MemoryGameAdaptation.AdaptationParams.firstTrialPairs, 2);
                testLevel.adaptationSettings.AddAdaptationParam(global::QuateVia.adaptation.MemoryGameAdaptation.AdaptationParams.lastTrialPairs, 4);
                testLevel.AddContentRawData("susi image=\"wolf\" sound=\"susi\"");
                testLevel.AddContentRawData("aasi image=\"donkey\" sound=\"aasi\"");
                testLevel.AddContentRawData("jänis image=\"rabbit\" sound=\"jänis\"");
                testLevel.AddContentRawData("vuohi image=\"goat\" sound=\"vuohi\"");
                testLevel.AddContentRawData("karhu image=\"bear\" sound=\"karhu\"");
                testLevel.AddContentRawData("kala image=\"fish\"");
                testLevel.AddContentRawData("rapu image=\"crab\"");
                testLevel.AddContentRawData("kissa image=\"cat\"");
            }

            if(testLevel != null)
            {
                ApplyFeedbackTestSettings(testLevel);
            }
            
            return testLevel;
        }

        protected override void Start()
        {
            base.Start();

            doneButton.SetActive(false);

			// Clears any cards left under contentGrid within this frame.
			for (int i = contentGrid.childCount - 1; i >= 0; i--) DestroyImmediate(contentGrid.GetChild(i).gameObject);

            // The game starts itself here only when there is no background scene.
            if (backgroundScenes == BackgroundScene.None)
            {
                UseTemplateBackground();
                PlayLevelInstructionsAndStartTrial();
            }
            
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            List<TrialItem> items = activeTrial.Items;

            levelCanvas.SetActive(true);

            cardObjects.Clear();
            matchedPairs = 0;
            state = GameState.Idle;

            UIItemFactory factory = trialItemFactory as UIItemFactory;
            List<TMP_Text> texts = new List<TMP_Text>( items.Count / 2 );


            int row = 0;
            int prevCol = 0;
            for (int i = 0; i < items.Count; i++)
            {
                TrialItem item = items[i];

                MemoryGameItemObject itemObj = factory.CreateItem(item) as MemoryGameItemObject;
                itemObj.Game = this;

                itemObj.SetExposed(false, false);
                Button b = itemObj.GetComponentInChildren<UnityEngine.UI.Button>();
                // Drops earlier listeners so each click on this button reaches ItemClicked once.
                b.onClick.RemoveAllListeners();
                b.onClick.AddListener(delegate() { ItemClicked(itemObj); });
                cardObjects.Add(itemObj);

                itemObj.VisualsTransform = itemObj.transform.GetChild(0).transform as RectTransform;
                // Every two cards form a row, and odd rows sit 40 units lower. Cards 0 and 1 are
                // in row 0 at offset 0, and cards 2 and 3 are in row 1 at -40. The value is kept
                // as Offset, the rest position that hover and flip return to.
                itemObj.VisualsTransform.anchoredPosition = new Vector2(0, row % 2 == 0 ? 0 : -40f);
                itemObj.Offset = itemObj.VisualsTransform.anchoredPosition;
                itemObj.ResetOffset();



                prevCol++;
                if (prevCol == 2)
                {
                    prevCol = 0;
                    row++;
                }

                if (itemObj.TextEnabled)
                    texts.Add(itemObj.text);
            }

            // Force update layout so we cen calculate size based on it
            LayoutRebuilder.ForceRebuildLayoutImmediate(factory.ActiveTrialItemsHolder as RectTransform);

            // Only cards with text enabled are in this list, so cards without text don't affect
            // the shared size.
            ItemTextResizer.NormalizeTextSizeTMP(texts, false);

            return items;
        }


        private int matchedPairs;
        private MemoryGameItemObject pickedCard;

        protected override void Update()
        {
            base.Update();

            foreach (MemoryGameItemObject card in cardObjects) {
                card.UpdateCard();
            }
        }

        public void DoneButtonClicked()
        {
            trialBehaviour.EndTrial();
            doneButton.SetActive(false);
        }


        internal void HandleCardClick(MemoryGameItemObject cardObj)
        {
            // Clicks are ignored while waiting and on cards already face up, so a card can't be
            // picked twice in one turn.
            if (state == GameState.Waiting || cardObj.Exposed) return;

            SoundEngine.Instance.PlayIndependent(cardClickSound);

            cardObj.SetExposed(true);

            if (cardObj.Item.HasItemSound)
            {
                trialSoundEngine.LoadAndQueueSounds(cardObj.Item.ItemSounds);
            }

            // The first card of a turn is stored. The second moves the game to Waiting before
            // CheckPair, which decides when clicks are accepted again.
            switch (state)
            {
                case GameState.Idle:
                    state = GameState.PickedCard;
                    pickedCard = cardObj;
                    break;
                case GameState.PickedCard:
                    state = GameState.Waiting;
                    CheckPair(pickedCard, cardObj);
                    break;
            }
        }

        private void CheckPair(MemoryGameItemObject card1, MemoryGameItemObject card2) {
            string name1;
            string name2;
            // The card with non-empty plain text supplies the word and the other card supplies its
            // item name. The pair matches when the two are equal ignoring case. If card1 has no
            // text, card2's text is compared with card1's name instead.
            if (!string.IsNullOrEmpty(card1.Item.PlainText))
            {
                name1 = card1.Item.PlainText;
                name2 = card2.Item.name;
            }
            else
            {
                name1 = card2.Item.PlainText;
                name2 = card1.Item.name;
            }
            if (name1 != null && name2 != null && name1.EqualsIgnoreCase(name2))
            {
                card1.selectable.interactable = card2.selectable.interactable = false;
                card1.ResetOffset();
                card2.ResetOffset();
                matchedPairs++;
                CorrectClicked(card1.gameObject, 1);

                HighlightPoint(card1.gameObject, false, false);
                HighlightPoint(card2.gameObject, false, false);

                // With 8 cards the fourth match finishes the round, and state stays Waiting so no
                // more cards can be clicked.
                if (matchedPairs >= cardObjects.Count / 2)
                {
                    StartCoroutine(AllPairsCollectedRoutine());
                }
                else
                {
                    state = GameState.Idle;
                }
            }
            else
            {
                HighlightPoint(card1.gameObject, false, true);
                HighlightPoint(card2.gameObject, false, true);
                StartCoroutine(TurnDownCardsRoutine(card1, card2));
            }
        }

        private IEnumerator AllPairsCollectedRoutine()
        {
            yield return new WaitForSeconds(0.25f);
            // Waits until the sound engine is silent with an empty queue, so the sounds queued by
            // card clicks finish first.
            while (trialSoundEngine.IsPlaying() || !trialSoundEngine.IsQueueEmpty()) { yield return null; }
            // With trials left, the player moves on through the done button. On the last trial the
            // trial ends directly, and trialAnimPlaying is held true for 2.5 seconds.
            if (adaptation.GetTrialsLeft(true) > 0)
            {
                doneButton.SetActive(true);
            }
            else
            {
                trialBehaviour.EndTrial();
                trialBehaviour.trialAnimPlaying = true;
                yield return new WaitForSeconds(2.5f);
                trialBehaviour.trialAnimPlaying = false;
            }
        }

        private IEnumerator TurnDownCardsRoutine(MemoryGameItemObject card1, MemoryGameItemObject card2)
        {
            // Leaves both wrong cards visible for 2.5 seconds and until sounds end, then turns
            // them down and accepts clicks again.
            yield return new WaitForSeconds(2.5f);
            while (trialSoundEngine.IsPlaying() || !trialSoundEngine.IsQueueEmpty()) { yield return null; }            

            card1.SetExposed(false);
            card2.SetExposed(false);

            state = GameState.Idle;
        }

        /// <summary>
        /// Wraps the card in a BaseEvent so the click goes through the item behaviour instead of
        /// straight to HandleCardClick.
        /// </summary>
        void ItemClicked(UITrialObject trialObject)
        {
            BaseEvent e = new BaseEvent();
            e.sender = trialObject.gameObject;
            itemBehaviour.ItemClicked(e);
        }
    }
}
