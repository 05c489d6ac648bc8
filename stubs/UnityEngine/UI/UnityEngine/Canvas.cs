// Stand-in for the Unity engine: not Unity's code.
namespace UnityEngine
{
    /// <summary>
    /// The root of a piece of UI. The stand-in draws nothing: the canvas holds its settings, which
    /// the raycasters read to order hits (sortingOrder) and to choose the camera (renderMode,
    /// worldCamera). As in Unity, a root canvas that is not in world space drives its RectTransform
    /// (when enabled, each frame and when a setting changes): the size of the screen divided by
    /// scaleFactor, centred on the screen in screen pixels for an overlay (or a camera canvas
    /// without camera), or filling the camera's view at planeDistance.
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private float m_ScaleFactor = 1f;

        [SerializeField] private RenderMode m_RenderMode;
        [SerializeField] private Camera m_Camera;
        [SerializeField] private float m_PlaneDistance = 100f;

        public RenderMode renderMode
        {
            get { return m_RenderMode; }
            set
            {
                m_RenderMode = value;
                UpdateRootRect();
            }
        }

        public Camera worldCamera
        {
            get { return m_Camera; }
            set
            {
                m_Camera = value;
                UpdateRootRect();
            }
        }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set
            {
                m_ScaleFactor = value > 0f ? value : m_ScaleFactor;
                UpdateRootRect();
            }
        }

        public float referencePixelsPerUnit { get; set; } = 100f;

        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public bool pixelPerfect { get; set; }

        public float planeDistance
        {
            get { return m_PlaneDistance; }
            set
            {
                m_PlaneDistance = value;
                UpdateRootRect();
            }
        }

        /// <summary>True when no canvas stands above this one.</summary>
        public bool isRootCanvas
        {
            get
            {
                Transform parent = transform.parent;
                return parent == null || parent.GetComponentInParent<Canvas>() == null;
            }
        }

        /// <summary>The top-most canvas of the hierarchy this canvas is in.</summary>
        public Canvas rootCanvas
        {
            get
            {
                Canvas root = this;
                Transform t = transform.parent;
                while (t != null)
                {
                    Canvas c = t.GetComponent<Canvas>();
                    if (c != null)
                    {
                        root = c;
                    }
                    t = t.parent;
                }
                return root;
            }
        }

        /// <summary>The area of the screen the canvas covers: the whole screen.</summary>
        public Rect pixelRect
        {
            get { return new Rect(0f, 0f, Screen.width, Screen.height); }
        }

        private void OnEnable()
        {
            UpdateRootRect();
        }

        private void Update()
        {
            UpdateRootRect();
        }

        /// <summary>Sizes and places the RectTransform of a root screen-space canvas.</summary>
        private void UpdateRootRect()
        {
            if (m_RenderMode == RenderMode.WorldSpace || !isActiveAndEnabled || !isRootCanvas)
            {
                return;
            }
            RectTransform rt = transform as RectTransform;
            float width = Screen.width;
            float height = Screen.height;
            if (rt == null || width <= 0f || height <= 0f)
            {
                return;
            }
            float s = m_ScaleFactor;
            Vector2 size = new Vector2(width / s, height / s);
            Camera cam = m_RenderMode == RenderMode.ScreenSpaceCamera ? m_Camera : null;
            Vector3 position;
            Quaternion rotation;
            float scale;
            if (cam == null)
            {
                position = new Vector3(width * 0.5f, height * 0.5f, 0f);
                rotation = Quaternion.identity;
                scale = s;
            }
            else
            {
                Transform camTransform = cam.transform;
                float worldHeight = cam.orthographic
                    ? 2f * cam.orthographicSize
                    : 2f * m_PlaneDistance * Mathf.Tan(cam.fieldOfView * 0.5f * Mathf.Deg2Rad);
                position = camTransform.position + camTransform.forward * m_PlaneDistance;
                rotation = camTransform.rotation;
                scale = worldHeight / size.y;
            }
            if (rt.anchorMin != Vector2.zero)
            {
                rt.anchorMin = Vector2.zero;
            }
            if (rt.anchorMax != Vector2.zero)
            {
                rt.anchorMax = Vector2.zero;
            }
            Vector2 pivot = new Vector2(0.5f, 0.5f);
            if (rt.pivot != pivot)
            {
                rt.pivot = pivot;
            }
            if (rt.sizeDelta != size)
            {
                rt.sizeDelta = size;
            }
            Vector3 localScale = new Vector3(scale, scale, scale);
            if (rt.localScale != localScale)
            {
                rt.localScale = localScale;
            }
            if (rt.rotation != rotation)
            {
                rt.rotation = rotation;
            }
            if (rt.position != position)
            {
                rt.position = position;
            }
        }

        /// <summary>Layout and meshes are not built by the stand-in, so there is nothing to update.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }
}
