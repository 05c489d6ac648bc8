/*
 * Sets the render queue of this particle system's renderer material at Awake. Reading material
 * gives the renderer its own material instance, so shared materials stay unchanged.
 */
using UnityEngine;

public class ParticleRenderQueue : MonoBehaviour {

    public int renderQueue = 3000;
	// Use this for initialization
	void Awake () {
        var system = GetComponent<ParticleSystem>();
        system.GetComponent<Renderer>().material.renderQueue = renderQueue;
	}
}
