/*
 * Keeps the map pawns on the level selector and builds them through its MapPawnFactory components,
 * which are asked in array order. Pawns are made in bulk for a level, by id at a randomized cell,
 * or by id at a fixed coordinate, and each one is registered with AddObject. Every factory
 * receives HandlePawnClicked as the click listener, so clicking any pawn made here raises
 * MapPawnSelectedListeners with that pawn.
 */
using System.Collections.Generic;
using QuateVia.game;
using UnityEngine;

namespace QuateVia.levelselector.map
{
    public class MapPawnContainer : MapObjectContainer<MapPawn>
    {
        public MapPawnFactory[] factories;

        public delegate void MapPawnSelectedHandler(MapPawn pawn);

        public event MapPawnSelectedHandler MapPawnSelectedListeners;

        /// <summary>
        /// The getter returns the container's own list field. The setter clears the container
        /// first, then adds each given pawn through AddObject.
        /// </summary>
        public List<MapPawn> Pawns
        {
            get { return containerObjects; }
            set
            {
                Clear();
                foreach (var pawn in value)
                {
                    AddObject(pawn);
                }
            }
        }

        protected override float GetAlpha(MapPawn containerObject)
        {
            return containerObject.Alpha;
        }

        protected override void SetAlpha(MapPawn containerObject, float alpha)
        {
            containerObject.Alpha = alpha;
        }

        /// <summary>
        /// All factories create their pawns before any of them is added, and the combined list is
        /// returned. Without a factories array the result is null rather than an empty list.
        /// </summary>
        public IList<MapPawn> AddPawns(MapLevelProgress level, Grid grid)
        {
            if (factories != null)
            {
                List<MapPawn> result = new List<MapPawn>();
                foreach (var f in factories)
                {
                    var pawns = f.CreatePawns(level, grid, HandlePawnClicked);
                    result.AddRange(pawns);
                }
                foreach (var pawn in result)
                {
                    AddObject(pawn);
                }
                return result;
            }

            return null;
        }

        public List<string> GetIds()
        {
            List<string> result = new List<string>();
            for (var i = 0; i < factories.Length; i++)
            {
                result.AddRange(factories[i].GetIds());
            }
            return result;
        }

        public MapPawn AddRandomPawn(List<string> ids, MapPositionRandomizer positionRandomizer)
        {
            // Picks one of ids at a random index and creates it at a randomized free cell.
            int index = RandRange.RandInt(0, ids.Count);
            string id = ids[index];
            return AddPawn<string>(id, positionRandomizer);
        }

        /// <summary>
        /// The first factory that returns a pawn for this id wins, and later factories are not
        /// asked. If a factory's randomizer finds no free cell, that factory destroys its pawn and
        /// returns null, so the next factory is tried. A null result means no factory produced a
        /// pawn.
        /// </summary>
        public MapPawn AddPawn<T>(T id, MapPositionRandomizer positionRandomizer)
        {
            MapPawn pawn = null;
            foreach (var f in factories)
            {
                pawn = f.CreatePawn<T>(id, positionRandomizer, HandlePawnClicked);
                if (pawn != null)
                {
                    AddObject(pawn);
                    break;
                }
            }
            return pawn;
        }

        public MapPawn AddPawn<T>(T id, Grid grid, Grid.Coordinate position)
        {
            MapPawn pawn = null;
            foreach (var f in factories)
            {
                pawn = f.CreatePawn<T>(id, grid, position, HandlePawnClicked);
                if (pawn != null)
                {
                    AddObject(pawn);
                    break;
                }
            }
            return pawn;
        }

        private void HandlePawnClicked(MouseClickedEvent e)
        {
            // A click is reported only when its sender carries a MapPawn component and at least
            // one listener is subscribed.
            MapPawn pawn = e.sender.GetComponent<MapPawn>();
            if (pawn != null && MapPawnSelectedListeners != null)
            {
                MapPawnSelectedListeners(pawn);
            }
        }
    }
}
