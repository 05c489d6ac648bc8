using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Keeps an object on a cell of a grid. While enabled, the object follows its cell when the
    /// cell is set or the grid changes; while disabled, the cell is only remembered, so the
    /// object can be moved freely (for example along a path).
    /// </summary>
    public class GridPositioner : MonoBehaviour, IObserver
    {
        public Grid grid;

        [SerializeField]
        private Grid.Coordinate m_position;

        private Grid m_registeredGrid;

        public Grid.Coordinate GetPosition()
        {
            return m_position;
        }

        public void SetPosition(Grid.Coordinate position)
        {
            m_position = position;
            if (enabled)
            {
                UpdatePosition();
            }
        }

        void OnEnable()
        {
            UpdatePosition();
        }

        void OnDisable()
        {
            if (m_registeredGrid != null)
            {
                m_registeredGrid.Unregister(this);
                m_registeredGrid = null;
            }
        }

        public void Notify(Object sender)
        {
            if (sender == grid && enabled)
            {
                UpdatePosition();
            }
        }

        private void UpdatePosition()
        {
            // The grid may be set after the positioner was enabled, so registration follows it.
            if (m_registeredGrid != grid)
            {
                if (m_registeredGrid != null)
                {
                    m_registeredGrid.Unregister(this);
                }
                m_registeredGrid = grid;
                if (grid != null)
                {
                    grid.Register(this);
                }
            }

            if (grid != null)
            {
                transform.position = grid.GetWorldPositionOnCoordinates(m_position);
            }
        }
    }
}
