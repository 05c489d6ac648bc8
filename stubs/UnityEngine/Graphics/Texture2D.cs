// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System;

namespace UnityEngine
{
    /// <summary>
    /// A texture that holds its pixels (bottom row first, as Unity does), so that Get and Set
    /// return what was put. LoadImage decodes plain PNG files and keeps the bytes of any other.
    /// </summary>
    public sealed class Texture2D : Texture
    {
        private Color32[] m_Pixels;
        private static Texture2D s_White;
        private static Texture2D s_Black;

        /// <summary>A blank placeholder: a 64 × 64 white texture (missing art).</summary>
        internal Texture2D()
            : this(64, 64, TextureFormat.RGBA32, false)
        {
            Fill(new Color32(255, 255, 255, 255));
        }

        public Texture2D(int width, int height)
            : this(width, height, TextureFormat.RGBA32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
            : this(width, height, textureFormat, mipChain, false)
        {
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear)
        {
            format = textureFormat;
            Allocate(width, height);
            // A new texture in Unity is filled with a grey that is not defined; white-ish grey here.
            Fill(new Color32(205, 205, 205, 205));
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (s_White == null)
                {
                    s_White = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                    s_White.Fill(new Color32(255, 255, 255, 255));
                    s_White.name = "UnityWhite";
                }
                return s_White;
            }
        }

        public static Texture2D blackTexture
        {
            get
            {
                if (s_Black == null)
                {
                    s_Black = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                    s_Black.Fill(new Color32(0, 0, 0, 0));
                    s_Black.name = "UnityBlack";
                }
                return s_Black;
            }
        }

        public TextureFormat format { get; private set; }

        /// <summary>The last bytes given to LoadImage.</summary>
        internal byte[] ImageBytes { get; private set; }

        public override int width
        {
            get { return m_Width; }
            set { throw new NotSupportedException("Texture2D.width can't be set; use Resize."); }
        }

        public override int height
        {
            get { return m_Height; }
            set { throw new NotSupportedException("Texture2D.height can't be set; use Resize."); }
        }

        private void Allocate(int newWidth, int newHeight)
        {
            m_Width = Math.Max(0, newWidth);
            m_Height = Math.Max(0, newHeight);
            m_Pixels = new Color32[m_Width * m_Height];
        }

        private void Fill(Color32 color)
        {
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = color;
            }
        }

        internal void SetSizeAndPixels(int newWidth, int newHeight, Color32[] pixels)
        {
            m_Width = newWidth;
            m_Height = newHeight;
            m_Pixels = pixels ?? new Color32[newWidth * newHeight];
        }

        internal void SetImageBytes(byte[] bytes)
        {
            ImageBytes = bytes;
        }

        private int Index(int x, int y)
        {
            // Repeat wraps, other modes clamp: as a read outside the texture does in Unity.
            if (wrapMode == TextureWrapMode.Repeat)
            {
                x = ((x % m_Width) + m_Width) % m_Width;
                y = ((y % m_Height) + m_Height) % m_Height;
            }
            else
            {
                x = Mathf.Clamp(x, 0, m_Width - 1);
                y = Mathf.Clamp(y, 0, m_Height - 1);
            }
            return y * m_Width + x;
        }

        public Color GetPixel(int x, int y)
        {
            if (m_Pixels.Length == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            return m_Pixels[Index(x, y)];
        }

        public Color GetPixelBilinear(float u, float v)
        {
            if (m_Pixels.Length == 0)
            {
                return new Color(0f, 0f, 0f, 0f);
            }
            float fx = u * m_Width - 0.5f;
            float fy = v * m_Height - 0.5f;
            int x0 = Mathf.FloorToInt(fx);
            int y0 = Mathf.FloorToInt(fy);
            float tx = fx - x0;
            float ty = fy - y0;
            Color bottom = Color.Lerp(GetPixel(x0, y0), GetPixel(x0 + 1, y0), tx);
            Color top = Color.Lerp(GetPixel(x0, y0 + 1), GetPixel(x0 + 1, y0 + 1), tx);
            return Color.Lerp(bottom, top, ty);
        }

        public Color[] GetPixels()
        {
            return GetPixels(0, 0, m_Width, m_Height);
        }

        public Color[] GetPixels(int x, int y, int blockWidth, int blockHeight)
        {
            Color[] result = new Color[blockWidth * blockHeight];
            for (int j = 0; j < blockHeight; j++)
            {
                for (int i = 0; i < blockWidth; i++)
                {
                    result[j * blockWidth + i] = GetPixel(x + i, y + j);
                }
            }
            return result;
        }

        public Color32[] GetPixels32()
        {
            return (Color32[])m_Pixels.Clone();
        }

        public void SetPixel(int x, int y, Color color)
        {
            // A point outside the texture is dropped in this stub, whereas Unity wraps or clamps
            // it by wrapMode, as GetPixel does here.
            if (x < 0 || y < 0 || x >= m_Width || y >= m_Height)
            {
                return;
            }
            m_Pixels[y * m_Width + x] = color;
        }

        public void SetPixels(Color[] colors)
        {
            for (int i = 0; i < colors.Length && i < m_Pixels.Length; i++)
            {
                m_Pixels[i] = colors[i];
            }
        }

        /// <summary>Uploads nothing: the pixels are already where Get reads them.</summary>
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false)
        {
        }

        /// <summary>
        /// Reads from the active render texture; nothing renders, so the pixels read are clear
        /// (transparent black).
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            int w = (int)source.width;
            int h = (int)source.height;
            for (int j = 0; j < h; j++)
            {
                for (int i = 0; i < w; i++)
                {
                    SetPixel(destX + i, destY + j, new Color(0f, 0f, 0f, 0f));
                }
            }
        }

        public bool Resize(int width, int height)
        {
            Allocate(width, height);
            return true;
        }

    }

    public enum TextureFormat
    {
        Alpha8 = 1,
        ARGB4444 = 2,
        RGB24 = 3,
        RGBA32 = 4,
        ARGB32 = 5,
        RGB565 = 7,
        R16 = 9,
        DXT1 = 10,
        DXT5 = 12,
        RGBA4444 = 13,
        BGRA32 = 14,
        RGBAHalf = 17,
        RGBAFloat = 20,
        ETC_RGB4 = 34,
        ETC2_RGBA8 = 47,
        R8 = 63,
    }
}
