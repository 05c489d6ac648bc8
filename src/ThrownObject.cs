/*
 * Tracks one pooled thrown object. It returns to the pool after 4 s of flight without a landing.
 * On hitting a non-thrown object it hides its model, and when a hit is expected it plays sound and
 * particles and raises the static OnItemHit.
 */
using UnityEngine;
using Prime31.GoKitLite;
using QuateVia.sound;

public class ThrownObject : MonoBehaviour {
	
	public GameObject hitParticles;
	
	public AudioClip hitSound;
	
	private bool _flying = false;
	public bool flying {
		set {
			if (_flying != value) {
				if (value) {
					// Only a change from false to true restarts the 4 s timeout clock.
					thrownTime = Time.time;
				}
				_flying = value;
			}
		}
		get { return _flying; }
	}

	public bool expectingHit { get; set; }
	
	private Collider _collider;

	private float thrownTime;


	private void Update() {
		if (!flying) return;
		float time = Time.time;

		if (thrownTime > 0.0f && time - thrownTime > 4.0f) {
			Rigidbody body = GetComponent<Rigidbody>();
			body.isKinematic = true;
			if (expectingHit) {
				Debug.LogError("Thrown item didn't hit anything when it timed out: " + this);
			}
			ObjectPool.Recycle(this);	
		}
	}

	void Start() {
		// Replaces the prefab reference with a private instance, so moving and playing it affects
		// only this object's copy.
		hitParticles = Instantiate(hitParticles, hitParticles.transform.position, hitParticles.transform.rotation);
	}

	public delegate void ItemHit(GameObject itemObject, GameObject collidedObject);
	public static event ItemHit OnItemHit;
	
	public Collider GetCollider() {
		if (_collider == null) {
			_collider = GetComponentInChildren<Collider>();
		}
		return _collider;
	}
	
	void OnCollisionEnter(Collision collision) {
		ThrownObject otherThrown = collision.gameObject.GetComponent<ThrownObject>();
		if (otherThrown != null) {
			Debug.LogError("Thrown objects collided!");
		}
		else {
			
			flying = false;
			
			Transform model = transform.Find("Model");
			
			model.GetComponent<Renderer>().enabled = false;
			model.GetComponent<Collider>().enabled = false;
			
			if (expectingHit) {
				if (hitSound != null) {
					SoundEngine.Instance.Play(hitSound);
				}
				
				if (hitParticles != null) {
					// The particles are placed at the first contact point, moved 0.25 units along
					// negative z.
					hitParticles.transform.position = collision.contacts[0].point + Vector3.back * 0.25f;
					hitParticles.GetComponent<ParticleSystem>().Play();
				}

				if (collision.gameObject != null && OnItemHit != null) {
					OnItemHit(gameObject, collision.gameObject);
				}
			}
		}
	}
}
