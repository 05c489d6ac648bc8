using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace QuateVia.ingame.digging {
	/// <summary>
	/// Component that represents a infinite sized block grid. 
	/// </summary>
	public class BlockGrid : MonoBehaviour {
		/// <summary>
		/// Coordinate that identifies a block group in a block grid.
		/// </summary>
		public struct Coordinate : IEquatable<BlockGrid.Coordinate> {
			public int row;
			public int column;

			/// <summary>
			/// Instanciate a new coordinate with a row and a column.
			/// </summary>
			/// <param name="row">Row</param>
			/// <param name="column">Column</param>
			public Coordinate(int row, int column) {
				this.row = row;
				this.column = column;
			}

			public override bool Equals(object obj) {
				// Boxed coordinates compare by value here, and only a Coordinate can ever be equal
				// to a Coordinate.
				return obj is BlockGrid.Coordinate && this.Equals((BlockGrid.Coordinate) obj);
			}

			public override int GetHashCode() {
				// Row and column are mixed with a multiplier of 7 over a seed of 13, so (1, 0)
				// hashes to 644 and (0, 1) to 638, and swapped coordinates usually land in
				// different buckets.
				var hashCode = 13;
				hashCode = (hashCode * 7) + this.row.GetHashCode();
				hashCode = (hashCode * 7) + this.column.GetHashCode();

				return hashCode;
			}

			public override string ToString() {
				return string.Format("[r: {0}, c: {1}]", this.row, this.column);
			}

			/// <summary>
			/// Shorthand for writing new BlockGrid.Coordinate(0, 0).
			/// </summary>
			public static readonly BlockGrid.Coordinate zero = new BlockGrid.Coordinate(0, 0);

			public bool Equals(Coordinate other) {
				return this.row == other.row && this.column == other.column;
			}
		}

		/// <summary>
		/// Dictionary that match a coordinate to a block group transform.
		/// </summary>
		private Dictionary<Coordinate, Transform> blockGroups = new Dictionary<Coordinate, Transform>();

		/// <summary>
		/// Size of one block of the grid (in world units).
		/// </summary>
		[SerializeField]
		private Vector2 blockSize = Vector2.one;

		/// <summary>
		/// Size of one block in the grid in world units.
		/// </summary>
		public Vector2 BlockSize {
			get {
				return blockSize;
			}
		}
		
		/// <summary>
		/// Enumerable of coordinate that have a block group
		/// </summary>
		/// <value>The used coordinates.</value>
		public List<Coordinate> UsedCoordinates {
			get {
				// A copy of the keys is returned, so callers may add or remove block groups while
				// they loop over the list.
				return new List<Coordinate>(blockGroups.Keys);
			}
		}

		/// <summary>
		/// Try to retreive the associated coordinate of a block group.
		/// </summary>
		/// <param name="blockGroup">Block group target</param>
		/// <param name="coordinate">Coordinate</param>
		/// <returns>True if coordinate was foud, false otherwise.</returns>
		public bool TryGetCoordinate(Transform blockGroup, out Coordinate coordinate) {
			// The out value is zero on failure, which is also a valid coordinate, so callers must
			// check the return value.
			coordinate = Coordinate.zero;

			// This is a linear scan over every group, so the cost grows with the grid. Only the
			// first match is returned if one transform were ever stored under two coordinates.
			foreach (KeyValuePair<Coordinate, Transform> pair in blockGroups) {
				if (pair.Value == blockGroup) {
					coordinate = pair.Key;

					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Get a block group from a block grid position.
		/// </summary>
		/// <param name="row">Row</param>
		/// <param name="column">Column</param>
		/// <returns>Block group at the given position.</returns>
		public Transform GetBlockGroup(int row, int column) {
			Transform blockGroup = null;

			if (!blockGroups.TryGetValue(new Coordinate(row, column), out blockGroup)) {
				return null;
			}

			return blockGroup;
		}

		/// <summary>
		/// Remove a block group from the grid by using its transform.
		/// </summary>
		/// <param name="blockGroup">Block group</param>
		/// <returns>True if remove was successful (ie the block group was found), false otherwise.</returns>
		public bool RemoveBlockGroup(Transform blockGroup) {
			Coordinate coordinate = Coordinate.zero;

			if (this.TryGetCoordinate(blockGroup, out coordinate)) {
				// Only the dictionary entry is removed. The GameObject stays in the scene as a
				// child of the grid.
				return blockGroups.Remove(coordinate);
			}

			return false;
		}

		/// <summary>
		/// Create a new block group at the given position (if not already exists)
		/// </summary>
		/// <returns>A block group at (row, column) position.</returns>
		public Transform AddOrGetBlockGroup(int row, int column) {
			Transform blockGroup = GetBlockGroup(row, column);

			// if blockgroup doesn't already exist, create it now
			if (blockGroup == null) {
				GameObject newBlockGroup = new GameObject(String.Format("Block group (row {0}, column {1})", row, column));

				blockGroup = newBlockGroup.transform;
				blockGroup.SetParent(this.transform);
				// The position is set locally after parenting, so block groups follow the grid's
				// own transform.
				blockGroup.localPosition = GetCoordinatePosition(row, column); 

				blockGroups.Add(new Coordinate(row, column), blockGroup);
			}

			return blockGroup;
		}

		/// <summary>
		/// Get the position of a coordinate in world units (local space).
		/// </summary>
		/// <returns>Block group position in world units (local space).</returns>
		/// <param name="column">Column</param>
		/// <param name="row">Row</param>
		public Vector2 GetCoordinatePosition(int row, int column) {
			// Rows grow downward: with a block size of (2, 3), row 4 and column 1 land at (2,
			// -12).
			return new Vector2(column * this.BlockSize.x, -1 * row * this.BlockSize.y);
		}
	}
}
