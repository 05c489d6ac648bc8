using System;
using UnityEngine;

/// <summary>
/// Color extensions, makes it easier to work with HSV, HSL, Hex, and generating tag strings.
/// </summary>
public static class ColorExtensions
{
    /// <summary>
    /// Converts Unity color to hex in ARGB format
    /// </summary>
    /// <returns>The to argbu int.</returns>
    /// <param name="color">Color.</param>
    public static uint ColorToARGBUInt(this Color color)
    {
        // The cast to Color32 clamps each channel to 0..1 before converting it to a byte.
        return ColorToARGBUInt((Color32)color);
    }

    public static uint ColorToARGBUInt(this Color32 color)
    {
        uint hex = 0x00;

        // Packs as 0xAARRGGBB. For example, r=255, g=0, b=128, a=255 gives 0xFFFF0080.
        hex |= ((uint)color.a) << 24;
        hex |= ((uint)color.r) << 16;
        hex |= ((uint)color.g) << 8;
        hex |= color.b;

        return hex;
    }

    /// <summary>
    /// Setups a Unity Color32 from an ARGB uint
    /// </summary>
    /// <returns>The value ARGBUI nt to color.</returns>
    /// <param name="value">Value.</param>
    public static Color ARGBUIntToColor(this uint value)
    {
        // Goes through Color32, so each channel comes back as byte / 255.
        return ARGBUIntToColor32(value);
    }

    /// <summary>
    /// Setups a Unity Color32 from an ARGB uint
    /// </summary>
    /// <returns>The value ARGBUI nt to color.</returns>
    /// <param name="value">Value.</param>
    public static Color32 ARGBUIntToColor32(this uint value)
    {
        // Mirror of ColorToARGBUInt: alpha in the top byte, blue in the lowest.
        return new Color32
        {
            a = (byte)((value >> 24) & 0xFF),
            r = (byte)((value >> 16) & 0xFF),
            g = (byte)((value >> 8) & 0xFF),
            b = (byte)((value >> 0) & 0xFF)
        };
    }

    /// <summary>
    /// Converts to a color tag string example: <color =#00000000> content </color>
    ///  Leave out the spaces when using this method. 
    /// </summary>
    /// <returns>The color tag.</returns>
    /// <param name="color">Color.</param>
    /// <param name="content">Content.</param>
    public static string ToColorTag(this Color color, string content = null)
    {
        // X8 gives eight hex digits AARRGGBB, and Substring(2) drops the alpha pair. So 0xFF00FF00
        // becomes "<color=#00FF00>".
        string openTag = "<color=#" + ColorToARGBUInt(color).ToString("X8").Substring(2) + ">";

        // With null or empty content, only the opening tag is returned and the caller has to close
        // it.
        if (!string.IsNullOrEmpty(content))
        {
            openTag += content + "</color>";
        }

        return openTag;
    }

    /// <summary>
    /// Converts to a color tag string example: <color =#00000000> content </color>
    ///  Leave out the spaces when using this method. 
    /// </summary>
    /// <returns>The color tag.</returns>
    /// <param name="color">Color.</param>
    /// <param name="content">Content.</param>
    public static string ToColorTag(this Color32 color, string content = null)
    {
        return ToColorTag((Color)color, content);
    }

    /// <summary>
    /// Check if color is very close.
    /// </summary>
    /// <param name="color">Color.</param>
    /// <param name="otherColor">Other color.</param>
    /// <param name="epsilon">Epsilon. Default is 10%</param>
    public static bool CloseEnough(this Color color, Color otherColor, float epsilon = 0.1f)
    {
        Vector4 col = new Vector4(color.r, color.g, color.b, color.a);
        Vector4 otherCol = new Vector4(otherColor.r, otherColor.g, otherColor.b, otherColor.a);

        // Euclidean distance over RGBA in 0..1 units, and it must be strictly below epsilon. The
        // default 0.1 bounds the combined distance, not each channel.
        return (col - otherCol).sqrMagnitude < epsilon * epsilon;
    }

