/// <summary>
/// When it reaches its end point, this projectile spawns the effect prefab as a child, hides its
/// own renderer, and destroys itself after the effect's start delay plus particle lifetime. Without
/// a prefab it is destroyed at once.
/// </summary>
public class ExplodingProjectile : BaseProjectile {
	[UnityEngine.SerializeField]
	private UnityEngine.GameObject effectPrefab;
	[UnityEngine.SerializeField]
	private float endPointOffset = 1.0f;

	public override void ShootProjectile(UnityEngine.Vector3 startPos, UnityEngine.Vector3 endPos, float flightDuration, UnityEngine.AnimationCurve trajectory, float trajectoryHeightMul, bool adjustForElevation) {
		// Adjust end point so that the bullet looks like it went through the enemy instead of stopping in the middle of it
		var directionNormalized = (endPos - startPos).normalized;
		// Moves the end point back toward the start by endPointOffset. For example, start (0,0,0),
		// end (10,0,0) and offset 1 give an end of (9,0,0).
		endPos = endPos - directionNormalized * endPointOffset;

		base.ShootProjectile (startPos, endPos, flightDuration, trajectory, trajectoryHeightMul, adjustForElevation);
	}
	
	protected override void FlightFinished() {
		base.FlightFinished ();
		HandleCollision ();
	}

	private void HandleCollision() {
		// Instantiate effect
		if (effectPrefab != null) {
			var effect = UnityEngine.Object.Instantiate (effectPrefab);
			// The effect is a child, so it is destroyed together with the projectile.
			effect.transform.parent = transform;
			effect.transform.localPosition = UnityEngine.Vector3.zero;

			GetComponent <UnityEngine.Renderer> ().enabled = false;
			gameObject.SetActive (false);
			gameObject.SetActive (true);
			effect.GetComponent<UnityEngine.ParticleSystem>().Play ();

			var main = effect.GetComponent<UnityEngine.ParticleSystem>().main;
			// The delay reads only the constant fields of start delay and lifetime.
			UnityEngine.Object.Destroy (gameObject, main.startDelay.constant + main.startLifetime.constant);
		} else {
			UnityEngine.Object.Destroy(gameObject);
		}
	}
}
