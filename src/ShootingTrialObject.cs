using UnityEngine;

/// <summary>
/// Instance of a target item in the shooting range task.
/// </summary>
[RequireComponent(typeof(RotatingItem))]
public class ShootingTrialObject : TrialObject {

    public RotatingItem rotatingItem;

    /// <summary>
    /// Resets TrialObject to be used.
    /// </summary>
    private void Reset(ShootingTrialObject trialObject) {
        trialObject.ResetTrialObject();
    }

    /// <summary>
    /// Resets TrialObject to be used.
    /// </summary>
    public override void ResetTrialObject() {
        rotatingItem.ResetRotation();
        gameObject.SetClickable(false);

        base.ResetTrialObject();
    }
}
