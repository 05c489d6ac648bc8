/*
 * Runs each trial of the auditory game. After the base start routine finishes, and unless the
 * level has ended, PlayTrial locks both items. It waits until the trial sound engine is idle and
 * plays item1's sound and then item2's, each through the item's PlayInstruction coroutine. Only
 * after both have finished does it make the items clickable again. When the adaptation asks for
 * test sounds, each item plays one of two fixed clips chosen by whether it is the target. With
 * full logging, the stimulus level is logged when a trial becomes active and the start and end of
 * the sound playback are marked.
 */
using QuateVia.sound;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using UnityEngine;

namespace QuateVia.ingame
{
    public class AuditoryDetectionTrialBehaviour : BaseTrialBehaviour
    {
        AuditoryDetection module;

        [SerializeField]
        private AudioClip correctInstructionTestSound;

        [SerializeField]
        private AudioClip wrongInstructionTestSound;


        protected override void Awake()
        {
            base.Awake();

            module = baseModule as AuditoryDetection;

            if (QuateVia.game.GameSettings.logging.fullLogs)
            {
                // The subscription depends on the logging setting at Awake time only.
                trialEvents.TrialActiveEvent += LogAdditionalTrialInfo;
            }
        }

        private void LogAdditionalTrialInfo()
        {
            int stimulusLevel = (module.adaptation as AuditoryDetectionAdaptation).stimulusLevel;
            QuateVia.game.Logging.GameLogger.instance.LogTrialParameters(new QuateVia.game.Logging.LogEventParameter("stimulusLevel", stimulusLevel.ToString()));
        }

        public override BaseTrialObject GetTargetAnswerObject(bool target)
        {
            // Any trialResult other than zero gives null. Otherwise item1 is checked before item2,
            // and an object with no item is skipped.
            if (module.trialResult != 0) return null;

            if (module.item1.Item != null && module.item1.Item.isTarget == target)
            {
                return module.item1;
            }
            else if (module.item2.Item != null && module.item2.Item.isTarget == target)
            {
                return module.item2;
            }
            return null;
        }

        internal protected override IEnumerator StartTrialRoutine(float startDelay = 0)
        {
            // The base routine must complete before levelEnded is read, so a level that ends
            // during the start delay plays no sounds.
            yield return StartCoroutine(base.StartTrialRoutine(startDelay));
            if (!module.levelEnded)
            {
                yield return StartCoroutine(PlayTrial());
            }
        }


        public IEnumerator PlayTrial()
        {
            bool useTestSounds = false;
            // Any other adaptation type falls back to the items' own sounds.
            if (module.adaptation is AuditoryDetectionAdaptation)
            {
                useTestSounds = (module.adaptation as AuditoryDetectionAdaptation).UseTestSounds;
            }

            // Both items stay unclickable until both sounds have been heard.
            module.item1.gameObject.SetClickable(false);
            module.item2.gameObject.SetClickable(false);

            // Any sound still playing on the trial engine finishes before this trial's sounds
            // start.
            while (baseModule.trialSoundEngine.IsPlaying())
            {
                yield return null;
            }

            if (QuateVia.game.GameSettings.logging.fullLogs)
            {
                QuateVia.game.Logging.GameLogger.instance.LogTrialEvent(QuateVia.game.Logging.GameLogEventType.TrialSoundStart);
            }

            if (useTestSounds)
            {
                // The calls run one after the other: item2 starts only after item1's coroutine
                // returns, which is when its finish handler has fired.
                yield return StartCoroutine(module.item1.PlayInstruction(baseModule.trialSoundEngine, module.item1.Item.isTarget ? correctInstructionTestSound : wrongInstructionTestSound));
                yield return StartCoroutine(module.item2.PlayInstruction(baseModule.trialSoundEngine, module.item2.Item.isTarget ? correctInstructionTestSound : wrongInstructionTestSound));
            }
            else
            {
                yield return StartCoroutine(module.item1.PlayInstruction(baseModule.trialSoundEngine));
                yield return StartCoroutine(module.item2.PlayInstruction(baseModule.trialSoundEngine));
            }

            if (QuateVia.game.GameSettings.logging.fullLogs)
            {
                QuateVia.game.Logging.GameLogger.instance.LogTrialEvent(QuateVia.game.Logging.GameLogEventType.TrialSoundEnd);
            }
            module.item1.gameObject.SetClickable(true);
            module.item2.gameObject.SetClickable(true);
        }
    }
}
