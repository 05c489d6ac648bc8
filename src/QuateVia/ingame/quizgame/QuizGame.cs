/*
 * Runs a quiz-show trial game on top of BaseTrialGame. Start plays title music and audience sound,
 * sets the host dancing and hooks trial and item events. The end of a camera path calls
 * CameraPathFinished, which starts the first trial once. GenerateTrial then moves instruction
 * items into a header and lays out the rest in a UI grid. Ending and selection events switch to
 * audience, player or host cameras and set camTimer, which Update counts down to hide them. The
 * ending routine fades out looping claps, loops the audience camera, zooms out and spins the
 * credits.
 */
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using System.Collections.Generic;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using System;

namespace QuateVia.ingame.quizgame
{
    public class QuizGame : BaseTrialGame
    {
        [Header("QuizGame")]
        public GridLayoutGroup grid;
        public TMPro.TextMeshPro titleText;
        public GameObject titleTextHolder;
        /// <summary>
        /// Starts null and is replaced in Start only when the HelpText module parameter is set;
        /// GenerateTrial shows it only when no other title text exists.
        /// </summary>
        private string helpText;
        public enum ModuleParams
        {
            [TemplateAttribute(typeof(string))]
            HelpText
        }

        /// <summary>
        /// Guards CameraPathFinished so a repeated call cannot start the trials twice.
        /// </summary>
        private bool alreadyStarted;

        public ExtraCameras extraCameras;
        public CameraPathAnimator zoomCameraPath;
        /// <summary>
        /// Seconds left before an extra camera view is hidden; zero or less means nothing is
        /// pending. Clap and ShowPlayerReaction set it to 2.
        /// </summary>
        float camTimer = 0f;

        public GameObject endCredits;
        public TMPro.TextMeshProUGUI endCreditsText;
        public Transform endCreditsRadial;

        public GameObject fadeToBlack;
        public GameObject quizHost;

        [Header("Sound")]
        public AudioSource titleMusic;
        public AudioSource correctClap;
        public AudioSource wrongClap;

        public AudienceReactions audience;

        /// <summary>
        /// When launched as the QuizGame itself, loads a named test level; otherwise builds one in
        /// code with pseudo-random adaptation, 16 trials and 3 to 8 items. Feedback test settings
        /// are applied in both cases.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = null;
            if (LaunchConfig.Instance.gameID==GameID.QuizGame)
            {
                level = GameLevels.Instance.GetLevel("TestLevels:QuizGame-Regular", true);
            }
            else
            {
                level = new GameLevel("QuizGame-Regular");
                level.settings.trialSettings.soundFolder = game.GameSettings.defaultSoundFolder;

                level.settings.adaptationSettings.adaptation = QuateVia.adaptation.AdaptationType.PseudoRandomAdaptation;
                level.settings.adaptationSettings.AddAdaptationParam(QuateVia.adaptation.PseudoRandomAdaptation.AdaptationParams.itemOccurs, 2);
                level.settings.adaptationSettings.AddAdaptationParam(QuateVia.adaptation.PseudoRandomAdaptation.AdaptationParams.increaseItemsNeededCount, 1);
                level.settings.adaptationSettings.trialCount = 16;
                level.settings.adaptationSettings.minItems = 3;
                level.settings.adaptationSettings.maxItems = 8;
            
            }

            ApplyFeedbackTestSettings(level);
            return level;
        }