    /// <summary>
    /// Check if color is very close.
    /// </summary>
    /// <param name="color">Color.</param>
    /// <param name="otherColor">Other color.</param>
    /// <param name="epsilon">Epsilon. Default is 10%</param>
    public static bool CloseEnough32(this Color32 color, Color32 otherColor, float epsilon = 1f)
    {
        // Channels stay in 0..255 here, so epsilon is measured in byte steps.
        Vector4 col = new Vector4(color.r, color.g, color.b, color.a);
        Vector4 otherCol = new Vector4(otherColor.r, otherColor.g, otherColor.b, otherColor.a);

        // Inclusive test. With the default 1, only a single channel may differ, and by one step;
        // two channels off by one give 2 > 1.
        return (col - otherCol).sqrMagnitude <= epsilon * epsilon;
    }

    /// <summary>
    /// Convert to HSL color.
    /// </summary>
    /// <returns>The HS.</returns>
    /// <param name="color">Color.</param>
    /// <param name="hue">Hue.</param>
    /// <param name="sat">Sat.</param>
    /// <param name="lum">Lum.</param>
    public static void ToHSL(
        this Color color,
        out float hue,
        out float sat,
        out float lum
    )
    {
        ColorToHSL(color, out hue, out sat, out lum);
    }

    /// <summary>
    /// Convert color to HSL
    /// </summary>
    /// <param name="color">Color.</param>
    /// <param name="h">Hue.</param>
    /// <param name="s">Saturation.</param>
    /// <param name="l">Lumination.</param>
    public static void ColorToHSL(Color color, out float hue, out float sat, out float lum)
    {
        // r holds the smallest channel and v the largest.
        float r = Mathf.Min(Mathf.Min(color.r, color.g), color.b);
        float v = Mathf.Max(Mathf.Max(color.r, color.g), color.b);
        float diff = v - r;
        hue = 0f;
        sat = 0f;
        lum = (v + r) * 0.5f;
        // Near-grey colours return hue and saturation 0; only lightness carries information then.
        if (diff <= 0.00001f)
        {
            hue = 0f;
            sat = 0f;
        }
        else
        {
            // Saturation divides by the distance from black or from white, whichever side of 0.5
            // the lightness lies on.
            if (lum < 0.5f)
            {
                sat = diff / (v + r);
            }
            else
            {
                sat = diff / (2f - v - r);
            }
            // Each diff is that channel's distance from the maximum, rescaled so the hue comes out
            // in 0..1, not degrees.
            float diffR = ((v - color.r) / 6f + diff * 0.5f) / diff;
            float diffG = ((v - color.g) / 6f + diff * 0.5f) / diff;
            float diffB = ((v - color.b) / 6f + diff * 0.5f) / diff;

            // Picks the sector by which channel is the maximum, with a small tolerance for float
            // error.
            if (v - color.r < 0.00001f)
            {
                hue = diffB - diffG;
            }
            else if (v - color.g < 0.00001f)
            {
                hue = 1f / 3f + diffR - diffB;
            }
            else if (v - color.b < 0.00001f)
            {
                hue = 2f / 3f + diffG - diffR;
            }
            // Wraps the hue back into 0..1.
            if (hue < 0f)
            {
                hue += 1f;
            }
            if (hue > 1f)
            {
                hue -= 1f;
            }
        }
    }

    /// <summary>
    /// Return an HSL compliant color.
    /// </summary>
    /// <returns>The to color.</returns>
    /// <param name="hue">Hue.</param>
    /// <param name="sat">Sat.</param>
    /// <param name="lum">Lum.</param>
    public static Color HSLToColor(float hue, float sat, float lum)
    {
        // Expects hue, sat and lum in 0..1, the same ranges ColorToHSL produces.
        float r = 1f;
        float g = 1f;
        float b = 1f;
        // Zero or negative saturation gives a grey, and hue is not read.
        if (sat <= 0f)
        {
            return new Color(lum, lum, lum);
        }
        float v1, v2;
        if (lum < 0.5f)
        {
            v2 = lum * (1f + sat);
        }
        else
        {
            v2 = (lum + sat) - (sat * lum);
        }
        v1 = 2f * lum - v2;
        // Red and blue sample the hue a third of a turn either side of green. HueToRGB wraps these
        // offsets back into 0..1.
        r = HueToRGB(v1, v2, hue + (1f / 3f));
        g = HueToRGB(v1, v2, hue);
        b = HueToRGB(v1, v2, hue - (1f / 3f));
        return new Color(r, g, b);
    }

