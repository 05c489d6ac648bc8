/*
 * Fades a TMP_Text's alpha to zero after an optional delay stored as a negative starting timer;
 * isFading blocks restarts, and OnDisable sets the final alpha and optional destroy only when no
 * fade is running.
 */
using TMPro;
using UnityEngine;

[RequireComponent(typeof(TMP_Text))]
public class TMPTextFadeOut : ItemFadeOut
{
	[SerializeField]
	private TMP_Text text;

	private bool destroy;
	private float timer;
	private float fadeTime;
	private float origAlpha;
	private bool isFading;

	internal override void Fade(float fadeTime, bool destroy = false, float wait = 0f, bool includeChildren = true)
	{
		if (isFading)
			return;

		enabled = true;
		isFading = true;

		this.destroy = destroy;
		this.fadeTime = fadeTime;
		origAlpha = text.alpha;

		// Example: wait 1 and fadeTime 2 leave alpha unchanged for one second, then bring it to
		// zero two seconds later.
		timer = -wait;
	}

	void OnDisable()
	{
		if (!isFading)
		{
			SetAlpha(0);
			if (destroy)
				Destroy(gameObject);
			else
				enabled = false;
			timer = 0;
		}
	}

	void Update()
	{
		timer += Time.deltaTime;
		if (timer < 0)
			return;

		if (timer >= fadeTime)
		{
			isFading = false;
			enabled = false;
			return;
		}
		SetAlpha(Mathf.Lerp(origAlpha, 0, timer / fadeTime));
	}

	internal override void SetAlpha(float alpha)
	{
		text.alpha = alpha;
	}

	void Reset()
	{
		if (text == null)
			text = GetComponent<TMP_Text>();
	}
}
