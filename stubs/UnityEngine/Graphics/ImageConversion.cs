// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System;
using System.IO;
using System.IO.Compression;

namespace UnityEngine
{
    /// <summary>
    /// Texture2D.LoadImage and EncodeToPNG/JPG. PNG is written for real (8-bit RGBA, no
    /// interlace) and read back when it is 8-bit grey, grey-alpha, RGB or RGBA without
    /// interlace; any other image keeps its bytes and takes its size from the PNG header when
    /// there is one; a JPG keeps its bytes and size (from its frame header) with white pixels.
    /// JPG is not encoded: EncodeToJPG gives PNG bytes.
    /// </summary>
    public static class ImageConversion
    {
        private static readonly byte[] s_Signature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        public static bool LoadImage(this Texture2D tex, byte[] data)
        {
            return LoadImage(tex, data, false);
        }

        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable)
        {
            // markNonReadable is ignored, so the texture stays readable after loading; in Unity,
            // true frees the CPU copy and marks the texture not readable.
            if (tex == null)
            {
                throw new NullReferenceException("The texture is null.");
            }
            if (data == null || data.Length == 0)
            {
                return false;
            }
            tex.SetImageBytes(data);
            if (!IsPng(data))
            {
                int jpgWidth;
                int jpgHeight;
                if (ReadJpgSize(data, out jpgWidth, out jpgHeight))
                {
                    // A JPG is not decoded: it keeps its bytes and size, with white pixels.
                    Color32[] white = new Color32[jpgWidth * jpgHeight];
                    for (int i = 0; i < white.Length; i++)
                    {
                        white[i] = new Color32(255, 255, 255, 255);
                    }
                    tex.SetSizeAndPixels(jpgWidth, jpgHeight, white);
                    return true;
                }
                // Bytes that are no image: Unity shows an 8 × 8 question mark and returns false.
                tex.SetSizeAndPixels(8, 8, null);
                return false;
            }
            int width = ReadInt(data, 16);
            int height = ReadInt(data, 20);
            Color32[] pixels;
            try
            {
                pixels = DecodePng(data, width, height);
            }
            catch (Exception)
            {
                pixels = null;
            }
            // A 16-bit, palette or interlaced PNG ends up with the header's size and all-white
            // pixels, and the call still returns true, whereas Unity decodes those PNG forms.
            if (pixels == null)
            {
                pixels = new Color32[width * height];
                for (int i = 0; i < pixels.Length; i++)
                {
                    pixels[i] = new Color32(255, 255, 255, 255);
                }
            }
            tex.SetSizeAndPixels(width, height, pixels);
            return true;
        }

        public static byte[] EncodeToPNG(this Texture2D tex)
        {
            // Always writes 8-bit RGBA, alpha included; Unity leaves out the alpha channel when
            // encoding a texture whose format has none, such as RGB24.
            int width = tex.width;
            int height = tex.height;
            Color32[] pixels = tex.GetPixels32();
            using (MemoryStream output = new MemoryStream())
            {
                output.Write(s_Signature, 0, s_Signature.Length);
                byte[] header = new byte[13];
                WriteInt(header, 0, width);
                WriteInt(header, 4, height);
                header[8] = 8;
                header[9] = 6;
                WriteChunk(output, "IHDR", header);

                byte[] raw = new byte[height * (1 + width * 4)];
                int offset = 0;
                // PNG rows run top to bottom; the texture's run bottom to top.
                for (int y = height - 1; y >= 0; y--)
                {
                    raw[offset++] = 0;
                    for (int x = 0; x < width; x++)
                    {
                        Color32 c = pixels[y * width + x];
                        raw[offset++] = c.r;
                        raw[offset++] = c.g;
                        raw[offset++] = c.b;
                        raw[offset++] = c.a;
                    }
                }
                using (MemoryStream compressed = new MemoryStream())
                {
                    using (ZLibStream zlib = new ZLibStream(compressed, CompressionLevel.Optimal, true))
                    {
                        zlib.Write(raw, 0, raw.Length);
                    }
                    WriteChunk(output, "IDAT", compressed.ToArray());
                }
                WriteChunk(output, "IEND", new byte[0]);
                return output.ToArray();
            }
        }

        public static byte[] EncodeToJPG(this Texture2D tex)
        {
            return EncodeToPNG(tex);
        }

        public static byte[] EncodeToJPG(this Texture2D tex, int quality)
        {
            // quality is ignored, since no JPG is produced.
            return EncodeToPNG(tex);
        }

        private static bool IsPng(byte[] data)
        {
            if (data.Length < 24)
            {
                return false;
            }
            for (int i = 0; i < s_Signature.Length; i++)
            {
                if (data[i] != s_Signature[i])
                {
                    return false;
                }
            }
            return data[12] == 'I' && data[13] == 'H' && data[14] == 'D' && data[15] == 'R';
        }

