/*
 * Background tile that picks a random sprite and random X/Y flips on Start, and tints itself with
 * Ground's dug or normal block color whenever IsDigged is set.
 */
using UnityEngine;

namespace QuateVia.ingame.digging {
	public class BackgroundBlock : SpriteBlock {
		private bool _isDigged;
		public bool IsDigged {
			get {
				return _isDigged;
			}
			set {
				_isDigged = value;
				UpdateColor();
			}
		}

		private void UpdateColor() {
			CurrentRenderer.color = IsDigged ? Ground.DiggedBlockColor : Ground.BlockColor;
		}

		private void Start() {
			UpdateColor();

			CurrentRenderer.sprite = Ground.BlockSprites[RandRange.RandInt(0, Ground.BlockSprites.Length)];
			CurrentRenderer.flipX = Random.value < 0.5f;
			CurrentRenderer.flipY = Random.value < 0.5f;
		}

		public override void ResetBlock() {
			base.ResetBlock();
			IsDigged = false;
			UpdateColor();
		}
	}
}
