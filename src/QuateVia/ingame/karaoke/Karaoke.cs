/*
 * Plays a karaoke-style reading trial in which each word of a text is highlighted in turn while
 * its sound plays. GenerateTrial takes the display text and a list of word timings from the
 * preview item and makes that item's preset sound the trial's only instruction. It then starts
 * playback through ResetTrial and PlayTrialInstruction. SoundStarted records the playing sound and
 * lights the first word, and Update moves the highlight each time the playback position passes the
 * next timing. The pauses array, currentWord, nextPause and trialSound are the state these steps
 * share.
 */
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.ingame.flashlight;
using QuateVia.sound;
using QuateVia.levels;
using QuateVia.game;
using QuateVia.game.Logging;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame.karaoke
{
    public class Karaoke : BaseTrialGame
    {
        public enum ModuleParams
        {
            [Template(typeof(TrialType))]
            TrialType,
            [Template(typeof(float))]
            ReadingSpeedValue
        }

        [Header("Karaoke")]
        [SerializeField] private TMP_Text trialText;
        [SerializeField] private GameObject trialPanel;
        [SerializeField] private GameObject dialogContainer;
        [SerializeField] private TMP_Text dialogueText;
        [SerializeField] private GameObject imageSelection;
        [SerializeField] private TMP_Text imageText;

        [Header("Trial type")]
        [SerializeField] private ItemFactory dialogTrials;
        [SerializeField] private ItemFactory imageTrials;
        private TrialType trialType;
        /// <summary>
        /// Word timings parsed from the preview item, in the same unit as the clip length; entry i
        /// is the point where word i loses the highlight and word i+1 gains it.
        /// </summary>
        private float[] pauses;
        private int currentWord;
        private float nextPause;
        /// <summary>
        /// Set only when playback actually starts and cleared by HideText; Update advances the
        /// highlight only while this is non-null.
        /// </summary>
        private QueuedSound trialSound;
        public Color highlightColor = Color.cyan;

        /// <summary>
        /// A named test level is looked up only when the launch configuration targets the Karaoke
        /// game; otherwise, or if the lookup finds nothing, an error is logged and null is
        /// returned.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = null;
            if (LaunchConfig.Instance.gameID == GameID.Karaoke)
                level = GameLevels.Instance.GetLevel("Testing:KaraokeDialog");

            if (level == null)
            {
                Debug.LogError("No test level for Karaoke!");
                return null;
            }

            ApplyFeedbackTestSettings(level);

            return level;
        }

        protected override void InitItemFactory()
        {
            trialType = GetModuleParam<TrialType>(ModuleParams.TrialType, TrialType.Dialog);
            if (trialType == TrialType.Dialog)
            {
                dialogTrials.gameObject.SetActive(true);

                trialItemFactory = dialogTrials;

                _trialBehaviour = dialogTrials.GetComponent<BaseTrialBehaviour>();
                _itemBehaviour = dialogTrials.GetComponent<BaseItemBehaviour>();
            }
            else
            {
                imageTrials.gameObject.SetActive(true);

                trialItemFactory = imageTrials;

                _trialBehaviour = imageTrials.GetComponent<BaseTrialBehaviour>();
                _itemBehaviour = imageTrials.GetComponent<BaseItemBehaviour>();
            }
        }

        protected override void Update()
        {
            base.Update();

            if (Game.Exited || Game.Paused || levelEnded) return;

            // Example: with pauses [0.8, 1.5], word 0 is lit from the start; past 0.8 word 0 gets
            // the base colour back, word 1 lights and nextPause becomes 1.5; past 1.5 word 2
            // lights and, since currentWord now equals the array length, nextPause becomes the
            // clip length.
            if (trialSound != null && trialSound.playingSound.isPlaying && trialSound.playingSound.position > nextPause)
            {
                SetWordColor(currentWord, trialText.color);
                currentWord++;
                SetWordColor(currentWord, highlightColor);
                // The colour writes only changed the mesh data, so this push makes the reset and
                // the new highlight appear together.
                trialText.UpdateVertexData();

                if (currentWord < pauses.Length)
                {
                    nextPause = pauses[currentWord];
                }
                else
                {
                    nextPause = trialSound.clip.length;
                }
            }
        }

        /// <summary>
        /// Colours every visible character from the word's first character up to the next
        /// whitespace or the end of the text, writing the four vertex colours of its quad in the
        /// mesh for that character's material; punctuation before the whitespace is coloured with
        /// the word. Callers must follow with UpdateVertexData.
        /// </summary>
        private void SetWordColor(int currentWord, Color color)
        {
            var textInfo = trialText.textInfo;
            TMP_WordInfo wordInfo = textInfo.wordInfo[currentWord];
            for (int i = wordInfo.firstCharacterIndex; i < textInfo.characterCount; i++)
            {
                if (char.IsWhiteSpace(textInfo.characterInfo[i].character)) break;
     
                TMP_CharacterInfo charInfo = textInfo.characterInfo[i];
                if (charInfo.isVisible)
                {
                    var vertexColors = textInfo.meshInfo[charInfo.materialReferenceIndex].colors32;
                    vertexColors[charInfo.vertexIndex + 0] = color;
                    vertexColors[charInfo.vertexIndex + 1] = color;
                    vertexColors[charInfo.vertexIndex + 2] = color;
                    vertexColors[charInfo.vertexIndex + 3] = color;

                }
            }
        }

        private void ResetTrial()
        {
            currentWord = 0;
            // Must run after GenerateTrial has filled pauses, because the first timing becomes the
            // first point where the highlight changes.
            nextPause = pauses[0];
        }

        /// <summary>
        /// Registered as the start listener, so the first word lights when audio actually begins,
        /// not when the sound is queued with its delay.
        /// </summary>
        private void SoundStarted(QueuedSound queuedSound)
        {
            trialSound = queuedSound;
            SetWordColor(currentWord, highlightColor);
            trialText.UpdateVertexData();
        }

        public override void PlayTrialInstruction(float delay=0f, SoundListener soundListener=null, bool automaticRepeat=false)
        {
            if(activeTrial != null && activeTrial.HasInstructions())
            {
                SoundListener localListener = null;
                // With full logging on, the end listener wraps the caller's listener: it forwards
                // the sound, then hides the reading text and logs the sound end; otherwise the
                // caller's listener is passed through unchanged.
                if (GameSettings.logging.fullLogs)
                {
                    if (automaticRepeat)
                    {
                        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart, new LogEventParameter("automaticRepeat", true));
                    }
                    else
                    {
                        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundStart);
                    }
                    localListener = delegate (QueuedSound queuedSound) 
                    {
                        if(soundListener != null)
                        {
                            soundListener.Invoke(queuedSound);
                        }
                        HideText();
                        GameLogger.instance.LogTrialEvent(GameLogEventType.TrialSoundEnd);
                    };
                }
                else
                {
                    localListener = soundListener;
                }

                if (activeTrial.GetInstructionCount() != 1)
                    Debug.LogError("Karaoke only supports one sound per trial");

                RandomSound instruction = activeTrial.GetInstructions()[0];
                AudioClip clip = BaseSoundEngine.LoadClip(instruction);
                trialSoundEngine.QueueSound(clip, localListener, new SoundListener(SoundStarted), delay, 2, 128);
            }
            else
            {
                if(soundListener != null)
                    soundListener.Invoke(null); //always invoke listener 
            }
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            dialogContainer.SetActive(false);
            var items = activeTrial.Items;
            for (int i = 0; i < items.Count; i++)
            {
                TrialItem item = items[i];

                if(item.itemType == ItemType.PREVIEW)
                {
                    // The preview text holds the display text and the timings separated by '|',
                    // e.g. "Hello big world|0.8,1.5" gives the text "Hello big world" and pauses
                    // [0.8, 1.5]; float.Parse reads the timings using the current culture.
                    var richText = item.RichText.Split('|');
                    trialText.text = richText[0];

                    var timings = richText[1].Split(',');
                    pauses = new float[timings.Length];

                    for (int x=0; x<timings.Length; x++) 
                    {
                        pauses[x] = float.Parse(timings[x]);
                    }

                    // Replaces all sound instructions with the preview item's preset sound, which
                    // PlayTrialInstruction then plays as the karaoke audio.
                    activeTrial.RemoveSoundInstructions();
                    RandomSound sound = new RandomSound(new string[] { item.presetSoundName });
                    activeTrial.AddSoundInstruction(sound);
                }
                else if(item.itemType == ItemType.MODEL)
                {
                    if(trialType == TrialType.Dialog)
                    {
                        dialogueText.text = item.RichText;
                    }
                    else
                    {
                        imageText.text = item.RichText;
                    }
                }
                else
                { 
                    trialItemFactory.CreateItem(item);
                }
            }

            // The trial animation flag stays set until HideText clears it.
            trialBehaviour.trialAnimPlaying = true;
            trialPanel.SetActive(true);
            trialText.gameObject.SetActive(true);
            ResetTrial();
            PlayTrialInstruction(delay:0.5f);

            return items;
        }

        /// <summary>
        /// Ends the reading phase: clearing trialSound stops Update from advancing the highlight,
        /// and the answer view for the current trial type replaces the reading panel.
        /// </summary>
        private void HideText()
        {
            trialSound = null;

            if (GameSettings.logging.fullLogs)
                GameLogger.instance.LogTrialEvent(GameLogEventType.TrialAnimationEnd);
            trialPanel.SetActive(false);
            trialText.gameObject.SetActive(false);

            trialBehaviour.trialAnimPlaying = false;

            if (trialType == TrialType.Dialog) 
            {
                dialogContainer.SetActive(true);
            }
            else
            {
                imageSelection.SetActive(true);
            }
        }
    }
}
