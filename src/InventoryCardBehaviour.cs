/*
 * Base for cards that report the INVENTORY category unless a subclass overrides it.
 */
using UnityEngine;

public abstract class InventoryCardBehaviour : BaseCardBehaviour {

	public override CardCategory GetCategory()
	{
		return CardCategory.INVENTORY;
	}
}
