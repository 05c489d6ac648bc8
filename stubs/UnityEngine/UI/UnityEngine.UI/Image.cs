// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
namespace UnityEngine.UI
{
    /// <summary>Shows a sprite. The stand-in draws nothing: the image holds its sprite and fill settings.</summary>
    public class Image : MaskableGraphic, ICanvasRaycastFilter
    {
        public enum Type
        {
            Simple,
            Sliced,
            Tiled,
            Filled
        }

        public enum FillMethod
        {
            Horizontal,
            Vertical,
            Radial90,
            Radial180,
            Radial360
        }

        [SerializeField] private Sprite m_Sprite;
        [System.NonSerialized] private Sprite m_OverrideSprite;
        [SerializeField] private Type m_Type = Type.Simple;
        [SerializeField] private bool m_PreserveAspect;
        [SerializeField] private bool m_FillCenter = true;
        [SerializeField] private FillMethod m_FillMethod = FillMethod.Radial360;
        [SerializeField] private float m_FillAmount = 1.0f;
        [SerializeField] private bool m_FillClockwise = true;
        [SerializeField] private int m_FillOrigin;
        private float m_AlphaHitTestMinimumThreshold;

        protected Image()
        {
        }

        public Sprite sprite
        {
            get { return m_Sprite; }
            set
            {
                if (m_Sprite == value)
                {
                    return;
                }
                m_Sprite = value;
                SetAllDirty();
            }
        }

        /// <summary>A sprite shown instead of sprite while set (the sprite itself is kept).</summary>
        public Sprite overrideSprite
        {
            get { return activeSprite; }
            set
            {
                if (m_OverrideSprite == value)
                {
                    return;
                }
                m_OverrideSprite = value;
                SetAllDirty();
            }
        }

        private Sprite activeSprite
        {
            get { return m_OverrideSprite != null ? m_OverrideSprite : sprite; }
        }

        public Type type
        {
            get { return m_Type; }
            set { m_Type = value; }
        }

        public bool preserveAspect
        {
            get { return m_PreserveAspect; }
            set { m_PreserveAspect = value; }
        }

        public FillMethod fillMethod
        {
            get { return m_FillMethod; }
            set { m_FillMethod = value; }
        }

        /// <summary>How much of a filled image shows, clamped to 0..1.</summary>
        public float fillAmount
        {
            get { return m_FillAmount; }
            set { m_FillAmount = Mathf.Clamp01(value); }
        }

        public override Texture mainTexture
        {
            get
            {
                Sprite s = activeSprite;
                return s != null ? s.texture : null;
            }
        }

        /// <summary>Sprite pixels per UI unit: the sprite's pixelsPerUnit over the canvas's.</summary>
        public float pixelsPerUnit
        {
            get
            {
                float spritePixelsPerUnit = 100f;
                Sprite s = activeSprite;
                if (s != null)
                {
                    spritePixelsPerUnit = s.pixelsPerUnit;
                }
                float referencePixelsPerUnit = 100f;
                Canvas c = canvas;
                if (c != null)
                {
                    referencePixelsPerUnit = c.referencePixelsPerUnit;
                }
                return spritePixelsPerUnit / referencePixelsPerUnit;
            }
        }

        /// <summary>
        /// Unity returns the sprite's border-based minimum width for Sliced and Tiled images and
        /// the full sprite rect only for Simple and Filled. This stub ignores type and always uses
        /// the full rect, as preferredHeight does.
        /// </summary>
        public virtual float preferredWidth
        {
            get
            {
                Sprite s = activeSprite;
                return s == null ? 0f : s.rect.width / pixelsPerUnit;
            }
        }

        public virtual float preferredHeight
        {
            get
            {
                Sprite s = activeSprite;
                return s == null ? 0f : s.rect.height / pixelsPerUnit;
            }
        }

        /// <summary>Sizes the RectTransform to the sprite's size in UI units.</summary>
        public override void SetNativeSize()
        {
            Sprite s = activeSprite;
            if (s == null)
            {
                return;
            }
            RectTransform rt = rectTransform;
            rt.anchorMax = rt.anchorMin;
            rt.sizeDelta = new Vector2(s.rect.width / pixelsPerUnit, s.rect.height / pixelsPerUnit);
            SetAllDirty();
        }

        /// <summary>The stand-in has no pixels to test, so every point of the rectangle is valid.</summary>
        public virtual bool IsRaycastLocationValid(Vector2 screenPoint, Camera eventCamera)
        {
            // This stub ignores m_AlphaHitTestMinimumThreshold. In Unity, a threshold above 0
            // makes this read the sprite's alpha at the point and accept the point only where that
            // alpha reaches the threshold.
            return true;
        }
    }
}
