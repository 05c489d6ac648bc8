/*
 * LookThroughTelescope runs a coroutine that aims the avatar's eyes at telescopeEnd, fires the
 * telescope animation trigger, then polls until the animator is back in Idle and frees the eyes.
 * Start must have found the eye follower and animator first.
 */
using UnityEngine;
using Animator = UnityEngine.Animator;
using EyeFollower = QuateVia.avatar.EyeFollower;

public class StarGameAvatar : MonoBehaviour {
    private static readonly int AVATAR_LOOK_ANIMATION_ID = Animator.StringToHash("LookThroughTelescope");
    private const string AVATAR_IDLE_STATE_NAME = "Idle";
    internal Animator avatarAnimator;
    private EyeFollower avatarEyes;
    public Transform telescopeEnd;
    // Use this for initialization
    void Start() {
        avatarEyes = gameObject.GetComponent<EyeFollower>();
        avatarAnimator = gameObject.GetComponentInChildren<Animator>();

        if (avatarAnimator == null) {
            Debug.LogError("Unable to find Animator instance in object " + this);
        }
    }

    public void LookThroughTelescope() {
        StartCoroutine(LookThroughTelescopeRoutine());
    }


    private System.Collections.IEnumerator LookThroughTelescopeRoutine() {
        avatarEyes.lookAt = telescopeEnd;
        avatarAnimator.SetTrigger(AVATAR_LOOK_ANIMATION_ID);
        var stateInfo = avatarAnimator.GetCurrentAnimatorStateInfo(0);
        // Checking the still-set trigger keeps the loop from ending at once, since right after
        // SetTrigger the layer may still report Idle; it then polls every half second.
        while (!stateInfo.IsName(AVATAR_IDLE_STATE_NAME) || avatarAnimator.GetBool(AVATAR_LOOK_ANIMATION_ID)) {
            yield return new WaitForSeconds(0.5f);
            stateInfo = avatarAnimator.GetCurrentAnimatorStateInfo(0);
        }
        avatarEyes.lookAt = null;
    }
}
