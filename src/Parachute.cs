using QuateVia.avatar;
using QuateVia.avatar.items;
using Prime31.GoKitLite;
using UnityEngine;

[RequireComponent(typeof(PlayerAvatar))]
public class Parachute : MonoBehaviour
{
    private static readonly int AVATAR_PARACHUTE_TRIGGER_ID = Animator.StringToHash("DeployParachute");

    public PlayerAvatar avatar;

    public WearableItem parachuteItem;

    private Animator animator;
    private GameObject instantiatedParachuteObject;

    public Vector3 droppingSpeed = new Vector3(0, -4.0f, 0);
    private const float VERTICAL_DROP_SPEED = 4f;
    private const float DROP_DISTANCE = 40f;

    /// <summary>
    /// Needs an Animator in the children and both avatar and parachuteItem set.
    /// </summary>
    public void Deploy()
    {
        // get animator from the (instantiated) avatar object
        this.animator = GetComponentInChildren<Animator>();

        // play parachute deploying anim
        animator.SetTrigger(AVATAR_PARACHUTE_TRIGGER_ID);

        // get instantiated parachute object
        this.instantiatedParachuteObject = avatar.WearItem(parachuteItem.gameObject, false, true);

        // make parachute basically not visible at first
        instantiatedParachuteObject.transform.localScale = Vector3.one * 0.01f;

        // set parent to be null so that we basically move in the world space after the wear event
        this.transform.parent = null;

        // Travels 40 units along droppingSpeed at its magnitude; the default (0, -4, 0) gives 10
        // s. A zero vector is not allowed.
        var duration = DROP_DISTANCE / droppingSpeed.magnitude;
        GoKitLite.instance.positionTo(this.transform, duration, transform.position + (droppingSpeed.normalized * DROP_DISTANCE)).setEaseFunction(GoKitLiteEasing.Linear.EaseNone);
    }
    void Update()
    {
        if (animator != null && this.instantiatedParachuteObject != null && animator.IsInTransition(0))
        {
            // set scale of the parachute to follow the transition progress
            var animatorTransitionInfo = animator.GetAnimatorTransitionInfo(0);
            // The parachute scale follows the layer 0 transition, clamped so it never reaches
            // zero. Once the transition ends it keeps the last value.
            var scale = Mathf.Clamp(animatorTransitionInfo.normalizedTime, 0.01f, 1f);
            instantiatedParachuteObject.transform.localScale = Vector3.one * scale;
        }
    }
}
