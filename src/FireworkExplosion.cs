/*
 * Plays one randomly chosen AudioSource at a random pitch between 0.8 and 1.2 on every enable. It
 * bursts both particle systems at their maximum particle count and schedules a return to the
 * object pool.
 */
using UnityEngine;

public class FireworkExplosion : MonoBehaviour {

    public ParticleSystem explosion;
    public ParticleSystem trailExplosion;

    private AudioSource[] audioSources;

    private void Awake()
    {
        audioSources = GetComponents<AudioSource>();
    }

    private void OnEnable()
    {
        var aud = audioSources[UnityEngine.Random.Range(0, audioSources.Length)];
        aud.pitch = UnityEngine.Random.Range(0.8f, 1.2f);
        aud.Play();

        explosion.Emit(explosion.main.maxParticles);
        trailExplosion.Emit(trailExplosion.main.maxParticles);

        EventScheduler.Instance.ScheduleEvent(new ScheduledEventMethod(delegate
        {
            if (ObjectPool.HasInstance)
            {
                ObjectPool.Recycle(gameObject);
            }
        }), trailExplosion.main.startLifetime.constant + 0.5f);
    }
}
