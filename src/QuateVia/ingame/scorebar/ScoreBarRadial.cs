/*
 * A radial score meter for trials: a green filler shows correct answers and an optional red filler
 * shows wrong ones, each as a fraction of a maximum that EndTrial recomputes from the trials still
 * left. EndTrial is the main entry. Depending on the progress type, it either starts a star
 * animation and a delayed coroutine that adds one correct point, or raises the wrong count at
 * once. WrongClick can count a wrong answer earlier, during non-multiple-choice trials. A correct
 * answer may also queue the pointer's world position, which Update moves toward the bar while
 * emitting a particle trail.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adaptation;
using QuateVia.game;
using UnityEngine;
using UnityEngine.UI;
using Reward = QuateVia.game.Reward;

namespace QuateVia.ingame.scorebar {
    public class ScoreBarRadial : MonoBehaviour, ScoreBarSystem {
        private static readonly int ANIM_TRIGGER_JUMP      = Animator.StringToHash("jump");
        private static readonly int ANIM_TRIGGER_ROLL      = Animator.StringToHash("roll");
        private static readonly int ANIM_TRIGGER_SAD       = Animator.StringToHash("sad");
        private static readonly int ANIM_TRIGGER_DANCE     = Animator.StringToHash("dance");
        private static readonly int ANIM_TRIGGER_INCREASE  = Animator.StringToHash("increase");
        private static readonly int ANIM_TRIGGER_WRONG     = Animator.StringToHash("wrong");
        private                 int _currentValue;
        private                 int _currentWrongValue;
        private                 List<ClickPos> clickPositions = new List<ClickPos>();
        public                  Image   filler;
        public                  Image   redFiller;
        public                  Animator  radialAnimator;
        public                  Animator  starAnimator;
        public                  ParticleSystem particles;
        public                  Camera guiCam;
        private                 ScoreMeterProgressType progressType;
        WaitForSeconds wait = new WaitForSeconds(0.1f);

        /// <summary>
        /// Each set refreshes the green fill and then checks that correct plus wrong does not
        /// exceed MaxValue.
        /// </summary>
        private int CurrentValue {
            get { return _currentValue; }
            set {
                _currentValue = value;
                UpdateCorrectValue();
                SanityCheck();
            }
        }

        private int CurrentWrongValue {
            get { return _currentWrongValue; }
            set {
                _currentWrongValue = value;
                UpdateWrongValue();
                SanityCheck();
            }
        }

        private int MaxValue { get; set; }
        public virtual bool scoreBarActsAsReplayButton { get { return false; } }
        public virtual bool IgnorePracticeTrials { get; set; }

        public void Start() {
            if(guiCam == null) {
                this.guiCam = Game.GetGUICamera();
                if (guiCam == null)
                    guiCam = Camera.main;
            }
        }

        /// <summary>
        /// Float division: 3 correct out of a maximum of 8 gives 0.375. A MaxValue of zero gives
        /// NaN or infinity instead of throwing, so Initialize must set it first.
        /// </summary>
        private void UpdateCorrectValue() {
            filler.fillAmount = (float) _currentValue / MaxValue;
        }

        private void UpdateWrongValue() {
            if (redFiller != null)
                redFiller.fillAmount = (float) _currentWrongValue / MaxValue;
        }

        /// <summary>
        /// This only logs an error. Neither count is clamped.
        /// </summary>
        private void SanityCheck() {
            if(CurrentValue + CurrentWrongValue > MaxValue) {
                Debug.LogErrorFormat("Score bar filled overboard. Problem with adaptation trialsLeft?\nCorrect: {0}, Wrong: {1}, Max: {2}", CurrentValue, CurrentWrongValue, MaxValue);
            }
        }

        public void EndTrial(TrialResult result, bool isMultipleChoiseTrial, TrialCorrectFeedback correctFeedback, TrialWrongFeedback wrongFeedback, int trialsLeft) {
            // valueBefore ends up including the point that IncreaseValue will add about 0.3
            // seconds later, so MaxValue below already accounts for it.
            int valueBefore = CurrentValue;

            switch (progressType) {
                case ScoreMeterProgressType.ALL:
                    // In ALL mode, wrong and undetermined results fill the green bar as well. Any
                    // other result adds nothing.
                    if (result == TrialResult.CorrectOnFirst || result == TrialResult.Wrong || result == TrialResult.Undetermined) {

                        CorrectClick();
                        valueBefore++;
                    }
                    break;

                case ScoreMeterProgressType.CORRECT_AND_INCORRECT:
                case ScoreMeterProgressType.ONLY_CORRECT:
                    // A first-try correct answer counts only when some feedback is shown.
                    if (result == TrialResult.CorrectOnFirst && correctFeedback != TrialCorrectFeedback.NoFeedback) {
                        CorrectClick();
                        valueBefore++;
                    }
                    else if (result == TrialResult.Wrong && redFiller != null && wrongFeedback != TrialWrongFeedback.EndNoFeedback && isMultipleChoiseTrial) {
                        CurrentWrongValue += 1;
                    }
                    break;
            }

            // Example: 2 earlier correct plus this one, 1 wrong and 5 trials left gives 5 + 3 + 1
            // = 9, so the green bar reads 3/9 once the coroutine lands.
            MaxValue = trialsLeft + valueBefore + CurrentWrongValue;
        }

        public void Initialize(ScoreMeterType scoreMeterType, int trialCount, ScoreMeterProgressType progressType) {
            this.progressType = progressType;

            this.filler.fillAmount = 0;
            if (redFiller != null)
                this.redFiller.fillAmount = 0;

            this.MaxValue = trialCount;
            this.CurrentValue = 0;
        }

        public int GetScore() {
            return CurrentValue;
        }

        /// <summary>
        /// This public overload does nothing. Correct points come from the private overload, which
        /// EndTrial calls.
        /// </summary>
        public void CorrectClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial) {
        }

        private void CorrectClick() {
            // The integer Range excludes its upper bound, so this returns 0 or 1 and picks jump or
            // roll with equal odds.
            switch (UnityEngine.Random.Range(0, 2)) {
                case 0:
                    starAnimator.SetTrigger(ANIM_TRIGGER_JUMP);
                    break;

                case 1:
                    starAnimator.SetTrigger(ANIM_TRIGGER_ROLL);
                    break;
            }
            // The click point is queued for the particle trail in Update unless the default reward
            // is coin collection.
            if (game.GameSettings.rewardSettings.defaultReward != Reward.RewardType.CollectCoins) {
                Vector3 worldPoint = guiCam.MouseToWorldPoint();
                clickPositions.Add(new ClickPos(worldPoint));
            }

            StartCoroutine(IncreaseValue(0.2f));
        }

        /// <summary>
        /// The total delay is waitTime plus the cached 0.1 s wait, placed between the bar animation
        /// and the increment. UpdateWrongValue rescales the red bar to the MaxValue that EndTrial
        /// may have changed.
        /// </summary>
        public IEnumerator IncreaseValue(float waitTime) {
            yield return new WaitForSeconds(waitTime);
            radialAnimator.SetTrigger(ANIM_TRIGGER_INCREASE);
            yield return wait;
            CurrentValue += 1;
            UpdateWrongValue();
        }

        public void WrongClick(TrialResult trialResultBefore, TrialResult trialResultAfter, bool isMultipleChoiseTrial) {
            starAnimator.SetTrigger(ANIM_TRIGGER_SAD);
            radialAnimator.SetTrigger(ANIM_TRIGGER_WRONG);
            switch (progressType) {
                case ScoreMeterProgressType.CORRECT_AND_INCORRECT: {
                    // A wrong is counted once, on the trial's transition into Wrong, so repeated
                    // wrong clicks in the same trial add nothing. The green fill is then redrawn
                    // against the current MaxValue.
                    if (!isMultipleChoiseTrial && redFiller != null && trialResultBefore != TrialResult.Wrong &&
                        trialResultAfter == TrialResult.Wrong) {
                        CurrentWrongValue += 1;
                        UpdateCorrectValue();
                    }
                }
                break;
                case ScoreMeterProgressType.ONLY_CORRECT: break;
            }
        }

        /// <summary>
        /// This plays the same star animation as a correct click but leaves both counts unchanged.
        /// </summary>
        public void UndeterminedTrial() {
            switch (UnityEngine.Random.Range(0, 2)) {
                case 0:
                    starAnimator.SetTrigger(ANIM_TRIGGER_JUMP);
                    break;

                case 1:
                    starAnimator.SetTrigger(ANIM_TRIGGER_ROLL);
                    break;
            }
        }

        public void LevelFinished() {
        }

        public void Remove() {
            throw new NotImplementedException();
        }

        public void PlayVictorySequence() {
            starAnimator.SetTrigger(ANIM_TRIGGER_DANCE);
        }


        /// <summary>
        /// speed carries the SmoothDamp velocity between steps, and emitValue holds unspent frame
        /// time for this trail.
        /// </summary>
        class ClickPos {
            public Vector3 position;
            public float time;
            public Vector3 speed;
            public float emitValue;

            public ClickPos(Vector3 vector3) {
                position = vector3;
            }
        }

        /// <summary>
        /// Trails advance in fixed 12.5 ms steps of unscaled time, so they run while the game is
        /// paused and keep the same density at any frame rate. For example, a 0.04 s frame gives
        /// three steps and carries 0.0025 over.
        /// </summary>
        public void Update() {
            Vector3 v = transform.position;

            float time = 0.15f;
            float rate = 0.0125f;
            float spread = 0.1f;
            for (int i = 0; i < clickPositions.Count; i++) {
                ClickPos clickPos = clickPositions[i];
                clickPos.emitValue += Time.unscaledDeltaTime;
                while (clickPos.emitValue > rate) {
                    clickPos.emitValue -= rate;
                    clickPos.time += rate;
                    // Each step moves the point toward the bar with a 0.15 s smoothing time and a
                    // maximum speed of 100, using the step length as delta time.
                    Vector3 vector3 = Vector3.SmoothDamp(clickPos.position, v, ref clickPos.speed, time, 100f, rate);
                    clickPos.position = vector3;
                    ParticleSystem.EmitParams param = new ParticleSystem.EmitParams();

                    // The z value is taken from the bar so particles stay in its plane.
                    param.position = new Vector3(vector3.x, vector3.y, v.z);
                    param.velocity = UnityEngine.Random.insideUnitSphere * spread;
                    param.startSize = 0.1f;
                    param.startLifetime = time;
                    param.startColor = Color.white;
                    particles.Emit(param, 1);

                    // Within about 0.22 units of the bar (squared distance 0.05), the trail ends.
                    // i-- keeps the next element from being skipped, and break leaves the inner
                    // loop for the removed entry.
                    if ((clickPos.position - v).sqrMagnitude < 0.05f) {
                        clickPositions.RemoveAt(i);
                        i--;
                        break;
                    }
                }
            }
        }
    }
}
