/*
 * Base for cards that report the USE_ON_ACQUIRE category unless a subclass overrides it.
 */
using UnityEngine;

public abstract class UseOnAcquireCardBehaviour : BaseCardBehaviour
{
	public override CardCategory GetCategory()
	{
		return CardCategory.USE_ON_ACQUIRE;
	}
}
