/*
 * Runs an auditory detection task. Each trial pairs a target sound at the current stimulus level
 * with a level-zero distractor, in random order, and can place a model item between them for an
 * AXB layout. SetupAdaptation must run first, since it loads the trial count, sound folder and
 * flags from the level settings. After each non-practice trial, GetTrialAdaptationParams feeds
 * correctness into a Psi model, takes its best next level and returns the threshold and confidence
 * bounds for logging.
 */
using QuateVia.game.Logging;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.adaptation
{
    public class AuditoryDetectionAdaptation : AdaptationBase
    {
        public enum AdaptationParams
        {
            [Template(typeof(string))]
            sound,
            [Template(typeof(bool))]
            useaxb,
            [Template(typeof(bool))]
            useTestSounds
        }
        /// <summary>
        /// Psi model over the candidate levels 0 to 100, updated once per non-practice trial.
        /// </summary>
        private PsiModel adaptationModel;
        /// <summary>
        /// Level of the next target sound; it also selects the target's file name.
        /// </summary>
        public int stimulusLevel { get; private set; }
        private int trialCounter;
        private int maxTrials;
        private string wavFileNameBody;
        private bool useaxb;
        private bool useTestSounds;

        public AuditoryDetectionAdaptation()
        {
            trialCounter = 0;
            stimulusLevel = 100;
            // The 101 candidate stimulus levels, 0 through 100 in steps of one.
            double[] testVals = new double[101];
            for (int i = 0; i < testVals.Length; ++i)
            {
                testVals[i] = i;
            }
            adaptationModel = new PsiModel(testVals, 1, 100, 100, 1, 100, 20, 0.5, 0.05);
        }

        public bool UseTestSounds
        {
            get
            {
                return useTestSounds;
            }
        }

        public override Trial GetNextTrialInternal()
        {
            // Null ends the sequence. maxTrials stays 0 until SetupAdaptation runs, so calling
            // this earlier ends at once.
            if (trialCounter >= maxTrials)
            {
                return null;
            }
            // Trials 0 to 4 use fixed descending levels and override any model value. From trial 5
            // on, the level left by the last GetTrialAdaptationParams call is used.
            if (trialCounter <= 1)
            {
                //start with louder sound for the 2 first tests
                stimulusLevel = 100;
            }else if (trialCounter == 2)
            {
                stimulusLevel = 90;
            }else if (trialCounter == 3)
            {
                stimulusLevel = 75;
            }else if(trialCounter == 4)
            {
                stimulusLevel = 50;
            }
            TrialItem firstItem = null;
            if (useaxb)
            {
                firstItem = new TrialItem("model", null, null);
                firstItem.canClick = true;
                firstItem.itemType = ItemType.MODEL;
            }
            TrialItem modelItem = new TrialItem("correct", null, null);
            // In test-sound mode no folder or sound is assigned, so the items carry no audio.
            if (!useTestSounds)
            {
                modelItem.SoundFolder = wavFileNameBody;
                // Zero-padded to three digits, so level 75 gives "wav075" and level 5 gives
                // "wav005".
                modelItem.presetSoundName = "wav" + stimulusLevel.ToString("D3");
                modelItem.InitItemSound(true);
            }
            modelItem.isTarget = true;
            TrialItem secondItem = new TrialItem("wrong", null, null);
            if (!useTestSounds)
            {
                secondItem.SoundFolder = wavFileNameBody;
                secondItem.presetSoundName = "wav000";
                secondItem.InitItemSound(true);
            }
            Debug.Log("trial " + trialCounter + " stimulus level " + stimulusLevel + ", item0 has sound: " + modelItem.HasItemSound);
            var retVal = new Trial();
            // Randomizes the target's side. With AXB the model always sits in the middle, giving
            // either target-model-distractor or distractor-model-target.
            if (RandRange.RandBool())
            {
                retVal.AddItem(modelItem);
                if(useaxb)
                {
                    retVal.AddItem(firstItem);
                }
                retVal.AddItem(secondItem);
            } else
            {
                retVal.AddItem(secondItem);
                if (useaxb)
                {
                    retVal.AddItem(firstItem);
                }
                retVal.AddItem(modelItem);
            }
            // Counted after building, so the fixed-level checks above see the zero-based index of
            // the trial being built.
            trialCounter++;
            return retVal;
        }

        public override int GetTrialsLeft(bool includePracticeTrials = true)
        {
            // Counts down from trialCount as GetNextTrialInternal advances the counter.
            return (int)(maxTrials - trialCounter);
        }

        public override void SetContent(IList<string> content)
        {
            //does not need any content
        }

        public override void TrialFinished(ingame.TrialResult trialResult, int answerClickedTimes)
        {
        }

        public override void SetupAdaptation()
        {
            maxTrials = this.levelSettings.adaptationSettings.trialCount;
            // The current field values serve as defaults when a parameter is absent from the
            // settings.
            wavFileNameBody = this.levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.sound, wavFileNameBody);
            useaxb = this.levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.useaxb, useaxb);
            useTestSounds = this.levelSettings.adaptationSettings.GetAdaptationParam(AdaptationParams.useTestSounds, useTestSounds);
        }

        public List<LogEventParameter> GetTrialAdaptationParams(ingame.TrialResult trialResult)
        {
            // Practice trials leave the model and level unchanged and return null.
            if (!activeTrial.practiceTrial)
            {
                // Only a correct answer on the first click counts as detected; every other result
                // is recorded as a miss.
                if (trialResult == ingame.TrialResult.CorrectOnFirst)
                {
                    adaptationModel.update(stimulusLevel, 1);
                }
                else
                {
                    adaptationModel.update(stimulusLevel, 0);
                }
                // The model's best level is truncated to an int so it can form a file name.
                stimulusLevel = (int)adaptationModel.getBestX();
                // The 95% interval and the mean are taken over the model's first parameter, which
                // is logged as the threshold.
                double[] conf = adaptationModel.confInterval(0, 0.95);
                List<LogEventParameter> retVal = new List<LogEventParameter>();
                retVal.Add(new LogEventParameter("threshold", adaptationModel.mean(0).ToString()));
                retVal.Add(new LogEventParameter("confidenceFrom", conf[0].ToString()));
                retVal.Add(new LogEventParameter("confidenceTo", conf[1].ToString()));
                return retVal;
            }
            return null;
        }
    }
}
