/*
 * Measures, for each trial, the total trial time, the part of it during which items were
 * clickable, and the time spent paused, using three stopwatches driven by trial events and the
 * game's pause event. TrialStarting resets all three and starts the trial watch; TrialFinished
 * stops them, so the values stay readable until the next trial starts. Pausing stops the trial
 * watches and starts the pause watch, and resuming restarts only the watches whose flags show they
 * were running. Dispose detaches only the pause handler.
 */
using System;
using System.Diagnostics;
using QuateVia;
using QuateVia.ingame;

public class TrialTimeCounter : IDisposable
{
    private BaseTrialBehaviour trialBehaviour;

    private bool calculatingTrialTime;
    private bool calculatingActiveTime;

    private Stopwatch trialTimeWatch = new Stopwatch();
    private Stopwatch trialSelectableTimeWatch = new Stopwatch();
    private Stopwatch pauseWatch = new Stopwatch();

    /// <summary>
    /// The accumulated time spent in trials.
    /// </summary>
    public TimeSpan trialTime { get { return trialTimeWatch.Elapsed; } }
    public TimeSpan trialSelectableTime { get { return trialSelectableTimeWatch.Elapsed; } }
    public TimeSpan pauseTime { get { return pauseWatch.Elapsed; } }

    public TrialTimeCounter()
    {
        // The trial game must exist; without it an exception is thrown before anything is
        // subscribed.
        BaseTrialGame game = GameModule.FindModule<BaseTrialGame>();
        if (game == null)
        {
            throw new InvalidOperationException("TrialTimeCounter could not find BaseTrialGame");
        }

        trialBehaviour = game.trialBehaviour;
        trialBehaviour.trialEvents.TrialStartingEvent += TrialStarting;
        trialBehaviour.trialEvents.TrialFinishedEvent += TrialFinished;
        trialBehaviour.trialEvents.ItemsClickableEvent += TrialItemsClickable;
        
        Game.Instance.PauseEvent += PauseEvent;
    }

    public void Dispose()
    {
        // Game.Instance is not touched once the game has exited.
        if (!Game.Exited)
        {
            Game.Instance.PauseEvent -= PauseEvent;
        }
    }

    private void TrialStarting()
    {
        calculatingTrialTime = true;

        // The pause watch is reset here rather than at finish, so it counts only pauses within the
        // current trial.
        pauseWatch.Reset();
        trialTimeWatch.Reset();
        trialSelectableTimeWatch.Reset();

        trialTimeWatch.Start();
    }

    private void TrialFinished()
    {
        calculatingTrialTime = false;

        trialTimeWatch.Stop();
        trialSelectableTimeWatch.Stop();
        pauseWatch.Stop();
    }

    /// <summary>
    /// The flag records whether clickable time should resume after a pause.
    /// </summary>
    private void TrialItemsClickable(bool value)
    {
        if (value)
        {
            calculatingActiveTime = true;
            trialSelectableTimeWatch.Start();
        }
        else
        {
            calculatingActiveTime = false;
            trialSelectableTimeWatch.Stop();
        }
    }

    private void PauseEvent(bool pauseStatus, PauseCause cause)
    {
        if (pauseStatus)
        {
            // Pause time counts only while a trial runs; the flags, not the watches, record what
            // to restart, so a pause while items are clickable resumes both trial watches.
            if (calculatingTrialTime)
            {
                pauseWatch.Start();
            }

            trialTimeWatch.Stop();
            trialSelectableTimeWatch.Stop();
        }
        else
        {
            pauseWatch.Stop();
            if (calculatingTrialTime)
            {
                trialTimeWatch.Start();

                if (calculatingActiveTime)
                {
                    trialSelectableTimeWatch.Start();
                }
            }
        }
    }
}
