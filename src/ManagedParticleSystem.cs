/*
 * Registers its particle system with ParticleSystemManager on awake and unregisters on destroy, so
 * shared speed changes reach it.
 */
using UnityEngine;

[RequireComponent(typeof(ParticleSystem))]
public class ManagedParticleSystem : MonoBehaviour
{
	private void Awake()
	{
		this.system = base.GetComponent<ParticleSystem>();
		ParticleSystemManager.Instance.AddSystem(this.system);
	}

	private void OnDestroy()
	{
		// Checking HasInstance avoids Instance searching the scene during teardown once the
		// manager is gone.
		if (ParticleSystemManager.HasInstance)
		{
			ParticleSystemManager.Instance.RemoveSystem(this.system);
		}
	}

	private ParticleSystem system;
}
