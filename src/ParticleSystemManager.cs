/*
 * Scene-wide registry of particle systems whose simulation speed is set together. Instance finds
 * the manager with a scene search if its Awake has not run yet, while HasInstance only reports the
 * cached reference. AddSystem ignores null and repeated systems, and SetSimulationSpeed skips
 * entries destroyed since they were added.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class ParticleSystemManager : MonoBehaviour
{
	public static ParticleSystemManager Instance
	{
		get
		{
			if (ParticleSystemManager._instance == null)
			{
				ParticleSystemManager._instance = UnityEngine.Object.FindObjectOfType<ParticleSystemManager>();
			}
			return ParticleSystemManager._instance;
		}
	}

	public static bool HasInstance
	{
		get
		{
			return ParticleSystemManager._instance != null;
		}
	}

	private void Awake()
	{
		ParticleSystemManager._instance = this;
	}

	private void OnDestroy()
	{
		ParticleSystemManager._instance = null;
	}

	public void SetSimulationSpeed(float speed)
	{
		using (List<ParticleSystem>.Enumerator enumerator = this.systems.GetEnumerator())
		{
			while (enumerator.MoveNext())
			{
				ParticleSystem particleSystem = enumerator.Current;
				// Destroyed systems left in the list compare equal to null under Unity's equality
				// and are skipped.
				if (particleSystem != null)
				{
					// MainModule is a struct handle, so setting the speed through this local copy
					// still changes the system.
					ParticleSystem.MainModule main = particleSystem.main;
					main.simulationSpeed = speed;
				}
			}
		}
	}

	public void AddSystem(ParticleSystem system)
	{
		if (system != null && !this.systems.Contains(system))
		{
			this.systems.Add(system);
		}
	}

	public void RemoveSystem(ParticleSystem system)
	{
		this.systems.Remove(system);
	}

	private static ParticleSystemManager _instance;

	private List<ParticleSystem> systems = new List<ParticleSystem>();
}
