// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>
    /// The look of an IMGUI control: its fields are kept. <see cref="CalcSize"/> measures text as if
    /// every character were half the font size wide and a line 1.15 times its size high.
    /// </summary>
    [Serializable]
    public sealed class GUIStyle
    {
        private const int DefaultFontSize = 13;

        public GUIStyle()
        {
        }

        public GUIStyle(GUIStyle other)
        {
            if (other != null)
            {
                font = other.font;
                fontSize = other.fontSize;
                fixedWidth = other.fixedWidth;
                fixedHeight = other.fixedHeight;
                overflow = other.overflow;
                contentOffset = other.contentOffset;
            }
        }

        public Font font { get; set; }

        public int fontSize { get; set; }

        public float fixedWidth { get; set; }

        public float fixedHeight { get; set; }

        public RectOffset overflow { get; set; } = new RectOffset();

        public Vector2 contentOffset { get; set; }

        public Vector2 CalcSize(GUIContent content)
        {
            string text = content != null && content.text != null ? content.text : "";
            int size = fontSize > 0 ? fontSize : DefaultFontSize;
            string[] lines = text.Split('\n');
            int longest = 0;
            foreach (string line in lines)
            {
                longest = Math.Max(longest, line.Length);
            }
            float width = fixedWidth > 0f ? fixedWidth : longest * size * 0.5f;
            float height = fixedHeight > 0f ? fixedHeight : lines.Length * size * 1.15f;
            return new Vector2(width, height);
        }
    }
}
