// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
using System;

namespace UnityEngine.UI
{
    /// <summary>The tints of a Selectable's target graphic in each of its states.</summary>
    [Serializable]
    public struct ColorBlock : IEquatable<ColorBlock>
    {
        [SerializeField] private Color m_NormalColor;
        [SerializeField] private Color m_HighlightedColor;
        [SerializeField] private Color m_PressedColor;
        [SerializeField] private Color m_SelectedColor;
        [SerializeField] private Color m_DisabledColor;
        [SerializeField] private float m_ColorMultiplier;
        [SerializeField] private float m_FadeDuration;

        public Color normalColor
        {
            get { return m_NormalColor; }
            set { m_NormalColor = value; }
        }

        public Color highlightedColor
        {
            get { return m_HighlightedColor; }
            set { m_HighlightedColor = value; }
        }

        public Color pressedColor
        {
            get { return m_PressedColor; }
            set { m_PressedColor = value; }
        }

        public Color selectedColor
        {
            get { return m_SelectedColor; }
            set { m_SelectedColor = value; }
        }

        public Color disabledColor
        {
            get { return m_DisabledColor; }
            set { m_DisabledColor = value; }
        }

        public float colorMultiplier
        {
            get { return m_ColorMultiplier; }
            set { m_ColorMultiplier = value; }
        }

        public float fadeDuration
        {
            get { return m_FadeDuration; }
            set { m_FadeDuration = value; }
        }

        /// <summary>White when normal, greys for the other states, half-transparent when disabled.</summary>
        public static ColorBlock defaultColorBlock
        {
            get
            {
                var c = new ColorBlock();
                c.m_NormalColor = new Color32(255, 255, 255, 255);
                c.m_HighlightedColor = new Color32(245, 245, 245, 255);
                c.m_PressedColor = new Color32(200, 200, 200, 255);
                c.m_SelectedColor = new Color32(245, 245, 245, 255);
                c.m_DisabledColor = new Color32(200, 200, 200, 128);
                c.colorMultiplier = 1.0f;
                c.fadeDuration = 0.1f;
                return c;
            }
        }

        public bool Equals(ColorBlock other)
        {
            return normalColor == other.normalColor && highlightedColor == other.highlightedColor
                && pressedColor == other.pressedColor && selectedColor == other.selectedColor
                && disabledColor == other.disabledColor && colorMultiplier == other.colorMultiplier
                && fadeDuration == other.fadeDuration;
        }

        public override bool Equals(object obj)
        {
            return obj is ColorBlock && Equals((ColorBlock)obj);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public static bool operator ==(ColorBlock point1, ColorBlock point2)
        {
            return point1.Equals(point2);
        }

        public static bool operator !=(ColorBlock point1, ColorBlock point2)
        {
            return !point1.Equals(point2);
        }
    }
}
