/*
 * Activating this map pawn opens the sticker book module.
 */
using QuateVia.player;
using UnityEngine;

namespace QuateVia.levelselector.map {
	public class StickerBookPawn : MapSpritePawn {
		override public void Activate() {
			Game.Instance.ActivateModule(SceneName.StickerBook);
		}
	}
}
