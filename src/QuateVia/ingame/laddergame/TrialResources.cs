/*
 * Creates floor, wall and ladder objects from the prefabs in floorResources. It spawns them
 * through ObjectPool and returns them to the pool through Free.
 */
using UnityEngine;

namespace QuateVia.ingame.laddergame
{
	public class TrialResources : MonoBehaviour
	{
		public FloorResources floorResources;
		public Transform floorParent;
        public enum WallType { WallTopLeft, WallTopRight, WallLeft, WallRight }

		public GameObject CreateFloor(Transform parent)
		{
			return ObjectPool.Spawn(floorResources.floorResource, parent);
		}
		
		public GameObject CreateWall(WallType type, Transform parent)
		{
            switch (type)
            {
                case WallType.WallLeft: return ObjectPool.Spawn(floorResources.wallLeftResource, parent);
                case WallType.WallRight: return ObjectPool.Spawn(floorResources.wallRightResource, parent);
                case WallType.WallTopLeft: return ObjectPool.Spawn(floorResources.wallTopLeftResource, parent);
                case WallType.WallTopRight: return ObjectPool.Spawn(floorResources.wallTopRightResource, parent);
            }
            // Reached only for a value outside the four named wall types, for example an int cast
            // to WallType.
            return null;
		}
		
		public GameObject CreateLadder(Transform parent)
		{
			return ObjectPool.Spawn(floorResources.ladderResource, parent);
		}
		
		public void Free(GameObject resource)
		{
			// Null is ignored, so callers may free slots that were never filled.
			if (resource != null)
				ObjectPool.Recycle(resource);
		}
	}
}
