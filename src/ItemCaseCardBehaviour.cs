/*
 * Rewrites the shown text of each active trial object into upper or lower case, when the card is
 * used and again when each trial starts. For each object it looks for a TextMesh Pro text first
 * and a TextMesh second. Each kind is searched for among the child components and then on a child
 * transform named "Text". An object with neither kind is skipped after a warning. Any setting
 * other than UpperCase or LowerCase makes the rewrite do nothing.
 */
using UnityEngine;
using QuateVia.game;
using QuateVia.adaptation;

public class ItemCaseCardBehaviour : ExpiringTrialCardBehaviour
{
    protected override bool CardUsed
    {
        get { return cardUsed; }
    }

    public ItemCase changeTextCaseTo = ItemCase.UpperCase;

    private bool cardUsed = false;

	void Awake ()
    {
	    // This only warns; the card can still be used, but its rewrite returns early.
	    if (changeTextCaseTo != ItemCase.UpperCase && changeTextCaseTo != ItemCase.LowerCase)
        {
            Debug.LogWarning("'Change Text Case To' should be either UPPER_CASE or LOWER_CASE.");
        }
	}
    
    public override bool Use()
    {
        bool use = CanUse();
        if (use)
        {
            ProcessTrialItemTexts();
            cardUsed = true;
        }
        return use;
    }

    /// <summary>
    /// This only defers to the base, so text already changed is not restored on expiry.
    /// </summary>
    protected override void OnExpire()
    {
        base.OnExpire();
    }

    protected override void OnTrialStarted()
    {
        base.OnTrialStarted();
        ProcessTrialItemTexts();
    }

    private void ProcessTrialItemTexts()
    {
        if (changeTextCaseTo != ItemCase.UpperCase && changeTextCaseTo != ItemCase.LowerCase)
        {
            return;
        }

        for (int i = 0; i < gameModule.trialItemFactory.activeTrialObjects.Count; i++)
        {
            BaseTrialObject obj = gameModule.trialItemFactory.activeTrialObjects[i];

            TextMesh textMesh = null;
            // A TMP text wins; a TextMesh is looked for only when no TMP text is found, so one
            // component per object is rewritten.
            TMPro.TMP_Text tmp = obj.GetComponentInChildren<TMPro.TMP_Text>();
            if (!tmp)
            {
                Transform text = obj.transform.FindTransformInChildren("Text");
                if (text)
                {
                    tmp = text.GetComponent<TMPro.TMP_Text>();
                }
            }
            if (!tmp)
            {
                textMesh = obj.GetComponentInChildren<TextMesh>();
                if (!textMesh)
                {
                    Transform text = obj.transform.FindTransformInChildren("Text");
                    if (text)
                    {
                        textMesh = text.GetComponent<TextMesh>();
                    }
                }
            }

            if (!tmp && !textMesh)
            {
                Debug.LogWarning("Couldn't find text mesh for item " + obj);
                continue;
            }

            string itemText = string.Empty;
            if (tmp != null)
            {
                itemText = tmp.text;
            }
            else
            {
                itemText = textMesh.text;
            }
            switch (changeTextCaseTo)
            {
                case ItemCase.UpperCase:
                    // Invariant casing gives the same result whatever the device culture, for
                    // example "cat" becomes "CAT".
                    itemText = itemText.ToUpperInvariant();
                    break;
                case ItemCase.LowerCase:
                    itemText = itemText.ToLowerInvariant();
                    break;
                default:
                    break;
            }
            // The text is written back to the component it was read from.
            if (tmp != null)
            {
                tmp.text = itemText;
            }
            else
            {
                textMesh.text = itemText;
            }
        }
    }
}
