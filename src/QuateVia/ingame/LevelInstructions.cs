/*
 * Shows a level's instruction panel with optional text and optional spoken instructions.
 * ShowInstructions sets the layout and sound state and hides the panel, and LateUpdate reveals it
 * two frames later and starts playback through Replay. When the queued sounds finish, the played
 * listener stops sound and turns the play button pulse back on; hiding the menu stops sound, calls
 * finishedListener and returns to the previous menu unless the game has exited.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.game;
using QuateVia.sound;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    public class LevelInstructions : BaseMenu
    {
        [SerializeField] private GameObject textArea;
        [SerializeField] private RectTransform textArrow;
        [SerializeField] private Vector3 textArrowOffset;
        [SerializeField] private Transform starlingTransform;

        [SerializeField] private TextMeshProUGUI tmpObj;
        [SerializeField] private GameObject replayButton;
        [SerializeField] private GameObject smallSpeakerIcon;
        [SerializeField] private Button playButton;

        private Animator speakerAnimator;
        internal static readonly int SoundPlayingID = Animator.StringToHash("SoundPlaying");

        private BaseSoundEngine soundEngine;
        private IList<AudioClip> instructionSounds;
        private SoundListener playedListener;
        private CanvasGroup canvasGroup;
        /// <summary>
        /// Frame on which ShowInstructions ran; LateUpdate waits past it before revealing the
        /// panel.
        /// </summary>
        private int shownOnFrame;
        private bool makeVisible;

        private PulseAnimation playButtonPulse;

        public DefaultDelegate finishedListener;

        /// <summary>
        /// Looked up lazily; while it stays null, each show retries the lookup.
        /// </summary>
        private BaseTrialGame gameModule;

        private void Awake()
        {
            canvasGroup = GetComponent<CanvasGroup>();
            playButtonPulse = playButton.GetComponent<PulseAnimation>();
        }

        public void ShowInstructions(string text, IList<AudioClip> instructions)
        {
            makeVisible = true;
            shownOnFrame = Time.frameCount;
            // Zero alpha keeps the panel invisible until LateUpdate reveals it, and the character
            // transform is hidden with it.
            canvasGroup.alpha = 0;
            starlingTransform.gameObject.SetActive(false);

            if (gameModule == null)
            {
                gameModule = GameModule.FindModule<BaseTrialGame>();
            }

            if (text != null)
            {
                textArea.SetActive(true);
                tmpObj.text = text;
                // The layout element is off when there is text and on when there is none.
                GetComponent<LayoutElement>().enabled = false;
            }
            else
            {
                textArea.SetActive(false);
                GetComponent<LayoutElement>().enabled = true;
            }
            
            if (instructions != null && instructions.Count > 0)
            {
                // A new listener per show: once the queue finishes, the play button pulses again
                // and the sounds stop.
                playedListener = sound => { playButtonPulse.enabled = true; Stop(); };

                instructionSounds = instructions;
                // Prefers the trial game's own sound engine and falls back to the global one.
                if (gameModule != null)
                {
                    soundEngine = gameModule.trialSoundEngine;
                } else {
                    soundEngine = SoundEngine.Instance;
                }
                replayButton.SetActive(true);
                smallSpeakerIcon.SetActive(true);
                speakerAnimator = smallSpeakerIcon.GetComponent<Animator>();
                playButtonPulse.enabled = false;
            }
            else
            {
                // Clearing these turns Stop and Replay into no-ops for sound and makes LateUpdate
                // skip Replay.
                soundEngine = null;
                speakerAnimator = null;
                instructionSounds = null;
                replayButton.SetActive(false);
                smallSpeakerIcon.SetActive(false);
                playButtonPulse.enabled = true;
            }
        }

        
        private void Stop()
        {
            if (soundEngine != null)
            {
                soundEngine.StopAllSounds(false);
            }

            if (speakerAnimator != null)
            {
                speakerAnimator.SetBool(SoundPlayingID, false);
            }
        }

        public void Replay()
        {
            // Stopping first keeps a replay from overlapping a queue still playing.
            Stop();
            playButtonPulse.enabled = false;

            if (soundEngine != null)
            {
                soundEngine.QueueSounds(instructionSounds, playedListener);
            }
            
            if (speakerAnimator != null)
            {
                speakerAnimator.SetBool(SoundPlayingID, true);
            }
        }


        internal override void OnHideMenu()
        {
            // Once the game has exited, hiding does nothing: no stop, no listener and no menu
            // change.
            if (!Game.Exited)
            {
                Stop();
                if (finishedListener != null) finishedListener();
                BackToPreviousMenu();
            }
        }

        private void LateUpdate()
        {
            // Shown on frame 100 means revealed on frame 102 at the earliest.
            if (makeVisible && Time.frameCount > shownOnFrame + 1)
            {
                canvasGroup.alpha = 1f;
                makeVisible = false;
                starlingTransform.gameObject.SetActive(true);
                if (instructionSounds != null) Replay();
            }

            if (textArrow.gameObject.activeSelf)
            {
                var pos = textArrow.position;
                // The arrow keeps its x but follows the character's y; z comes only from the
                // offset.
                textArrow.position = new Vector3(pos.x, starlingTransform.position.y) + textArrowOffset;
            }
        }
    }
}
