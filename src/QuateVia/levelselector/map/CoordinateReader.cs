using UnityEngine;

namespace QuateVia.levelselector.map
{
    /// <summary>
    /// Reads and sets the grid cell of an object through its <see cref="GridPositioner"/>.
    /// </summary>
    public static class CoordinateReader
    {
        public static Grid.Coordinate GetCoordinates(Component target)
        {
            return target.GetComponent<GridPositioner>().GetPosition();
        }

        public static void SetCoordinates(Component target, Grid.Coordinate coordinates)
        {
            target.GetComponent<GridPositioner>().SetPosition(coordinates);
        }
    }
}
