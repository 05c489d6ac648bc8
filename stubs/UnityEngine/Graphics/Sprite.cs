// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>
    /// A rectangle of a texture with a pivot (in pixels) and a pixels-per-unit scale; its bounds
    /// follow from those as in Unity. A blank sprite (missing art) is 100 × 100 pixels of a white
    /// texture at 100 pixels per unit, pivot in the centre.
    /// </summary>
    public sealed class Sprite : Object
    {
        private Texture2D m_Texture;
        private Rect m_Rect;
        private Vector2 m_Pivot;
        private float m_PixelsPerUnit;

        /// <summary>A blank placeholder sprite (missing art).</summary>
        internal Sprite()
        {
            m_Texture = new Texture2D(100, 100, TextureFormat.RGBA32, false);
            m_Texture.SetSizeAndPixels(100, 100, WhitePixels(100 * 100));
            m_Rect = new Rect(0f, 0f, 100f, 100f);
            m_Pivot = new Vector2(50f, 50f);
            m_PixelsPerUnit = 100f;
        }

        private Sprite(Texture2D texture, Rect rect, Vector2 pivotInPixels, float pixelsPerUnit)
        {
            m_Texture = texture;
            m_Rect = rect;
            m_Pivot = pivotInPixels;
            m_PixelsPerUnit = pixelsPerUnit;
        }

        private static Color32[] WhitePixels(int count)
        {
            Color32[] pixels = new Color32[count];
            for (int i = 0; i < count; i++)
            {
                pixels[i] = new Color32(255, 255, 255, 255);
            }
            return pixels;
        }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return Create(texture, rect, pivot, 100f);
        }

        /// <summary>pivot is relative to the rectangle (0..1), as Unity takes it.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            if (texture == null)
            {
                throw new System.ArgumentNullException("texture");
            }
            return new Sprite(texture, rect, new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit);
        }

        public Texture2D texture
        {
            get { return m_Texture; }
        }

        public Rect rect
        {
            get { return m_Rect; }
        }

        public Rect textureRect
        {
            get { return m_Rect; }
        }

        /// <summary>The pivot in pixels from the rectangle's bottom-left corner.</summary>
        public Vector2 pivot
        {
            get { return m_Pivot; }
        }

        public float pixelsPerUnit
        {
            get { return m_PixelsPerUnit; }
        }

        /// <summary>Local bounds: the rectangle in units, placed so that the pivot is at the origin.</summary>
        public Bounds bounds
        {
            get
            {
                float ppu = m_PixelsPerUnit > 0f ? m_PixelsPerUnit : 100f;
                Vector3 size = new Vector3(m_Rect.width / ppu, m_Rect.height / ppu, 0.2f);
                Vector3 center = new Vector3((m_Rect.width * 0.5f - m_Pivot.x) / ppu, (m_Rect.height * 0.5f - m_Pivot.y) / ppu, 0f);
                return new Bounds(center, size);
            }
        }
    }

    public enum SpriteAlignment
    {
        Center = 0,
        TopLeft = 1,
        TopCenter = 2,
        TopRight = 3,
        LeftCenter = 4,
        RightCenter = 5,
        BottomLeft = 6,
        BottomCenter = 7,
        BottomRight = 8,
        Custom = 9,
    }
}
