/*
 * Turns a player's adaptive reading-speed setting into a time budget for a trial's text, and
 * adjusts that setting after each trial result. The setting lies in 0..1 and is stored in the
 * current player's progress under AdaptiveReadingSpeed. UpdateValue nudges it, and GetValue maps
 * it through a loaded curve onto a characters-per-minute range plus a per-word overhead. A
 * non-negative FixedValue overrides the stored setting and stops adaptation.
 */
using QuateVia.adaptation;
using QuateVia.player;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.ingame
{
    public class ReadingSpeedAjuster
    {
        private const float defaultSpeedValue = 0.35f;

        private ScriptableCurve scriptableCurve;
        private float minimumTrialLength = 0.5f;
        private Vector3 minMaxCPM = new Vector2(200, 1600);
        private Vector2 minMaxWordOverhead = new Vector2(0.2f, 0f);

        /// <summary>
        /// A negative value means adaptive; the setter keeps it within -1..1, so any value from 0
        /// to 1 pins the speed.
        /// </summary>
        private float _fixedValue = -1f;
        public float FixedValue
        {
            get => _fixedValue;
            set => _fixedValue = Mathf.Clamp(value, -1f, 1f);
        }

        public ReadingSpeedAjuster()
        {
            scriptableCurve = Resources.Load<ScriptableCurve>("Curves/ReadingSpeedCurve");
        }

        public void UpdateValue(TrialResult result)
        {
            if (FixedValue >= 0)
                return;

            float val = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdaptiveReadingSpeed, defaultSpeedValue);

            // The steps are asymmetric: one miss (-0.05) cancels two first-try successes (+0.05).
            // Starting from the default 0.35, a miss gives 0.30.
            if (result == TrialResult.CorrectOnFirst)
            {
                val += 0.025f;
            }
            else
            {
                val -= 0.05f;
            }

            val = Mathf.Clamp(val, 0, 1);

            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.AdaptiveReadingSpeed, val);
        }

        public float GetValue(List<BaseTrialObject> trialItems)
        {
            int totalCharacterCount = 0;
            int totalWordCount = 0;
            for (int i = 0; i < trialItems.Count; i++)
            {
                trialItems[i].text.ForceMeshUpdate(); // Needed because some trials (stable shape trials) use a different dynamic size and thus we need to force update the mesh so that character count is updated.
                var textInfo = trialItems[i].text.textInfo;
                totalCharacterCount += textInfo.characterCount;
                totalWordCount += textInfo.wordCount;
            }
            // The counts are summed across all items, so the whole trial gets a single time
            // budget.
            return GetValue(totalCharacterCount, totalWordCount);
        }

        public float GetRawSpeedValue(int characterCount, int wordCount)
        {
            if (FixedValue >= 0)
            {
                return FixedValue;
            }
            return PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdaptiveReadingSpeed, defaultSpeedValue);
        }

        public float GetValue(int characterCount, int wordCount)
        {
            float setting = this.FixedValue;

            if (setting < 0)
                setting = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.AdaptiveReadingSpeed, defaultSpeedValue);

            float value = scriptableCurve.curve.Evaluate(setting);
            float speed = Mathf.Lerp(minMaxCPM.x, minMaxCPM.y, value);

            // Multiply by 60, since we're giving CPM
            float retVal = (float)characterCount * (60 / speed);

            float wordOverhead = Mathf.Lerp(minMaxWordOverhead.x, minMaxWordOverhead.y, value);

            // Example: a curve value of 0.5 gives 900 CPM, so 45 characters take 45*60/900 = 3.0
            // s. The overhead is 0.1 s per word, adding 0.9 s for 9 words, for 3.9 s in total.
            retVal += wordCount * wordOverhead;

            // Floors the result at half a second, so text with no characters still gets some time.
            if (retVal <= minimumTrialLength)
            {
                retVal = minimumTrialLength;
            }

            Debug.Log("Curve val: " + value + ", CPM: " + speed + " * " + characterCount + ", word overhead: " + wordOverhead + " * " + wordCount + ", result time: " + retVal + "\nWords: " + wordCount + ", characters: " + characterCount);

            return retVal;
        }
    }
}
