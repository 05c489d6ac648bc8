/*
 * Base for blocks in the digging grid: it ties a block to its owning Blocks manager and derives
 * its grid coordinate from the group it is parented under.
 */
using System;
using UnityEngine;

namespace QuateVia.ingame.digging
{
    /// <summary>
    /// Abstract block. 
    /// </summary>
    public abstract class Block : MonoBehaviour
    {
        public Blocks Ground
        {
            get; set;
        }

        virtual public BlockGrid.Coordinate Coordinate
        {
            get
            {
                BlockGrid.Coordinate coordinate = BlockGrid.Coordinate.zero;
                Transform group = transform.parent;
                // This throws when the parent isn't a registered group. Ground must be set before
                // reading it.
                if (!Ground.Grid.TryGetCoordinate(group, out coordinate))
                {
                    throw new InvalidOperationException(string.Format("Unable to read coordinate for clicked block group {0}", group));
                }
                return coordinate;
            }
        }


        public abstract Bounds GetBounds();
        public abstract void ResetBlock();
    }
}
