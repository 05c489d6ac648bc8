/*
 * Holds the prefab references for one pet: one copy for the inventory, one for the adventure map,
 * a large-pet flag and an offset for stationary display. PetAssetField serializes a PetAsset
 * reference together with an integer ID and exposes only the ID.
 */
using System;
using UnityEngine;

namespace QuateVia.pets
{
	public class PetAsset : MappedPrefab
	{
		[Header("Prefabs for inventory and map")]
		[Tooltip("Pet prefab as it appears on the inventory (not containing navigation scripts, etc.)")]
		public GameObject inventoryPetPrefab;
		[Tooltip("Pet prefab as it appears on the adventure map. Contains navigation scripts, etc.")]
		public GameObject mapPetPrefab;
		[Tooltip("Large pets are not shown in all places where space is limited. Enable for larger pets.")]
		public bool isLargePet = false;

		[Space]
		[Tooltip("Offset for the stationary pets, using inventory prefab. Probably zero for non-flying pets.")]
		public Vector3 stationaryOffset = Vector3.zero;
	}

	[Serializable]
	public class PetAssetField
	{
		[SerializeField]
		private PetAsset _petAsset;
		[SerializeField]
		private int _petAssetID;

		public int PetAssetID { get { return _petAssetID; } }
	}
}
