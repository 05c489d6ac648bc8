/*
 * Clones the path prefab and sets its grid before its coordinates, because setting coordinates can
 * rebuild a path that reads the grid.
 */
using QuateVia.levelselector.map;
using System.Collections.Generic;
using UnityEngine;

namespace QuateVia.levelselector.map {
	public class PathFactory : MonoBehaviour {
		public MapPath pathPrefab;

		public MapPath CreatePath(IList<Grid.Coordinate> pathCoordinates, Grid grid) {
			MapPath path = Instantiate(pathPrefab);
			path.grid = grid;
			path.PathCoordinates = pathCoordinates;
			return path;
		}
	}
}