        protected override void Start()
        {
            base.Start();

            titleMusic.Play();

            titleTextHolder.SetActive(false);

            //Use override credits text if it exists
            TextAsset credits = Resources.Load("QuizGameCreditsOverride") as TextAsset;
            // Without the resource, the credits text already on the component is kept.
            if (credits != null)
                endCreditsText.text = credits.text;

            // The current value, null, is the fallback, so helpText stays null when the parameter
            // is absent.
            helpText = GetModuleParam(ModuleParams.HelpText, helpText);

            audience.SwitchMixerSnapshot(true);
            AudioSource audienceSound = audience.GetAudioSource();
            // The audience source is reused to play the level's victory music during the title
            // phase.
            audienceSound.clip = levelSounds.victoryMusic;
            audienceSound.Play();

            // An active trial clears any extra camera, a trial ending triggers a clap, and
            // selecting an item cuts to a reaction shot.
            trialBehaviour.trialEvents.TrialActiveEvent += HideExtraCameras;
            trialBehaviour.trialEvents.TrialEndingEvent += Clap;


            itemBehaviour.itemEvents.TrialSelectedEvent += ShowPlayerReaction;

            quizHost.GetComponentInChildren<Animator>().SetBool("Dance", true);
        }

        public void CameraPathFinished()
        {
            if(alreadyStarted)
            {
                Debug.LogWarning("CameraPathFinished called again");
                return;
            }
            alreadyStarted = true;
            zoomCameraPath.Pause();

            CameraPath path = zoomCameraPath.GetComponent<CameraPath>();
            // Clearing the path's events keeps them from firing again when the ending routine
            // plays this path.
            path.eventList.Clear();

            PlayLevelInstructionsAndStartTrial(0.2f);

            quizHost.GetComponentInChildren<Animator>().SetBool("Dance", false);

            audience.SwitchMixerSnapshot(false);
        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            // This is the trial's own list, so the removals below also change activeTrial.Items.
            List<TrialItem> items = activeTrial.Items;
            titleText.text = activeTrial.TextInstruction;

            //Look for instruction items, and show them in the header instead of the items grid
            for (int i = items.Count - 1; i >= 0; --i)
            {
                // Walking from the end lets RemoveAt drop items without skipping any. If several
                // instruction items carry rich text, the one nearest the front wins because it is
                // written last.
                TrialItem item = items[i];
                if (item.itemType == ItemType.INSTRUCTION)
                {
                    if(item.RichText != null)
                    {
                        titleText.text = item.RichText;
                    }
                    items.RemoveAt(i);
                }
            }

            // Only the trial instruction or an instruction item's rich text is checked here; help
            // text is assigned further down.
            if (!string.IsNullOrEmpty(titleText.text))
            {
                titleTextHolder.SetActive(true);
            }

            List<UITrialObject> trialObjectsToColor = (trialItemFactory as UIItemFactory).GenerateGridTrial(items, grid, true);

            // Only objects holding an item are collected, so empty grid cells are left out of text
            // size normalization.
            List<TMPro.TMP_Text> texts = new List<TMPro.TMP_Text>(trialObjectsToColor.Count);
            //Change item background color to white
            for (int i = 0; i < trialObjectsToColor.Count; ++i)
            {
                UITrialObject obj = trialObjectsToColor[i];

                Image image = obj.GetComponent<Image>();
                image.color = Color.white;

                if (obj.Item != null)
                {
                    texts.Add(obj.text);
                }
            }
            if (helpText != null && string.IsNullOrEmpty(titleText.text))
            {
                titleText.text = helpText;
            }

            SetTrialInstruction();
            PlayTrialInstruction(0f, null, false);

            // Forces layout so the text boxes have their real sizes before their font sizes are
            // normalized.
            Canvas.ForceUpdateCanvases();
            ItemTextResizer.NormalizeTextSizeTMP(texts, true);

            return items;
        }

        [ContextMenu("Resize")]
        public void Resize()
        {
            ItemTextResizer.NormalizeTextSize(trialItemFactory.activeTrialObjects);
        }

        /// <summary>
        /// Uses its own timing instead of the parameters. It waits 1.6 seconds, or 3.2 when the
        /// trial was not correct on the first try and wrong-trial feedback exists. The reset is
        /// scheduled for the same moment.
        /// </summary>
        internal override IEnumerator HideTrialItemsAfterDelay(bool showCorrect = true, float delay = DelayBeforeTrialItemReset)
        {
            float removeTime = 1.6f;
            if (trialResult != TrialResult.CorrectOnFirst && trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                removeTime = 2 * removeTime;
            }
            EventScheduler.Instance.ScheduleEvent(() => { trialItemFactory.ResetTrialItems(); }, removeTime);
            yield return new WaitForSeconds(removeTime);
        }

