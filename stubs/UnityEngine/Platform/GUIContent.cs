// Stand-in for the Unity engine (UnityEngine.dll): not Unity's code.
namespace UnityEngine
{
    public class GUIContent
    {
        public GUIContent()
        {
            text = "";
            tooltip = "";
        }

        public GUIContent(string text)
        {
            this.text = text;
            tooltip = "";
        }

        public string text { get; set; }

        public string tooltip { get; set; }
    }
}
