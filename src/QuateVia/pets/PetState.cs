/*
 * Keeps a registry of the pet placement nodes on the adventure map and counts how many of them
 * have been opened. The single instance is created on demand on the AdventureMapLevelSelector's
 * object. Instance logs an error and returns null when there is no selector.
 */
using System.Collections.Generic;
using QuateVia.adventuremap;
using UnityEngine;

namespace QuateVia.pets {
	public class PetState : MonoBehaviour {
		private static PetState _instance;

		public int TotalPetPlacements {
			get { return petPlacements.Count; }
		}

		public int UsedPetPlacements {
			get {
				// Counted again on every access, so the count follows the nodes' current IsOpened
				// state.
				int usedPlacements = petPlacements.CountHowMany(p => p.IsOpened);
				return usedPlacements;
			}
		}

		//Currently visited/opened pet placement nodes
		private List<MapPetNode> petPlacements = new List<MapPetNode>();


		public static bool HasInstance {
			get { return _instance != null; }
		}
		
		public static PetState Instance {
			get {
				if (_instance == null) {
					if (AdventureMapLevelSelector.HasInstance == false) {
						Debug.LogError("AdventureMapLevelSelector instance is needed for PetState!");
						return null;
					}

					_instance = AdventureMapLevelSelector.Instance.gameObject.AddOrGetComponent<PetState>();
				}

				return _instance;
			}
		}

		private void Awake() {
			// A component that is added or placed later replaces the stored instance.
			_instance = this;
		}

		void OnDestroy() {
			// Clears the instance only if this component is the one stored, so destroying a stale
			// copy leaves the current one in place.
			if (_instance == this) {
				_instance = null;
			}
		}
		
		public void RegisterPetNode(MapPetNode node)
		{
			// A node that is registered twice is rejected with an error, so the total count never
			// includes duplicates.
			if (petPlacements.Contains(node) == true)
			{
				Debug.LogError("Pet placement " + node.gameObject.name + " already registered!", node.gameObject);
				return;
			}
			
			petPlacements.Add(node);
		}
        	
		public void UnregisterPetNode(MapPetNode node)
		{
			if (petPlacements.Remove(node))
			{
			}
		}
	}
}
