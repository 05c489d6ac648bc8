// Stand-in for TextMesh Pro (TMPro): not Unity's code.
using System.Globalization;
using System.Text;
using UnityEngine;
using UnityEngine.UI;

namespace TMPro
{
    /// <summary>
    /// The base of the TextMesh Pro texts. The stand-in draws nothing: a text holds its string and
    /// settings, and lays itself out (textInfo, preferred sizes, bounds) with the stand-in's plain
    /// metrics: a character half the font size wide, a line 1.2 font sizes high, wrapping at the
    /// RectTransform's width when word wrapping is on. The layout is made again when the text or a
    /// setting has changed and textInfo or a size is asked for, or by ForceMeshUpdate.
    /// </summary>
    public abstract class TMP_Text : MaskableGraphic
    {
        [SerializeField] protected string m_text = string.Empty;
        [SerializeField] protected TMP_FontAsset m_fontAsset;
        [SerializeField] protected Material m_sharedMaterial;
        [SerializeField] protected float m_fontSize = 36;
        [SerializeField] protected float m_fontSizeMin;
        [SerializeField] protected float m_fontSizeMax;
        [SerializeField] protected bool m_enableAutoSizing;
        [SerializeField] protected FontStyles m_fontStyle = FontStyles.Normal;
        [SerializeField] protected TextAlignmentOptions m_textAlignment = TextAlignmentOptions.TopLeft;
        [SerializeField] protected float m_characterSpacing;
        [SerializeField] protected float m_wordSpacing;
        [SerializeField] protected float m_lineSpacing;
        [SerializeField] protected bool m_enableWordWrapping = true;
        [SerializeField] protected TextOverflowModes m_overflowMode = TextOverflowModes.Overflow;
        [SerializeField] protected int m_pageToDisplay = 1;
        [SerializeField] protected bool m_isRichText = true;
        [SerializeField] protected bool m_parseCtrlCharacters = true;
        [SerializeField] protected bool m_overrideHtmlColors;
        [SerializeField] protected bool m_enableVertexGradient;
        [SerializeField] protected VertexGradient m_fontColorGradient = new VertexGradient(Color.white);
        [SerializeField] protected TMP_ColorGradient m_fontColorGradientPreset;
        [SerializeField] protected int m_maxVisibleCharacters = 99999;
        [SerializeField] protected int m_maxVisibleLines = 99999;
        [SerializeField] protected TextRenderFlags m_renderMode = TextRenderFlags.Render;

        private Material m_fontMaterial;

        internal float LineSpacing
        {
            get { return m_lineSpacing; }
        }
        private TMP_TextInfo m_textInfo;
        private bool m_layoutDirty = true;

        protected TMP_Text()
        {
        }

