/*
 * Three separate components live here: one rescales a sprite button so its on-screen height stays
 * between 0.5 and 0.8 inches, one turns a PulseAnimation on while the pointer hovers over the
 * object, and one fades a CanvasGroup's alpha to zero. The scaler picks a camera in Awake and
 * measures the sprite in Start. After that it recomputes its scale on each ResolutionChange
 * callback. The fader starts a timer in Fade that Update advances; the end of the fade disables
 * the component, and OnDisable then sets the final alpha and optionally destroys the object.
 */
using QuateVia;
using QuateVia.game;
using QuateVia.levels;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using QuateVia.player;
using Game = QuateVia.Game;
using UnityEngine.UI;

public class ButtonScaler : MonoBehaviour
{
	private const float MIN_SIZE_INCH = 0.5f;
	private const float MAX_SIZE_INCH = 0.8f;

	private SpriteRenderer spriteRenderer;

	public Camera buttonCam;
	private float spriteHeight;

	void Awake()
	{
		// A camera set in the inspector is kept; otherwise the GUI camera is tried, then
		// Camera.main.
		if (buttonCam == null)
		{
			Camera cam = Game.GetGUICamera();
			if (cam != null)
				buttonCam = cam;

			if (buttonCam == null)
			{
				if (Game.IsDebugBuild) // ignore message in release build
					Debug.LogWarning("No camera tagged as GUICamera, using main cam");
				buttonCam = Camera.main;
			}
		}

		spriteRenderer = GetComponent<SpriteRenderer>();
	}

	void Start()
	{
		// The scale computed later is relative to the unscaled sprite, so the object starts from
		// scale one.
		transform.localScale = Vector3.one;
		spriteHeight = (spriteRenderer.sprite.bounds.extents.y) * 2;

		ResolutionChange.Instance.AttachListener(ResolutionChanged, true);
	}

	void OnDestroy()
	{
		if (!Game.Exited)
			ResolutionChange.DetachListener(ResolutionChanged);
	}

	private void ResolutionChanged()
	{
		if (!enabled || buttonCam == null)
			return;

		float inch = ScreenDPI.DPI;
		float height = buttonCam.pixelHeight;
		// Physical height is the share of the camera's vertical view the sprite covers, times
		// pixel height, divided by DPI; e.g. a 1 unit sprite, orthographicSize 5, 1080 px and 400
		// DPI give 1/10 * 1080 / 400 = 0.27 inch.
		float currentSizeInch = ((spriteHeight / (buttonCam.orthographicSize * 2))) * height / inch;

		if (currentSizeInch < MIN_SIZE_INCH || currentSizeInch > MAX_SIZE_INCH)
		{
			// The 0.27 inch example clamps to 0.5, the cap is 1080 * 0.2 / 400 = 0.54 so 0.5
			// stands, and the scale becomes 0.5 / 0.27, about 1.85; on short screens the cap can
			// push the size below 0.5.
			float newSize = Mathf.Clamp(currentSizeInch, MIN_SIZE_INCH, MAX_SIZE_INCH);
			// max 20% of the resolution height
			newSize = Mathf.Min(newSize, height * 0.2f / inch);

			float scale = newSize / currentSizeInch;

			transform.localScale = new Vector3(scale, scale, 1f);

		}
		else
			transform.localScale = Vector3.one;
	}
}

[RequireComponent(typeof(PulseAnimation))]
public class HoverPulse : MonoBehaviour
{
	private PulseAnimation _pulseAnim;

	/// <summary>
	/// The pulse starts off and runs only between a MouseEnterEvent and the next MouseExitEvent on
	/// this object.
	/// </summary>
	void OnEnable()
	{
		_pulseAnim = GetComponent<PulseAnimation>();
		if (_pulseAnim == null) {
			_pulseAnim = gameObject.AddComponent<PulseAnimation>();
		}
		_pulseAnim.enabled = false;

		gameObject.AddEventListener<QuateVia.game.MouseEnterEvent>(HandleMouseEnter);
		gameObject.AddEventListener<QuateVia.game.MouseExitEvent>(HandleMouseExit);
	}

	void OnDisable()
	{
		// Removes exactly the pair of listeners OnEnable added, so each enable and disable cycle
		// stays balanced.
		gameObject.RemoveEventListener<QuateVia.game.MouseEnterEvent>(HandleMouseEnter);
		gameObject.RemoveEventListener<QuateVia.game.MouseExitEvent>(HandleMouseExit);

		if (_pulseAnim != null)
		{
			_pulseAnim.enabled = false;
		}

	}

	void HandleMouseEnter(QuateVia.game.MouseEvent e)
	{
		_pulseAnim.enabled = true;
	}

	void HandleMouseExit(QuateVia.game.MouseEvent e)
	{
		_pulseAnim.enabled = false;
	}
}

[RequireComponent(typeof(CanvasGroup))]
public class CanvasGroupItemFadeOut : ItemFadeOut
{
	[SerializeField]
	private CanvasGroup canvasGroup;

	private bool destroy;
	/// <summary>
	/// Starts at minus the wait; negative values mean the delay before fading is still running.
	/// </summary>
	private float timer;
	private float fadeTime;
	private float origAlpha;
	private bool isFading;

	/// <summary>
	/// Calls made while a fade is running are ignored rather than restarting it; includeChildren is
	/// not used.
	/// </summary>
	internal override void Fade(float fadeTime, bool destroy = false, float wait = 0f, bool includeChildren = true)
	{
		if (isFading)
			return;

		enabled = true;
		isFading = true;

		this.destroy = destroy;
		this.fadeTime = fadeTime;
		origAlpha = canvasGroup.alpha;

		timer = -wait;
	}

	void OnDisable()
	{
		// Runs when Update ends a fade (isFading is cleared first) and when the component is
		// disabled while idle; a disable in mid-fade leaves the alpha as it is.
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
		// Example: origAlpha 1, fadeTime 2 and timer 0.5 give alpha 0.75.
		float t = Mathf.Lerp(origAlpha, 0, timer / fadeTime);
		SetAlpha(t);
	}

	internal override void SetAlpha(float alpha)
	{
		canvasGroup.alpha = alpha;
	}

	void Reset()
	{
		if (canvasGroup == null)
			canvasGroup = GetComponent<CanvasGroup>();
	}
}