        private static bool ReadJpgSize(byte[] data, out int width, out int height)
        {
            width = 0;
            height = 0;
            if (data.Length < 4 || data[0] != 0xFF || data[1] != 0xD8)
            {
                return false;
            }
            int position = 2;
            while (position + 9 < data.Length)
            {
                if (data[position] != 0xFF)
                {
                    return false;
                }
                int marker = data[position + 1];
                int length = (data[position + 2] << 8) | data[position + 3];
                bool startOfFrame = marker >= 0xC0 && marker <= 0xCF && marker != 0xC4 && marker != 0xC8 && marker != 0xCC;
                if (startOfFrame)
                {
                    height = (data[position + 5] << 8) | data[position + 6];
                    width = (data[position + 7] << 8) | data[position + 8];
                    return width > 0 && height > 0;
                }
                position += 2 + length;
            }
            return false;
        }

        private static Color32[] DecodePng(byte[] data, int width, int height)
        {
            int bitDepth = data[24];
            int colorType = data[25];
            int interlace = data[28];
            int channels;
            switch (colorType)
            {
                case 0: channels = 1; break;
                case 2: channels = 3; break;
                case 4: channels = 2; break;
                case 6: channels = 4; break;
                default: return null;
            }
            if (bitDepth != 8 || interlace != 0)
            {
                return null;
            }

            using (MemoryStream idat = new MemoryStream())
            {
                int position = 8;
                while (position + 8 <= data.Length)
                {
                    int length = ReadInt(data, position);
                    string type = System.Text.Encoding.ASCII.GetString(data, position + 4, 4);
                    if (type == "IDAT")
                    {
                        idat.Write(data, position + 8, length);
                    }
                    else if (type == "IEND")
                    {
                        break;
                    }
                    position += 12 + length;
                }
                idat.Position = 0;

                int stride = width * channels;
                byte[] raw = new byte[height * (stride + 1)];
                using (ZLibStream zlib = new ZLibStream(idat, CompressionMode.Decompress))
                {
                    int read = 0;
                    while (read < raw.Length)
                    {
                        int n = zlib.Read(raw, read, raw.Length - read);
                        if (n <= 0)
                        {
                            return null;
                        }
                        read += n;
                    }
                }

                byte[] previous = new byte[stride];
                byte[] line = new byte[stride];
                Color32[] pixels = new Color32[width * height];
                for (int row = 0; row < height; row++)
                {
                    int start = row * (stride + 1);
                    int filter = raw[start];
                    for (int i = 0; i < stride; i++)
                    {
                        int a = i >= channels ? line[i - channels] : 0;
                        int b = previous[i];
                        int c = i >= channels ? previous[i - channels] : 0;
                        int x = raw[start + 1 + i];
                        switch (filter)
                        {
                            case 1: x += a; break;
                            case 2: x += b; break;
                            case 3: x += (a + b) / 2; break;
                            case 4: x += Paeth(a, b, c); break;
                        }
                        line[i] = (byte)x;
                    }
                    int y = height - 1 - row;
                    for (int px = 0; px < width; px++)
                    {
                        int o = px * channels;
                        Color32 color;
                        switch (channels)
                        {
                            case 1: color = new Color32(line[o], line[o], line[o], 255); break;
                            case 2: color = new Color32(line[o], line[o], line[o], line[o + 1]); break;
                            case 3: color = new Color32(line[o], line[o + 1], line[o + 2], 255); break;
                            default: color = new Color32(line[o], line[o + 1], line[o + 2], line[o + 3]); break;
                        }
                        pixels[y * width + px] = color;
                    }
                    byte[] swap = previous;
                    previous = line;
                    line = swap;
                }
                return pixels;
            }
        }

        private static int Paeth(int a, int b, int c)
        {
            int p = a + b - c;
            int pa = Math.Abs(p - a);
            int pb = Math.Abs(p - b);
            int pc = Math.Abs(p - c);
            if (pa <= pb && pa <= pc)
            {
                return a;
            }
            return pb <= pc ? b : c;
        }

        private static int ReadInt(byte[] data, int offset)
        {
            return (data[offset] << 24) | (data[offset + 1] << 16) | (data[offset + 2] << 8) | data[offset + 3];
        }

        private static void WriteInt(byte[] data, int offset, int value)
        {
            data[offset] = (byte)(value >> 24);
            data[offset + 1] = (byte)(value >> 16);
            data[offset + 2] = (byte)(value >> 8);
            data[offset + 3] = (byte)value;
        }

        private static void WriteChunk(Stream output, string type, byte[] body)
        {
            byte[] length = new byte[4];
            WriteInt(length, 0, body.Length);
            output.Write(length, 0, 4);
            byte[] typeBytes = System.Text.Encoding.ASCII.GetBytes(type);
            output.Write(typeBytes, 0, 4);
            output.Write(body, 0, body.Length);
            uint crc = Crc(typeBytes, 0xFFFFFFFFu);
            crc = Crc(body, crc) ^ 0xFFFFFFFFu;
            byte[] crcBytes = new byte[4];
            WriteInt(crcBytes, 0, (int)crc);
            output.Write(crcBytes, 0, 4);
        }

        private static uint Crc(byte[] bytes, uint crc)
        {
            foreach (byte b in bytes)
            {
                crc ^= b;
                for (int k = 0; k < 8; k++)
                {
                    crc = (crc & 1) != 0 ? 0xEDB88320u ^ (crc >> 1) : crc >> 1;
                }
            }
            return crc;
        }
    }
}
