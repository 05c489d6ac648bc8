/*
 * Fades a UI Graphic's colour alpha to zero over a set time after an optional delay, then disables
 * itself, which makes OnDisable force alpha zero and optionally destroy the object.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Graphic))]
public class GUIFadeOut : ItemFadeOut
{
	private Graphic _graphic;
	private float originalAlpha;
	private float timer;
	private float fadeTime;
	private float waitTime;
	private bool destroy;

	public float Alpha
	{
		get { return GetGraphic().color.a; }
		set { SetAlpha(value); }
	}

	private Graphic GetGraphic()
	{
		if (_graphic == null) _graphic = GetComponent<Graphic>();
		return _graphic;
	}

	internal override void Fade(float time, bool destroy = false, float wait = 0f, bool includeChildren = true)
	{
		// An enabled component counts as fading, so it must sit disabled between fades for a new
		// call to take effect.
		if (enabled) return;

		this.destroy = destroy;

		originalAlpha = Alpha;

		waitTime = wait;
		fadeTime = time;
		timer = 0;
		enabled = true;
	}

	internal override void SetAlpha(float alpha)
	{
		var graphic = GetGraphic();
		graphic.color = new Color(graphic.color.r, graphic.color.g, graphic.color.b, alpha);
	}

	void Update()
	{
		if (waitTime > 0)
		{
			waitTime -= Time.deltaTime;
			return;
		}

		timer += Time.deltaTime;
		if (timer >= fadeTime)
		{
			enabled = false;
			return;
		}
		float t = Mathf.Lerp(originalAlpha, 0, timer / fadeTime);
		SetAlpha(t);
	}

	void OnDisable()
	{
		// Runs on any disable, not only at the end of a fade, so disabling the component by hand
		// also hides the graphic.
		SetAlpha(0);
		if (destroy)
			Destroy(gameObject);
		else
			enabled = false;
		timer = 0;
	}
}
