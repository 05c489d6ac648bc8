/*
 * Gives a diamond a random fully saturated hue and animates its highlight sprites. The highlights
 * start at zero scale, spin every frame, and grow back to their authored scales when
 * GrowHighlights is called. One second after Start, the child particle system takes the diamond's
 * color and starts sparkling.
 */
using System;
using System.Collections;
using Prime31.GoKitLite;
using UnityEngine;

public class Diamond : MonoBehaviour
{
	public GameObject diamond;
	public Transform[] highlights;
	public float highlightRotationSpeed = 1;
	public float highlightGrowTime = 1f;
	
	public bool brighten;
	private Vector3[] highlightScales;

	// Use this for initialization
	void Awake()
	{
		ChooseDiamondColor();
		// The authored scales are saved before being zeroed because GrowHighlights tweens back to
		// them, so Awake must run before any GrowHighlights call.
		highlightScales = new Vector3[highlights.Length];
		for (int j = 0; j < highlightScales.Length; j++)
		{
			highlightScales[j] = highlights[j].localScale;
			highlights[j].localScale = Vector3.zero;
		}
	}
	
	[ContextMenu("Random diamond color")]
	private void ChooseDiamondColor()
	{
		// The hue is random, saturation is full, and lightness is 0.5, or 0.55 when brighten is
		// set. Only highlights[0] is tinted, so the array needs at least one entry.
		var color = ColorExtensions.HSLToColor(UnityEngine.Random.value, 1f, 0.5f + (brighten ? 0.05f : 0f));
		diamond.GetComponent<Renderer>().material.color = color;
		highlights[0].GetComponent<SpriteRenderer>().color = color;
	}

	void Start()
	{
		StartCoroutine(StartSparkling());
	}

	IEnumerator StartSparkling()
	{
		yield return new WaitForSeconds(1f);
		var sparkles = GetComponentInChildren<ParticleSystem>();
		var main = sparkles.main;
		main.startColor = diamond.GetComponent<Renderer>().material.color;
		sparkles.Play();
	}

	// Update is called once per frame
	void Update()
	{
		for (int j = 0; j < highlights.Length; j++)
		{
			highlights[j].Rotate(Vector3.forward * this.highlightRotationSpeed * Time.deltaTime);
		}
	}

	public void GrowHighlights(float time)
	{
		for (int j = 0; j < highlights.Length; j++)
		{
			// Each highlight tweens linearly from its current scale to its saved scale over the
			// given time.
			GoKitLite.instance.scaleTo(highlights[j], time, highlightScales[j]).setEaseFunction(
				GoKitLiteEasing.Linear.EaseNone);
		}
	}
}
