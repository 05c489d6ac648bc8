/*
 * Lowers a ladder under a sky light onto a floor position, reels it back up, and hangs a player
 * avatar on it through physics joints. DropLadderAt activates the object, fades the light in, and
 * tweens the top joint's connected anchor down from the drop height to the stored floor Y.
 * ReelLadderUp tweens that anchor back up and fades the light out, then stops the godrays. The
 * stored tween ids let Animating test the running tween, and let ReelLadderUp and OnDestroy stop
 * the tweens.
 */
using UnityEngine;
using Prime31.GoKitLite;
using QuateVia.avatar;

public class TempleGameLadder : MonoBehaviour {
	[SerializeField]
	private Light skyLight;
	[SerializeField]
	private Joint ladderTopJoint;
	public Transform avatarAttachPointFront;
	public Transform avatarAttachPointBack;
	public Transform ladderSideMarker;
	[SerializeField]
	private ParticleSystem godrays;
	[SerializeField]
	private float ladderAnimHeightDown = 7.5f;
	[SerializeField]
	private float ladderAnimHeightUp = 10;
	[SerializeField]
	private float ladderAnimDurationDown = 2f;
	[SerializeField]
	private float ladderAnimDurationUp = 2f;
	[SerializeField]
	private Vector3 attachImpulse = new Vector3(0, 0, 10);

	public bool Animating {
		get {
			// tweenID stays 0 until the first drop, so Animating is false before any drop and
			// after the GoKitLite tween finishes.
			return tweenID > 0 && GoKitLite.HasInstance && GoKitLite.instance.isTweenActive(tweenID);
		}
	}

	private float origY;
	private int tweenID;
	private int lightTweenID;

	private void Awake() {
		// The scene Y is read before hiding the object. It becomes the floor height that both the
		// joint anchor and the sky light move to.
		origY = transform.position.y;
		// The ladder stays inactive until DropLadderAt turns it on.
		this.gameObject.SetActive(false);
	}

	private void OnDestroy() {
		if(GoKitLite.HasInstance) {
			GoKitLite.instance.stopTween(tweenID, false);
			GoKitLite.instance.stopTween(lightTweenID, false);
		}
	}

	public void DropLadderAt(Vector3 pos, float dropAngle) {
		transform.position = new Vector3(pos.x, ladderAnimHeightDown, pos.z);
		// Rotate adds to the current rotation, so each drop adds its angle to any earlier one.
		transform.Rotate(new Vector3(0, dropAngle, 0));
		skyLight.transform.position = new Vector3(pos.x, origY, pos.z);
		this.gameObject.SetActive(true);

		skyLight.intensity = 0f;
		var lightProp = new FloatTweenProperty(skyLight, "intensity", 1, false);
		lightTweenID = GoKitLite.instance.propertyTween(skyLight.transform, lightProp, 1)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseIn).getId();

		// Turning off auto-configuration keeps the connected anchor set by hand. The anchor starts
		// at the drop height (7.5 by default) and is tweened to origY over ladderAnimDurationDown,
		// so the joint pulls the ladder down.
		ladderTopJoint.autoConfigureConnectedAnchor = false;
		ladderTopJoint.connectedAnchor = transform.position;
		var tweenProp = new Vector3TweenProperty(ladderTopJoint, "connectedAnchor", new Vector3(pos.x, origY, pos.z), false);
		tweenID = GoKitLite.instance.propertyTween(tweenProp, ladderAnimDurationDown)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut)
			.getId();
	}

	public void ReelLadderUp(float delay = 0f, float lightDelay = 2f) {
		// Both tweens are stopped only once a drop has started one.
		if(tweenID > 0) {
			GoKitLite.instance.stopTween(tweenID, false);
			GoKitLite.instance.stopTween(lightTweenID, false);
		}

		var connectedAnchor = ladderTopJoint.connectedAnchor;
		// The anchor keeps its x and z, and only Y rises to ladderAnimHeightUp (10 by default) at
		// a linear pace after the given delay.
		var tweenProp = new Vector3TweenProperty(ladderTopJoint, "connectedAnchor", new Vector3(connectedAnchor.x, ladderAnimHeightUp, connectedAnchor.z), false);
		tweenID = GoKitLite.instance.propertyTween(tweenProp, ladderAnimDurationUp)
			.setDelay(delay)
			.setEaseFunction(GoKitLiteEasing.Linear.EaseNone)
			.getId();

		var lightProp = new FloatTweenProperty(skyLight, "intensity", 0f, false);
		lightTweenID = GoKitLite.instance.propertyTween(skyLight.transform, lightProp, 1.5f)
			.setDelay(lightDelay)
			.setEaseFunction(GoKitLiteEasing.Cubic.EaseIn).getId();

		// The godrays stop at the moment the light begins to fade, lightDelay seconds from now.
		EventScheduler.Instance.ScheduleEvent(StopParticles, lightDelay);
	}

	private void StopParticles() {
		if(godrays != null) {
			godrays.Stop();
		}
	}

	public void AttachAvatar(PlayerAvatar playerAvatar, Animator animator, bool facingRight) {
		var rigidbody = playerAvatar.GetComponent<Rigidbody>();
		var attachPos = playerAvatar.transform.position;
		rigidbody.constraints = RigidbodyConstraints.None;
		rigidbody.useGravity = true;
		rigidbody.interpolation = RigidbodyInterpolation.Interpolate;
		// The avatar is freed and gets an impulse of attachImpulse, by default 10 along z. Its
		// collider is then switched off, so it cannot collide while hanging.
		rigidbody.AddForce(attachImpulse, ForceMode.Impulse);
		rigidbody.GetComponent<Collider>().enabled = false;
		if(facingRight) {
			// The avatar is lifted by 0.05 and moved 0.2 along z, with the sign of the z shift set
			// by facing.
			playerAvatar.transform.position = new Vector3(attachPos.x, attachPos.y+0.05f, attachPos.z-0.2f);
		} else {
			playerAvatar.transform.position = new Vector3(attachPos.x, attachPos.y+0.05f, attachPos.z+0.2f);
		}
		rigidbody.isKinematic = false;

		// Each call adds a new FixedJoint to the parent of the front attach point and connects the
		// avatar's body to it.
		var joint = avatarAttachPointFront.parent.gameObject.AddComponent<FixedJoint>();
		joint.connectedBody = rigidbody;

		animator.SetTrigger("GrabLadder");
	}
}
