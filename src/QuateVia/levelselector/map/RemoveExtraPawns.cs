/*
 * Deactivates every active shop pawn and the first sticker book pawn found. FindObjectsOfType only
 * returns active objects, so pawns that are already inactive are not touched.
 */
using QuateVia.avatar;
using QuateVia.levelselector.map;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.levelselector.map {
	public class RemoveExtraPawns : MonoBehaviour {
		public void HideExtraPawns() {
			// Shops.
			MapShopPawn[] shopPawns = FindObjectsOfType<MapShopPawn>();
			if (shopPawns != null) {
				foreach (MapShopPawn shopPawn in shopPawns) {
					shopPawn.gameObject.SetActive(false);
				}
			}

			// Sticker book.
			StickerBookPawn stickerBookPawn = FindObjectOfType<StickerBookPawn>();
			if (stickerBookPawn != null) {
				stickerBookPawn.gameObject.SetActive(false);
			}
		}
	}
}
