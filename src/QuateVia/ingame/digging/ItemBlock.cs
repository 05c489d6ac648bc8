/*
 * Foreground block that shows Ground's item color while active and the plain block color
 * otherwise, recoloring on each IsActive set and turning active again on reset.
 */
using UnityEngine;

namespace QuateVia.ingame.digging {
	public class ItemBlock : ForegroundBlock {
		private bool _isActive = true;

		protected override Color ForegroundColor {
			get {
				return IsActive ? Ground.ItemBlockColor : Ground.BlockColor;
			}
		}

		public bool IsActive {
			get {
				return _isActive;
			}
			set {
				_isActive = value;
				UpdateColor();
			}
		}
			
		public override void ResetBlock() {
			base.ResetBlock();
			IsActive = true;
		}
	}
}
