// Stand-in for the Unity engine: not Unity's code.
namespace UnityEngine
{
    /// <summary>
    /// The root of a piece of UI. The stand-in draws nothing: the canvas holds its settings, which
    /// the raycasters read to order hits (sortingOrder) and to choose the camera (renderMode,
    /// worldCamera).
    /// </summary>
    [RequireComponent(typeof(RectTransform))]
    public sealed class Canvas : Behaviour
    {
        private float m_ScaleFactor = 1f;

        public RenderMode renderMode { get; set; }

        public Camera worldCamera { get; set; }

        public float scaleFactor
        {
            get { return m_ScaleFactor; }
            set { m_ScaleFactor = value > 0f ? value : m_ScaleFactor; }
        }

        public float referencePixelsPerUnit { get; set; } = 100f;

        public bool overrideSorting { get; set; }

        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public string sortingLayerName { get; set; } = "Default";

        public bool pixelPerfect { get; set; }

        public float planeDistance { get; set; } = 100f;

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

        /// <summary>Layout and meshes are not built by the stand-in, so there is nothing to update.</summary>
        public static void ForceUpdateCanvases()
        {
        }
    }
}
