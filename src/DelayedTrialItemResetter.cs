using System.Collections;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Requires a BaseTrialObject on the same object, cached in Awake and reset once the delay has
/// passed.
/// </summary>
[RequireComponent(typeof(BaseTrialObject))]
public class DelayedTrialItemResetter : MonoBehaviour
{
	private BaseTrialObject trialObject;
	private bool _isResetting = false;

    public bool IsResetting { get { return _isResetting; } }

    /// <summary>
    /// The factory of the parent item. Set on item creation
    /// </summary>
    public BaseItemFactory factory;

    private UnityEngine.Coroutine resetRoutine;

    void Awake()
	{
		trialObject = GetComponent<BaseTrialObject>();		
	}

	/// <summary>
	/// Helper call to set up this feature
	/// </summary>
	public static void AddDelayedResetToTarget(GameObject target, BaseItemFactory factory, float delay)
	{
        // The item component is dereferenced here without a null check, so the target must carry a
        // BaseTrialObject.
        var itemComp = target.GetComponent<BaseTrialObject>();
		// Do not add if the item is inactive, the add would cause a warning
		// (Items can be deactivated by removal or time out)
		if (itemComp.ItemState != BaseTrialObject.TrialItemState.DEACTIVATED)
		{

            if (itemComp.gameObject.activeInHierarchy)
            {
                // Reuses an existing resetter, so calling this twice restarts the countdown
                // instead of running two resets.
                var resetter = target.AddOrGetComponent<DelayedTrialItemResetter>();
                resetter.factory = factory;

                // Stop old one (needed if the component is still active for a removed item)
                resetter.StopDelayedReset(); 

                // Start new one
                resetter.resetRoutine = resetter.StartCoroutine(resetter.DoDelayedReset(delay));
            }
            else
            {
                // can we really reset this right away?
                UnityEngine.Debug.LogWarning("Item " + target.name + " is disabled, resetting immediately");

                // if there is a factory then use it...
                if (factory != null)
                {
                    factory.ResetItemObject(itemComp);
                }
                // maybe just reset the trial object?
                else if (itemComp != null)
                {
                    itemComp.ResetTrialObject();
                }
            }
		}
	}

    /// <summary>
    /// Call when interrupting resetter.
    /// Care for item reactivation must be taken!
    /// </summary>
	public void StopDelayedReset()
    {
        if (resetRoutine != null)
        {
            StopCoroutine(resetRoutine);
            resetRoutine = null;
        }
        _isResetting = false;
    }
	
	/// <summary>
	/// A delay of zero or less resets in the same frame the coroutine is started, without yielding.
	/// </summary>
	public IEnumerator DoDelayedReset(float delay = 0)
	{
        _isResetting = true;

        if (delay > 0)
        {
            yield return new WaitForSeconds(delay);
        }

        if (factory != null)
        {
	        factory.ResetItemObject(trialObject);
		}
        else // Reset with its own logic
        {
            // Looked up again rather than using the cached field, so this also works if the
            // coroutine runs before Awake set it.
            BaseTrialObject resetObj = GetComponent<BaseTrialObject>();

            if(resetObj != null)
            {
                resetObj.ResetTrialObject();
            }
        }

        // Only reached when the coroutine finishes; a stopped routine has the flag cleared by
        // StopDelayedReset instead.
        _isResetting = false;
    }
}
