/*
 * Builds train carts for TrainGame from a pool and picks between long and short prefab sets
 * through UseShortTrainCarts. CreateItem reuses a deactivated pooled cart when one exists and
 * otherwise instantiates the next prefab variant in turn, then attaches the item and sets parent,
 * layer, tag and text.
 */
using UnityEngine;
using QuateVia.adaptation;

namespace QuateVia.ingame.traingame
{
	public class TrainGameItemFactory : ItemFactory
	{
		[Header("TrainGameItemFactory")]
		[SerializeField] GameObject[] cartPrefabsLong;
		[SerializeField] GameObject[] cartPrefabsShort;

		int variantCounter = 0;

		public bool UseShortTrainCarts { get; set; }

		protected override void Awake()
		{
			base.Awake();

			// Random starting variant, drawn from the long set's count.
			variantCounter = Random.Range(0, cartPrefabsLong.Length);
		}

		/// <summary>
		/// Length comes from the first prefab of the active set only, so spacing assumes every
		/// variant in a set matches it.
		/// </summary>
		public float GetCurrentCartLength()
		{
			if (UseShortTrainCarts)
				return cartPrefabsShort[0].GetBounds(true).size.x;

			return cartPrefabsLong[0].GetBounds(true).size.x;
		}

		public override BaseTrialObject CreateItem(TrialItem item)
		{
			BaseTrialObject trialObject = null;

			// Any deactivated cart qualifies, whichever set it came from.
			for (int j = 0; j < trialItemPool.Count; j++)
			{
				if (trialItemPool[j].ItemState == BaseTrialObject.TrialItemState.DEACTIVATED)
				{
					trialObject = trialItemPool[j];
					ResetItemObject(trialObject);

					if (item != null && item.canClick)
						trialObject.gameObject.SetClickable(true);

					break;
				}
			}

			GameObject[] variants = UseShortTrainCarts ? cartPrefabsShort : cartPrefabsLong;

			if (trialObject == null)
			{
				// Round-robin choice: with 3 variants and the counter at 4, variant 1 is used and
				// the counter becomes 5.
				GameObject go = Instantiate(variants[variantCounter++ % variants.Length]);

				trialObject = go.GetComponent<TrainTrialObject>();

				trialItemPool.Add(trialObject);
				ResetItemObject(trialObject);
			}

			trialObject.ItemState = BaseTrialObject.TrialItemState.ACTIVE;
			SetTrialItemParent(trialObject.transform, true);

			if (item != null)
			{
				trialObject.name = "TrainCart " + item.name;
				trialObject.Item = item;
			}

			trialObject.gameObject.SetObjectLayer(ObjectLayer.IN_GAME_ITEM);
			trialObject.gameObject.AddOrGetComponent<WispTarget>();

			if (item != null && item.itemType != ItemType.TEXT && !string.IsNullOrEmpty(item.RichText))
				TextRenderer.SetText(trialObject.gameObject, item.RichText);

			trialObject.tag = GameObjectType.INGAME.tag;

			return trialObject;
		}
	}
}
