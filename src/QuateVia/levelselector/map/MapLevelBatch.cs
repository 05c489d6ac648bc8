/*
 * Manages one batch of the level-selector map, covering the columns firstColumn to lastColumn.
 * Initialize creates three pawn containers (decorators, levels, misc) and a path creator under
 * this object. Selections from levels and misc are re-raised through LevelSelectedListeners
 * together with this batch. The Add methods place pawns with the creator's shared position
 * randomizer, each first narrowing it to its own column band. Paths come from a synchronous A*
 * search over the grid graph. GetProgress and CreateFrom turn the batch into a MapLevelProgress
 * and back.
 */
using System;
using QuateVia.levelselector.map;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Pathfinding;

namespace QuateVia.levelselector.map
{
    public class MapLevelBatch : MonoBehaviour
    {
        public MapPawnContainer levelPawnContainerPrefab;

        public MapPawnContainer decoratorPawnContainerPrefab;

        public MapPawnContainer miscPawnContainerPrefab;

        public PathCreator pathCreatorPrefab;

        [NonSerialized]
        public MapPawnContainer decorators;

        [NonSerialized]
        public MapPawnContainer levels;

        [NonSerialized]
        public MapPawnContainer misc;

        [NonSerialized]
        public PathCreator pathCreator;

        public int index;
        public int firstColumn;
        public int lastColumn;
        public bool isFinished;
        public MapPawn selectedLevel;

        public MapLevelCreator creator;
        /// <summary>
        /// Static, so all batches share one Seeker, which is found on first use.
        /// </summary>
        private static Seeker _pathSeeker = null;

        private Seeker PathSeeker
        {
            get
            {
                if (_pathSeeker == null)
                {
                    _pathSeeker = FindObjectOfType<Seeker>();
                }
                return _pathSeeker;
            }
        }

        public delegate void LevelSelectedHandler(MapPawn levelPawn, MapLevelBatch levelBatch);

        public event LevelSelectedHandler LevelSelectedListeners;

        /// <summary>
        /// Forwards a container's selection with this batch attached. The null check keeps the call
        /// safe when nobody has subscribed.
        /// </summary>
        private void HandleMapPawnSelected(MapPawn pawn)
        {
            if (LevelSelectedListeners != null)
            {
                LevelSelectedListeners(pawn, this);
            }
        }

        /// <summary>
        /// Each call instantiates a new set of containers and appends the index to the name again,
        /// so it is meant to run once per batch.
        /// </summary>
        public void Initialize(int index, MapLevelCreator creator)
        {
            name = name + " " + index;
            transform.parent = creator.transform;
            this.creator = creator;
            this.index = index;
            this.decorators = Instantiate(decoratorPawnContainerPrefab);
            this.decorators.transform.parent = this.transform;
            this.pathCreator = Instantiate(pathCreatorPrefab);
            this.pathCreator.transform.parent = this.transform;
            this.levels = Instantiate(levelPawnContainerPrefab);
            this.levels.transform.parent = this.transform;
            // Decorators are not subscribed, so selecting a decorator never reaches
            // LevelSelectedListeners.
            levels.MapPawnSelectedListeners += HandleMapPawnSelected;
            this.misc = Instantiate(miscPawnContainerPrefab);
            this.misc.transform.parent = this.transform;
            misc.MapPawnSelectedListeners += HandleMapPawnSelected;
        }

        /// <summary>
        /// Builds a path from `from` to every other level pawn, using pathAdder to turn each
        /// coordinate list into a StepPath. Pawns standing on `from` are skipped, and so are
        /// targets with no path, so the result can be shorter than the number of levels or empty.
        /// </summary>
        private IList<StepPath> AddPathsToAllLevelPawns(Grid.Coordinate from,
            Func<IList<Grid.Coordinate>, Grid, StepPath> pathAdder)
        {
            var grid = this.creator.grid;
            var levelCoordinates = new List<Grid.Coordinate>();
            for (int i = 0; i < levels.Pawns.Count; i++)
            {
                Grid.Coordinate levelCoordinate = levels.Pawns[i].PlayersPosition;
                if (levelCoordinate != from)
                {
                    levelCoordinates.Add(levelCoordinate);
                }
            }

            if (levelCoordinates.Count == 0)
            {
                return new List<StepPath>();
            }

            var paths = new List<StepPath>(levelCoordinates.Count);
            for (int i = 0; i < levelCoordinates.Count; i++)
            {
                IList<Grid.Coordinate> path = FindPathPoints(from, levelCoordinates[i]);
                if (path != null && path.Count > 0)
                {
                    var newPath = pathAdder(path, grid);
                    paths.Add(newPath);
                }

            }

            return paths;
        }

