/*
 * Map card that spawns the fireworks prefab one frame after use; it is always usable, and Use
 * always reports success.
 */
using System.Collections;
using System.Collections.Generic;
using QuateVia.adventuremap;
using UnityEngine;

namespace QuateVia.levelselector.map
{
	public class FireworksCardBehaviour : BaseMapCardBehaviour
	{
		public GameObject fireworksPrefab;

		public override bool Use()
		{
			StartCoroutine(PlayCard());
			return true;
		}

		private IEnumerator PlayCard()
		{
			// Use returns before the prefab exists, since the spawn waits one frame.
			yield return null;

            Instantiate(fireworksPrefab);
		}

		// Determine wheter this card is applicable at this moment.
		public override bool CanUse()
		{
			return true;
		}
	}
}
