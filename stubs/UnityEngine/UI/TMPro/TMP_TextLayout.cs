// Stand-in for TextMesh Pro (TMPro): not Unity's code.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace TMPro
{
    /// <summary>
    /// The stand-in's text layout (not TextMesh Pro API): plain metrics, no font. Rich-text tags
    /// take no room (&lt;br&gt; breaks the line, &lt;link&gt; makes a link); a character is half
    /// the font size wide, a line 1.2 font sizes high; words wrap at the given width; lines are
    /// placed in the RectTransform by the alignment.
    /// </summary>
    internal static class TMP_TextLayout
    {
        /// <summary>
        /// Every character advances half the font size, and each line is 1.2 font sizes high with
        /// fixed ascender and descender fractions. TextMesh Pro takes these from the font asset's
        /// glyph and face metrics, so positions here differ from Unity's.
        /// </summary>
        private const float CharWidth = 0.5f;
        private const float LineHeight = 1.2f;
        private const float Ascender = 0.95f;
        private const float Descender = -0.25f;

        private struct Glyph
        {
            public char character;
            public int sourceIndex;
        }

        private struct LinkSpan
        {
            public string id;
            public int first;
            public int length;
        }

        internal static Vector2 Size(TMP_TextInfo info)
        {
            float width = 0f;
            float height = 0f;
            for (int i = 0; i < info.lineCount; i++)
            {
                width = Mathf.Max(width, info.lineInfo[i].width);
                height += info.lineInfo[i].lineHeight;
            }
            return new Vector2(width, height);
        }

        internal static TMP_TextInfo Build(TMP_Text text, string source, float wrapWidth)
        {
            return Build(text, source, wrapWidth, -1f);
        }

        internal static TMP_TextInfo Build(TMP_Text text, string source, float wrapWidth, float fontSize)
        {
            source = source ?? string.Empty;
            if (fontSize <= 0f)
            {
                fontSize = text.EffectiveFontSize(source, wrapWidth);
            }

            var links = new List<LinkSpan>();
            List<Glyph> glyphs = Parse(text, source, links);

            float charAdvance = fontSize * CharWidth + text.characterSpacing * fontSize * 0.01f;
            float spaceAdvance = charAdvance + text.wordSpacing * fontSize * 0.01f;
            float lineHeight = fontSize * LineHeight + text.LineSpacing * fontSize * 0.01f;
            float ascender = fontSize * Ascender;
            float descender = fontSize * Descender;

            // Break into lines: a line holds whole words unless one word is wider than the width.
            int count = glyphs.Count;
            var advances = new float[count];
            var lineOf = new int[count];
            for (int i = 0; i < count; i++)
            {
                char c = glyphs[i].character;
                advances[i] = c == '\n' ? 0f : (char.IsWhiteSpace(c) ? spaceAdvance : charAdvance);
            }
            var lineStarts = new List<int> { 0 };
            float x = 0f;
            int line = 0;
            int k = 0;
            while (k < count)
            {
                char c = glyphs[k].character;
                if (c == '\n')
                {
                    lineOf[k] = line;
                    line++;
                    lineStarts.Add(k + 1);
                    x = 0f;
                    k++;
                    continue;
                }
                if (char.IsWhiteSpace(c))
                {
                    lineOf[k] = line;
                    x += advances[k];
                    k++;
                    continue;
                }
                int end = k;
                float wordWidth = 0f;
                while (end < count && !char.IsWhiteSpace(glyphs[end].character))
                {
                    wordWidth += advances[end];
                    end++;
                }
                if (wrapWidth > 0f && x > 0f && x + wordWidth > wrapWidth)
                {
                    line++;
                    lineStarts.Add(k);
                    x = 0f;
                }
                for (int j = k; j < end; j++)
                {
                    if (wrapWidth > 0f && x > 0f && x + advances[j] > wrapWidth && wordWidth > wrapWidth)
                    {
                        line++;
                        lineStarts.Add(j);
                        x = 0f;
                    }
                    lineOf[j] = line;
                    x += advances[j];
                }
                k = end;
            }
            int lineCount = count == 0 ? 0 : line + 1;

            var info = new TMP_TextInfo(text);
            info.characterCount = count;
            // Like TextMesh Pro, the array is longer than characterCount.
            info.characterInfo = new TMP_CharacterInfo[count + 8];
            info.lineCount = lineCount;
            info.lineInfo = new TMP_LineInfo[lineCount];

            // Line widths without trailing white space, and the area to align in.
            var lineWidths = new float[lineCount];
            float run = 0f;
            int runLine = -1;
            for (int i = 0; i < count; i++)
            {
                int l = lineOf[i];
                if (l != runLine)
                {
                    run = 0f;
                    runLine = l;
                }
                run += advances[i];
                if (!char.IsWhiteSpace(glyphs[i].character))
                {
                    lineWidths[l] = Mathf.Max(lineWidths[l], run);
                }
            }

            Rect area = new Rect(0f, 0f, 0f, 0f);
            RectTransform rt = text.rectTransform;
            if (rt != null)
            {
                area = rt.rect;
            }
            int alignment = (int)text.alignment;
            int horizontal = alignment & 0xFF;
            int vertical = alignment & 0xFF00;
            float totalHeight = lineCount * lineHeight;
            float top;
            if (vertical == 0x100)
            {
                top = area.yMax;
            }
            else if (vertical == 0x400 || vertical == 0x800)
            {
                top = area.yMin + totalHeight;
            }
            else
            {
                top = area.center.y + totalHeight * 0.5f;
            }
            int linesPerPage = Mathf.Max(1, area.height > 0f ? Mathf.FloorToInt(area.height / lineHeight) : lineCount);
            bool paged = text.overflowMode == TextOverflowModes.Page;

            Color32 color = text.color;
            int visibleCount = 0;
            var lineLefts = new float[lineCount];
            float penX = 0f;
            int currentLine = -1;
            float lineLeft = 0f;
            for (int i = 0; i < count; i++)
            {
                int l = lineOf[i];
                if (l != currentLine)
                {
                    currentLine = l;
                    float w = lineWidths[l];
                    // Justified (0x8) and Flush (0x10) fall to the left-aligned branch here, so no
                    // line is stretched; TextMesh Pro spreads such lines across the width.
                    if (horizontal == 0x2 || horizontal == 0x20)
                    {
                        lineLeft = area.center.x - w * 0.5f;
                    }
                    else if (horizontal == 0x4)
                    {
                        lineLeft = area.xMax - w;
                    }
                    else
                    {
                        lineLeft = area.xMin;
                    }
                    lineLefts[l] = lineLeft;
                    penX = lineLeft;
                }
                int pageLine = paged ? l % linesPerPage : l;
                float baseline = top - pageLine * lineHeight - ascender;
                char c = glyphs[i].character;
                bool visible = !char.IsWhiteSpace(c) && !char.IsControl(c);

                var ci = new TMP_CharacterInfo();
                ci.character = c;
                ci.index = glyphs[i].sourceIndex;
                ci.lineNumber = l;
                ci.pageNumber = paged ? l / linesPerPage : 0;
                ci.materialReferenceIndex = 0;
                ci.isVisible = visible;
                ci.ascender = baseline + ascender;
                ci.descender = baseline + descender;
                ci.bottomLeft = new Vector3(penX, baseline + descender, 0f);
                ci.topLeft = new Vector3(penX, baseline + ascender, 0f);
                ci.topRight = new Vector3(penX + advances[i], baseline + ascender, 0f);
                ci.bottomRight = new Vector3(penX + advances[i], baseline + descender, 0f);
                ci.xAdvance = penX + advances[i];
                ci.color = color;
                ci.vertex_BL = new TMP_Vertex { position = ci.bottomLeft, color = color };
                ci.vertex_TL = new TMP_Vertex { position = ci.topLeft, color = color };
                ci.vertex_TR = new TMP_Vertex { position = ci.topRight, color = color };
                ci.vertex_BR = new TMP_Vertex { position = ci.bottomRight, color = color };
                ci.vertexIndex = visible ? visibleCount * 4 : 0;
                if (visible)
                {
                    visibleCount++;
                }
                if (c == ' ')
                {
                    info.spaceCount++;
                }
                info.characterInfo[i] = ci;
                penX += advances[i];
            }

            // Lines.
            for (int l = 0; l < lineCount; l++)
            {
                int first = lineStarts[l];
                int last = l + 1 < lineStarts.Count ? lineStarts[l + 1] - 1 : count - 1;
                var li = new TMP_LineInfo();
                li.firstCharacterIndex = first;
                li.lastCharacterIndex = last;
                li.characterCount = last - first + 1;
                for (int i = first; i <= last && i < count; i++)
                {
                    if (info.characterInfo[i].character == ' ')
                    {
                        li.spaceCount++;
                    }
                }
                int pageLine = paged ? l % linesPerPage : l;
                li.baseline = top - pageLine * lineHeight - ascender;
                li.ascender = li.baseline + ascender;
                li.descender = li.baseline + descender;
                li.lineHeight = lineHeight;
                li.width = lineWidths[l];
                li.length = lineWidths[l];
                li.lineExtents = new Extents(new Vector2(lineLefts[l], li.descender), new Vector2(lineLefts[l] + lineWidths[l], li.ascender));
                info.lineInfo[l] = li;
            }

            // Words: runs of letters and digits (with apostrophes and hyphens inside).
            var words = new List<TMP_WordInfo>();
            int w0 = -1;
            for (int i = 0; i <= count; i++)
            {
                bool wordChar = false;
                if (i < count)
                {
                    char c = glyphs[i].character;
                    wordChar = char.IsLetterOrDigit(c)
                        || (w0 >= 0 && (c == '\'' || c == '\u2019' || c == '-') && i + 1 < count && char.IsLetterOrDigit(glyphs[i + 1].character));
                }
                if (wordChar && w0 < 0)
                {
                    w0 = i;
                }
                else if (!wordChar && w0 >= 0)
                {
                    words.Add(new TMP_WordInfo { textComponent = text, firstCharacterIndex = w0, lastCharacterIndex = i - 1, characterCount = i - w0 });
                    info.lineInfo[lineOf[w0]].wordCount++;
                    w0 = -1;
                }
            }
            info.wordCount = words.Count;
            info.wordInfo = words.ToArray();

            // Links.
            info.linkCount = links.Count;
            info.linkInfo = new TMP_LinkInfo[links.Count];
            for (int i = 0; i < links.Count; i++)
            {
                LinkSpan span = links[i];
                // hashCode here is the id's string.GetHashCode, not TextMesh Pro's own hash of the
                // link id, so it need not match the values Unity gives.
                info.linkInfo[i] = new TMP_LinkInfo
                {
                    textComponent = text,
                    linkId = span.id,
                    hashCode = span.id.GetHashCode(),
                    linkTextfirstCharacterIndex = span.first,
                    linkTextLength = span.length
                };
            }

            // Quads: four vertices a visible character.
            var mesh = new TMP_MeshInfo();
            mesh.vertexCount = visibleCount * 4;
            mesh.vertices = new Vector3[mesh.vertexCount];
            mesh.colors32 = new Color32[mesh.vertexCount];
            for (int i = 0; i < count; i++)
            {
                TMP_CharacterInfo ci = info.characterInfo[i];
                if (!ci.isVisible)
                {
                    continue;
                }
                int v = ci.vertexIndex;
                mesh.vertices[v] = ci.bottomLeft;
                mesh.vertices[v + 1] = ci.topLeft;
                mesh.vertices[v + 2] = ci.topRight;
                mesh.vertices[v + 3] = ci.bottomRight;
                for (int j = 0; j < 4; j++)
                {
                    mesh.colors32[v + j] = color;
                }
            }
            // All glyphs go into one mesh with material index 0; TextMesh Pro adds a meshInfo
            // entry for each further material, such as a fallback font.
            info.meshInfo = new[] { mesh };
            return info;
        }

        /// <summary>The characters shown, without rich-text tags, each with its index in the source.</summary>
        private static List<Glyph> Parse(TMP_Text text, string source, List<LinkSpan> links)
        {
            var glyphs = new List<Glyph>(source.Length);
            bool upper = (text.fontStyle & FontStyles.UpperCase) != 0;
            bool lower = (text.fontStyle & FontStyles.LowerCase) != 0;
            int openLink = -1;
            int i = 0;
            while (i < source.Length)
            {
                char c = source[i];
                if (c == '<' && text.richText)
                {
                    int close = source.IndexOf('>', i + 1);
                    if (close > i + 1)
                    {
                        string tag = source.Substring(i + 1, close - i - 1);
                        // A tag is any <...> whose first character (after an optional '/') is a
                        // letter or '#', and it is dropped even when unknown, so <foo> takes no
                        // room; TextMesh Pro prints tags it does not recognise as plain text.
                        if (IsTag(tag))
                        {
                            string lowerTag = tag.ToLowerInvariant();
                            // Only br and link change the result here; size, color, bold and every
                            // other known tag vanish without effect, unlike TextMesh Pro, which
                            // applies them.
                            if (lowerTag == "br")
                            {
                                glyphs.Add(new Glyph { character = '\n', sourceIndex = i });
                            }
                            else if (lowerTag.StartsWith("link"))
                            {
                                string id = string.Empty;
                                int eq = tag.IndexOf('=');
                                if (eq >= 0)
                                {
                                    id = tag.Substring(eq + 1).Trim().Trim('"', '\'');
                                }
                                links.Add(new LinkSpan { id = id, first = glyphs.Count, length = 0 });
                                openLink = links.Count - 1;
                            }
                            else if (lowerTag == "/link" && openLink >= 0)
                            {
                                LinkSpan span = links[openLink];
                                span.length = glyphs.Count - span.first;
                                links[openLink] = span;
                                openLink = -1;
                            }
                            i = close + 1;
                            continue;
                        }
                    }
                }
                if (c == '\\' && text.parseCtrlCharacters && i + 1 < source.Length)
                {
                    char n = source[i + 1];
                    if (n == 'n' || n == 'r' || n == 't')
                    {
                        if (n != 'r')
                        {
                            glyphs.Add(new Glyph { character = n == 'n' ? '\n' : '\t', sourceIndex = i });
                        }
                        i += 2;
                        continue;
                    }
                }
                if (c == '\r')
                {
                    i++;
                    continue;
                }
                if (upper)
                {
                    c = char.ToUpperInvariant(c);
                }
                else if (lower)
                {
                    c = char.ToLowerInvariant(c);
                }
                glyphs.Add(new Glyph { character = c, sourceIndex = i });
                i++;
            }
            if (openLink >= 0)
            {
                LinkSpan span = links[openLink];
                span.length = glyphs.Count - span.first;
                links[openLink] = span;
            }
            return glyphs;
        }

        private static bool IsTag(string inner)
        {
            if (inner.Length == 0 || inner.IndexOf('<') >= 0)
            {
                return false;
            }
            char first = inner[0] == '/' ? (inner.Length > 1 ? inner[1] : ' ') : inner[0];
            return char.IsLetter(first) || first == '#';
        }
    }
}
