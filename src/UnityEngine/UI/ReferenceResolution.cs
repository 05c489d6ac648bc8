using UnityEngine;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A helper class that fills one or two roles depending on the intent of the UI Designer.<para/>
    /// 1) A Reference Resolution that defines a reference resolution the designer intends to use as a reference for the canvas content layout.<para/>
    /// 2) Allows a UI intended to be used world space or in GUI space that needs a reference resolution to pixel scale conversion.<para/>
    ///
    /// Note: This component is generally not intended to be manipulated by the UI designer to quickly iterate on the design of the UI. I.e., Do not attempt to modify
    /// this component merely to quickly iterate on a design of a UI. Nor was it written to affect the scale of the layout of the UI.
    /// </summary>
    [RequireComponent(typeof(Canvas))]
    [ExecuteInEditMode]
    [AddComponentMenu("Layout/Reference Resolution", 101)]
    public class ReferenceResolution : UIBehaviour
    {
        /// <summary>
        /// Defaults to a 2048x1536 reference. This class only stores the value and does no scaling
        /// itself.
        /// </summary>
        [SerializeField] protected Vector2 m_Resolution = new Vector2(2048, 1536);

        /// <summary>
        /// Defines a constant resolution the designer would like to use for the canvas when used in GUI space.
        /// Also defines a reference resolution to help calculate the scale factor for world space canvas.
        /// </summary>
        public Vector2 resolution { get { return m_Resolution;} set { m_Resolution = value; } }

        /// <summary>
        /// 0 and 1 are the two ends of the width/height blend. Range limits only the inspector, so
        /// the setter below accepts any value.
        /// </summary>
        [Range(0, 1)]
        [SerializeField] protected float m_MatchWidthOrHeight = 0.5f;

        /// <summary>
        /// Unity creates components itself, so this is added through AddComponent or the component
        /// menu rather than with new.
        /// </summary>
        protected ReferenceResolution()
        {
        }

        /// <summary>
        /// Determines if the scaling is using the width or height as reference, or a mix in between.
        /// Only relevant when used in GUI space.
        /// Only to be used in CanvasScaler.ScaleMode.ScaleWithScreenSize.
        /// </summary>
		public float matchWidthOrHeight { get { return m_MatchWidthOrHeight; } set { m_MatchWidthOrHeight = value; } }
    }
}
