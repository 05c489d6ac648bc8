// Stand-in for the Unity UI Extensions plug-in's FlowLayoutGroup: not its code. The component
// holds its settings; the stand-in lays nothing out.
namespace UnityEngine.UI.Extensions
{
    /// <summary>Lays its children out in rows, wrapping like text, Spacing apart.</summary>
    public class FlowLayoutGroup : LayoutGroup
    {
        public float Spacing;

        /// <summary>Rows fill from the right.</summary>
        public bool rightToLeft;
    }
}
