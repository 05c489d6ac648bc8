/*
 * Sizes and positions a background object to fit an orthographic camera's view. Awake picks the
 * camera and reads the sprite of the first child SpriteRenderer. OnEnable caches the renderer and
 * registers AdjustBackground with ResolutionChange, Start runs it once, and OnDisable unregisters
 * it unless the game has exited. With a sprite, the object is scaled uniformly to cover the view;
 * without one, it is stretched over the gradient area, a rectangle given as fractions of the view.
 */
using UnityEngine;
using QuateVia;

// General module background performing scaling to fill the background.
// With a sprite, the background is scaled to cover the camera view and placed
// against the bottom edge unless centered. Without a sprite, the renderer is
// stretched over the gradient area of the camera view.

public class ModuleBackground : MonoBehaviour
{
	public Camera orthoCam;
#pragma warning disable CS0414
	/// <summary>
	/// Corners of the gradient area as view fractions, with (0,0) at the bottom-left and (1,1) at
	/// the top-right; they are read only when there is no sprite.
	/// </summary>
	public Vector2 gradientAreaMin = new Vector2(0,0);
	public Vector2 gradientAreaMax = new Vector2(1, 1);
	[SerializeField]
	private bool centered;
#pragma warning restore CS0414
	Sprite sprite;
	Transform _transform;
	Renderer _renderer;

	/// <summary>
	/// While this is true, AdjustBackground returns without touching scale or position.
	/// </summary>
	public bool LockBackground
	{
		get;
		set;
	}


	/// <summary>
	/// Clamps each component into 0..1 but does not enforce min &lt;= max.
	/// </summary>
	private void OnValidate()
	{
		Vector2 v = gradientAreaMin;
		v.x = Mathf.Clamp01(v.x);
		v.y = Mathf.Clamp01(v.y);
		gradientAreaMin = v;
		v = gradientAreaMax;
		v.x = Mathf.Clamp01(v.x);
		v.y = Mathf.Clamp01(v.y);
		gradientAreaMax = v;
	}
	void Awake ()
	{
		if (orthoCam == null)
		{
			orthoCam = Camera.main;
		}
		if (orthoCam == null)
		{
			orthoCam = FindObjectOfType<Camera>();
		}
		if (!orthoCam.orthographic)
		{
			Debug.LogError("Background script expects orthographic camera");
		}
		SpriteRenderer spriteRenderer = GetComponentInChildren<SpriteRenderer>();
		if (spriteRenderer)
		{
			sprite = spriteRenderer.sprite;
		}
	}

	void OnEnable()
	{
		
		_renderer = GetComponent<Renderer>();
		if (_renderer == null)
		{
			_renderer = GetComponentInChildren<Renderer>();
		}
		
		_transform = transform;
		ResolutionChange.Instance.AttachListener(AdjustBackground, true);
	}

	private void Start()
	{
		AdjustBackground();
	}

	void OnDisable()
	{
		if (!Game.Exited)
		{
			ResolutionChange.DetachListener(AdjustBackground);
		}
	}

	public void AdjustBackground()
	{
		if (LockBackground || !orthoCam.orthographic || !_renderer)
		{
			return;
		}
	
		Vector2 imageSize = Vector2.one;
		if (sprite != null)
		{
			Rect rect = sprite.textureRect;
			// Converts the sprite's pixel rect to world units, e.g. 1024x768 px with bounds width
			// 10.24 gives 100 px per unit and an image size of 10.24x7.68.
			float pixelPerUnit = rect.width / sprite.bounds.size.x;
			imageSize = new Vector2(rect.width / pixelPerUnit, rect.height / pixelPerUnit);
		}
		else
		{
			// Scale is reset first because renderer bounds are in world space, so a previous scale
			// would otherwise compound into the measured size.
			_transform.localScale = Vector3.one;
			imageSize = _renderer.bounds.size;
			// Shrinking the measured size makes the scale come out slightly above an exact fit.
			imageSize.x -= 0.005f;
			imageSize.y -= 0.005f;
		}

		float cameraHeight = orthoCam.orthographicSize * 2;
		float cameraWidth = cameraHeight * orthoCam.aspect;
		float scaleX = cameraWidth / imageSize.x;
		float scaleY = cameraHeight / imageSize.y;

		if (sprite != null)
		{
			// Taking the larger factor covers the whole view and crops the other axis: with
			// orthographicSize 5 at 16:9 (17.78x10) and a 10.24x7.68 image, scaleX is 1.736 and
			// scaleY is 1.302, so 1.736 is used.
			float maxScale = Mathf.Max(scaleX, scaleY);
		 
			_transform.localScale = new Vector3(
				maxScale,
				maxScale, 
				_transform.localScale.z
			);

			Vector3 size = (sprite != null ? sprite.bounds.size : (Vector3)imageSize) * maxScale;

            float posY = 0.0f;
            if (!centered)
            {
                // Moves the scaled image's bottom edge to y = -orthographicSize, e.g. -5 +
                // 7.68*1.736/2 ≈ 1.67; x and y are measured from the world origin, not from the
                // camera position.
                posY = -orthoCam.orthographicSize + size.y * 0.5f;
            }

            _transform.position = new Vector3(
				0, 
                posY,
                _transform.position.z

			);
		}
		else
		{
			float imWidth = gradientAreaMax.x - gradientAreaMin.x;
			float imHeight = gradientAreaMax.y - gradientAreaMin.y;
			scaleX *= imWidth;
			scaleY *= imHeight;
			_transform.localScale = new Vector3(
				scaleX,
				scaleY, 
				_transform.localScale.z
			);
			// Centres the stretched area inside its view fraction: with min.x 0.5 and max.x 1, the
			// width becomes W/2 and posX is (-W + W/2)/2 + W/2 = W/4, the centre of the right
			// half.
			float posX = (-cameraWidth + imageSize.x * scaleX) * 0.5f + gradientAreaMin.x * cameraWidth;
			float posY = (-cameraHeight + imageSize.y * scaleY) * 0.5f + gradientAreaMin.y * cameraHeight;
			_transform.position = new Vector3(
					posX, 
					posY, 
					_transform.position.z
			);
		}
    }

}
