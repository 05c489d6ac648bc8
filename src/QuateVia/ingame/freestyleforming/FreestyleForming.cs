/*
 * Runs a freestyle word-forming trial. Model items become hint words whose text is masked except
 * for bracketed letters, and other items are built by the item factory. The player assembles a
 * word in the sentence panel, and ApplySentence looks it up among the hint words. The same trial
 * is returned again by GenerateTrial until every hint word is known, and then ReallyFinishTrial
 * clears the state and flags the adaptation for a new trial. Known words are stored through a
 * checker taken from the adaptation settings. The trialAnimPlaying flag hides the forward button
 * and holds back input while animations run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame.sentenceforming;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.UI;
using Reward = QuateVia.game.Reward;

namespace QuateVia.ingame.freestyleforming
{
    public class FreestyleForming : BaseTrialGame, ISentenceFormingModule
    {
        public enum ModuleParams
        {
            [Template(typeof (bool))] RightToLeft
        }

        [Header("FreestyleForming")] public SentencePanel sentencePanel;

        [SerializeField] private Transform hintWordsPanel;
        [SerializeField] private HintWord hintWordPrefab;
        [SerializeField] private Color unknownColor = Color.gray;
        [SerializeField] private Color knownColor = Color.white;

        // faded out at the end of the level
        [SerializeField] private GameObject itemsCanvas;

        /// <summary>
        /// Keys are hint texts with brackets removed, matching what ApplySentence looks up. Cleared
        /// when a fresh trial is generated and when the trial really finishes.
        /// </summary>
        private Dictionary<string, HintWord> freestyleMatches;

        /// <summary>
        /// Counts the hint words of the current trial that are known. The trial really finishes
        /// once this reaches the number of entries in freestyleMatches.
        /// </summary>
        private int knownAnswers;
        /// <summary>
        /// Records which words are known, per trial name, so progress carries across trials that
        /// reuse the same words.
        /// </summary>
        private IFreestyleItemKnownCheck itemKnownChecker;

        /// <summary>
        /// Set while the current trial still has unknown hint words, so each GenerateTrial call
        /// returns the existing items instead of rebuilding hint words.
        /// </summary>
        private bool reuseTrial = false;


        protected override void Awake()
        {
            base.Awake();
            sentencePanel.rightToLeft = GetModuleParam<bool>(SentenceForming.ModuleParams.RightToLeft, false);
            sentencePanel.freestyle = true;

            freestyleMatches = new Dictionary<string, HintWord>();
            itemKnownChecker =
                (IFreestyleItemKnownCheck)
                adaptation.levelSettings.adaptationSettings.GetAdaptationParam<object>(FreestyleFormingAdaptation.AdaptationParams
                    .itemKnownChecker, null);

            LevelTimeOutEvent += LevelTimedOut;
        }

        public override GameLevel GetLevelForTesting()
        {
            GameLevel testing = null;

            if (testing == null)
            {
                testing = new GameLevel("FreestyleForming");
                testing.contentRawData.Add("a i e | [a]ie [e]i");
                testing.contentRawData.Add("s e n t | [s]e [t]e [n]e");
            }

            return testing;
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            // Returning the same items keeps the existing hint words and knownAnswers, so progress
            // carries across EndTrial calls.
            if (reuseTrial)
            {
                Debug.Log("<color=orange>Reusing earlier trial</color>");
                return activeTrial.Items;
            }

            ((FreestyleTrialBehaviour)trialBehaviour).reallyFinished = false;
            trialBehaviour.trialAnimPlaying = true;
            // Set before anything is built, so every later call reuses this trial until
            // ReallyFinishTrial clears the flag.
            reuseTrial = true;

            ((SentenceItemFactory)trialItemFactory).SetItemsHoldersEnabled(false);

            List<TrialItem> trialItems = new List<TrialItem>(activeTrial.Items);

            freestyleMatches.Clear();
            knownAnswers = 0;

            List<TrialItem> storyItems = new List<TrialItem>();
            List<TrialItem> normalItems = new List<TrialItem>();

            foreach (TrialItem item in trialItems)
            {
                if (item.itemType == ItemType.MODEL)
                {
                    storyItems.Add(item);
                }
                else
                {
                    normalItems.Add(item);
                }
            }

            // generate normal items
            for (int i = 0; i < normalItems.Count; i++)
            {
                TrialItem trialItem = normalItems[i];
                trialItemFactory.CreateItem(trialItem);
            }

            // resuse this to create sentences
            StringBuilder sb = new StringBuilder();

            // generate story items
            for (int i = 0; i < storyItems.Count; i++)
            {
                TrialItem trialItem = storyItems[i];

                HintWord hintWord = GetHintWord();

                string cleanedText = trialItem.PlainText.Replace("[", string.Empty).Replace("]", string.Empty);

                // Words already known from earlier play are shown in full and counted, so a trial
                // can start partly solved.
                if (itemKnownChecker.IsKnown(activeTrial.trialName, cleanedText))
                {
                    SetWordKnown(hintWord, cleanedText);
                }

                // Passing false keeps the prefab's local layout, and also parents newly
                // instantiated hint words.
                hintWord.transform.SetParent(hintWordsPanel, false);


                if (!hintWord.isKnown)
                {
                    // Clears the shared builder for this word.
                    sb.Length = 0;
                    bool isSecretText = false;
                    // Characters between brackets are shown and all others become bullets. For
                    // example, [a]ie gives a••.
                    for (int j = 0; j < trialItem.PlainText.Length; j++)
                    {
                        char character = trialItem.RichText[j];

                        if (character == '[')
                        {
                            isSecretText = true; // reveal following characters
                        }
                        else if (character == ']')
                        {
                            isSecretText = false; // don't reveal this
                        }
                        else if (isSecretText)
                        {
                            sb.Append(character); // reveal it
                        }
                        else
                        {
                            sb.Append('•'); // hide it
                        }
                    }

                    hintWord.text.SetText(sb);
                }

                // If two model items clean to the same text, Add throws.
                freestyleMatches.Add(cleanedText, hintWord);
            }

            // The instruction, the holders and the hint panel wait until the bubble animation
            // finishes.
            sentencePanel.ShowThoughtBubbles(() =>
            {
                PlayTrialInstruction();
                ((SentenceItemFactory)trialItemFactory).SetItemsHoldersEnabled(true);
                hintWordsPanel.gameObject.SetActive(true);
                trialBehaviour.trialAnimPlaying = false;
            });

            Debug.Log($"<color=orange>Generated new trial - {knownAnswers}/{freestyleMatches.Count}</color>");

            return trialItems;
        }

        /// <summary>
        /// Adds to knownAnswers on each call, so callers only use it for a hint that is not yet
        /// known. GetHintWord clears isKnown again when it reuses a hint word.
        /// </summary>
        private void SetWordKnown(HintWord hintWord, string cleanedText)
        {
            hintWord.isKnown = true;
            hintWord.image.color = knownColor;
            hintWord.text.text = cleanedText;
            knownAnswers++;
        }

        /// <summary>
        /// Reuses the first inactive child of hintWordsPanel after resetting its text, colour and
        /// known flag. When none is free, it creates a new instance, which the caller then parents
        /// to the panel.
        /// </summary>
        private HintWord GetHintWord()
        {
            HintWord hintWord = null;
            for (int i = 0; i < hintWordsPanel.childCount; i++)
            {
                Transform child = hintWordsPanel.GetChild(i);
                if (!child.gameObject.activeSelf)
                {
                    hintWord = child.GetComponent<HintWord>();
                    hintWord.text.text = string.Empty;
                    hintWord.image.color = unknownColor;
                    hintWord.isKnown = false;
                    hintWord.gameObject.SetActive(true);
                    break;
                }
            }

            if (hintWord == null)
            {
                hintWord = Instantiate(hintWordPrefab);
            }

            return hintWord;
        }

        protected override void Update()
        {
            base.Update();

            // The forward button is shown only when no animation is playing and the panel reports
            // a complete sentence.
            forwardButton.SetActive(!trialBehaviour.trialAnimPlaying && sentencePanel.SentenceReady());
        }

        public void ApplySentence()
        {
            bool ended;
            string answerText = sentencePanel.GetCurrentSentence(out ended);
            string item = sentencePanel.GetCurrentLoggingSentence();

            // Separators are removed so the answer can match the bracket-free keys. Only trailing
            // separators are trimmed from the logging string below.
            answerText = answerText.Replace("|", String.Empty);

            while (item.EndsWith("|"))
            {
                item = item.Remove(item.Length - 1);
            }

            bool contains = freestyleMatches.ContainsKey(answerText);

            if (contains)
            {
                HintWord hint = freestyleMatches[answerText];
                // Forming a word that is already known only blinks it and plays a click, with no
                // score change.
                if (hint.isKnown)
                {
                    hint.AnimateBlink(new Color(0.5f, 1, 0.5f));
                    SoundEngine.Instance.PlayClickEffect();
                }
                else
                {
                    // Input stays blocked until the panel is cleared and the trial ends.
                    trialBehaviour.SetTrialItemsClickable(false);
                    SetWordKnown(hint, answerText);

                    hint.AnimateBlink(new Color(0.5f, 1, 0.5f));
                    UpdateTrialResult(true);

                    ((SentenceItemBehaviour)itemBehaviour).SentenceFormed(item, true);
                    CorrectClicked(forwardButton, 1, true);

                    trialBehaviour.trialAnimPlaying = true;
                    StartCoroutine(sentencePanel.RemoveAll(new Color(0.5f, 1, 0.5f),
                        () =>
                        {
                            trialBehaviour.trialAnimPlaying = false;

                            // The word is stored as known only after the clearing animation
                            // completes.
                            itemKnownChecker.SetKnown(activeTrial.trialName, answerText, true);
                            Debug.Log($"<color=orange>{knownAnswers}/{freestyleMatches.Count}!</color>");

                            // Once every hint is known, the state is reset so that EndTrial leads
                            // to a new trial. Otherwise the next GenerateTrial call reuses the
                            // current one.
                            if (knownAnswers >= freestyleMatches.Count)
                            {
                                ReallyFinishTrial();
                            }

                            // moving on
                            trialBehaviour.EndTrial();
                        }));
                }
            }
            else
            {
                // A word with no matching hint counts as wrong. The panel is cleared in red and
                // input is held back meanwhile.
                trialBehaviour.SetTrialItemsClickable(false);
                ((SentenceItemBehaviour)itemBehaviour).SentenceFormed(item, false);
                WrongClicked(forwardButton);

                trialBehaviour.trialAnimPlaying = true;
                StartCoroutine(sentencePanel.RemoveAll(new Color(1, 0.5f, 0.5f),
                    () =>
                    {
                        trialBehaviour.trialAnimPlaying = false;
                        
                        // If the level has timed out, input stays disabled and the instruction is
                        // not replayed.
                        if (!CheckLevelTimeOut())
                        {
                            trialBehaviour.SetTrialItemsClickable(true);
                            
                            // play the instruction again
                            if (trialBehaviour.feedback.repeatSoundAfterWrong)
                            {
                                PlayTrialInstruction();
                            }
                        }

                    }));
            }
        }

        /// <summary>
        /// Called once all hints are known. It flags the adaptation, clears the matches and the
        /// reuse flag, and hides every hint word.
        /// </summary>
        private void ReallyFinishTrial()
        {
            Debug.Log($"<color=orange>REALLY moving to a new trial now, {knownAnswers}/{freestyleMatches.Count}!</color>");
            ((FreestyleFormingAdaptation)adaptation).readyForNewTrial = true;

            ((FreestyleTrialBehaviour)trialBehaviour).reallyFinished = true;

            // Keeps the forward button hidden until the next generated trial's bubble callback
            // sets this flag to false.
            trialBehaviour.trialAnimPlaying = true;

            sentencePanel.HideSpeechBubbles();

            freestyleMatches.Clear();
            reuseTrial = false;

            // Inactive children form the pool that GetHintWord draws from for the next trial.
            for (int i = 0; i < hintWordsPanel.childCount; i++)
            {
                hintWordsPanel.GetChild(i).gameObject.SetActive(false);
            }

            hintWordsPanel.gameObject.SetActive(false);
        }

        public void SetupWordHolders()
        {
            sentencePanel.SetupWordHolders();
        }

        /// <summary>
        /// Left empty, so no per-item mistakes are recorded for this module.
        /// </summary>
        protected override void RecordItemMistake()
        {
        }

        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            // don't hide the units when testing
            if (game.GameSettings.rewardSettings.levelSummary != Reward.LevelSummaryType.TEST)
            {
                // fade out unlocks canvas
                CanvasGroup group = itemsCanvas.GetComponent<CanvasGroup>();
                CanvasGroupFade fade = itemsCanvas.AddOrGetComponent<CanvasGroupFade>();
                group.alpha = 1;
                fade.enabled = false;
                fade.delay = 0.25f;
                fade.targetAlpha = 0;
                fade.fadeTime = 1;
                fade.enabled = true;

                // Waits for the delay plus the fade time, 0.25 + 1 = 1.25 seconds, before
                // deactivating the canvas.
                yield return new WaitForSeconds(fade.delay + fade.fadeTime);

                itemsCanvas.SetActive(false);
            }

            // The base ending runs after the fade, or right away when the level summary type is
            // TEST.
            yield return base.PlayEndingAnimationRoutine();
        }

        void LevelTimedOut()
        {
            Debug.Log("TIMEOUT!");
        }
    }
}
