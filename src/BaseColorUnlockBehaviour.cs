/*
 * Base for cards that unlock an avatar color on acquisition. Use spawns the optional effect prefab
 * and tints it with the card's icon color, and the card counts as a permanent, hidden card.
 */
using UnityEngine;

[RequireComponent(typeof(CardIconColor))]
public abstract class BaseColorUnlockBehaviour : UseOnAcquireCardBehaviour
{
	public GameObject unlockEffectPrefab;

	public override bool CanUse ()
	{
		return true;
	}

	public override bool Use ()
	{
		if( unlockEffectPrefab != null )
		{
			CardIconColor col = GetComponent<CardIconColor>();
			GameObject go = Instantiate(unlockEffectPrefab);
			ColorUnlockEffectUGUI cuegui = go.GetComponentInChildren<ColorUnlockEffectUGUI>();
			cuegui.Color = col.iconColor;
		}

		return true;
	}

	public override CardPermanentType GetPermanentType() {
		return CardPermanentType.PERMANENT_HIDDEN;
	}
}
