/*
 * Fades every SpriteRenderer on this object, or also on its children, plus a direct child named
 * Text with a TextMesh or TMP_Text, from the first renderer's alpha to zero. Fade gathers the
 * targets and enables the component. Update waits, then interpolates, and disabling at the end
 * runs OnDisable, which sets alpha zero and optionally destroys the object.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Fades a GameObject by modifying its sprite alpha.
/// </summary>
public class SpriteItemFadeOut : ItemFadeOut {
	
	private float origAlpha;
	private SpriteRenderer[] _spriteRenderers;
	private float timer;

	private float fadeTime;
	private TextMesh _textMesh;
	private TMP_Text _textMeshPro;
	private float waitTime;
	private bool destroy;

	internal override void Fade(float time, bool destroy = false, float wait = 0, bool includeChildren = true)
	{
		// Enabled means a fade is running, so further calls are ignored.
		if (enabled)
			return;

		this.destroy = destroy;

		if (includeChildren) {
			_spriteRenderers = GetComponentsInChildren<SpriteRenderer>();
		} else {
			_spriteRenderers = GetComponents<SpriteRenderer>();
		}
		
		if (_spriteRenderers == null || _spriteRenderers.Length <= 0)
			throw new Exception ("No sprite renderer in " + name);

		// All renderers and the text fade from this one starting alpha, even if their own alphas
		// differ.
		origAlpha = _spriteRenderers[0].color.a;

		// Find without a path looks only at direct children.
		var tTransform = transform.Find("Text");
		if (tTransform != null) {
			_textMesh = tTransform.GetComponent<TextMesh>();
			_textMeshPro = tTransform.GetComponent<TMP_Text>();
		}
			
		waitTime = wait;
		fadeTime = time;
		timer = 0;
		enabled = true;
	}

	void Update()
	{

		if (waitTime > 0) {
			waitTime -= Time.deltaTime;
			return;
		}

		timer += Time.deltaTime;
		if (timer >= fadeTime)
		{
			enabled = false;
			return;
		}
		SetAlpha(Mathf.Lerp(origAlpha, 0, timer / fadeTime));
	}
	
	internal override void SetAlpha(float alpha)
	{
		// Before the first Fade no renderers are collected, so SetAlpha, including the call from
		// OnDisable, does nothing.
		if (_spriteRenderers != null)
		{
			for (var i = 0; i < _spriteRenderers.Length; ++i)
			{
				SetSpriteAlpha(_spriteRenderers[i], alpha);

			}

			if (_textMesh != null) {
				var textMeshColor = _textMesh.color;
				textMeshColor.a = alpha;
				_textMesh.color = textMeshColor;
			}

			if (_textMeshPro != null) {
				_textMeshPro.alpha = alpha;
			}

		}
	}

	private void SetSpriteAlpha(SpriteRenderer spriteRenderer, float alpha) {
		
		var c = spriteRenderer.color;
		c.a = alpha;
		spriteRenderer.color = c;
	}

	void OnDisable()
	{
		SetAlpha(0f);
		if (destroy)
			Destroy(gameObject);
		else
			enabled = false;
		timer = 0;
	}
}
