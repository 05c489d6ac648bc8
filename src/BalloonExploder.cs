/// <summary>
/// Pops a balloon by hiding its renderer and playing an explosion particle effect. The effect comes
/// from a static pool of four that every exploder shares, and its color comes from a
/// RandomMeshColor if one is found. Pool entries are created when first needed and reused in turn,
/// so a fifth explosion restarts the first effect. Effects are moved under poolGroup, or under a
/// shared group object that is created when none exists. ResetExploder shows the balloon again.
/// </summary>
public class BalloonExploder : UnityEngine.MonoBehaviour {	
	private const string POOL_GROUP_NAME = "Balloon Explosion Pool";
	private const int EXPLOSION_EFFECT_POOL_SIZE = 4;
	private static UnityEngine.ParticleSystem[] explosionEffectPool;
	private static int explosionEffectPoolIndex = 0;
	private static UnityEngine.Transform defaultPoolGroup = null;
	
	public UnityEngine.Transform poolGroup;
	public UnityEngine.Renderer balloonRenderer;
	public UnityEngine.ParticleSystem explosionEffectPrefab;
	
	private void Awake() {
		if (explosionEffectPool == null) {
			explosionEffectPool = new UnityEngine.ParticleSystem[EXPLOSION_EFFECT_POOL_SIZE];
		}
		
		if (defaultPoolGroup == null) {
			defaultPoolGroup = new UnityEngine.GameObject(POOL_GROUP_NAME).transform;
		}

		if (poolGroup == null)
			poolGroup = defaultPoolGroup;
	}
	
	private UnityEngine.ParticleSystem GetFromPool() {
		var explosionEffect = explosionEffectPool [explosionEffectPoolIndex];
		// An empty slot is filled from this exploder's prefab, and later exploders reuse that
		// instance whatever prefab they hold.
		if (explosionEffect == null) {
			explosionEffect = UnityEngine.GameObject.Instantiate <UnityEngine.ParticleSystem> (explosionEffectPrefab);
			explosionEffectPool [explosionEffectPoolIndex] = explosionEffect;
		}
		
		explosionEffectPoolIndex = (explosionEffectPoolIndex + 1) % explosionEffectPool.Length;
		return explosionEffect;
	}
	
	public void ResetExploder() {
		balloonRenderer.enabled = true;
	}
	
	public void Explode(UnityEngine.Color particleTint) {
		var explosionEffect = GetFromPool ();
		// Removes particles still alive from the slot's previous use before the effect is moved
		// and restarted.
		explosionEffect.Clear ();
		
		var main = explosionEffect.main;

		// Tint the explosion particles with the balloon's color
		var colorGiver = transform.parent.GetComponentInChildren <RandomMeshColor> ();
		if (colorGiver != null) {
			var meshColor = (UnityEngine.Color)colorGiver.color32;

			// Two darkened copies, at 65% and 75% of the mesh color, are multiplied by the tint to
			// give a range to pick from. For example, red (1,0,0) with a white tint gives starts
			// between (0.65,0,0) and (0.75,0,0).
			var color1 = new UnityEngine.Color (meshColor.r * 0.65f, meshColor.g * 0.65f, meshColor.b * 0.65f) * particleTint;
			var color2 = new UnityEngine.Color (meshColor.r * 0.75f, meshColor.g * 0.75f, meshColor.b * 0.75f) * particleTint;
			
			main.startColor = new UnityEngine.ParticleSystem.MinMaxGradient (color1, color2);
		} else {		
			main.startColor = (UnityEngine.Color.white * particleTint);
		}

		if (poolGroup != null)
			explosionEffect.transform.parent = poolGroup;


		explosionEffect.transform.position = transform.position;
		explosionEffect.gameObject.SetActive (false);
		explosionEffect.transform.position = explosionEffect.transform.position;
		explosionEffect.gameObject.SetActive (true);
		explosionEffect.Play ();
		
		// Only the renderer is hidden. The balloon object stays active until ResetExploder turns
		// the renderer back on.
		balloonRenderer.enabled = false;
	}
}
