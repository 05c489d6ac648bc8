/*
 * Base for components that build map pawns from an id or for a level. Subclasses supply the raw
 * pawn, and the two CreatePawn overloads here finish it by assigning the grid, a position, a joint
 * and the click listener.
 */
using System.Collections.Generic;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    public abstract class MapPawnFactory : MonoBehaviour
    {
        public MapPawn pawnPrefab;

        public MapPawn CreatePawn<T>(T id, MapPositionRandomizer positionRandomizer, GameEventListener<MouseClickedEvent> clickHandler)
        {
            MapPawn pawn = CreatePawn(id);
            if (pawn != null)
            {
                pawn.Positioner.grid = positionRandomizer.Grid;
                if (clickHandler != null)
                {
                    pawn.gameObject.AddEventListener(clickHandler);
                }
                Grid.Coordinate position;
                // If no position is found, the pawn that was just created is destroyed and null is
                // returned, so MapPawnContainer moves on to its next factory.
                bool foundPosition = positionRandomizer.RandomizePosition(pawn, out position);
                if (foundPosition)
                {
                    pawn.Positioner.SetPosition(position);
                }
                else
                {
                    Debug.LogWarning("Unable to find position for pawn " + pawn.name);
                    Destroy(pawn.gameObject);
                    pawn = null;
                }
            }

            // This uses Unity's object truth test. The joint is created only for a pawn that
            // received a position.
            if (pawn)
            {
                pawn.CreateJoint();
            }

            return pawn;
        }

        /// <summary>
        /// Places the pawn at gridPosition without checking other pawns for overlap.
        /// </summary>
        public MapPawn CreatePawn<T>(T id, Grid grid, Grid.Coordinate gridPosition, GameEventListener<MouseClickedEvent> clickHandler)
        {
            MapPawn pawn = CreatePawn(id);
            if (pawn != null)
            {
                pawn.Positioner.grid = grid;
                pawn.Positioner.SetPosition(gridPosition);
                pawn.CreateJoint();
                if (clickHandler != null)
                {
                    pawn.gameObject.AddEventListener(clickHandler);
                }
            }
            return pawn;
        }

        public abstract List<string> GetIds();

        public abstract List<MapPawn> CreatePawns(MapLevelProgress level, Grid grid, GameEventListener<MouseClickedEvent> clickHandler);

        public abstract MapPawn CreatePawn<T>(T id);
    }
}
