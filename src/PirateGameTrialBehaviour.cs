/*
 * Trial behaviour for the balloon game, reaching the module through Module, which casts baseModule
 * to PirateGame once and caches it. The end-of-trial routine waits until baseModule's trial
 * behaviour no longer flags an animation, then clears lastSelectedTrialTarget if that balloon was
 * hit, and then runs the base end animation. ShowBalloons is a coroutine that holds
 * trialAnimPlaying while every active balloon finishes rising or dropping. It then labels each
 * balloon, fades its text in, lets it drift, tints its particles, and plays the trial instruction.
 */
using UnityEngine;
using System.Collections;
using QuateVia.ingame;
using System.Collections.Generic;

public class PirateGameTrialBehaviour : BaseTrialBehaviour
{
    private PirateGame _module;
    public PirateGame Module
    {
        get
        {
            if (_module == null)
            {
                _module = (PirateGame) baseModule;
            }
            return _module;
        }
    }

    protected override IEnumerator PlayTrialEndAnimationRoutine()
    {
        while (baseModule.trialBehaviour.trialAnimPlaying)
        {
            yield return null;
        }
        for (int i = Module.trialItemFactory.activeTrialObjects.Count - 1; i >= 0; i--)
        {
            var balloon = Module.trialItemFactory.activeTrialObjects[i].GetComponent<HotAirBalloon>();
            // The selection is cleared only when the selected balloon is one of the hit ones. A
            // selected balloon that was not hit stays selected.
            if (balloon.isHit && balloon == Module.lastSelectedTrialTarget)
            {
                Module.lastSelectedTrialTarget = null;
            }
        }
        yield return StartCoroutine(base.PlayTrialEndAnimationRoutine());
    }

    public IEnumerator ShowBalloons()
    {
        trialAnimPlaying = true;

        // The components are gathered once, so the polling loop below does not call GetComponent
        // every frame.
        List<HotAirBalloon> balloons = new List<HotAirBalloon>(Module.trialItemFactory.activeTrialObjects.Count);

        for (int i = 0; i < Module.trialItemFactory.activeTrialObjects.Count; i++)
        {
            var trialTarget = Module.trialItemFactory.activeTrialObjects[i];
            var balloon = trialTarget.GetComponent<HotAirBalloon>();
            balloons.Add(balloon);
        }

        int movingBalloons;
        // Counts moving balloons and yields each pass, so even when none are moving the labels are
        // applied no earlier than the next frame.
        do
        {
            movingBalloons = 0;
            for (int i = 0; i < balloons.Count; i++)
            {
                var balloon = balloons[i];
                if (balloon.IsRising || balloon.IsDropping)
                {
                    movingBalloons++;
                }
            }
            yield return null;
        }
        while (movingBalloons > 0);

        for (int i = 0; i < balloons.Count; i++)
        {
            // Indexes activeTrialObjects with the same i as balloons. This relies on that list
            // keeping its order and count since the balloons were collected.
            var trialTarget = Module.trialItemFactory.activeTrialObjects[i];
            var balloon = balloons[i];
            balloon.name = trialTarget.Item.RichText;
            balloon.FadeText(false, 0.25f);
            balloon.enableDrifting = true;
            balloon.ParticleTintColor = Module.ParticleTintColor;
        }

        baseModule.PlayTrialInstruction();
        trialAnimPlaying = false;
    }
}
