/*
 * Declares two notifications for an implementer, one for a map save and one for a map load.
 */
using UnityEngine;

namespace QuateVia.adventuremap
{
	public interface IAdventureMapCallback
	{
		void OnMapSaved();
		void OnMapLoaded();
	}
}
