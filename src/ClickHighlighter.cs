/*
 * Shows a highlight mesh that can be attached under another transform, placed against a surface
 * and tinted. Turning it off plays a one-shot particle burst where it sat. HighlightColor tints
 * both the material and later bursts, and Highlighting toggles the renderer that Awake fetches.
 */
using UnityEngine;

public class ClickHighlighter : MonoBehaviour
{
	public ParticleSystem effectPrefab;

	public Color HighlightColor
	{
		set
		{
			if (value != _highlightColor)
			{
				_renderer.material.color = value;

				_highlightColor = value;
			}
		}
	}

	public bool Highlighting
	{
		get
		{
			return _renderer.enabled;
		}
		set
		{
			if (value != Highlighting)
			{
				// The burst plays only when the highlight turns off while active and parented,
				// because the burst takes that parent and this local position.
				if (!value && gameObject.activeSelf && transform.parent != null)
				{
					DoHighlightingEffect();
				}

				_renderer.enabled = value;
			}
		}
	}

	private void Awake()
	{
		_renderer = GetComponent<Renderer>();
	}

	public void Reparent(Transform newParent)
	{
		transform.parent = newParent;
	}

	public void SetHighlightOffset(Vector3 offset, Vector3 offsetNormal)
	{
		transform.forward = -offsetNormal;
		transform.localPosition = offset;
		// After being placed at offset in parent space, the highlight is pushed 0.025 world units
		// along the normal, away from the surface it faces.
		transform.position += offsetNormal.normalized * 0.025f;
	}

	public void DoHighlightingEffect()
	{
		if (effectPrefab != null)
		{
			ParticleSystem instance = Instantiate(effectPrefab);
			instance.transform.parent = transform.parent;
			instance.transform.localPosition = transform.localPosition;
			instance.transform.rotation = transform.rotation;

			//set color
			var mainModule = instance.main;
			mainModule.startColor = _highlightColor;
			instance.Play();
			Destroy(instance.gameObject, instance.main.startLifetime.constant * instance.main.startLifetimeMultiplier);
		}
	}

	private Renderer _renderer;

	private Color _highlightColor;
}