        /// <summary>The string shown; setting it makes the layout again on the next ask.</summary>
        public virtual string text
        {
            get { return m_text; }
            set
            {
                if (m_text == value)
                {
                    return;
                }
                m_text = value ?? string.Empty;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public TMP_FontAsset font
        {
            get { return m_fontAsset; }
            set
            {
                if (m_fontAsset == value)
                {
                    return;
                }
                m_fontAsset = value;
                if (value != null && m_sharedMaterial == null)
                {
                    m_sharedMaterial = value.material;
                }
                SetLayoutDirty();
            }
        }

        public virtual Material fontSharedMaterial
        {
            get { return m_sharedMaterial; }
            set
            {
                m_sharedMaterial = value;
                m_fontMaterial = null;
                SetMaterialDirty();
            }
        }

        /// <summary>The text's own copy of its font material, made on first use.</summary>
        public virtual Material fontMaterial
        {
            get
            {
                if (m_fontMaterial == null && m_sharedMaterial != null)
                {
                    m_fontMaterial = Object.Instantiate(m_sharedMaterial);
                }
                return m_fontMaterial;
            }
            set
            {
                m_fontMaterial = value;
                SetMaterialDirty();
            }
        }

        public float alpha
        {
            get { return color.a; }
            set
            {
                Color c = color;
                c.a = value;
                color = c;
            }
        }

        public float fontSize
        {
            get { return m_fontSize; }
            set
            {
                if (m_fontSize == value)
                {
                    return;
                }
                m_fontSize = value;
                SetLayoutDirty();
            }
        }

        public float fontSizeMin
        {
            get { return m_fontSizeMin; }
            set
            {
                m_fontSizeMin = value;
                SetLayoutDirty();
            }
        }

        public bool enableAutoSizing
        {
            get { return m_enableAutoSizing; }
            set
            {
                m_enableAutoSizing = value;
                SetLayoutDirty();
            }
        }

        public FontStyles fontStyle
        {
            get { return m_fontStyle; }
            set
            {
                m_fontStyle = value;
                SetLayoutDirty();
            }
        }

        public TextAlignmentOptions alignment
        {
            get { return m_textAlignment; }
            set
            {
                m_textAlignment = value;
                SetLayoutDirty();
            }
        }

        public float characterSpacing
        {
            get { return m_characterSpacing; }
            set
            {
                m_characterSpacing = value;
                SetLayoutDirty();
            }
        }

        public float wordSpacing
        {
            get { return m_wordSpacing; }
            set
            {
                m_wordSpacing = value;
                SetLayoutDirty();
            }
        }

        public bool enableWordWrapping
        {
            get { return m_enableWordWrapping; }
            set
            {
                m_enableWordWrapping = value;
                SetLayoutDirty();
            }
        }

        public TextOverflowModes overflowMode
        {
            get { return m_overflowMode; }
            set
            {
                m_overflowMode = value;
                SetLayoutDirty();
            }
        }

        public int pageToDisplay
        {
            get { return m_pageToDisplay; }
            // This stub only stores the page, marking neither vertices nor layout dirty, whereas
            // TextMesh Pro marks the text for a new mesh when the page changes.
            set { m_pageToDisplay = value; }
        }

        public bool richText
        {
            get { return m_isRichText; }
            set
            {
                m_isRichText = value;
                SetLayoutDirty();
            }
        }

        public bool parseCtrlCharacters
        {
            get { return m_parseCtrlCharacters; }
            set
            {
                m_parseCtrlCharacters = value;
                SetLayoutDirty();
            }
        }

        public bool overrideColorTags
        {
            get { return m_overrideHtmlColors; }
            // This setter, like enableVertexGradient and colorGradient below, only stores the
            // value, whereas TextMesh Pro also marks the vertices dirty so the colours are
            // redrawn.
            set { m_overrideHtmlColors = value; }
        }

        public bool enableVertexGradient
        {
            get { return m_enableVertexGradient; }
            set { m_enableVertexGradient = value; }
        }

        public VertexGradient colorGradient
        {
            get { return m_fontColorGradient; }
            set { m_fontColorGradient = value; }
        }

        public TMP_ColorGradient colorGradientPreset
        {
            get { return m_fontColorGradientPreset; }
            set { m_fontColorGradientPreset = value; }
        }

        public int maxVisibleCharacters
        {
            get { return m_maxVisibleCharacters; }
            // This setter, like maxVisibleLines, only stores the limit without marking anything
            // dirty, whereas TextMesh Pro marks the vertices dirty so the visible part is redrawn.
            set { m_maxVisibleCharacters = value; }
        }

        public int maxVisibleLines
        {
            get { return m_maxVisibleLines; }
            set { m_maxVisibleLines = value; }
        }

        public TextRenderFlags renderMode
        {
            get { return m_renderMode; }
            set { m_renderMode = value; }
        }

        /// <summary>The layout of the current text (made again first when something changed).</summary>
        public TMP_TextInfo textInfo
        {
            get
            {
                EnsureLayout();
                return m_textInfo;
            }
        }

        /// <summary>The width of the longest line, unwrapped.</summary>
        public virtual float preferredWidth
        {
            get { return GetPreferredValues().x; }
        }

        /// <summary>The height of the text wrapped at the RectTransform's width.</summary>
        public virtual float preferredHeight
        {
            get { return TMP_TextLayout.Size(TMP_TextLayout.Build(this, m_text, LayoutWidth())).y; }
        }

        /// <summary>The box around the laid-out characters, in local coordinates.</summary>
        public Bounds bounds
        {
            get
            {
                TMP_TextInfo info = textInfo;
                bool any = false;
                Vector2 min = Vector2.zero;
                Vector2 max = Vector2.zero;
                for (int i = 0; i < info.characterCount; i++)
                {
                    TMP_CharacterInfo c = info.characterInfo[i];
                    if (!c.isVisible)
                    {
                        continue;
                    }
                    if (!any)
                    {
                        min = c.bottomLeft;
                        max = c.topRight;
                        any = true;
                    }
                    else
                    {
                        min = new Vector2(Mathf.Min(min.x, c.bottomLeft.x), Mathf.Min(min.y, c.bottomLeft.y));
                        max = new Vector2(Mathf.Max(max.x, c.topRight.x), Mathf.Max(max.y, c.topRight.y));
                    }
                }
                if (!any)
                {
                    return new Bounds();
                }
                Vector2 center = (min + max) * 0.5f;
                Vector2 size = max - min;
                return new Bounds(new Vector3(center.x, center.y, 0f), new Vector3(size.x, size.y, 0f));
            }
        }

        public override void SetLayoutDirty()
        {
            m_layoutDirty = true;
            base.SetLayoutDirty();
        }

        public override void SetVerticesDirty()
        {
            m_layoutDirty = true;
            base.SetVerticesDirty();
        }

        /// <summary>Lays the text out again now.</summary>
        public void ForceMeshUpdate()
        {
            ForceMeshUpdate(false, false);
        }

        public void ForceMeshUpdate(bool ignoreActiveState, bool forceTextReparsing = false)
        {
            // Both arguments are ignored, and the layout is rebuilt even for an inactive object,
            // whereas TextMesh Pro skips an inactive text unless ignoreActiveState is true.
            m_textInfo = TMP_TextLayout.Build(this, m_text, LayoutWidth());
            m_layoutDirty = false;
        }

        /// <summary>Sends changed vertex colours to the mesh; the stand-in draws nothing.</summary>
        public void UpdateVertexData()
        {
        }

        private void EnsureLayout()
        {
            if (m_layoutDirty || m_textInfo == null)
            {
                ForceMeshUpdate();
            }
        }

        /// <summary>The width lines wrap at, or 0 for no wrapping.</summary>
        private float LayoutWidth()
        {
            if (!m_enableWordWrapping)
            {
                return 0f;
            }
            RectTransform rt = rectTransform;
            return rt != null ? rt.rect.width : 0f;
        }

        /// <summary>Sets the text (rich-text tags included).</summary>
        public void SetText(string sourceText, bool syncTextInputBox = true)
        {
            text = sourceText;
        }

        /// <summary>Sets the text with {0}, {1}, {2} replaced by the numbers ({0:2} shows two decimals).</summary>
        public void SetText(string sourceText, float arg0)
        {
            text = FormatNumbers(sourceText, new[] { arg0 });
        }

        public void SetText(string sourceText, float arg0, float arg1)
        {
            text = FormatNumbers(sourceText, new[] { arg0, arg1 });
        }

        public void SetText(string sourceText, float arg0, float arg1, float arg2)
        {
            text = FormatNumbers(sourceText, new[] { arg0, arg1, arg2 });
        }

        public void SetText(StringBuilder sourceText)
        {
            text = sourceText == null ? string.Empty : sourceText.ToString();
        }

        public void SetCharArray(char[] sourceText)
        {
            SetCharArray(sourceText, 0, sourceText == null ? 0 : sourceText.Length);
        }

        public void SetCharArray(char[] sourceText, int start, int length)
        {
            text = sourceText == null ? string.Empty : new string(sourceText, start, length);
        }

        private static string FormatNumbers(string format, float[] args)
        {
            if (format == null)
            {
                return string.Empty;
            }
            var sb = new StringBuilder(format.Length + 8);
            int i = 0;
            while (i < format.Length)
            {
                char c = format[i];
                int close = c == '{' ? format.IndexOf('}', i + 1) : -1;
                if (close > i + 1)
                {
                    string inner = format.Substring(i + 1, close - i - 1);
                    string[] parts = inner.Split(':');
                    int index;
                    if (int.TryParse(parts[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && index >= 0 && index < args.Length)
                    {
                        float value = args[index];
                        int decimals;
                        if (parts.Length > 1 && int.TryParse(parts[1], NumberStyles.Integer, CultureInfo.InvariantCulture, out decimals))
                        {
                            sb.Append(value.ToString("F" + decimals, CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            sb.Append(value.ToString(CultureInfo.InvariantCulture));
                        }
                        i = close + 1;
                        continue;
                    }
                }
                sb.Append(c);
                i++;
            }
            return sb.ToString();
        }

        /// <summary>The size the current text needs (no wrapping width limit beyond the RectTransform's).</summary>
        public Vector2 GetPreferredValues()
        {
            return GetPreferredValues(m_text, 0f, 0f);
        }

        public Vector2 GetPreferredValues(float width, float height)
        {
            return GetPreferredValues(m_text, width, height);
        }

        public Vector2 GetPreferredValues(string text)
        {
            return GetPreferredValues(text, 0f, 0f);
        }

        /// <summary>The size the text needs when wrapped at width (0: no limit).</summary>
        public Vector2 GetPreferredValues(string text, float width, float height)
        {
            float wrap = m_enableWordWrapping ? width : 0f;
            TMP_TextInfo info = TMP_TextLayout.Build(this, text, wrap);
            return TMP_TextLayout.Size(info);
        }

        /// <summary>The layout of another string with this text's settings.</summary>
        public TMP_TextInfo GetTextInfo(string text)
        {
            return TMP_TextLayout.Build(this, text, LayoutWidth());
        }

        /// <summary>The font size the layout uses: the set size, or with auto sizing the largest that fits the RectTransform.</summary>
        internal float EffectiveFontSize(string source, float wrapWidth)
        {
            if (!m_enableAutoSizing)
            {
                return m_fontSize;
            }
            float max = m_fontSizeMax > 0 ? m_fontSizeMax : m_fontSize;
            float min = Mathf.Max(1f, m_fontSizeMin);
            RectTransform rt = rectTransform;
            if (rt == null)
            {
                return max;
            }
            Rect r = rt.rect;
            if (r.width <= 0f || r.height <= 0f)
            {
                return max;
            }
            for (float size = max; size > min; size -= 1f)
            {
                TMP_TextInfo info = TMP_TextLayout.Build(this, source, wrapWidth, size);
                Vector2 needed = TMP_TextLayout.Size(info);
                if (needed.x <= r.width && needed.y <= r.height)
                {
                    return size;
                }
            }
            return min;
        }
    }
}