    /// <summary>
    /// Piecewise curve over one hue turn: rises from v1 to v2 in the first sixth, holds v2 until
    /// one half, falls back to v1 by two thirds, and stays at v1 after that.
    /// </summary>
    private static float HueToRGB(float v1, float v2, float hue)
    {
        if (hue < 0f)
        {
            hue += 1f;
        }

        if (hue > 1f)
        {
            hue -= 1f;
        }

        if (6f * hue < 1f)
        {
            return v1 + (v2 - v1) * 6f * hue;
        }

        if (2f * hue < 1f)
        {
            return v2;
        }

        if (3f * hue < 2f)
        {
            return v1 + (v2 - v1) * ((2f / 3f) - hue) * 6f;
        }

        return v1;
    }

    /// <summary>
    /// Converts to HSV out.
    /// </summary>
    /// <returns>The to HSV.</returns>
    /// <param name="color">Color.</param>
    /// <param name="hue">Hue.</param>
    /// <param name="sat">Sat.</param>
    /// <param name="val">Value.</param>
    public static void ToHSV(
        this Color color,
        out float hue,
        out float sat,
        out float val
    )
    {
        ColorToHSV(color, out hue, out sat, out val);
    }

    /// <summary>
    /// Convert color to HSV color space.
    /// </summary>
    /// <param name="color">Color.</param>
    /// <param name="h">Hue.</param>
    /// <param name="s">Saturation.</param>
    /// <param name="v">Value.</param>
    public static void ColorToHSV(Color color, out float hue, out float sat, out float val)
    {
        // r holds the smallest channel. Unlike ColorToHSL, the hue here is in degrees, 0..360.
        float r = Mathf.Min(Mathf.Min(color.r, color.g), color.b);
        float v = Mathf.Max(Mathf.Max(color.r, color.g), color.b);
        float d = v - r;
        val = v;

        // Black returns sat 0 and hue -1, which marks an undefined hue.
        if (!Mathf.Approximately(v, 0f))
            sat = d / v;
        else
        {
            // r = g = b = 0		// s = 0, v is undefined
            sat = 0f;
            hue = -1f;
            return;
        }
        // Greys also return hue -1 with sat 0.
        if (Mathf.Approximately(r, v))
        {
            val = v;
            sat = 0f;
            hue = -1f;
            return;
        }
        // Exact comparison works because v is one of the channel values themselves.
        if (color.r == v)
            hue = (color.g - color.b) / d;
        // between yellow & magenta
        else if (color.g == v)
            hue = 2 + (color.b - color.r) / d;
        // between cyan & yellow
        else
            hue = 4 + (color.r - color.g) / d;
        // between magenta & cyan

        hue = hue * 60;
        // degrees
        if (hue < 0)
            hue = hue + 360;
    }

    /// <summary>
    /// Return a HSV compliant Color.
    /// </summary>
    /// <returns>The to color.</returns>
    /// <param name="hue">Hue.</param>
    /// <param name="sat">Sat.</param>
    /// <param name="val">Value.</param>
    /// <param name="alpha">Alpha.</param>
    public static Color HSVToColor(float hue, float sat, float val, float alpha = 1)
    {
        // Saturation exactly 0, as ColorToHSV returns with hue -1, gives a grey without reading
        // the hue.
        if (sat == 0)
            return new Color(val, val, val, alpha);

        // Expects hue in degrees. Each 60 degrees is one sector, and values of i outside 0..4 take
        // the default branch.
        float h = hue / 60;
        // sector 0 to 5
        int i = (int)h;
        float f = h - i;
        // fractional part of h
        float p = val * (1 - sat);
        float q = val * (1 - sat * f);
        float t = val * (1 - sat * (1 - f));

        Color col = new Color(0, 0, 0, alpha);

        switch (i)
        {
            case 0:
                col.r = val;
                col.g = t;
                col.b = p;
                break;
            case 1:
                col.r = q;
                col.g = val;
                col.b = p;
                break;
            case 2:
                col.r = p;
                col.g = val;
                col.b = t;
                break;
            case 3:
                col.r = p;
                col.g = q;
                col.b = val;
                break;
            case 4:
                col.r = t;
                col.g = p;
                col.b = val;
                break;
            default:
                col.r = val;
                col.g = p;
                col.b = q;
                break;
        }

        return col;
    }
}
