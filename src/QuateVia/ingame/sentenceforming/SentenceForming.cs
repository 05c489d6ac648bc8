/*
 * Runs a trial in which the player builds a sentence from word items and checks it against a model
 * sentence. GenerateTrial takes the model out of the trial items, creates the selectable words and
 * the empty or preview word holders, and keeps input locked until the thought bubbles have played.
 * Update shows the forward button only once the panel reports the sentence ready. ApplySentence
 * then either ends the trial or clears the wrongly placed words so the player can try again. Both
 * RecordItemMistake and ApplySentence depend on modelSentence, which GenerateTrial fills in.
 */
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace QuateVia.ingame.sentenceforming
{
    public class SentenceForming : BaseTrialGame, ISentenceFormingModule
    {
        public enum ModuleParams
        {
            [Template(typeof(bool))]
            RightToLeft
        }

        /// <summary>
        /// Panel that holds the word slots, builds the current sentence and runs the bubble and
        /// wrong-word animations.
        /// </summary>
        [Header("SentenceForming")]

        [SerializeField]
        private SentencePanel sentencePanel;

        /// <summary>
        /// When set, the panel may accept a sentence with free slots left and moves emptied slots
        /// to the end.
        /// </summary>
        [SerializeField]
        private bool freestyle;

        /// <summary>
        /// Plain text of the trial's model item, set in GenerateTrial and compared with the built
        /// sentence in ApplySentence.
        /// </summary>
        private string modelSentence;

        protected override void Awake()
        {
            base.Awake();
            // Pushes the module parameters into the panel here so they are in place before
            // SentencePanel.Start reads rightToLeft; for objects active at scene load, Unity runs
            // every Awake before any Start.
            this.sentencePanel.rightToLeft = this.GetModuleParam(ModuleParams.RightToLeft, false);
            this.sentencePanel.freestyle = this.freestyle;
        }

        public override GameLevel GetLevelForTesting()
        {
            // Builds a hard-coded level from raw content lines and a sound folder, then applies
            // the feedback test settings to it.
            GameLevel level = new GameLevel("SentenceForming");
            level.settings.trialSettings.soundFolder = "sound/stream1";
            level.contentRawData.Add("le lou{p} jou{e} |");
            level.contentRawData.Add("elle est au li{t} |");
            level.contentRawData.Add("h e v o n e n |");
            level.contentRawData.Add("ha* jo si ko |");
            level.contentRawData.Add("j'ai dit non !* |");
            level.contentRawData.Add(@"dans ma valise\, il y a une trousse et une brosse à cheveux |");
            level.contentRawData.Add("le prince, charmant*, part, sur, son cheval, brun | par, tsur");
            this.ApplyFeedbackTestSettings(level);
            return level;
        }

        protected internal override System.Collections.Generic.List<TrialItem> GenerateTrial()
        {
            // Input stays locked and the slots stay disabled until the ShowThoughtBubbles callback
            // below releases them.
            this.trialBehaviour.trialAnimPlaying = true;
            ((SentenceItemFactory)this.trialItemFactory).SetItemsHoldersEnabled(false);

            var trialItems = new System.Collections.Generic.List<TrialItem>(this.activeTrial.Items);

            // Scans backwards and stops at the first MODEL item found, which is the last one in
            // the list; it is removed so that only playable items are returned.
            for (int i = (trialItems.Count - 1); i >= 0; i--)
            {
                TrialItem item = trialItems[i];
                if(item.itemType == ItemType.MODEL)
                {
                    this.modelSentence = item.PlainText;
                    trialItems.RemoveAt(i);
                    this.activeTrial.AddSoundInstruction(item.ItemSounds);
                    break;
                }
            }

            // Creates draggable words for selection and distractor items and one word holder for
            // each preview item.
            for (int i = 0; i < trialItems.Count; i++)
            {
                TrialItem item = trialItems[i];
				if (item.itemType == ItemType.SELECTION || item.itemType == ItemType.DISTRACTOR)
					this.trialItemFactory.CreateItem(item);
				else if (item.itemType == ItemType.PREVIEW)
				    ((SentenceItemFactory)this.trialItemFactory).AddWordHolder();
            }
            
            // Preview items are placed in a second pass, after every holder for the preview
            // entries has been added.
            for (int i = 0; i < trialItems.Count; i++)
            {
                TrialItem item = trialItems[i];
                if (item.itemType == ItemType.PREVIEW)
				    ((SentenceItemFactory)this.trialItemFactory).AddPreviewItem(item, item.originalIndex);
            }

            this.sentencePanel.ShowThoughtBubbles(() =>
            {
                this.PlayTrialInstruction();
                ((SentenceItemFactory)this.trialItemFactory).SetItemsHoldersEnabled(true);
                this.trialBehaviour.trialAnimPlaying = false;
            });

            return trialItems;
        }

        protected override void Update()
        {
            base.Update();
            // Hidden while an animation plays, so the player cannot submit during bubbles or
            // wrong-word feedback.
            this.forwardButton.SetActive(!this.trialBehaviour.trialAnimPlaying && this.sentencePanel.SentenceReady());
        }

        public void ApplySentence()
        {
            bool allTargets;
            string sentence = this.sentencePanel.GetCurrentSentence(out allTargets);
            string loggingSentence = this.sentencePanel.GetCurrentLoggingSentence();
			// The panel joins words with '|', so a match needs the model's plain text in that same
			// joined form; case is ignored here.
			if (this.modelSentence.EqualsIgnoreCase(sentence))
            {
                this.UpdateTrialResult(true);
                ((SentenceItemBehaviour)this.itemBehaviour).SentenceFormed(loggingSentence, true);
				this.CorrectClicked(this.forwardButton, 1, true, Vector3.zero);
                this.trialBehaviour.trialAnimPlaying = true;
                this.sentencePanel.HideSpeechBubbles();
                this.trialBehaviour.EndTrial();
            }
            else
            {
                this.UpdateTrialResult(false);
                ((SentenceItemBehaviour)this.itemBehaviour).SentenceFormed(loggingSentence, false);
                this.WrongClicked(this.forwardButton, true, Vector3.zero);
                // Items are locked during the wrong-word animation and unlocked by the
                // RemoveIncorrect callback, which may also replay the instruction.
                this.trialBehaviour.trialAnimPlaying = true;
                this.trialBehaviour.SetTrialItemsClickable(false);
                
                this.StartCoroutine(this.sentencePanel.RemoveIncorrect(this.modelSentence, () =>
                {
                    this.trialBehaviour.trialAnimPlaying = false;
                    this.trialBehaviour.SetTrialItemsClickable(true);
                    if (this.trialBehaviour.feedback.repeatSoundAfterWrong)
                        this.PlayTrialInstruction();
                }));
            }
        }
        
        public void SetupWordHolders() 
        {
			this.sentencePanel.SetupWordHolders();
        }

        protected override void RecordItemMistake()
        {
			// A wrong answer in a practice trial's first try is not counted.
			if (this.activeTrial.practiceTrial && this.activeTrial.tryCount <= 1)
			    return;
			
            // Counts at most one mistake per trial once its result has already been marked wrong.
            if (this.trialResultBefore == TrialResult.Wrong)
                return;
                
            int mistakes;
            // TryGetValue leaves mistakes at 0 when the sentence has no entry yet, so the first
            // mistake stores 1.
            this.itemMistakes.TryGetValue(this.modelSentence, out mistakes);
            mistakes++;
            this.itemMistakes[this.modelSentence] = mistakes;
        }
    }
}
