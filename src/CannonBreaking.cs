/// <summary>
/// Breaks the cannon: frees the firing rope from the cannon, plays the falling-apart animation and
/// the breaking sound, and starts the particle effect.
/// </summary>
public class CannonBreaking : UnityEngine.MonoBehaviour {
	private const string cannonFallingApartAnimationName = "Cannon Falling Apart";

	public CannonFiringRope rope;
	public UnityEngine.AudioClip breakingSound;
	public UnityEngine.ParticleSystem particleEffect;

	public void FallApart() {
		rope.DetachFromCannon ();
		GetComponent <UnityEngine.Animation>().Play (cannonFallingApartAnimationName);
		QuateVia.sound.SoundEngine.Instance.Play(breakingSound, 1.0f, 1.0f);
		particleEffect.Play ();
	}
}
