/*
 * Drives a two-layer sprite item for a trial: a back sprite on this object's own SpriteRenderer
 * and an optional front sprite on a child named "Image". Assigning an Item looks up its image
 * sprite and shows or hides the front layer. The disabled flag, the colour setters and the sprite
 * setters all call UpdateColors, which writes both renderers' colours. Awake finds the renderers
 * and records the starting back colour, which ResetTrialObject restores along with the graphics,
 * listeners and text.
 */
using UnityEngine;

using QuateVia;
using QuateVia.adaptation;
using QuateVia.game;

[RequireComponent(typeof(SpriteRenderer))]
public class SpriteTrialObject : TrialObject
{
	private SpriteRenderer m_frontSpriteRenderer;
	/// <summary>
	/// Public, but Awake overwrites it with the SpriteRenderer required on this same object.
	/// </summary>
	public SpriteRenderer m_backSpriteRenderer;
	private ItemFadeOut m_fader;
	private ItemHighlighter m_highlighter;
	private SpriteItemHighlighter m_spriteHighlighter;

	#region Prefab variables

	[Header("SpriteTrialObject")]
	public Sprite baseSprite;

	#endregion

	/// <summary>
	/// Ignore the dissabled tint appleid on the object (sprite color)
	/// This is an ugly work around for not having the image rendered by a canvas renderer / UI
	/// </summary>
	private bool _ignoreDisabledGreyout = false;
	public bool IgnoreDisabledGreyout
	{
		get { return _ignoreDisabledGreyout; }
		set
		{
			_ignoreDisabledGreyout = value;
			UpdateColors();
		}
	}

	private bool disabled;
	public bool IsDisabled
	{
		get
		{
			return this.disabled;
		}

		set
		{
			this.disabled = value;

			// Needs both a highlighter and one that is a SpriteItemHighlighter; mouse monitoring
			// follows the item state rather than this flag, while the highlighter is switched off
			// whenever the object is disabled.
			if (m_highlighter && m_spriteHighlighter != null)
			{
				m_spriteHighlighter.MonitorMouseEvents = (ItemState == TrialItemState.ACTIVE);
				m_highlighter.enabled = !value;
			}

			UpdateColors();
		}
	}

	private Color _backColor;
	/// <summary>
	/// Back colour read from the renderer in Awake; ResetTrialObject copies it back into
	/// _backColor.
	/// </summary>
	private Color _originalBackColor;
	public override TrialItem Item
	{
		get
		{
			return base.Item;
		}

		set
		{
			base.Item = value;

			Sprite sprite = null;
			// A null item, or one with no image name, yields a null sprite, which hides the front
			// layer.
			if (value != null && !string.IsNullOrEmpty(value.Image))
			{
				sprite = ResourceList.Instance.GetSprite(value.Image);
			}

			FrontSprite = sprite;
		}
	}

	public Color BackSpriteColor
	{
		get { return _backColor; }
		set
		{
			_backColor = value;
			UpdateColors();
		}
	}

	private Color _frontColor;
	public Color FrontSpriteColor
	{
		get { return _frontColor; }
		set
		{
			_frontColor = value;
			UpdateColors();
		}
	}

	public Sprite FrontSprite
	{
		get
		{
			return m_frontSpriteRenderer != null ? m_frontSpriteRenderer.sprite : null;
		}

		set
		{
			if (m_frontSpriteRenderer != null)
			{
				m_frontSpriteRenderer.sprite = value;
				// Hides the child holding the front renderer when there is no sprite to show.
				m_frontSpriteRenderer.gameObject.SetActive(value != null);
				UpdateColors();
			}
		}
	}

	public Sprite BackSprite
	{
		get
		{
			return m_backSpriteRenderer.sprite;
		}

		set
		{
			if (m_backSpriteRenderer != null)
			{
				m_backSpriteRenderer.sprite = value;
				UpdateColors();
			}
		}
	}

	#region Renderers

	protected override void Awake()
	{
		base.Awake();

		m_backSpriteRenderer = GetComponent<SpriteRenderer>();
		m_fader = GetComponent<ItemFadeOut>();
		m_highlighter = GetComponent<ItemHighlighter>();
		m_spriteHighlighter = m_highlighter as SpriteItemHighlighter;

		// The front layer is optional: without an "Image" child the front renderer stays null and
		// the front-sprite setters do nothing.
		Transform imageTransform = transform.Find("Image");
		if (imageTransform != null)
		{
			m_frontSpriteRenderer = imageTransform.GetComponent<SpriteRenderer>();
		}

		_backColor = m_backSpriteRenderer != null ? m_backSpriteRenderer.color : Color.clear;
		_originalBackColor = _backColor;
		_frontColor = m_frontSpriteRenderer != null ? m_frontSpriteRenderer.color : Color.clear;

	}

	protected override void Disable()
	{
		IsDisabled = true;
		base.Disable();
	}

	private void UpdateColors()
	{
		if (m_backSpriteRenderer != null)
		{
			Color newColor = _backColor;
			if (IsDisabled && !IgnoreDisabledGreyout)
			{
				// Greys out by scaling RGB to 80% and keeping alpha, so (1, 0.5, 0.25, 1) becomes
				// (0.8, 0.4, 0.2, 1).
				newColor = new Color(_backColor.r * 0.8f, _backColor.g * 0.8f, _backColor.b * 0.8f, _backColor.a);
			}

			m_backSpriteRenderer.color = newColor;
		}

		if (m_frontSpriteRenderer != null)
		{
			m_frontSpriteRenderer.color = _frontColor;
		}

	}

	protected override void Activate()
	{
		IsDisabled = false;
		base.Activate();
	}

	public override void ResetTrialObject ()
	{
		// Reset graphics
		m_backSpriteRenderer.enabled = true;
		if (m_fader != null) {
			m_fader.SetAlpha (1f);
			m_fader.enabled = false;
		}

		gameObject.StopPulseAnimation();
		transform.localScale = Vector3.one;

		gameObject.RemoveEventListeners<MouseClickedEvent> ();
		// Clearing the item also clears and hides the front sprite.
		Item = null;

		if (baseSprite != null) {
			BackSprite = baseSprite;
		}
		// Restores the back colour captured in Awake and drops the greyout override.
		_backColor = _originalBackColor;
		_ignoreDisabledGreyout = false;
		// Makes the label fully opaque again and empties its text.
		if (text != null) {
			Color col = text.color;
			col.a = 1f;
			text.color = col;
			text.text = string.Empty;
		}
		base.ResetTrialObject ();
	}

	#endregion
}
