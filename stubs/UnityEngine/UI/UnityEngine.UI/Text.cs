// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
namespace UnityEngine.UI
{
    /// <summary>
    /// Shows a string. The stand-in draws nothing: the text holds its string and settings, and
    /// preferredWidth/preferredHeight are a plain estimate from the font size.
    /// </summary>
    public class Text : MaskableGraphic
    {
        [SerializeField] private Font m_Font;
        [SerializeField] private int m_FontSize = 14;
        [SerializeField] private FontStyle m_FontStyle = FontStyle.Normal;
        [SerializeField] private TextAnchor m_Alignment = TextAnchor.UpperLeft;
        [SerializeField] private float m_LineSpacing = 1f;
        [SerializeField] private bool m_RichText = true;
        [SerializeField] protected string m_Text = string.Empty;

        protected Text()
        {
        }

        public virtual string text
        {
            get { return m_Text; }
            set
            {
                string next = value ?? string.Empty;
                if (m_Text == next)
                {
                    return;
                }
                m_Text = next;
                SetVerticesDirty();
                SetLayoutDirty();
            }
        }

        public Font font
        {
            get { return m_Font; }
            set { m_Font = value; }
        }

        public int fontSize
        {
            get { return m_FontSize; }
            set { m_FontSize = value; }
        }

        public FontStyle fontStyle
        {
            get { return m_FontStyle; }
            set { m_FontStyle = value; }
        }

        public TextAnchor alignment
        {
            get { return m_Alignment; }
            set { m_Alignment = value; }
        }

        /// <summary>An estimate: the longest line at half the font size a character.</summary>
        public virtual float preferredWidth
        {
            get { return TextEstimate.Width(m_Text, m_FontSize, m_RichText); }
        }

        /// <summary>An estimate: the number of lines at the font size times the line spacing.</summary>
        public virtual float preferredHeight
        {
            get { return TextEstimate.Height(m_Text, m_FontSize, m_LineSpacing); }
        }
    }
}
