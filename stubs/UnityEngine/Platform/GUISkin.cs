// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
using System;

namespace UnityEngine
{
    /// <summary>The set of IMGUI styles; each is kept and nothing draws them.</summary>
    [Serializable]
    public sealed class GUISkin : ScriptableObject
    {
        public GUIStyle box { get; set; } = new GUIStyle();

        public GUIStyle label { get; set; } = new GUIStyle();

        public GUIStyle textField { get; set; } = new GUIStyle();

        public GUIStyle textArea { get; set; } = new GUIStyle();

        public GUIStyle button { get; set; } = new GUIStyle();

        public GUIStyle toggle { get; set; } = new GUIStyle();

        public GUIStyle scrollView { get; set; } = new GUIStyle();

        public GUIStyle horizontalSlider { get; set; } = new GUIStyle();

        public GUIStyle horizontalSliderThumb { get; set; } = new GUIStyle();

        public GUIStyle verticalSlider { get; set; } = new GUIStyle();

        public GUIStyle verticalSliderThumb { get; set; } = new GUIStyle();

        public GUIStyle horizontalScrollbar { get; set; } = new GUIStyle();

        public GUIStyle horizontalScrollbarThumb { get; set; } = new GUIStyle();

        public GUIStyle horizontalScrollbarLeftButton { get; set; } = new GUIStyle();

        public GUIStyle horizontalScrollbarRightButton { get; set; } = new GUIStyle();

        public GUIStyle verticalScrollbar { get; set; } = new GUIStyle();

        public GUIStyle verticalScrollbarThumb { get; set; } = new GUIStyle();

        public GUIStyle verticalScrollbarUpButton { get; set; } = new GUIStyle();

        public GUIStyle verticalScrollbarDownButton { get; set; } = new GUIStyle();
    }
}
