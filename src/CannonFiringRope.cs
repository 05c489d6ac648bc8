/// <summary>
/// Links a rope between a cannon and an avatar's right hand with two joints. Detaching either end
/// destroys that joint and turns on every collider under the rope, inactive ones included. Yank
/// fires the avatar's "Fire" animator trigger.
/// </summary>
public class CannonFiringRope : UnityEngine.MonoBehaviour {
	private static readonly int AVATAR_FIRING_TRIGGER_ID = UnityEngine.Animator.StringToHash("Fire");

	private UnityEngine.Animator avatarAnimator;

	[UnityEngine.SerializeField]
	private UnityEngine.Joint cannonJointToRope;

	[UnityEngine.SerializeField]
	private UnityEngine.Joint ropeJointToAvatar;

	[UnityEngine.SerializeField]
	private UnityEngine.Rigidbody ropePlayerJoint;

	public UnityEngine.Transform avatar;
	
	private void Start() {
		// Start moves the rope's hand end under the avatar bone named "RightHand" and snaps it to
		// that bone's origin, so it follows the hand animation.
		avatarAnimator = avatar.GetComponentInChildren<UnityEngine.Animator>();
		var avatarRightHand = avatar.FindTransformInChildren ("RightHand");
		ropePlayerJoint.transform.parent = avatarRightHand;
		ropePlayerJoint.transform.localPosition = UnityEngine.Vector3.zero;
	}

	public void DetachFromCannon() {
		cannonJointToRope.connectedBody = null;
		Destroy (cannonJointToRope);
		EnableColliders ();
	}

	public void DetachFromAvatar() {
		ropeJointToAvatar.connectedBody = null;
		Destroy (ropeJointToAvatar);
		EnableColliders ();
	}

	private void EnableColliders() {
		var colliders = GetComponentsInChildren <UnityEngine.Collider> (true);
		foreach (var collider in colliders) {
			collider.enabled = true;
		}
	}

	public void Yank() {
		avatarAnimator.ResetTrigger (AVATAR_FIRING_TRIGGER_ID);
		avatarAnimator.SetTrigger (AVATAR_FIRING_TRIGGER_ID);
	}
}
