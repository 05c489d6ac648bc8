/*
 * Base for blocks drawn by a SpriteRenderer that is fetched on first use and cached; it reports
 * its sprite's bounds and leaves ResetBlock empty for subclasses.
 */
using UnityEngine;

namespace QuateVia.ingame.digging {
	[RequireComponent(typeof(SpriteRenderer))]
	public class SpriteBlock : Block {
		private SpriteRenderer _renderer;
		public SpriteRenderer CurrentRenderer {
			get {
				if (_renderer == null) {
					_renderer = GetComponent<SpriteRenderer>();
				}
				return _renderer;
			}
		}

		public override Bounds GetBounds() {
			var bounds = CurrentRenderer.sprite.bounds;

			bounds.size = new Vector3(bounds.size.x, bounds.size.y, bounds.size.z);

			return bounds;
		}

		public override void ResetBlock() {
			// Hook
		}
	}
}
