using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Pulses the scale of several objects in step with one another, each around the scale it had
/// when it was added, as PulseAnimation does for one object.
/// </summary>
public class PulseAnimationSynched : MonoBehaviour
{
	public float animSpeed = 2f;

	public float scaleMax = 0.1f;

	private readonly List<Transform> targets = new List<Transform>();

	private readonly List<Vector3> originalScales = new List<Vector3>();

	private float timer;

	public void AddTarget(Transform target)
	{
		if (!targets.Contains(target))
		{
			targets.Add(target);
			originalScales.Add(target.localScale);
		}
	}

	/// <summary>
	/// Puts each target back to its own scale and forgets it.
	/// </summary>
	public void Clear()
	{
		for (int i = 0; i < targets.Count; i++)
		{
			if (targets[i] != null)
			{
				targets[i].localScale = originalScales[i];
			}
		}
		targets.Clear();
		originalScales.Clear();
		timer = 0f;
	}

	private void Update()
	{
		// All targets share one timer, so they swing together between their original scale and
		// (1 + scaleMax) times it.
		timer += Time.deltaTime;
		float pulse = 1f + Mathf.PingPong(timer * animSpeed, 1f) * scaleMax;
		for (int i = 0; i < targets.Count; i++)
		{
			if (targets[i] != null)
			{
				targets[i].localScale = originalScales[i] * pulse;
			}
		}
	}
}
