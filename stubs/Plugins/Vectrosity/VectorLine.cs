// Stand-in for the Vectrosity plug-in: not its code. Nothing is drawn; the line holds its points,
// width, material and layer.
using System.Collections.Generic;
using UnityEngine;

namespace Vectrosity
{
    public class VectorLine
    {
        static Canvas _canvas;

        /// <summary>The canvas that lines are drawn on, made on first use.</summary>
        public static Canvas canvas
        {
            get
            {
                if (_canvas == null)
                {
                    var go = new GameObject("VectorCanvas");
                    _canvas = go.AddComponent<Canvas>();
                }
                return _canvas;
            }
        }

        public static void SetCanvasCamera(Camera cam)
        {
            canvas.worldCamera = cam;
        }

        readonly string _name;
        readonly List<Vector3> _points;
        readonly float _width;

        public VectorLine(string name, List<Vector3> points, float width)
        {
            _name = name;
            _points = points;
            _width = width;
        }

        public Material material;

        public int layer;
    }
}
