using System;
using System.Collections.Generic;
using System.Text;
using TMPro;
using UnityEngine;

public class TextRenderer
{
    public static string defaultFont = "fonts/LiberationSans-Bold";

    /// <summary>
    /// the temporary GUI style that we calculate the size of text and to set the textsize of the TextMesh
    /// </summary>
    private static GUIStyle tempStyle = new GUIStyle();

    public TextRenderer()
    {
    }

    #region Size and visibility calculations

    /// <summary>
    /// Find the biggest text size in a set of strings given the maximum size allowed and the maximum length item
    /// Just assume that the height of the text is more important and is the deciding factor in size
    /// </summary>
    /// <param name="maxLogicalSize"></param>
    /// <param name="items"></param>
    /// <param name="font"></param>
    /// <returns>the text size in pixels to fit each of the letters into a square</returns>
    public static float GetTextSize(float maxLogicalSize, IList<string> items, string font)
    {
        Font metricsFont = GetFont(font);

        int maxLength = 0;
        // Null items are skipped for the length count only; the measuring loop below still passes
        // them to GUIContent.
        foreach (string item in items)
        {
            if (item == null)
            {
                continue;
            }

            if (item.Length > maxLength)
            {
                maxLength = item.Length;
            }
        }

        float stabilityFactor;
        float stabilityFactor2;

        // Shorter strings get smaller factors, so three-letter items use 0.7 of the size while two
        // or fewer use 0.8; the longest item decides the factor even if it is not the widest in
        // pixels.
        if (maxLength >= 5)
        {
            stabilityFactor = maxLogicalSize * 0.95f; // with automated scaling the smallest text fonts seem unnatually big now; decreasing this factor helps but not by much and then reduce the second number
            stabilityFactor2 = maxLogicalSize * 0.95f;
        } 
        else if (maxLength >= 4)
        {
            stabilityFactor = maxLogicalSize * 0.9f; // with automated scaling the smallest text fonts seem unnatually big now; decreasing this factor helps but not by much and then reduce the second number
            stabilityFactor2 = maxLogicalSize * 0.9f;
        } 
        else if (maxLength >= 3)
        {
            stabilityFactor = maxLogicalSize * 0.7f;
            stabilityFactor2 = maxLogicalSize * 0.7f;
        }
        else
        {
            stabilityFactor = maxLogicalSize * 0.8f;
            stabilityFactor2 = maxLogicalSize * 0.8f;
        }

        //default values reset to eliminate side-effect because of the use of temp variable
        tempStyle.font = metricsFont;
        // Reset both font and size because tempStyle is shared static state; a size left by an
        // earlier call would skew every measurement.
        tempStyle.fontSize = GetFontTextureSize();

        float biggestX = -1;
        float biggestY = -1;

        for (int i = 0; i < items.Count; i++)
        {
            Vector2 size = tempStyle.CalcSize(new GUIContent(items[i]));
            if (biggestX < 0 || size.x > biggestX)
            {
                biggestX = size.x;
            }

            if (biggestY < 0 || size.y > biggestY)
            {
                biggestY = size.y;
            }
        }

        // The result is in font-texture pixels per logical unit: measured at fontSize, scaled so
        // the widest item fills the width factor and the tallest fills the height factor, taking
        // the smaller. Example: fontSize 120, factor 0.95, widest 600 px, tallest 140 px gives
        // min(0.19, 0.81) = 0.19. An empty list leaves both at -1 and yields a negative size.
        return Mathf.Min(tempStyle.fontSize * stabilityFactor / biggestX, tempStyle.fontSize * stabilityFactor2 / biggestY);
    }

    private static Vector2 CalculateTextSizePixels(string text, string font)
    {
        Font metricsFont = GetFont(font);

        //default values reset to eliminate side-effect because of the use of temp variable
        tempStyle.font = metricsFont;
        tempStyle.fontSize = GetFontTextureSize();

        return tempStyle.CalcSize(new GUIContent(text));
    }

    /// <summary>
    /// a font has a fixed size of 1/6 * window height
    /// this method exists so that we may or may not change this fixed size later
    /// </summary>
    /// <returns></returns>
    public static int GetFontTextureSize()
    {
        // Example: a 1080 pixel high window gives a font texture size of 180. Every measurement
        // and the TextMesh fontSize use this value, so changing it changes all ratios together.
        return Screen.height / 6;
    }

    #endregion

    #region resetting texts

