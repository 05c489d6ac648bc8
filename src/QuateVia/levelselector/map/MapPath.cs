using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// A path over grid cells, drawn along a curve through the cells' centres.
    /// </summary>
    [RequireComponent(typeof(BezierCurve))]
    public class MapPath : MonoBehaviour
    {
        public Grid grid;

        private BezierCurve m_curve;

        private IList<Grid.Coordinate> m_pathCoordinates = new List<Grid.Coordinate>();

        private float m_progress = 1.0f;

        /// <summary>
        /// The curve on this object, looked up on first use.
        /// </summary>
        protected BezierCurve curve
        {
            get
            {
                if (m_curve == null)
                {
                    m_curve = GetComponent<BezierCurve>();
                    if (m_curve == null)
                    {
                        m_curve = gameObject.AddComponent<BezierCurve>();
                    }
                }
                return m_curve;
            }
        }

        public BezierCurve Curve
        {
            get { return curve; }
        }

        /// <summary>
        /// Setting the cells puts the curve through their world positions on the grid, so the
        /// grid has to be set first.
        /// </summary>
        public virtual IList<Grid.Coordinate> PathCoordinates
        {
            get { return m_pathCoordinates; }
            set
            {
                m_pathCoordinates = new List<Grid.Coordinate>(value);
                var points = new List<Vector3>(m_pathCoordinates.Count);
                foreach (var coordinate in m_pathCoordinates)
                {
                    points.Add(grid.GetWorldPositionOnCoordinates(coordinate));
                }
                curve.Points = points;
            }
        }

        /// <summary>
        /// Share of the path shown, from 0 to 1.
        /// </summary>
        public virtual float Progress
        {
            get { return m_progress; }
            set { m_progress = value; }
        }
    }
}
