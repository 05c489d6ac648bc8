/*
 * Builds map pawns for an unfinished level from two sources: inspector-assigned id/prefab pairs
 * and MapPawn assets loaded from a Resources folder, which are matched by asset name. CreatePawns
 * keeps only the level pawns whose id appears in either source and passes each one to the
 * inherited four-argument CreatePawn. CreateCustomPawn resolves an id to a prefab and instantiates
 * it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using QuateVia.game;

namespace QuateVia.levelselector.map
{
    public class MapCustomPawnFactory : MapPawnFactory
	{
		[Serializable]
		public class CustomPawn
		{
			public string id;
			public MapPawn prefab;
		}

		private List<MapPawn> resourcePawns;
		public List<CustomPawn> customPawns;
		public string customPawnResoucePath;

		/// <summary>
		/// Loads from Resources again on every call. An empty path returns a fresh empty list and
		/// leaves the cached field unchanged.
		/// </summary>
		private List<MapPawn> GetResourcePawns()
		{
			if (string.IsNullOrEmpty(customPawnResoucePath))
			{
				return new List<MapPawn>(0);
			}
			var resObjects = Resources.LoadAll(customPawnResoucePath, typeof(MapPawn));
			resourcePawns = new List<MapPawn>(resObjects.Length);
			foreach (var o in resObjects)
			{
				var pawn = o as MapPawn;
				if (pawn != null)
				{
					resourcePawns.Add(pawn);
				}
			}
			return resourcePawns;
		}

		public override List<MapPawn> CreatePawns(MapLevelProgress level, Grid grid, GameEventListener<MouseClickedEvent> clickHandler)
		{
			var pawns = new List<MapPawn>();
			if (!level.IsFinished)
			{
				var resPawns = GetResourcePawns();
				if ((customPawns != null && customPawns.Count > 0) || (resPawns != null && resPawns.Count > 0))
				{   
					foreach (var levelPawn in level.levelPawns)
					{
						if (customPawns.Where(x => x.id == levelPawn.id).Count() > 0 ||
							resPawns.Where(x => x.name == levelPawn.id).Count() > 0)
						{
							var pawn = CreatePawn(levelPawn.id, grid, new Grid.Coordinate(levelPawn.row, levelPawn.column), clickHandler);
							pawns.Add(pawn);
						}
					}
				}
			}
			return pawns;
		}

		public override MapPawn CreatePawn<T>(T id)
		{
			// Only ids whose runtime type is exactly string are handled; any other type yields
			// null.
			if (id.GetType() == typeof(string))
			{
				return CreateCustomPawn(id as string);
			}
			return null;
		}

		public override List<string> GetIds()
		{           
			var customIds = customPawns.Select(x => x.id);    
			var resIds = GetResourcePawns().Select(x => x.name);
			// Union removes duplicates, so an id found in both sources is listed once.
			return customIds.Union(resIds).ToList();
		}
		private MapPawn CreateCustomPawn(string id)
		{
			var cp = customPawns.FirstOrDefault(x => x.id == id);
			// An inspector entry wins over a resource asset of the same name.
			var pawn = (cp != null) ? cp.prefab : GetResourcePawns().FirstOrDefault(x => x.name == id);
			if (pawn != null)
			{
				MapPawn newObject = MonoBehaviour.Instantiate(pawn);
				// Replaces Unity's "(Clone)"-suffixed name so that the instance name equals the
				// requested id.
				newObject.name = id;
				return newObject;
			}
			return null;
		}
	}
}
