/*
 * Runs the life cycle of one trial at a time for a game module: a trial is started, made
 * answerable, ended, animated out and then followed by the next one. Control passes along a chain:
 * StartTrial starts StartTrialRoutine, which takes the next trial from the adaptation, builds its
 * items and moves the state to Active. EndTrial, or a timeout, moves the state to Ending, whose
 * event runs TrialEnding, then TrialFinishedRoutine, then TrialFinished, which starts the next
 * trial unless the level has ended. The trialState setter is the single point that checks the
 * order of states and raises the matching trialEvents. Most shared data, such as the active trial,
 * its result and the item factory, lives on baseModule.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using static QuateVia.Ekapeli;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.levels;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace QuateVia.ingame
{
    /// <summary>
    /// Base class for trial handling. Uses TrialItemFactory for trial item management.
    /// Override StartTrialRoutine to implement custom trial handling.
    /// </summary>
    [DisallowMultipleComponent]
    public class BaseTrialBehaviour : BaseBehaviour
    {
        public static bool DebugTrialTimes = false;

        /// <summary>
        /// Each assignment checks the order Ready, Starting, Active, Ending, Finished and raises
        /// the event for the new state. An out-of-order change is only logged and still applied.
        /// Assigning the current value again is logged and ignored, so no event fires twice.
        /// </summary>
        public TrialState trialState
        {
            get { return _trialState; }
            protected set
            {
                if (value == _trialState)
                {
                    UnityEngine.Debug.LogError("Trial state is already " + value);
                    return;
                }

                var prevState = _trialState;

                // The field is stored before the events fire, so any handler that reads trialState
                // already sees the new state.
                _trialState = value;
                switch (value)
                {
                    case TrialState.Starting:
                        if (prevState != TrialState.Ready)
                        {
                            UnityEngine.Debug.LogError("TrialState.Starting must follow TrialState.None - was " + prevState);
                        }

                        trialEvents.InvokeTrialStartingEvent();
                        break;
                    case TrialState.Active:

                        if (prevState != TrialState.Starting)
                        {
                            UnityEngine.Debug.LogError("TrialState.Active must follow TrialState.Starting - was " + prevState);
                        }

                        // Handlers get the trial and its items at the moment of activation;
                        // activeTrialItems was filled earlier in StartTrialRoutine.
                        trialEvents.InvokeTrialActiveEvent(baseModule.activeTrial, activeTrialItems);

                        break;
                    case TrialState.Ending:

                        // An ending from any state other than Active is accepted without an error
                        // when the result is Skipped. EndTrial sets Skipped for undetermined
                        // results, so a trial whose items failed to generate can end straight from
                        // Starting.
                        if (prevState != TrialState.Active && baseModule.trialResult != TrialResult.Skipped)
                        {
                            UnityEngine.Debug.LogError("TrialState.Ending must follow TrialState.Active - was " + prevState);
                        }
                        trialEvents.InvokeTrialEndingEvent();
                        break;

                    case TrialState.Finished:

                        if (prevState != TrialState.Ending)
                        {
                            UnityEngine.Debug.LogError("TrialState.Finished must follow TrialState.Ending - was " + prevState);
                        }

                        // Counters are updated before the finished events, so handlers of those
                        // events see the new counts.
                        baseModule.UpdateTrialCounters();
                        trialEvents.InvokeTrialFinishedEvent();
                        trialEvents.InvokePostTrialFinishedEvent();
                        // Finished only lasts while its events run. The backing field is set to
                        // Ready directly, without the setter, so no second event fires and
                        // StartTrial's Ready check passes right after. For example, once
                        // TrialFinished assigns Finished, reading trialState returns Ready.
                        _trialState = TrialState.Ready;
                        // This runs after the state is back to Ready, so if it ends the level,
                        // TrialFinished sees levelEnded and starts no new trial.
                        baseModule.CheckToEndLevel();
                        break;
                }
            }
        }

        /// <summary>
        /// Returns current trial item clickability status.
        /// </summary>
        protected bool ItemsClickableStatus { get; private set; }

        /// <summary>
        /// Returns are trial items visible.
        /// </summary>
        protected bool ItemsVisibleStatus { get; private set; }

        /// <summary>
        /// Holds the realtimeSinceStartup value from when the last trial became answerable. It
        /// stays at zero until the first trial reaches that point.
        /// </summary>
        private float currentTrialStartedTime;
        private TrialState _trialState;
        private bool _trialAnimPlaying;

        /// <summary>
        /// Checked by GetTargetAnswerObject; when false, the clickable test is skipped even if a
        /// caller asks for it.
        /// </summary>
        [Header("BaseTrialBehaviour")]
        public bool getTargetAnswerRequiresClickable = true;

        /// <summary>
        /// Default delay between trials in seconds.
        /// </summary>
        public float defaultTrialDelay = 0.1f;

        /// <summary>
        /// Class for trial logic related events.
        /// </summary>
        public TrialEvents trialEvents { get; private set; } = new TrialEvents();

        /// <summary>
        /// Trial items of the active trial.
        /// </summary>
        public List<TrialItem> activeTrialItems { get; private set; }

        public Feedback feedback { get; private set; }


        /// <summary>
        /// StartTrialRoutine and PlayTrialEndAnimationRoutine poll this every frame and wait while
        /// it is true, so an override that never returns false stalls the trial flow.
        /// </summary>
        public virtual bool trialAnimPlaying
        {
            get
            {
                return _trialAnimPlaying;
            }
            set
            {
                this._trialAnimPlaying = value;
            }
        }

        /// <summary>
        /// All different stages during a single trial.
        /// </summary>
        public enum TrialState
        {
            Ready,
            Starting,
            Active,
            Ending,
            Finished
        }

        /// <summary>
        /// Contains trial feedback settings
        /// </summary>
        public class Feedback
        {
            /// <summary>
            /// Feedback on wrong answer
            /// </summary>
            public TrialWrongFeedback wrong;

            /// <summary>
            /// Feedback on correct answer
            /// </summary>
            public TrialCorrectFeedback correct;

            /// <summary>
            /// Should we repeat sound when answered Wrong
            /// </summary>
            public bool repeatSoundAfterWrong;

            /// <summary>
            /// Wrong answer count limit during force correct
            /// </summary>
            public int wrongAnswerCountLimitDuringForceCorrect;

            /// <summary>
            /// True only for the ForceCorrect and DisableAnswer modes, in which a wrong answer
            /// leaves the trial open for more clicks.
            /// </summary>
            public bool AllowClickingAfterWrong
            {
                get
                {
                    return wrong == TrialWrongFeedback.ForceCorrect ||
                        wrong == TrialWrongFeedback.DisableAnswer;
                }
            }
            
            public bool HasWrongTrialFeedback
            {
                get
                {
                    return wrong != TrialWrongFeedback.EndNoFeedback;
                }
            }

            public bool HasCorrectTrialFeedback
            {
                get
                {
                    return correct != TrialCorrectFeedback.NoFeedback;
                }
            }
        }

        /// <summary>
        /// Subscribes TrialEnding to the ending event; without that subscription no trial moves
        /// past Ending. It must run before the first trial ends, and before feedback is read, since
        /// feedback is only created here. A second call subscribes TrialEnding once more.
        /// </summary>
        public void Initialize(LevelSettings.ModuleSettings moduleSettings) {
            trialEvents.TrialEndingEvent += TrialEnding;
            feedback = new Feedback();
            // The defaults apply when the module settings lack a parameter: ForceCorrect for wrong
            // answers, ShowCorrect for correct ones, sound repeat on and a limit of 0.
            var wrongFeedback = moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.TrialWrongFeedback, TrialWrongFeedback.ForceCorrect);
            var correctFeedback = moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.TrialCorrectFeedback, TrialCorrectFeedback.ShowCorrect);
            var repeatSoundAfterWrong = moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.RepeatSoundAfterWrong, true);
            var wrongAnswerCountLimit = moduleSettings.GetModuleParam(BaseTrialGame.BaseModuleParams.WrongAnswerCountLimitDuringForceCorrect, 0);
            feedback.wrong = wrongFeedback;
            feedback.correct = correctFeedback;
            feedback.repeatSoundAfterWrong = repeatSoundAfterWrong;

            // The limit only has meaning in ForceCorrect mode. In every other mode it is stored as
            // 0, whatever the settings say.
            feedback.wrongAnswerCountLimitDuringForceCorrect = 
                wrongFeedback == TrialWrongFeedback.ForceCorrect ? 
                wrongAnswerCountLimit : 0;
        }

        protected override void Awake()
        {
            base.Awake();
        }

        /// <summary>
        /// The timeout is set up in Start rather than Awake, so baseModule.currentLevel has to be
        /// available by the first frame.
        /// </summary>
        protected virtual void Start()
        {
            SetupTrialTimeout();
        }

        /// <summary>
        /// Unified trial timeout setup: adds TrialTimeoutBehaviour component based on timeout setup.
        /// Also wires timeout to trial end events.
        /// </summary>
        protected void SetupTrialTimeout()
        {
            // Adds a TrialTimeoutBehaviour only for a positive timeout.
            if (baseModule.currentLevel.settings.trialSettings.trialTimeout > 0f)
            {
                // A zero or negative trialTimeout adds no component, so trials then end only
                // through EndTrial calls.
                var timeoutBehaviour = gameObject.AddComponent<TrialTimeoutBehaviour>();
                timeoutBehaviour.Init(baseModule.currentLevel.settings.trialSettings);

                // Wire timeout event to trial events and end trial
                timeoutBehaviour.timeoutEvent += trialEvents.InvokeTrialTimeOutEvent;
                // The timeout handlers run in the order they were subscribed: listeners hear about
                // the timeout first, and then the trial is ended through the normal EndTrial path.
                timeoutBehaviour.timeoutEvent += EndTrial;
            }
        }

        /// <summary>
        /// Guards the loop: when the level has ended, the next trial is not started, whatever
        /// caused the ending.
        /// </summary>
        private void BeginNextTrialSequence(float delay) {
            if (baseModule.levelEnded)
            {
                // Level can also end if a trial
                // is ended by the timeout alone
                return;
            }
            StartTrial(delay);
        }

        /// <summary>
        /// Fails loudly if a trial is already running or has not yet returned to Ready. A missing
        /// adaptation only logs a warning and starts nothing, which leaves the module idle in
        /// Ready.
        /// </summary>
        internal void StartTrial(float startDelay = 0f)
        {
            if (trialState == TrialState.Active)
            {
                throw new System.InvalidOperationException("Trial already started");
            }
            if (trialState != TrialState.Ready)
            {
                throw new System.InvalidOperationException("Trial not ready to be started");
            }
            if(baseModule.adaptation == null)
            {
                UnityEngine.Debug.LogWarning("Adaptation is null while starting new trial");
                return;
            }
            StartCoroutine(StartTrialRoutine(startDelay));            
        }

        /// <summary>
        /// The order matters: wait for level animations, check the level timeout and the trial
        /// budget, take a trial, move to Starting, wait startDelay, build items, wait for
        /// animations, then go Active. Items are kept unclickable until Active, so no answer can
        /// arrive before the start time is recorded.
        /// </summary>
        protected internal virtual IEnumerator StartTrialRoutine(float startDelay = 0f)
        {
            while (baseModule.levelAnimPlaying)
            {
                yield return null;
            }

            baseModule.CheckLevelTimeOut();
            if (baseModule.levelEnded)
            {
                yield break;
            }
            // The argument true is passed into the trial-count query. If no trials remain, the
            // level ends after 0.5 seconds and no trial is created.
            if (baseModule.trialCountBehaviour.GetTrialsLeft(true) <= 0)
            {
                // Excess trial? Something went wrong.
                UnityEngine.Debug.LogError("No trials left when starting a new trial.");
                baseModule.EndLevel(0.5f);
                yield break;
            }
            // activeTrial must be cleared between trials; a leftover trial is treated as an error
            // that halts this routine.
            if (baseModule.activeTrial != null)
            {
                throw new System.InvalidOperationException("Active trial already exists");
            }           
            baseModule.activeTrial = baseModule.adaptation.GetNextTrial();
            
            if(baseModule.activeTrial == null)
            {
                // This should never happen because we check the trial count above.
                UnityEngine.Debug.Log("Adaptation ran out of trials while starting a new trial " + Time.time);
                baseModule.EndLevel(0.5f);
                yield break;
            }
            // Starting is entered before the delay and the demo, so listeners are told about the
            // trial while it is still invisible.
            trialState = TrialState.Starting;
            if (baseModule.activeTrial == null)
            {
                throw new System.InvalidOperationException("No active trial!");
            }

            if (startDelay > 0f)
            {
                yield return new WaitForSeconds(startDelay);
            }
            // The mixer volume is reset to full at once unless the test robot runs faster than
            // normal time. This undoes the fade-out that WaitForTrialSound may have left from the
            // previous trial.
            if(!EkapeliInstance.testRobotActive || EkapeliInstance.robotTimeScale <= 1f)
            {
                baseModule.trialSoundEngine.TransitionAudioMixerVolume(1f, 0);
            }

            // A local copy is kept so the demo and the practice check below use this trial even if
            // baseModule.activeTrial changes during the yields.
            Trial activeTrial = baseModule.activeTrial;
            baseModule.ResetTrialValues();

            // A trial demo runs to completion before the real items are generated.
            if (activeTrial.demo != null)
            {
                yield return StartCoroutine(RunTrialDemo(activeTrial.demo));
            }

            activeTrialItems = baseModule.GenerateTrial();

            if (ItemsClickableStatus)
            {
                UnityEngine.Debug.LogWarning("Items clickable status true in StartTrialRoutine");
            }
            // Items may come out of generation clickable; they are forced off here and only turned
            // on after the state reaches Active.
            ItemsClickableStatus = false;
            if (baseModule.trialItemFactory != null)
            {
                baseModule.trialItemFactory.SetTrialItemsClickable(false);
            }
            else if (baseModule.currentLevel.settings.analysisSettings.levelIntention != LevelIntention.DEMO)
            {
                Debug.LogWarning(baseModule.name + " does not have a ItemFactory!");
            }
            // With no items the trial is ended at once. EndTrial marks an undetermined result as
            // Skipped, which lets the move to Ending pass the setter's check.
            if (activeTrialItems == null)
            {
                UnityEngine.Debug.LogWarning("No trial objects!");
                EndTrial();
                yield break;
            }
            // The trial timer must not include the time spent on animations, so it starts only
            // once all of them have finished.
            while (trialAnimPlaying || baseModule.levelAnimPlaying)
            {
                yield return null;
            }

            // Store starting time of the trial
            currentTrialStartedTime = Time.realtimeSinceStartup;

            // The hourglass is shown only for non-practice trials.
            if (baseModule.hourGlass != null && !activeTrial.practiceTrial)
            {
                baseModule.hourGlass.visible = true;
            }

            trialState = TrialState.Active;
            // Clickability is turned on after Active, because SetTrialItemsClickable raises the
            // clickable event only in the Active state.
            SetTrialItemsClickableAfterTrialActive();
            baseModule.UpdateTrialInfo();
        }

        /// <summary>
        /// Returns target answer object. Requires using TrialItemFactory.
        /// Checks for multitarget clickability by default.
        /// </summary>
        /// <param name="target">Is target</param>
        /// <returns></returns>
        public virtual BaseTrialObject GetTargetAnswerObject(bool target = true) {
            // Delegates with the clickable test on, which getTargetAnswerRequiresClickable can
            // still switch off.
            return GetTargetAnswerObject(target, true);
        }

        protected virtual void SetTrialItemsClickableAfterTrialActive()
        {
            SetTrialItemsClickable(true);
        }

        /// <summary>
        /// Returns target answer object. Requires using TrialItemFactory.
        /// </summary>
        /// <param name="target">Is target</param>
        /// <param name="testClickability">Check that the item is also clickable</param>
        /// <returns></returns>
        public virtual BaseTrialObject GetTargetAnswerObject(bool target, bool testClickability)
        {
            // Returns the first object, in factory order, whose item's isTarget equals target and
            // that passes the clickable test when one applies. Objects without an item are
            // skipped. Returns null if nothing matches, and throws when the module has no item
            // factory.
            if (baseModule.trialItemFactory != null)
            {
                List<BaseTrialObject> trialObjects = baseModule.trialItemFactory.activeTrialObjects;
                for (int i = 0; i < trialObjects.Count; i++)
                {
                    BaseTrialObject obj = trialObjects[i];
                    if (obj.Item == null)
                    {
                        continue;
                    }
                    if (obj.Item.isTarget == target && (!testClickability || !getTargetAnswerRequiresClickable || obj.gameObject.IsClickable()))
                    {
                        return obj;
                    }
                }
            }
            else
            {
                throw new System.InvalidOperationException(SceneManager.GetActiveScene().name + " does not use trialItemFactory but doesn't override BaseTrialBehaviour.GetTargetAnswerObject");
            }
            return null;
        }

        /// <summary>
        /// Fetches WispTarget GameObject from the correct target answer.
        /// </summary>
        /// <returns></returns>
        public virtual WispTarget GetWispTarget() {
            // Uses the default overload, so only a clickable target counts when
            // getTargetAnswerRequiresClickable is set; a target already disabled after answering
            // yields null.
            BaseTrialObject findTarget = GetTargetAnswerObject();
            if (findTarget != null) {
                return findTarget.GetComponentInChildren<WispTarget>();
            }

            return null;
        }


        /// <summary>
        /// Called when answer is found.
        /// </summary>
        protected internal virtual void EndTrial()
        {
            if (baseModule.activeTrial == null)
            {
                UnityEngine.Debug.LogError("No trial to end");
                return;
            }
            if (ItemsClickableStatus)
            {
                // Goes through baseModule.trialBehaviour, so an override of SetTrialItemsClickable
                // on the module's trial behaviour is the one that runs.
                baseModule.trialBehaviour.SetTrialItemsClickable(false);
            }
            // The result is passed to the trial counter before it may be turned into Skipped
            // below, so the counter sees the original value.
            baseModule.trialCountBehaviour.EndTrial(baseModule.trialResult);
            if (baseModule.hourGlass != null)
            {
                baseModule.hourGlass.EndTrial();
            }
            if (baseModule.replayButton != null)
            {
                // if tutorial in Use -level has completed, hide 
                // replay button no matter what
                baseModule.replayButton.SetActive(false);
            }

            // The Skipped result must be set before the Ending assignment, since the setter checks
            // for it to allow ending from a state other than Active.
            if(baseModule.trialResult == TrialResult.Undetermined) {

                // If there is no result for the trial
                // it means that without calling baseModule.trialBehaviour.SetTrialItemsClickable(false)
                // there was a case when for example the conversion tool was used and trial ended
                // from the script without level start happening.
                // This is probably recordign mode or similar

                //... but it's cleaner to simply mark skipped
                baseModule.trialResult = TrialResult.Skipped;
            }
            trialState = TrialState.Ending;
        }
        /// <summary>
        /// Play sound and wait until its finished.
        /// </summary>
        /// <returns></returns>
        protected void TrialEnding()
        {
            // Runs as the handler of the ending event. Items that are still clickable are switched
            // off here as a fallback.
            if (ItemsClickableStatus)
            {
                UnityEngine.Debug.LogWarning("Trial items still clickable in TrialEnding");
                SetTrialItemsClickable(false);
            }
            StartCoroutine(TrialFinishedRoutine());
        }

        private IEnumerator TrialFinishedRoutine()
        {
            // Waits one frame before the end animation, so other ending-event handlers run their
            // code for that frame first.
            yield return null;
            yield return StartCoroutine(PlayTrialEndAnimationRoutine());
            if (baseModule.trialSoundEngine.IsPlaying())
            {
                yield return StartCoroutine(WaitForTrialSound());
            }
            // Example: with the default 0.1 second delay and wrong-answer feedback on, a wrong
            // result waits 0.4 seconds before the next trial starts, while any other result waits
            // 0.1 seconds.
            float timeBetweenTrials = defaultTrialDelay;
            if(feedback.HasWrongTrialFeedback)
            {
                if (baseModule.trialResult == TrialResult.Wrong)
                {
                    timeBetweenTrials += 0.3f;
                }
            }

            TrialFinished(timeBetweenTrials);
        }

        /// <summary>
        /// Clears the queued sounds, then gives the current sound up to waitTime seconds to end by
        /// itself. If it is still playing, the volume fades to zero and the routine waits up to
        /// audioFadeoutTime seconds more, then stops all sounds and resets the volume. With the
        /// defaults, the worst case is about 2 seconds.
        /// </summary>
        private IEnumerator WaitForTrialSound(float waitTime = 1, float audioFadeoutTime = 1f)
        {
            var soundWaitTime = 0f;
            baseModule.trialSoundEngine.ClearQueue(true);
            while (baseModule.trialSoundEngine.IsPlaying() && soundWaitTime < waitTime)
            {
                soundWaitTime += Time.deltaTime;
                yield return null;
            }
            if (baseModule.trialSoundEngine.IsPlaying() == false)
            {
                yield break;
            }

            // The fade is skipped when the test robot runs faster than normal time, matching the
            // volume handling in StartTrialRoutine.
            if(!EkapeliInstance.testRobotActive || EkapeliInstance.robotTimeScale <= 1f)
            {
                baseModule.trialSoundEngine.TransitionAudioMixerVolume(0, audioFadeoutTime);
            }
            soundWaitTime = 0f;
            while (baseModule.trialSoundEngine.IsPlaying() && soundWaitTime < audioFadeoutTime)
            {
                soundWaitTime += Time.deltaTime;
                yield return null;
            }

            baseModule.trialSoundEngine.StopAllSounds(false);
            if (!EkapeliInstance.testRobotActive || EkapeliInstance.robotTimeScale <= 1f)
            {
                // The volume is restored at once, so a later sound is not silenced by the
                // fade-out.
                baseModule.trialSoundEngine.TransitionAudioMixerVolume(1, 0);
            }
        }

        protected virtual IEnumerator PlayTrialEndAnimationRoutine()
        {
            while (trialAnimPlaying)
            {
                yield return null;
            }
            // Only CorrectOnFirst is judged against the correct-feedback setting; every other
            // result, including Skipped, uses the wrong-feedback setting.
            bool showCorrect = baseModule.trialResult == TrialResult.CorrectOnFirst ? feedback.HasCorrectTrialFeedback : feedback.HasWrongTrialFeedback;
            yield return StartCoroutine(baseModule.HideTrialItemsAfterDelay(showCorrect, 0.66f));
            // Polls every 0.1 seconds, for about 10 seconds in total, for the in-game items to
            // disappear, then gives up and removes them by force so the trial can still finish.
            float maxWait = 10f;
            float waitInterval = 0.1f;

            WaitForSeconds waitFor = new WaitForSeconds(waitInterval);
            while (baseModule.HasIngameItems())
            {
                yield return waitFor;
                maxWait -= waitInterval;
                if (maxWait <= 0f)
                {
                    // The diagnostics are wrapped because they read fields such as
                    // activeTrial.firstTarget, which may be null. A failure while logging must not
                    // keep RemoveTrialItems from running.
                    try
                    {
                        UnityEngine.Debug.LogError("Waited too long for items to disappear");
                        UnityEngine.Debug.Log("Trial target: " + baseModule.activeTrial.firstTarget);
                        UnityEngine.Debug.Log("Trial state: " + trialState);
                        UnityEngine.Debug.Log("Trial result: " + baseModule.trialResult);
                        if (baseModule.trialItemFactory != null)
                        {
                            foreach (var leftObject in baseModule.trialItemFactory.activeTrialObjects)
                            {
                                UnityEngine.Debug.Log("Item left: " + leftObject.name);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        UnityEngine.Debug.LogException(e);
                    }
                    RemoveTrialItems();
                    break;
                }
            }
        }

        protected virtual void TrialFinished(float timeBetweenTrials = 0)
        {
            // After this assignment the state is already Ready again, and CheckToEndLevel has run,
            // so levelEnded reflects any ending it caused.
            trialState = TrialState.Finished;
            if (!baseModule.levelEnded)
            {
                BeginNextTrialSequence(timeBetweenTrials);
            }
            else
            {
                // At the end of a level, a warning is logged if items are still active, but
                // nothing is removed.
                if (baseModule.trialItemFactory != null && baseModule.GetActiveIngameObjectsCount() > 0)
                {
                    UnityEngine.Debug.LogWarning(string.Format("Found active trial objects after level ending - count: {0} (module {1})", baseModule.trialItemFactory.activeTrialObjects.Count, baseModule.name));
                }
            }
        }

        /// <summary>
        /// Returns 0 before any trial has reached Active or when there is no active trial.
        /// Otherwise it returns the real seconds since activation, which do not change with
        /// Time.timeScale.
        /// </summary>
        internal float GetCurrentTrialTime()
        {
            if (currentTrialStartedTime <= 0 || baseModule.activeTrial == null)
            {
                return 0;
            }
            return UnityEngine.Time.realtimeSinceStartup - currentTrialStartedTime;
        }

        protected void RemoveTrialItems()
        {
            if(baseModule.trialItemFactory != null)
                baseModule.trialItemFactory.ResetTrialItems();
        }

        /// <summary>
        /// A repeated value is logged but still sent to the factory. The clickable event fires only
        /// in the Active state. Without a factory, the call does nothing to ItemsClickableStatus
        /// and only warns for levels that are not DEMO levels.
        /// </summary>
        internal virtual void SetTrialItemsClickable(bool clickable) {
            if (baseModule.trialItemFactory != null)
            {
                if (ItemsClickableStatus == clickable)
                {
                    UnityEngine.Debug.LogWarning("Items clickable status is already " + clickable);
                }
                baseModule.trialItemFactory.SetTrialItemsClickable(clickable);
                if (trialState == TrialState.Active)
                {
                    trialEvents.InvokeItemsClickableEvent(clickable);
                }
                else
                {
                    UnityEngine.Debug.LogWarning(string.Format("Trying to set trial items clickable status to {0} in state {1}", clickable, trialState));
                }
                ItemsClickableStatus = clickable;
            }
            else if (baseModule.currentLevel.settings.analysisSettings.levelIntention != LevelIntention.DEMO)
            {
                Debug.LogWarning(baseModule.name + " does not have a ItemFactory!");
            }
        }

        /// <summary>
        /// The demo prefab is loaded by name from Resources. Its coroutine runs on the new object's
        /// own component and the object is destroyed once the demo ends, so this routine waits for
        /// the whole demo.
        /// </summary>
        protected internal virtual IEnumerator RunTrialDemo(Trial trialDemo)
        {
            GameObject prefab = Resources.Load<GameObject>("TrialDemoShower");
            GameObject o = UnityEngine.Object.Instantiate(prefab);
            TrialDemoShower demoScript = o.GetComponent<TrialDemoShower>();
            yield return demoScript.StartCoroutine(demoScript.RunDemo(trialDemo));
            UnityEngine.Object.Destroy(o);
        }


        /// <summary>
        /// Stop all coroutines and turn trial items unclickable.
        /// Used for in-game videos
        /// </summary>
        public virtual void AbortLevel()
        {
            // Stops only coroutines started on this component, which ends any start, ending or
            // sound-wait routine midway and leaves trialState wherever it was.
            StopAllCoroutines(); // Stop everything

            if (baseModule != null && baseModule.trialItemFactory != null)
            {
                // The factory is called directly, so ItemsClickableStatus is left unchanged and no
                // clickable event fires.
                baseModule.trialItemFactory.SetTrialItemsClickable(false);
            }
        }
    }

}
