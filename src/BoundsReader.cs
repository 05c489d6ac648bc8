/// <summary>
/// Attach to a game object to provide bound information.
/// Bounding box reading includes renderers, mesh and box collider.
/// Attach components as attributes to query specific attribute.
/// </summary>
using System;
using System.Collections.Generic;
using UnityEngine;

[DisallowMultipleComponent]
public class BoundsReader : MonoBehaviour
{
	public delegate void ChangedHandler(BoundsReader reader);


	private const float EPSILON = 0.001f;
	private const float SQR_EPSILON = 0.00001f;

	private bool m_isValid;

	private Bounds m_lastBounds;
	private Bounds m_lastCameraBounds;

	/// <summary>
	/// Sets rendering camera manually if needed.
	/// If set to null, current rendering camera is reset.
	/// This might change the bounds!
	/// </summary>
	public Camera RenderingCamera {
		get {
			// The camera is re-resolved when unset or when the object's layer changes, since the
			// layer decides which cameras render it.
			if (m_camera == null || old_layer != gameObject.layer)
			{
				old_layer = gameObject.layer;
				FetchRenderingCamera();
			}
			return m_camera;
		}
		set {
			// Passing null re-resolves the camera instead of storing null, so the getter still
			// returns a camera when one can be found.
			if (value == null)
			{
				FetchRenderingCamera();
				return;
			}
			m_camera = value;
		}
	}

	public Bounds ObjectBounds
	{
		get {
			// Bounds are computed lazily on first read after an invalidation and then cached until
			// the next Invalidate call.
			if (!m_isValid)
			{
				FetchBounds();
			}
			return m_lastBounds;
		}
	}

	public Bounds CameraBounds
	{
		get {
			if (!m_isValid)
			{
				FetchBounds();
			}
			return m_lastCameraBounds;
		}
	}
	[SerializeField]
	private Camera m_camera = null;

	private SpriteRenderer m_spriteRenderer = null;
	private MeshFilter m_meshFilter = null;
	private TextMesh m_textMesh = null;
	private BoxCollider2D boxCollider = null;

	private Vector3 old_position = default(Vector3); // to invalidate pos changes
	private Quaternion old_rotation = default(Quaternion); // to invalidate rot changes
	private Vector3 old_scale = default(Vector3); // to invalidate scale changes
	private Vector2 oldBoxCenter;
	private Vector2 oldBoxSize;
	private float old_cameraAspect;
	private Sprite old_sprite = null; // for invalidating sprite changes
	private Mesh old_mesh = null; // for invalidating mesh changes
	private int old_layer = -1; // for invalidating layer changes
	private string old_text = null; // for invalidating text changes

	public bool checkTransform = true;
	public bool checkSprite = true;
	public bool checkBoxCollider = true;
	public bool checkMesh = true;
	public bool checkText = true;

	public ChangedHandler ChangedListener; // events for changes

	void Awake()
	{
		m_spriteRenderer = GetComponent<SpriteRenderer>();
		m_meshFilter = GetComponent<MeshFilter>();
		m_textMesh = GetComponent<TextMesh>();
		boxCollider = GetComponent<BoxCollider2D>();
		old_layer = gameObject.layer;
	}

	/// <summary>
	/// Implemented to invalidate if being transformed for example.
	/// </summary>
	void Update()
	{
		// Note the order
		if (checkTransform && (
			(old_scale - transform.lossyScale).sqrMagnitude > SQR_EPSILON ||
			Quaternion.Angle(old_rotation, transform.rotation) > EPSILON ||
			(old_position - transform.position).sqrMagnitude > EPSILON ||
			RenderingCamera == null ||
			Mathf.Abs(RenderingCamera.aspect - old_cameraAspect) > EPSILON))
		{
			// The checks are chained with else-if, so one Invalidate per frame is enough; the
			// later checks are skipped once any change is found.
			Invalidate();
		}
		else if (checkSprite && m_spriteRenderer != null &&
				 (old_sprite != m_spriteRenderer.sprite))
		{
			Invalidate();
		}
		else if (checkMesh && m_meshFilter != null &&
				 (m_meshFilter.sharedMesh != old_mesh))
		{
			Invalidate();
		}
		else if (checkBoxCollider && boxCollider != null &&
				 ((oldBoxCenter - boxCollider.offset).sqrMagnitude > SQR_EPSILON ||
				  (oldBoxSize - boxCollider.size).sqrMagnitude > SQR_EPSILON))
		{
			Invalidate();
		}
		else if (checkText && m_textMesh != null &&
				 (old_text != m_textMesh.text))
		{
			Invalidate();
		}
	}

	void OnEnable()
	{
		Invalidate();
	}

	/// <summary>
	/// Invalidate to refetch bounds automatically.
	/// </summary>
	public void Invalidate()
	{
		if (m_isValid)
		{
			m_isValid = false;
		}
		// Listeners are notified on every call, even when the cache was already invalid, so
		// repeated invalidation repeats the notifications.
		NotifyChangingListeners();
	}

	/// <summary>
	/// Used by subclasses to fetch game specific bounding box.
	/// </summary>
	/// <returns></returns>
	protected virtual Bounds GetBounds()
	{
		return gameObject.GetBounds(false, false);
	}

	void NotifyChangingListeners()
	{
		if (ChangedListener != null)
		{
			ChangedListener(this);
		}
	}

	private void FetchBounds()
	{
		// The flag is set before the fetch, so property reads made during the fetch do not fetch
		// again.
		m_isValid = true;

		m_lastBounds = GetBounds();
		m_lastCameraBounds = GetCameraBounds();

		old_position = transform.position;
		old_scale = transform.lossyScale;
		// The snapshot taken here is what Update compares against; any field not stored here would
		// never trigger invalidation.
		old_cameraAspect = RenderingCamera.aspect;
		old_rotation = transform.rotation;

		if (m_spriteRenderer != null)
		{
			old_sprite = m_spriteRenderer.sprite;
		}
		if (m_meshFilter != null)
		{
			old_mesh = m_meshFilter.sharedMesh;
		}
		if (m_textMesh != null)
		{
			old_text = m_textMesh.text;
		}
		if (boxCollider != null)
		{
			oldBoxCenter = boxCollider.offset;
			oldBoxSize = boxCollider.size;
		}
	}

	protected Bounds GetCameraBounds()
	{
		Camera rendCam = RenderingCamera;
		if (rendCam != null)
		{
			if (rendCam.orthographic)
			{
				// Example: orthographicSize 5 with aspect 1.6 gives a 16 by 10 box centred on the
				// camera, at this object's z.
				return new Bounds(
					new Vector3(rendCam.transform.position.x, rendCam.transform.position.y, transform.position.z),
					new Vector3(rendCam.orthographicSize * 2.0f * rendCam.aspect, rendCam.orthographicSize * 2.0f, 0));
			}
			// Only orthographic cameras are supported; a perspective camera makes every bounds
			// fetch throw.
			throw new NotImplementedException("Camera " + rendCam.name + " is not orthographic");
		}
		Debug.LogError(name + " doesn't have rendering camera!");
		return new Bounds(transform.position, Vector3.zero);
	}

	void FetchRenderingCamera()
	{
		List<Camera> renderingCams = gameObject.RenderingCameras(true);
		// The first camera returned is used, falling back to the main camera when no camera
		// renders this object.
		m_camera = renderingCams.Count > 0 ? renderingCams[0] : Camera.main;
	}
}
