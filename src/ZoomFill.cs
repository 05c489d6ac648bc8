/// <summary>
/// Scales a sprite by zoom times scaleMul and surrounds it with four black sprites, one at each
/// corner inside a wrapper object, so that everything outside the sprite is filled. The four
/// sprites share one 4x4 black texture and copy the target's sorting layer, sorting order and
/// layer. They use materialOverride when set, and they follow this component's enabled state. Their
/// positions are recalculated only when zoom changes.
/// </summary>
[UnityEngine.RequireComponent(typeof(UnityEngine.SpriteRenderer))]
public class ZoomFill : UnityEngine.MonoBehaviour {
	private const float pixelToUnitsSize = 0.05f;

	private static UnityEngine.Texture2D texture = null;
	private UnityEngine.SpriteRenderer m_target;
	private UnityEngine.GameObject m_wrapper;
	
	private UnityEngine.SpriteRenderer m_top;
	private UnityEngine.SpriteRenderer m_left;
	private UnityEngine.SpriteRenderer m_right;
	private UnityEngine.SpriteRenderer m_bottom;

	private float m_updatedZoom;

	[UnityEngine.SerializeField]
	private UnityEngine.Material materialOverride;

	public float zoom = 1.0f;
	public UnityEngine.Vector3 scaleMul = UnityEngine.Vector3.one;

	public float Zoom {
		get{ return zoom; }
		set{ zoom = value; }
	}

	public UnityEngine.Transform Wrapper {
		get { return m_wrapper.transform; }
	}

	public bool HasWrapper {
		get { return m_wrapper != null; }
	}

	private UnityEngine.SpriteRenderer CreateSprite(string name, float pivotX, float pivotY) {
		UnityEngine.SpriteRenderer ret = new UnityEngine.GameObject(name).AddComponent<UnityEngine.SpriteRenderer>();
		// The 2x2-pixel rect at (1,1) lies inside the 4x4 texture, away from its edges. At 0.05
		// pixels per unit it spans 40 by 40 units. Pivots just inside 0 and 1 anchor one corner,
		// so the sprite grows outward from where it is placed.
		ret.sprite = UnityEngine.Sprite.Create(texture, new UnityEngine.Rect(1.0f, 1.0f, 2.0f, 2.0f), new UnityEngine.Vector2(pivotX, pivotY), pixelToUnitsSize);
		ret.transform.parent = m_wrapper.transform;
		ret.transform.localEulerAngles = UnityEngine.Vector3.zero;
		// Starts inactive; OnEnable turns it on after positioning.
		ret.gameObject.SetActive(false);
		ret.sortingLayerID = GetComponent<UnityEngine.SpriteRenderer>().sortingLayerID;
		ret.sortingOrder = GetComponent<UnityEngine.SpriteRenderer>().sortingOrder;
		ret.gameObject.layer = gameObject.layer;
		
		if(materialOverride != null) {
			ret.sharedMaterial = materialOverride;
		}

		return ret;
	}

	private void Awake() {
		// The wrapper must exist before CreateSprite runs, because the sprites are parented under
		// it.
		m_wrapper = gameObject.Wrap();
		m_target=GetComponent<UnityEngine.SpriteRenderer>();

		// The texture is static, so it is built once and shared by every instance.
		if(texture == null) {
			texture = new UnityEngine.Texture2D(4, 4);
			for(int i = 0; i < texture.width; i++) {
				for(int j = 0; j < texture.height; j++) {
					texture.SetPixel(j, i, UnityEngine.Color.black);
				}
			}

			texture.Apply();
		}

		// Pinwheel layout. Top sits at the top-right corner and extends left and up. Right sits at
		// the bottom-right and extends right and up. Bottom sits at the bottom-left and extends
		// right and down. Left sits at the top-left and extends left and down.
		m_top = CreateSprite("Top", 0.9999f, 0.0001f);
		m_right = CreateSprite("Right", 0.0001f, 0.0001f);
		m_bottom = CreateSprite("Bottom", 0.0001f, 0.9999f);
		m_left = CreateSprite("Left", 0.9999f, 0.9999f);
	}

	private void OnEnable() {
		// Runs the layout first so the corners appear in place. m_updatedZoom starts at 0, so any
		// nonzero zoom triggers the layout on the first call.
		Update();

		m_top.gameObject.SetActive(true);
		m_right.gameObject.SetActive(true);
		m_bottom.gameObject.SetActive(true);
		m_left.gameObject.SetActive(true);
	}

	private void OnDisable() {
		m_top.gameObject.SetActive(false);
		m_right.gameObject.SetActive(false);
		m_bottom.gameObject.SetActive(false);
		m_left.gameObject.SetActive(false);
	}

	private void Update() {
		// Only zoom is checked, so changes to scaleMul or to the sprite alone do not move the
		// corners until zoom changes.
		if(m_updatedZoom != zoom) {
			m_updatedZoom = zoom;
			gameObject.transform.localScale = scaleMul * zoom;
			// Half-size in world units is the sprite extents times the lossy scale. For example,
			// extents (2,1) at zoom 3, with scaleMul at one and unscaled parents, give (6,3),
			// which places Top at (6,3).
			UnityEngine.Vector3 extents = new UnityEngine.Vector3(m_target.sprite.bounds.extents.x * transform.lossyScale.x, m_target.sprite.bounds.extents.y * transform.lossyScale.y, m_target.sprite.bounds.extents.z * transform.lossyScale.z);
			m_top.transform.localPosition = new UnityEngine.Vector3(extents.x, extents.y, 0.0f);
			m_right.transform.localPosition = new UnityEngine.Vector3(extents.x, -extents.y, 0.0f);
			m_bottom.transform.localPosition = new UnityEngine.Vector3(-extents.x, -extents.y, 0.0f);
			m_left.transform.localPosition = new UnityEngine.Vector3(-extents.x, extents.y, 0.0f);
		}
	}
}
