using UnityEngine;

/// <summary>
/// Particles in this use Time.unscaledDeltaTime which doesn't change with the timescale.
/// </summary>
[RequireComponent(typeof(ParticleSystem))]
public class UnscaledTimeParticles : MonoBehaviour
{
    [SerializeField]
    private bool fixedTimeStep;

    private ParticleSystem system;

    [SerializeField]
    private bool withChildren = true;

    private void Awake()
    {
        system = GetComponent<ParticleSystem>();
    }

    private void Update()
    {
        if (system != null)
        {
            // With restart false, existing particles advance by real elapsed seconds each frame,
            // so they keep moving at timeScale zero.
            system.Simulate(Time.unscaledDeltaTime, withChildren, false, fixedTimeStep);
        }
    }
}
