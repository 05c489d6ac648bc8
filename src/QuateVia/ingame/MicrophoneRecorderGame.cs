/*
 * Runs a trial in which the player records audio from the microphone after reading the trial's
 * instruction text. GenerateTrial shows the instruction and enables the record controls.
 * StartPressed builds a file name and asks MicrophoneHandler to record into it. FixedUpdate and
 * Update poll MicrophoneHandler every frame for compression progress, recording state and volume,
 * which drive the Done button, the progress text, the length counter and the volume indicator.
 * DonePressed, and also the level-ended event, stop the recording; DonePressed then reports the
 * trial result and ends the trial.
 */
using QuateVia.adaptation;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.player;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.ingame
{
    public class MicrophoneRecorderGame : BaseTrialGame
    {
        public TextMeshProUGUI instructionsText;
        public TextMeshProUGUI compressionText;
        public TextMeshProUGUI lengthText;
        public CanvasGroup microphoneButtons;

        public Dropdown microphoneDevices;
        public GameObject microphoneWarning;

        public GameObject startButton;
        public GameObject stopButton;
        public Button doneButton;

        public Image volumeImage;

        private bool recordedSomething = false;
        private float recordedTime;
        /// <summary>
        /// Base scale of the volume image; the animated scale stays between this value and 1.
        /// </summary>
        private static float minVolumeSize = 0.5f;
        private float volumeSize = minVolumeSize;
        /// <summary>
        /// Latches true the first time the volume exceeds 0.05, and is reset only in Start; until
        /// then the indicator stays grey.
        /// </summary>
        private bool recordingVolumeOK = false;

        /// <summary>
        /// Incremented in GenerateTrial before any recording, so the first trial's file carries 1
        /// and each trial's file name differs.
        /// </summary>
        private int micTrialNumber = 0;

        public override bool CanAutoPause => false;

        /// <summary>
        /// Builds a standalone level using the default sound folder and two text content entries.
        /// </summary>
        public override GameLevel GetLevelForTesting()
        {
            GameLevel level = new GameLevel("MicrophoneRecorderGame");
            level.settings.trialSettings.soundFolder = GameSettings.defaultSoundFolder;
            level.contentRawData.Add("text=\"Tässä on ohjeita joita pitää noudattaa hirmu tarkasti. Lukekaapa nyt.\"");
            level.contentRawData.Add("text=\"ohje2\"");
            return level;
        }

        protected override void Start()
        {
            base.Start();
            micTrialNumber = 0;
            volumeSize = minVolumeSize;
            recordingVolumeOK = false;
            // Controls stay disabled until GenerateTrial enables them for a trial.
            microphoneButtons.interactable = false;
            stopButton.SetActive(false);
            doneButton.interactable = false;

            recordedSomething = false;
            recordedTime = 0;
            // Stops any running recording when the level ends.
            LevelEndedEvent += () => StopPressed();

            if (backgroundScenes == BackgroundScene.None)
            {
                UseTemplateBackground();
                PlayLevelInstructionsAndStartTrial(0.2f);
            }
        }

        private IEnumerator CheckMicrophoneExists()
        {
            yield break;
        }

        public void DeviceChanged(int value)
        {

        }

        protected internal override List<TrialItem> GenerateTrial()
        {
            var trialItems = activeTrial.Items;
            // If several instruction items exist, the last one's text is the one shown.
            foreach (var item in trialItems)
            {
                if (item.itemType == ItemType.INSTRUCTION)
                {
                    instructionsText.text = item.RichText;
                }
            }
            micTrialNumber += 1;

            SetTrialInstruction();
            PlayTrialInstruction();

            // Hidden until Update sees an active recording.
            lengthText.gameObject.SetActive(false);
            microphoneButtons.interactable = true;

            return trialItems;
        }

        /// <summary>
        /// Wraps the clicked object as the sender of a BaseEvent and forwards it to the item
        /// behaviour.
        /// </summary>
        void ItemClicked(UITrialObject trialObject)
        {
            BaseEvent baseEvent = new BaseEvent();
            baseEvent.sender = trialObject.gameObject;
            itemBehaviour.ItemClicked(baseEvent);
        }

        public void StartPressed()
        {
            string timeNow = DateTime.Now.ToString("dd-MM-yyyy-HH-mm-ss");
            string fileName = PlayerHandler.CurrentPlayer.ResearchCode + "_" + currentLevel.LevelName + "_" + micTrialNumber + "_" + timeNow + ".ogg";
            // Drops characters that are invalid in file names and turns spaces into dashes, so
            // research code "R 7" and level "Mic test" on trial 2 give
            // "R-7_Mic-test_2_<time>.ogg".
            fileName = string.Concat(fileName.Split(Path.GetInvalidFileNameChars())).Replace(' ', '-');
            var recordFile = new FileInfo(Path.Combine(Application.persistentDataPath + "/record", fileName));
            Debug.Log("Recording to " + recordFile.FullName);
            // The file is added to the level log before recording begins, whether or not the
            // recording starts.
            QuateVia.game.Logging.GameLogger.instance.AddExtraFileToLevelLog(recordFile);
            if (MicrophoneHandler.StartRecording(recordFile))
            {
                // Only a successful start swaps the buttons and sets recordedSomething, which
                // FixedUpdate needs before it enables Done.
                recordedSomething = true;
                startButton.SetActive(false);
                stopButton.SetActive(true);
            }
            else
            {
                // an error message has already been shown by MicrophoneHandler
            }
        }

        /// <summary>
        /// Also called from DonePressed and from the level-ended handler set up in Start.
        /// </summary>
        public void StopPressed()
        {
            startButton.SetActive(true);
            stopButton.SetActive(false);

            MicrophoneHandler.Stop();
        }

        public void DonePressed()
        {
            StopPressed(); // ensure finished before we run trialBehaviour.EndTrial, which may start compressing in another thread and access the memory streams
            // Record controls stay locked until the next GenerateTrial.
            microphoneButtons.interactable = false;

            UpdateTrialResult(true);
            trialBehaviour.EndTrial();
        }

        public void FixedUpdate()
        {
            // Runs every physics step, so captured audio is handed to compression continuously.
            MicrophoneHandler.FeedDataFromMicrophoneToCompressor();

            float progress = MicrophoneHandler.GetProgress();
            if (progress < 1f)
            {
                // still working in the background
                doneButton.interactable = false;
                compressionText.gameObject.SetActive(true && startButton.activeSelf); // be nice, no text needed while counting recording time
                // The escaped percent sign prints literally instead of scaling the value, hence
                // the manual times 100: progress 0.4567 shows "45.67%".
                compressionText.text = "Pakataan... " + (progress * 100).ToString("0.00\\%");
            }
            else
            {
                // finished or nothing to wait 
                doneButton.interactable = recordedSomething;
                compressionText.gameObject.SetActive(false);
            }
        }

        protected override void Update()
        {
            base.Update();

            if (MicrophoneHandler.IsRecording())
            {
                recordedTime += Time.deltaTime;
                lengthText.gameObject.SetActive(true);
                // Truncates to whole seconds: 3.9 shows "3s".
                lengthText.text = ((int)recordedTime).ToString() + "s";

                volumeImage.gameObject.SetActive(true);
                // The target scale is half the volume plus 0.5, capped at 1: volume 0.6 gives 0.8.
                // The factor of ten times deltaTime eases the scale toward it, about a sixth of
                // the gap per frame at 60 fps.
                volumeSize = Mathf.Lerp(volumeSize, Mathf.Min(1, MicrophoneHandler.maxVolume * 0.5f + minVolumeSize), Time.deltaTime * 10f);
                volumeImage.gameObject.transform.localScale = new Vector3(volumeSize, volumeSize, volumeSize);
                if (recordingVolumeOK)
                {
                    if (MicrophoneHandler.maxVolume > 0.9f)
                    {
                        volumeImage.color = Color.red;
                    } else
                    {
                        // Fades from green at silence to yellow near 0.9; higher volume turns red
                        // above.
                        volumeImage.color = Color.Lerp(Color.green, Color.yellow, MicrophoneHandler.maxVolume);
                    }
                } else
                {
                    volumeImage.color = Color.grey;
                    if (MicrophoneHandler.maxVolume > 0.05f)
                    {
                        recordingVolumeOK = true;
                    }
                }
            }
            else volumeImage.gameObject.SetActive(false);
        }
    }
}
