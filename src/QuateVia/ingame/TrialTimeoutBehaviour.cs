/*
 * Times each active trial with a Stopwatch and raises timeoutEvent once the elapsed time exceeds
 * the limit. Start subscribes to the trial's active and ending events and to game pause, and Init
 * supplies the limit, an optional start delay, text fading and an optional adaptive limit. When a
 * trial turns active, Update counts the delay down on unscaled time before starting the timer;
 * while the timer runs, Update drives the hourglass and fades the trial texts. Ending a trial
 * stops the timer and blocks a delayed start, and a pause stops the Stopwatch until the game
 * continues.
 */
using System;
using System.Diagnostics;
using QuateVia.levels;
using UnityEngine;

namespace QuateVia.ingame
{
    /// <summary>
    /// Cancels trial after given timeout value.
    /// </summary>
    public class TrialTimeoutBehaviour : BaseBehaviour
    {
        private Stopwatch timer;

        /// <summary>
        /// Records whether the timer should resume when a pause ends: it is set when the timer
        /// starts or is stopped by a pause, and cleared on trial end or timeout.
        /// </summary>
        bool timerWasRunning;
        ReadingSpeedAjuster timeoutAdjuster;

        float timeoutValue;
        float timeoutDelay;
        /// <summary>
        /// Seconds left before the timer starts. It is positive only while a delay is pending, and
        /// it is set to -1 after a timeout so the countdown cannot start the timer again.
        /// </summary>
        float remainingDelay;

        /// <summary>
        /// Set by TrialEnding so that a delay running out after the trial has ended does not start
        /// the timer.
        /// </summary>
        bool trialEnded;

        private void Start()
        {
            timer = new Stopwatch();

            baseModule.trialBehaviour.trialEvents.TrialActiveEvent += TrialActive;
            baseModule.trialBehaviour.trialEvents.TrialEndingEvent += TrialEnding;
            Game.Instance.PauseEvent += PauseListener;
        }

        /// <summary>
        /// Initializes TrialTimeoutBehaviour using specified trial settings
        /// </summary>
        /// <param name="trialSettings">Trial settings.</param>
        public void Init(LevelSettings.TrialSettings trialSettings)
        {
            timeoutValue = trialSettings.trialTimeout;
            timeoutDelay = trialSettings.trialTimeoutDelay;

            if (trialSettings.fadeTexts)
            {
                fadingText = true;
            }

            if (trialSettings.adaptiveTimeout)
            {
                timeoutAdjuster = new ReadingSpeedAjuster();
                // Finished trials feed their result to the adjuster only when adaptive timeout is
                // on, since TrialFinished uses the adjuster without a null check.
                baseModule.trialBehaviour.trialEvents.TrialFinishedEvent += TrialFinished;
            }
        }

        /// <summary>
        /// Timeout event to cancel the trial.
        /// </summary>
        public event DefaultDelegate timeoutEvent;

        /// <summary>
        /// If true, text items in the scene will fade as timeout nears
        /// </summary>
        /// <value><c>true</c> if fading text; otherwise, <c>false</c>.</value>
        public bool fadingText { get; set; }

        void OnDestroy()
        {
            // Unsubscribes from pause only while the game still exists.
            if (!Game.Exited)
            {
                Game.Instance.PauseEvent -= PauseListener;
            }
        }

        void Update()
        {
            if (remainingDelay > 0 && !Game.Paused)
            {
                // Unscaled time keeps the delay independent of the time scale, and the Game.Paused
                // check holds the countdown during pauses.
                remainingDelay -= Time.unscaledDeltaTime;

                if (remainingDelay <= 0)
                {
                    // Delay ended
                    StartTimer();
                }
            }

            if (timer.IsRunning)
            {
                double timerSeconds = timer.Elapsed.TotalSeconds;

                if (baseModule.hourGlass != null && baseModule.hourGlass.Type == HourGlass.HourGlassType.TrialTimeout)
                {
                    baseModule.hourGlass.CurrentTime = (float)timerSeconds;
                }

                // Exceeding the limit stops the timer and clears the resume and delay state before
                // the event fires, so a later unpause or a leftover delay cannot restart it.
                if (timerSeconds > timeoutValue)
                {
                    UnityEngine.Debug.Log("Trial TIMEOUT " + timer.Elapsed.TotalSeconds);
                    SetTextAlpha(1.0f);
                    timer.Stop();
                    timerWasRunning = false;
                    remainingDelay = -1;

                    if (timeoutEvent != null)
                    {
                        timeoutEvent();
                    }
                }
                else if (fadingText)
                {
                    // Adjust text alpha
                    var alpha = (float)(1.0 - timer.Elapsed.TotalSeconds / timeoutValue);
                    // Alpha falls linearly with elapsed time: with a 10 second limit, 2.5 seconds
                    // elapsed gives 0.75, and the value nears 0 just before the timeout.
                    SetTextAlpha(alpha);
                }
            }
        }

        /// <summary>
        /// Sets the text alpha of all text objects.
        /// </summary>
        /// <param name="alpha">Alpha.</param>
        void SetTextAlpha(float alpha)
        {
            int size = baseModule.trialItemFactory.activeTrialObjects.Count;
            for (int i = 0; i < size; i++)
            {
                var obj = baseModule.trialItemFactory.activeTrialObjects[i];

                // Set text alpha
                if (obj.text != null)
                {
                    obj.text.alpha = alpha;
                }
            }
        }

        void TrialActive()
        {
            trialEnded = false;

            if (fadingText)
            {
                // fading text is enabled, so reset text alphas to opaque

                SetTextAlpha(1.0f);
            }

            // A zero or negative delay starts timing at once. Otherwise the timer is reset and the
            // hourglass hidden until Update finishes the countdown.
            remainingDelay = timeoutDelay;
            if (remainingDelay <= 0)
            {
                StartTimer();
            }
            else
            {
                timer.Reset();
                timer.Stop();
                if (baseModule.hourGlass != null) baseModule.hourGlass.visible = false;
            }

            if (timeoutAdjuster != null)
            {
                // With adaptive timeout, the limit is recomputed from the current trial's items
                // each time a trial becomes active.
                timeoutValue = timeoutAdjuster.GetValue(baseModule.trialItemFactory.activeTrialObjects);
            }
        }

        private void StartTimer()
        {
            if (trialEnded) return;

            timer.Reset();
            timer.Start();
            timerWasRunning = true;
            if(baseModule.hourGlass != null)
            {
                baseModule.hourGlass.StartHourglass(timeoutValue);
                // Called after hourglass start to make the timer scale to the default size
                baseModule.hourGlass.visible = true;
            }
        }

        void TrialEnding()
        {
            timerWasRunning = false;
            timer.Stop();

            trialEnded = true;

            if (baseModule.hourGlass != null) baseModule.hourGlass.visible = false;
        }

        void TrialFinished()
        {
            timeoutAdjuster.UpdateValue(baseModule.trialResult);
        }

        /// <summary>
        /// Only a timer that is running when the pause begins is stopped, and only one marked to
        /// resume is restarted, so the paused time is not counted toward the timeout.
        /// </summary>
        void PauseListener(bool value, PauseCause cause)
        {
            if(value)
            {
                // Pause
                if(timer.IsRunning)
                {
                    timerWasRunning = true;
                    timer.Stop();
                }
            }
            else
            {
                // Continue
                if (timerWasRunning) timer.Start();
            }
        }
    }
}
