/*
 * Diggable block whose visibility maps straight to its renderer and which recycles itself once
 * digging progress is set to 1 or more.
 */
using UnityEngine;

namespace QuateVia.ingame.digging {
	public class RockBlock : DiggableBlock {
		public bool IsVisible {
			get {
				return CurrentRenderer.enabled;
			}
			set {
				CurrentRenderer.enabled = value;				
			}
		}

		public override float DiggingProgress {
			get {
				return base.DiggingProgress;
			}
			set {
				base.DiggingProgress = value;

				if (value >= 1) {
					this.Recycle();
				}
			}
		}
	}
}