	public static void ResetText(GameObject gameObject)
	{
		Transform textTransform = gameObject.transform.Find("Text");

		if (textTransform != null)
		{
			// A child named "Text" may carry either TextMeshPro or a TextMesh.
			TextMeshPro tmp = textTransform.GetComponent<TextMeshPro>();
			if (tmp != null)
			{
				tmp.text = string.Empty;
				return;
			}
			TextMesh textMesh = textTransform.GetComponent<TextMesh>();
			textMesh.text = string.Empty;
		}
	}


	public static GameObject SetText(GameObject gameObject, string text,
        float offsetX = 0, float offsetY = 0, TextAnchor anchor = TextAnchor.MiddleCenter,
        TextAlignment alignment = TextAlignment.Center)
    {
		Transform textTransform = gameObject.transform.Find("Text");

		if (textTransform != null)
		{
			GameObject textObject = textTransform.gameObject;
			textObject.SetActive(true);

			TextMeshPro tmp = textObject.GetComponent<TextMeshPro>();

			if(tmp != null)
			{
				tmp.text = text;
				return textObject;
			}
			// A "Text" child without TextMeshPro is treated as a setup error rather than silently
			// ignored; no child returns null.
			throw new InvalidOperationException("Only TextMeshPro is supported");
		}

		return null;
    }

    /// <summary>
    /// similar to SetText but uses a specialized text resetting component
    /// </summary>
    /// <param name="textObject"></param>
    public static void ResetText(GameObject textObject, string text, Color textColor, float textSizeWorldUnits, string font, float offsetX = 0, float offsetY = 0, TextAnchor anchor = TextAnchor.MiddleCenter, TextAlignment alignment = TextAlignment.Center, MeshRenderer renderer = null, TextMesh mesh = null)
    {
        TextMesh meshUse = mesh != null ? mesh : textObject.GetComponent<TextMesh>();

        ResetText(textObject, text, textSizeWorldUnits, font, offsetX, offsetY, anchor, alignment, renderer, meshUse);

        meshUse.color = textColor;
    }

    /// <summary>
    /// similar to SetText but uses a specialized text resetting component
    /// </summary>
    /// <param name="textObject"></param>
    /// <param name="text"></param>
    /// <param name="textSizeWorldUnits"></param>
    /// <param name="font"></param>
    /// <param name="offsetX"></param>
    /// <param name="offsetY"></param>
    /// <param name="anchor"></param>
    /// <param name="alignment"></param>
    /// <param name="renderer"></param>
    /// <param name="mesh"></param>
    public static void ResetText(GameObject textObject, string text, float textSizeWorldUnits, string font, float offsetX = 0, float offsetY = 0, TextAnchor anchor = TextAnchor.MiddleCenter, TextAlignment alignment = TextAlignment.Center, MeshRenderer renderer = null, TextMesh mesh = null)
    {
        if (textObject != null)
        {
            MeshRenderer meshRendererUse = renderer == null ? textObject.GetComponent<MeshRenderer>() : renderer;
            TextMesh textMeshUse = mesh == null ? textObject.GetComponent<TextMesh>() : mesh;

            if (offsetX != 0 || offsetY != 0)
            {
                // Y is subtracted so a positive offsetY moves the text down, matching the
                // screen-style offsets callers pass.
                textObject.transform.position = textObject.transform.position + new Vector3(offsetX, -offsetY, 0);
            }

            textMeshUse.font = GetFont(font);
            textMeshUse.anchor = anchor;
            textMeshUse.alignment = alignment;
            textMeshUse.fontSize = GetFontTextureSize();
            // characterSize is scaled inversely to fontSize so the rendered height stays at
            // textSizeWorldUnits whatever the screen height; the factor 10 converts TextMesh units
            // to world units.
            textMeshUse.characterSize = textSizeWorldUnits * 10f / textMeshUse.fontSize;
            textMeshUse.offsetZ = -0.001f;
            textMeshUse.GetComponent<Renderer>().sortingLayerID = 1;

            // The renderer must use the font's own material or the glyph atlas of the new font
            // will not show.
            meshRendererUse.material = textMeshUse.font.material;

            textMeshUse.text = text;
        }
    }

    /// <summary>
    /// draw the text object using the automatic font size calculation on a preexisting object
    /// </summary>
    /// <param name="gameObject"></param>
    public static GameObject SetText(GameObject gameObject, string text, Color textColor, float textSizeWorldUnits,
        string font, float offsetX = 0, float offsetY = 0, TextAnchor anchor = TextAnchor.MiddleCenter,
        TextAlignment alignment = TextAlignment.Center)
    {
        // reuse an existing text object if there is one
        Transform tf = gameObject.transform.Find("Text");
        GameObject textObject;
        if (tf != null)
        {
            textObject = tf.gameObject;
        }
        else
        {
            // make an empty object and render the text into it
            textObject = new GameObject("Text");

            textObject.transform.parent = gameObject.transform;
            textObject.AddComponent<MeshRenderer>();
            TextMesh mesh = textObject.AddComponent<TextMesh>();
            mesh.offsetZ = -0.001f;//small offset to make sure text is on top
        }
        // The position is set here from the parent, so offsets are passed as zero below to avoid
        // applying them twice.
        textObject.transform.position = gameObject.transform.position + new Vector3(offsetX, -offsetY);
        ResetText(textObject, text, textColor, textSizeWorldUnits, font, 0, 0, anchor, alignment);
        return textObject;
    }


