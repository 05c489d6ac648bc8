using UnityEngine;

public class StarField : MonoBehaviour {

	public ParticleSystem _particleSystem;

	// Use this for initialization
	void Start () {
		// Starts the assigned particle system once, when the object first starts.
		_particleSystem.Play();
	}
	
	// Update is called once per frame
	void Update () {
	
	}
}
