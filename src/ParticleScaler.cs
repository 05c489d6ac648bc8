/*
 * Keeps this object's particle systems and those of its children proportional to its world X
 * scale. Size, speed, gravity and, when noise is enabled, noise octave and strength multipliers
 * are multiplied by the ratio of each change. The scale is checked in Awake, in OnEnable and every
 * frame.
 */
using UnityEngine;
using System.Collections.Generic;

public class ParticleScaler : MonoBehaviour {
    /// <summary>
    /// Last applied world X scale. It starts at 1, so the first check scales from the systems'
    /// authored values.
    /// </summary>
    private float prevXScale = 1.0f;

    private List<ParticleSystem> particleSystems = new List<ParticleSystem>();
	
    void Awake ()
    {
		// Includes any ParticleSystem on this object as well as on its children.
		GetComponentsInChildren<ParticleSystem>( particleSystems );
        UpdateScale();
	}

    void OnEnable() {
        UpdateScale();
    }

	public void SetParticleSystemScale( float scale, IList<ParticleSystem> particleSystems ) {
		foreach( var system in particleSystems ) {
			var main = system.main;
			main.startSizeMultiplier *= scale;
			main.startSpeedMultiplier *= scale;
            main.gravityModifierMultiplier *= scale;

            var noise = system.noise;
            if( noise.enabled ) {
                noise.octaveMultiplier *= scale;
                noise.strengthMultiplier *= scale;
            }
		}
	}

    void Update() {
        UpdateScale();
    }

    void UpdateScale( ) {
        float newXScale = transform.lossyScale.x;
        if( Mathf.Abs( newXScale - prevXScale ) > 0.01f ) { 
            // Relative ratios compound: going from scale 1 to 2 doubles the multipliers, then 2 to
            // 3 multiplies them by 1.5, giving 3 overall. Changes of 0.01 or less are ignored and
            // do not update the reference.
            float ratio = newXScale / prevXScale;
            prevXScale = newXScale;
            SetParticleSystemScale( ratio, particleSystems);
        }
    }
}