    #endregion

# region Positioning text in other places
    /// <summary>
    /// draw a text given its object (node,continue button etc) and the text to draw.
    /// This method is different from setText because it changes the font size and calculates
    /// text position to make the text appear in the center of the node
    /// </summary>
    /// <param name="gameObject"></param>
    /// <param name="text"></param>
    public static void DrawTextCentered(GameObject gameObject, string text, Color frontColor, float textSizeWorldUnits, string fontName, float centerXOfWidth, float centerYOfHeight)
    {
        // Fractions are of the active bounds, with 0.5 meaning the centre; 0.75 of a 4 unit wide
        // object gives an offset of 1.
        float offsetX = gameObject.GetBounds().size.x * (centerXOfWidth - 0.5f);
        float offsetY = gameObject.GetBounds().size.y * (centerYOfHeight - 0.5f);
        SetText(gameObject, text, frontColor, textSizeWorldUnits, fontName, offsetX, offsetY);
    }
# endregion



    /// <summary>
    /// the text shows up in an area which is wider than high with the text left aligned. Line breaks with '\n'
    /// are kept, and a further '\n' is inserted before each word that would exceed the given width.
    /// </summary>
    /// <param name="gameObject"></param>
    /// <param name="text"></param>
    /// <param name="frontColor"></param>
    /// <param name="textSizeWorldUnits"></param>
    /// <param name="font"></param>
    /// <param name="offsetX"></param>
    /// <param name="offsetY"></param>
    /// <param name="width"></param>
    public static void SetTextArea(GameObject gameObject, string text, Color frontColor, float textSizeWorldUnits, string font, float offsetX, float offsetY, float width, TextAnchor anchor = TextAnchor.MiddleCenter, TextAlignment alignment = TextAlignment.Left)
    {
        float spaceWidth = CalculateTextSizePixels(" ", font).x * textSizeWorldUnits / GetFontTextureSize();
        string[] lines = text.Split('\n');
        StringBuilder resultText = new StringBuilder();

        for (int i = 0; i < lines.Length; i++)
        {
            string line = lines[i];

            float curWidth = 0;
            string[] lineText = line.Split(' ');
            for (int j = 0; j < lineText.Length; j++)
            {
                string word = lineText[j];
                float wordWidth = CalculateTextSizePixels(word, font).x * textSizeWorldUnits / GetFontTextureSize();

                if (j > 0)
                {
                    // The first word of a line is never wrapped, so a single word wider than the
                    // area still overflows. The width check excludes the space that would precede
                    // the word.
                    if (curWidth + wordWidth > width)
                    {
                        resultText.Append('\n');
                        curWidth = 0;
                    }
                    else
                    {
                        resultText.Append(' ');
                        curWidth += spaceWidth;
                    }
                }

                resultText.Append(word);
                curWidth += wordWidth;
            }

            // Width restarts for each original line because its '\n' is put back below.
            curWidth = 0;

            if (i < (lines.Length - 1))
            {
                resultText.Append('\n');
            }
        }

        SetText(gameObject, resultText.ToString(), frontColor, textSizeWorldUnits, font, offsetX, offsetY, anchor, alignment);
    }

    /// <summary>
    /// get font for the current platform
    /// </summary>
    /// <param name="font"></param>
    /// <returns></returns>
    internal static Font GetFont(string font)
    {
        // Null or empty names fall back to the default font; a missing resource throws instead of
        // returning null.
        if (String.IsNullOrEmpty(font))
        {
            font = defaultFont;
        }

        UnityEngine.Object resource = Resources.Load(font);

        if (resource == null)
        {
            throw new System.IO.IOException("Font resource " + font + " not found");
        }

        return (Font)resource;
    }

    internal static float GetFontSizeFit(string text, float maximumWidth, string font = null)
    {
        float width = CalculateTextSizePixels(text, font).x;

        // Example: text 600 px wide at texture size 180 and maximumWidth 2 gives 0.6.
        float textSizeMaxWidth = GetFontTextureSize() * maximumWidth / width;

        return textSizeMaxWidth;
    }
}
