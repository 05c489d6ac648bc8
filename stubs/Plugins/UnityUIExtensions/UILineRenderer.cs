// Stand-in for the Unity UI Extensions plug-in's UILineRenderer: not its code. Nothing is drawn;
// the component holds its points and sprite.
using UnityEngine;

namespace UnityEngine.UI.Extensions
{
    /// <summary>A line through Points in the rect's space, drawn with sprite.</summary>
    public class UILineRenderer : MaskableGraphic
    {
        Vector2[] _points = new Vector2[0];

        public Sprite sprite;

        public Vector2[] Points
        {
            get { return _points; }
            set
            {
                _points = value;
                SetVerticesDirty();
            }
        }
    }
}
