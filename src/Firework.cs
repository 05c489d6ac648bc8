/*
 * Animates one pooled firework rocket. Shoot plays the trail and tweens the object upward, after a
 * short delay, to a randomized point scaled by the object's world scale. When the tween completes,
 * Explode spawns a random explosion prefab in its place and either flashes a light in the
 * explosion's color or waits briefly, then returns the rocket to the pool.
 */
using UnityEngine;
using Prime31.GoKitLite;

public class Firework : MonoBehaviour {
	 
	public GameObject[] explosionPrefabs;
	public ParticleSystem trail;
	public Light pointLight;
	Vector3 targetPos;
	bool useLights;

	void Awake() {
		GetComponent<Light>().enabled = false;
	}

	public void Shoot(float flyHeight = 10.0f, bool useLights = true) {
		this.useLights = useLights;
		trail.Play();
		float scale = transform.lossyScale.x;
		// With flyHeight 10 and scale 2 the target is 20 units up, offset by a random point within
		// a radius of 3.
		targetPos = transform.position + Vector3.up * flyHeight * scale + Random.insideUnitSphere * 1.5f * scale;
		GoKitLite.Tween tween = GoKitLite.instance.positionTo(transform, 1.5f, targetPos, false).setDelay(0.4f)
			.setEaseFunction(GoKitLiteEasing.Sinusoidal.EaseInOut);
		tween.setCompletionHandler(Explode);
	}

	void Explode(Transform trans) {
		trail.Stop();
		GameObject explosion = ObjectPool.Spawn(explosionPrefabs[Random.Range(0, explosionPrefabs.Length)], transform.parent, transform.localPosition);
		// The explosion prefab's second child must carry the ParticleSystem whose start color
		// tints the light.
		ParticleSystem mainParticleSystem = explosion.transform.GetChild(1).GetComponent<ParticleSystem>();
		Color color = mainParticleSystem.main.startColor.color;
		if(useLights) {
			GetComponent<Light>().intensity = 0;
			GetComponent<Light>().enabled = true;
			GetComponent<Light>().color = color;
			
			FloatTweenProperty start = new FloatTweenProperty(pointLight, "intensity", 0.75f);
			FloatTweenProperty end = new FloatTweenProperty(pointLight, "intensity", 0);

			// chain a tween together along with the start and end delegates
			GoKitLite.Tween tween1 = GoKitLite.instance.propertyTween(start, 0.03f)
				.setEaseFunction(GoKitLiteEasing.Circular.EaseInOut)
				.next(0.1f, end);
			tween1.setCompletionHandler(Recycle);
		}
		else {
			// A 0.13 s delay matches the 0.03 s plus 0.1 s light tween, so both paths recycle at
			// about the same time.
			EventScheduler.Instance.ScheduleEvent(delegate { Recycle(null); }, 0.13f);
		}
	}

	public void Recycle(Transform trans) {
		// Recycling is skipped when no pool instance exists.
		if(ObjectPool.HasInstance) {
			ObjectPool.Recycle(gameObject);
		}
	}
}