        protected override IEnumerator PlayEndingAnimationRoutine()
        {
            Debug.Log("Play ending anim routine");
            endCredits.SetActive(true);

            //Start audience audio
            audience.SwitchMixerSnapshot(true);
            titleMusic.Play();
            // Both claps loop so they keep sounding through the eight-second fade.
            correctClap.loop = true;
            correctClap.Play();
            wrongClap.loop = true;
            wrongClap.Play();
            StartCoroutine(FadeOut(correctClap,8f));
            StartCoroutine(FadeOut(wrongClap,8f));
            

            //Start dancing
            quizHost.GetComponentInChildren<Animator>().SetBool("Dance", true);
            PlayVictorySequence(false, playerAvatar.GetComponentInChildren<Animator>(), "Dance", true);
            // The audience path is stopped and switched to looping play before its camera is
            // shown, so it cycles during the credits.
            extraCameras.audienceCameraPath.Stop();
            extraCameras.audienceCameraPath.GetComponent<CameraPath>().loop = true;
            extraCameras.audienceCameraPath.animationMode = CameraPathAnimator.animationModes.PlayLoop;
            extraCameras.ShowCamera(ExtraCamName.audience);

            //Zoom out camera
            zoomCameraPath.Play();

            // The routine ends after 4.5 seconds while the fades, zoom and credit spin carry on.
            yield return new WaitForSeconds(4.5f);
            Debug.Log("Ending anim done");
        }

        /// <summary>
        /// Lowers the volume by deltaTime/time each frame, so a source at volume 1 with time 8
        /// falls by 0.125 per second and reaches 0 after 8 seconds. It then stops the source.
        /// </summary>
        IEnumerator FadeOut(AudioSource sound, float time)
        {
            while (sound.volume > 0)
            {
                sound.volume -= Time.deltaTime/time;
                yield return null;
            }
            sound.Stop();
        }

        /// <summary>
        /// The correct clap needs a first-try correct result with correct feedback. Otherwise the
        /// wrong clap plays whenever wrong feedback exists, even after a first-try correct trial
        /// that has no correct feedback.
        /// </summary>
        public void Clap()
        {
            if (trialResult == TrialResult.CorrectOnFirst && trialBehaviour.feedback.HasCorrectTrialFeedback)
            {
                correctClap.Play();
            }

            else if (trialBehaviour.feedback.HasWrongTrialFeedback)
            {
                wrongClap.Play();
            }

            extraCameras.ShowCamera(ExtraCamName.audience);
            camTimer = 2f;
        }

        private void ShowPlayerReaction(string itemLoggingName, bool correct)
        {
            // The integer Range excludes its upper bound, so this yields 0 or 1, giving each
            // camera half the time.
            if (UnityEngine.Random.Range(0, 2) == 1)
            {
                extraCameras.ShowCamera(ExtraCamName.player);
            }
            else
            {
                extraCameras.ShowCamera(ExtraCamName.host);
            }

            camTimer = 2f;
        }

        void HideExtraCameras()
        {
            // Zeroing the timer keeps Update from hiding the cameras a second time.
            camTimer = 0f;
            extraCameras.ShowCamera(ExtraCamName.none);
        }

        protected override void Update()
        {
            base.Update();

            if(camTimer > 0)
            {
                camTimer -= Time.deltaTime;

                if(camTimer <= 0)
                {
                    HideExtraCameras();
                }
            }

            if(endCredits.activeSelf)
            {
                // At 45 degrees per second the radial makes a full turn every 8 seconds.
                endCreditsRadial.Rotate(0, 0, 45 * Time.deltaTime);
            }
        }
    }
}
