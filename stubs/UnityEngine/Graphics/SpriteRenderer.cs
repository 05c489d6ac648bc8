// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>Holds its sprite, colour and flips; its bounds are the sprite's (or its size when tiled).</summary>
    public sealed class SpriteRenderer : Renderer
    {
        private Vector2 m_Size = Vector2.one;

        public Sprite sprite { get; set; }

        public Color color { get; set; } = Color.white;

        public bool flipX { get; set; }

        public bool flipY { get; set; }

        public SpriteDrawMode drawMode { get; set; } = SpriteDrawMode.Simple;

        public SpriteMaskInteraction maskInteraction { get; set; } = SpriteMaskInteraction.None;

        public Vector2 size
        {
            get
            {
                if (drawMode == SpriteDrawMode.Simple && sprite != null)
                {
                    Vector3 spriteSize = sprite.bounds.size;
                    return new Vector2(spriteSize.x, spriteSize.y);
                }
                return m_Size;
            }
            set { m_Size = value; }
        }

        internal override Bounds LocalBounds
        {
            get
            {
                if (sprite == null)
                {
                    return new Bounds(Vector3.zero, Vector3.zero);
                }
                Bounds local = sprite.bounds;
                if (drawMode != SpriteDrawMode.Simple)
                {
                    local = new Bounds(local.center, new Vector3(m_Size.x, m_Size.y, local.size.z));
                }
                Vector3 center = local.center;
                if (flipX)
                {
                    center.x = -center.x;
                }
                if (flipY)
                {
                    center.y = -center.y;
                }
                return new Bounds(center, local.size);
            }
        }
    }

    public enum SpriteDrawMode
    {
        Simple = 0,
        Sliced = 1,
        Tiled = 2,
    }

    public enum SpriteMaskInteraction
    {
        None = 0,
        VisibleInsideMask = 1,
        VisibleOutsideMask = 2,
    }
}
