/*
 * Sets the adaptation's preferred trial difficulty while the card is active and resets it to
 * DEFAULT on expiry. The card can be used only when the base allows it and adaptation supports
 * trial difficulty. A HARD choice sets one bonus coin at each trial start. The first trial end
 * after use does not count against the card's duration.
 */
using UnityEngine;
using QuateVia.adaptation;

public class TrialDifficultyCardBehaviour : ExpiringTrialCardBehaviour
{
    public TrialDifficulty trialDifficulty;

    protected override bool CardUsed
    {
        get { return cardUsed; }
    }

    private bool isFirstTrial = false;
    private bool cardUsed = false;

    public override bool CanUse()
    {
        if (!base.CanUse()) return false;
        if (!Adaptation.IsTrialDifficultySupported()) return false;
        return true;
    }

    public override bool Use()
    {
        bool use = CanUse();
        if (use)
        {
            Adaptation.PreferredTrialDifficulty = trialDifficulty;
            // This makes the next OnTrialEnded skip the duration reduction once.
            isFirstTrial = true;
            cardUsed = true;
        }
        return use;
    }

    protected override void OnExpire()
    {
        base.OnExpire();
        Adaptation.PreferredTrialDifficulty = TrialDifficulty.DEFAULT;
    }

    protected override void OnTrialStarted()
    {
        base.OnTrialStarted();
        if (trialDifficulty == TrialDifficulty.HARD)
        {
            gameModule.BonusCoins = 1;
        }
    }

    protected override void OnTrialEnded(out bool reduceDurationOnTrial)
    {
        // Don't reduce the duration for the first trial
        if (isFirstTrial)
        {
            reduceDurationOnTrial = false;
            isFirstTrial = false;
        }
        else
        {
            base.OnTrialEnded(out reduceDurationOnTrial);
        }
    }
}
