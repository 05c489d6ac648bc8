/*
 * Foreground layer of a block group that copies the sprite and flips of the group's
 * BackgroundBlock on reset and tints itself with ForegroundColor, which subclasses can override.
 */
using System;
using UnityEngine;

namespace QuateVia.ingame.digging {
	public class ForegroundBlock : DiggableBlock {
		protected virtual Color ForegroundColor {
			get {
				return Ground.BlockColor;
			}
		}

		private BackgroundBlock GetBackgroundBlock() {
			var blockGroup = transform.parent;
			var backgroundBlock = Ground.GetBlock<BackgroundBlock>(blockGroup);

			// Throws instead of returning null, so UpdateSprite never reads a missing background.
			if (backgroundBlock == null) {
				throw new System.InvalidOperationException(string.Format("Unable to find BackgroundBlock for foreground block: {0}", this));
			}

			return backgroundBlock;
		}

		private void Start() {
			UpdateColor();
		}

		protected void UpdateColor() {
			CurrentRenderer.color = ForegroundColor;
		}

		protected void UpdateSprite() {
			var backgroundBlock = GetBackgroundBlock();

			CurrentRenderer.sprite = backgroundBlock.CurrentRenderer.sprite;
			CurrentRenderer.flipX = backgroundBlock.CurrentRenderer.flipX;
			CurrentRenderer.flipY = backgroundBlock.CurrentRenderer.flipY;
		}

		public override void ResetBlock() {
			base.ResetBlock();
			UpdateColor();
			// Runs after the base reset, so the copied sprite replaces whatever the block showed
			// before.
			UpdateSprite();
		}
	}
}
