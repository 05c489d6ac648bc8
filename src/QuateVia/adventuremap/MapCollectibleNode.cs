/*
 * Handles picking up a map collectible. When a map level selector exists, it plays the sound and
 * raises a collected count stored in player progress for this map visit. It then shows an
 * "n/total" text and either opens the all-found banner or adds points. The node's object is
 * destroyed in every case.
 */
using System.Collections.Generic;
using QuateVia.adventuremap;
using QuateVia.adventuremap.serialization;
using QuateVia.player;
using QuateVia.sound;
using UnityEngine;

#pragma warning disable 649

namespace QuateVia.adventuremap
{
	[DisallowMultipleComponent]
	public class MapCollectibleNode : MapNodeState, IPathBlockingObject
	{
		public GameObject textPrefab;
		public Sprite sprite;

		public string collectibleID;
		public AudioClip sound;

		public string allFoundBannerName;

		public override NodeType Type { get { return NodeType.Collectible; } }

		public void Collect()
		{
			if (AdventureMapLevelSelector.HasInstance)
			{
				if (string.IsNullOrEmpty(collectibleID))
				{
					Debug.LogError("Collectible must have an ID");
				}

				SoundEngine.Instance.Play(sound);
				// The progress key joins the current map-and-visit string with the ID, so counts
				// for the same collectible ID are kept apart for each map visit.
				string uniqueMapID = AdventureState.Instance.CurrentMapAndVisit + "-" + collectibleID;

				int newCount = 0;
				newCount = PlayerHandler.CurrentPlayer.progress.GetFromDictionary(ProgressID.CollectiblesFromMap, uniqueMapID, newCount);
				newCount++; //by default last count is 0 so set it to 1;
				PlayerHandler.CurrentPlayer.progress.PutToDictionary(ProgressID.CollectiblesFromMap, uniqueMapID, newCount, DataChangeImportance.Normal);

				int sameCollectiblesAmount = 0;
				List<MapCollectibleNode> mapCollectibles = new List<MapCollectibleNode>();
				GameObjectExtensions.FindObjectsOfType(true, mapCollectibles);
				for (int i = 0; i < mapCollectibles.Count; ++i)
				{
					MapCollectibleNode mapCollectibleNode = mapCollectibles[i];
					if (mapCollectibleNode.collectibleID == collectibleID)
					{
						sameCollectiblesAmount++;
					}
				}
				// Collected nodes are already destroyed, so the total is the live nodes with this
				// ID plus the earlier pickups. This node is still counted because Destroy takes
				// effect later. With 3 on the map, the second pickup sees 2 live + 1 = 3 and shows
				// 2/3.
				sameCollectiblesAmount += newCount - 1;

				MapText.ShowText(textPrefab, newCount + "/" + sameCollectiblesAmount, sprite, transform.position);

				if (newCount == sameCollectiblesAmount)
				{
					// Activate pop up banner that explains that you found all collectibles in this map.
					if (AdventureMapLevelSelector.HasInstance)
					{
						CollectibleCompletionBanner.Open(3f, QuestAsset.QuestRewardType.Coins, allFoundBannerName);
					}
				}
				else // not the last collectible
				{
					PointsCounter.Increase(2000);
				}
			}
			Destroy(gameObject);
		}

		public override bool PostponeLevelCreation() { return false; }

		public bool BlocksPathUntilActivated() { return false; }
		public void UnblockPath() { }

		#region Save/Load

		public override byte[] SerializeBytes()
		{
			return null;
		}

		public override void DeserializeBytes(byte[] bytes) { }

		#endregion

	}
}
