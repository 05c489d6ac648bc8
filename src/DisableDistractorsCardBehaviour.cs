/*
 * Puts some non-target trial objects into the disabled state, both when the card is used and when
 * a trial starts. Each call to DisableDistractors first stops pending routines and clears the
 * previous picks. It then starts one delayed coroutine per chosen object on the game module. Those
 * coroutines, and the fade coroutines they may start, are kept in one static list so OnTrialEnding
 * can stop them all together. OnTrialEnded reports whether anything was picked, so the card's
 * duration only shrinks when a distractor was disabled.
 */
using UnityEngine;
using QuateVia.game;
using System.Collections.Generic;
using System.Collections;

public class DisableDistractorsCardBehaviour : ExpiringTrialCardBehaviour
{
    /// <summary>
    /// This is the upper bound on picks per call. Because the count is checked only after adding, a
    /// value of 0 or less still picks one object.
    /// </summary>
    public int disableDistractors = 1; // Max amount to disable
    public float disableDelay = 1f;

    /// <summary>
    /// This list is static and shared by every instance. It holds both the delay routines and the
    /// fade routines so one stop call ends them all.
    /// </summary>
    private static List<IEnumerator> disableRoutines = new List<IEnumerator>();

    protected override bool CardUsed
    {
        get { return cardUsed; }
    }

    private bool cardUsed = false;
    private List<BaseTrialObject> disabledDistractors = new List<BaseTrialObject>();

    void Awake()
    {
    }
    
    public override bool Use()
    {
        bool use = CanUse();
        if (use)
        {
            cardUsed = true;
            DisableDistractors();
        }
        return use;
    }

    protected override void OnTrialStarted()
    {
        // In case the setting is done too late for level timing etc.
        DisableDistractors();
        base.OnTrialStarted();
    }

    protected override void OnTrialEnding()
    {
        base.OnTrialEnding();
        StopDisableRoutines();
    }

    /// <summary>
    /// The base's out value is computed first and then replaced, so only the pick count decides.
    /// </summary>
    protected override void OnTrialEnded(out bool reduceDurationOnTrial)
    {
        base.OnTrialEnded(out reduceDurationOnTrial);

        // Don't reduce duration if nothing was disabled
        reduceDurationOnTrial = (disabledDistractors.Count > 0);
        // The list is cleared after its count is read, so the next trial starts with no picks.
        disabledDistractors.Clear();
    }

    private void StopDisableRoutines()
    {
        for (int i = 0; i < disableRoutines.Count; i++)
        {
            // Each routine is stopped through the same IEnumerator reference that was passed to
            // StartCoroutine.
            gameModule.StopCoroutine(disableRoutines[i]);
        }
        disableRoutines.Clear();
    }

    private void DisableDistractors()
    {
        // Stopping first means that calling this twice, from Use and then OnTrialStarted, leaves
        // no earlier delayed routine pending.
        StopDisableRoutines();
        disabledDistractors.Clear();

        for (int i = 0; i < gameModule.trialItemFactory.activeTrialObjects.Count; i++)
        {
            BaseTrialObject to = gameModule.trialItemFactory.activeTrialObjects[i];
            DelayedTrialItemResetter resetter = to.GetComponent<DelayedTrialItemResetter>();
            if (resetter != null && resetter.IsResetting)
            {
                // No need to make this object disabled since it's resetting away. Continue to the next one.
                continue;
            }

            if (!to.Item.isTarget)
            {
                // The routine is recorded in the list before it starts, so a later stop can find
                // it.
                IEnumerator c =  DisableTrialObject(to, disableDelay);
                disableRoutines.Add(c);
                gameModule.StartCoroutine(c);

                disabledDistractors.Add(to);

                if (disabledDistractors.Count >= disableDistractors)
                {
                    break;
                }
            }
        }
    }

    private IEnumerator DisableTrialObject(BaseTrialObject trialObject, float delay)
    {
        if (delay > 0f)
        {
            yield return new WaitForSeconds(delay);
        }
        // The state is set only after the wait, so a routine stopped during the delay never
        // disables its object.
        trialObject.ItemState = BaseTrialObject.TrialItemState.DISABLED;
        if (trialObject.IsFadeSupported())
        {
            IEnumerator c = trialObject.Fade();
            // The fade is added to the same list, so it is stopped with the rest when the trial is
            // ending.
            disableRoutines.Add(c);
            gameModule.StartCoroutine(c);
        }
    }
}