        public IList<Grid.Coordinate> FindPathPoints(Grid.Coordinate from, Grid.Coordinate to)
        {
            var grid = this.creator.grid;
            Vector3 startPosition = grid.GetWorldPositionOnCoordinates(from);
            Vector3 toPosition = grid.GetWorldPositionOnCoordinates(to);
            // A target on an unwalkable node returns null before any search starts.
            if (!AstarPath.active.astarData.gridGraph.GetNearest(toPosition).node.Walkable)
            {
                return null;
            }
            Path apath = PathSeeker.StartPath(startPosition, toPosition);

            // Blocks until the search finishes, which makes this method synchronous.
            AstarPath.WaitForPath(apath);

            if (apath.path.Count > 0)
            {
                Vector3 lastPathWorldPosition = (Vector3) apath.path[apath.path.Count - 1].position;
                float destinationReachedTresholdDistance = 0.01f;
                // A search can end at the nearest reachable node. Unless the last node lies within
                // 0.01 world units of the target, the result counts as no path.
                if (Vector3.Distance(lastPathWorldPosition, toPosition) <
                    destinationReachedTresholdDistance)
                {
                    var pathPoints = new List<Grid.Coordinate>();
                    for (var i = 0; i < apath.vectorPath.Count; i++)
                    {
                        // The smoothed vectorPath, not the node list, is mapped back to grid
                        // coordinates.
                        pathPoints.Add(grid.GetCoordinatesOnWorldPosition(apath.vectorPath[i]));
                    }

                    return pathPoints;
                }

            }

            return null;
        }

        public void CreateFrom(MapLevelProgress level, MapLevelCreator levelCreator)
        {
            Initialize(level.index, levelCreator);
            firstColumn = level.areaFirstColumn;
            lastColumn = level.areaLastColumn;
            isFinished = level.IsFinished;

            // Each container restores its own pawns from the same progress record. The selected
            // level can only be looked up after the level pawns exist.
            this.decorators.AddPawns(level, creator.grid);
            this.levels.AddPawns(level, creator.grid);
            this.misc.AddPawns(level, creator.grid);

            if (level.SelectedLevelPawn.HasValue)
            {
                string selectedLevelId = level.SelectedLevelPawn.Value.id;
                // Kind of a horrible search
                for (int i = 0; i < levels.Pawns.Count; i++)
                {
                    // The first pawn whose name matches the saved id wins.
                    if (levels.Pawns[i].name == selectedLevelId)
                    {
                        selectedLevel = levels.Pawns[i];
                        break;
                    }
                }
            }
        }

        public IList<StepPath> GetPathsLeadinToLevel(MapPawn levelPawn)
        {
            IList<StepPath> paths = pathCreator.Paths;
            IList<StepPath> toLevelPaths = new List<StepPath>();
            Grid.Coordinate to = levelPawn.PlayersPosition;
            foreach (StepPath path in paths)
            {

                // Keeps paths whose last coordinate is the level's player position, whatever their
                // start.
                if (path.PathCoordinates[path.PathCoordinates.Count - 1] == to)
                {
                    toLevelPaths.Add(path);
                }
            }

            return toLevelPaths;

        }

        public MapPath AddFootstepPath(IList<Grid.Coordinate> pathCoordinates)
        {
            return pathCreator.AddFootstepPath(pathCoordinates, creator.grid);
        }


