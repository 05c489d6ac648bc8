/*
 * Finds a random free grid cell for a new map pawn within a range of columns. Each
 * RandomizePosition call rebuilds the list of candidate cells, then draws cells at random and
 * discards any where the pawn's bounds would hit an existing pawn. The cell list is created in
 * ResetRandomizer, which OnEnable calls, so that must run before the first RandomizePosition.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    public class MapPositionRandomizer : MonoBehaviour
    {
        public MapLevelCreator levelCreator;

        /// <summary>
        /// First and last column searched, both inclusive. NonSerialized keeps Unity from saving
        /// them with the object.
        /// </summary>
        [NonSerialized]
        public int firstColumn;

        [NonSerialized]
        public int lastColumn;

        private IList<MapPawn> m_allPawns;
        private List<Grid.Coordinate> m_availableCells;

        public Grid Grid
        {
            get { return levelCreator == null ? null : levelCreator.grid; }
        }

        private void OnEnable()
        {
            ResetRandomizer();
        }

        public void ResetRandomizer()
        {
            if (m_allPawns == null)
            {
                m_allPawns = new List<MapPawn>(30);
            }
            if (m_availableCells == null)
            {
                m_availableCells = new List<Grid.Coordinate>(100);
            }
            if (levelCreator != null)
            {
                m_allPawns = levelCreator.GetAllPawns();
            }
        }

        public bool RandomizePosition(MapPawn pawn, out Grid.Coordinate position)
        {
            m_allPawns = levelCreator.GetAllPawns();

            // collect available positions
            m_availableCells.Clear();
            // For example, columns 2 to 4 with 3 rows give 9 candidate cells.
            for (int x = firstColumn; x <= lastColumn; x++)
            {
                for (int z = 0; z < Grid.rows; z++)
                {
                    m_availableCells.Add(new Grid.Coordinate(z, x));
                }
            }

            // pick cell to place pawn in
            while (m_availableCells.Count > 0)
            {
                int cellIndex = RandRange.RandInt(0, m_availableCells.Count);
                Grid.Coordinate coordinate = m_availableCells[cellIndex];

                Bounds pawnBounds = pawn.GetPawnBoundsOnGrid(levelCreator.grid, coordinate);

                bool foundPosition = true;

                foreach (var other in m_allPawns)
                {
                    var bounds = other.GetPawnBoundsOnGrid(levelCreator.grid);

                    // A cell is rejected if another pawn already sits at it or overlaps the new
                    // pawn's bounds there. Each rejected cell is removed, so the loop ends after
                    // at most one try per candidate.
                    if (other.Positioner.GetPosition() == coordinate || bounds.Intersects(pawnBounds))
                    {
                        m_availableCells.RemoveAt(cellIndex);
                        foundPosition = false;
                        break;
                    }
                }

                if (foundPosition)
                {
                    m_allPawns.Add(pawn);
                    position = coordinate;
                    return true;
                }
            }

            position = new Grid.Coordinate();
            return false;
        }
    }
}
