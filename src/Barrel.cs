/// <summary>
/// On Awake, looks up the child particle system "Spark Effect" and replaces any inspector value.
/// </summary>
public class Barrel : UnityEngine.MonoBehaviour {
	public UnityEngine.ParticleSystem sparkEffect;
	
	private void Awake() {
		sparkEffect = transform.Find("Spark Effect").GetComponent<UnityEngine.ParticleSystem>();
	}
}