        /// <summary>
        /// Two-point footstep path running straight from `from` to `to`.
        /// </summary>
        public MapPath AddFootstepPath(Grid.Coordinate from, Grid.Coordinate to)
        {
            List<Grid.Coordinate> pathCoordinates = new List<Grid.Coordinate>();
            pathCoordinates.Add(from);
            pathCoordinates.Add(to);
            return AddFootstepPath(pathCoordinates);
        }

        public IList<MapPawn> AddDecorators(int count)
        {
            var positionRandomizer = creator.positionRandomizer;
            // Decorators may use the batch's whole column range.
            positionRandomizer.firstColumn = firstColumn;
            positionRandomizer.lastColumn = lastColumn;

            List<string> ids = decorators.GetIds();
            var pawns = new List<MapPawn>(count);
            for (int i = 0; i < count; i++)
            {
                pawns.Add(decorators.AddRandomPawn(ids, positionRandomizer));
            }

            return pawns;
        }

        public IList<MapPawn> AddMiscPawns<T>(IList<T> identifiers)
        {
            var positionRandomizer = this.creator.positionRandomizer;
            int width = lastColumn - firstColumn;
            positionRandomizer.firstColumn = firstColumn + (int) (width * 0.15f);
            // Misc pawns are kept 15% in from the first column and 35% in from the last. For
            // columns 10 to 30 the width is 20, which gives columns 13 to 23.
            positionRandomizer.lastColumn = lastColumn - (int) (width * 0.35f);
            var pawns = new List<MapPawn>(identifiers.Count);
            foreach (T id in identifiers)
            {
                pawns.Add(misc.AddPawn(id, positionRandomizer));
            }

            return pawns;
        }

        public IList<MapPawn> AddLevels<T>(IList<T> identifiers)
        {
            var positionRandomizer = this.creator.positionRandomizer;
            int width = lastColumn - firstColumn;
            positionRandomizer.firstColumn = firstColumn + (int) (width * 0.35f);
            // Levels are inset 35% on both sides. For columns 10 to 30 that gives 17 to 23.
            positionRandomizer.lastColumn = lastColumn - (int) (width * 0.35f);
            var pawns = new List<MapPawn>(identifiers.Count);
            foreach (T id in identifiers)
            {
                pawns.Add(levels.AddPawn(id, positionRandomizer));
            }

            return pawns;
        }

        public MapLevelProgress GetProgress()
        {
            var progress = new MapLevelProgress();
            progress.index = index;
            progress.isSelectedLevelFinished = isFinished;
            progress.areaFirstColumn = firstColumn;
            progress.areaLastColumn = lastColumn;
            var allDecorators = new List<MapPawn>();
            // Misc pawns are always saved in decoratorPawns. Decorators are added only when
            // ShouldSave is true.
            allDecorators.AddRange(misc.Pawns);
            for (int i = 0; i < decorators.Pawns.Count; i++)
            {
                if (decorators.Pawns[i].ShouldSave)
                {
                    allDecorators.Add(decorators.Pawns[i]);
                }                
            }
            progress.decoratorPawns = new MapLevelProgress.Pawn[allDecorators.Count];
            for (int i = 0; i < allDecorators.Count; i++)
            {
                progress.decoratorPawns[i] = allDecorators[i].GetProgressData();
            }

            progress.levelPawns = new MapLevelProgress.Pawn[this.levels.Pawns.Count];
            for (int i = 0; i < this.levels.Pawns.Count; i++)
            {
                progress.levelPawns[i] = this.levels.Pawns[i].GetProgressData();
            }

            // -1 marks a batch with no selected level.
            progress.selectedLevelPawnIndex = selectedLevel != null ? levels.Pawns.IndexOf(selectedLevel) : -1;
            return progress;
        }

        internal bool ContainsTreasure()
        {
            // A missing or empty misc container has no treasure.
            if (misc == null || misc.Count <= 0)
            {
                return false;
            }

            foreach (MapPawn pawn in misc.Pawns)
            {
                // Case-insensitive substring match on the pawn's GameObject name.
                if (pawn.name.ToLowerInvariant().Contains("treasure"))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
