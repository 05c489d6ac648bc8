/*
 * Adds a MagnifyText component to each active trial object when the card is used and at each trial
 * start. On expiry it destroys those components and every other registered instance, so the texts
 * return to their read sizes.
 */
using UnityEngine;

public class MagnifyingGlassCardBehaviour : ExpiringTrialCardBehaviour
{

    protected override bool CardUsed
    {
        get { return cardUsed; }
    }

    private bool cardUsed = false;
    
    public override bool Use()
    {
        bool use = CanUse();
        if (use)
        {
            MagnifyTrialItemTexts();
            cardUsed = true;
        }
        return use;
    }

    protected override void OnExpire()
    {
        base.OnExpire();
        for (int i = 0; i < gameModule.trialItemFactory.activeTrialObjects.Count; i++)
        {
            MagnifyText mt = gameModule.trialItemFactory.activeTrialObjects[i].GetComponent<MagnifyText>();
            if (mt)
            {
                Destroy(mt);
            }
        }
        // This also catches instances on objects that are no longer among the active trial
        // objects.
        MagnifyText.DestroyInstances();
    }

    protected override void OnTrialStarted()
    {
        base.OnTrialStarted();
        MagnifyTrialItemTexts();
    }

    private void MagnifyTrialItemTexts()
    {
        for (int i = 0; i < gameModule.trialItemFactory.activeTrialObjects.Count; i++)
        {
            GameObject obj = gameModule.trialItemFactory.activeTrialObjects[i].gameObject;
            obj.AddOrGetComponent<MagnifyText>();
        }
    }
}
