/*
 * Block whose digging progress, clamped to 0..1, fades a mask sprite and hides both renderers at
 * 1, while the dig direction rotates the mask.
 */
using Candlelight;
using UnityEngine;

namespace QuateVia.ingame.digging {
	public class DiggableBlock : SpriteBlock {
		private DigStep _direction = DigStep.Left;

		public DigStep DiggingDirection {
			get {
				return _direction;
			}
			set {
				// Only a real change re-rotates the mask.
				if (_direction != value) {
					_direction = value;
					UpdateMaskDirection();
				}
			}
		}

		[SerializeField]
		[PropertyBackingField("DiggingProgress")]
		private float _progress;

		public virtual float DiggingProgress {
			get {
				return _progress;
			}
			set {
				value = Mathf.Clamp(value, 0, 1);

				// Changes under 1e-6 are ignored, so setting 0 on a block already at 0 never calls
				// UpdateProgress.
				if (Mathf.Abs(_progress - value) > 1e-06f) {
					_progress = value;
					UpdateProgress();
				}
			}
		}

		/// <summary>
		/// True only while progress is at or near zero (at most 0.0001), the state ResetBlock sets.
		/// </summary>
		public bool IsDigged {
			get {
				return DiggingProgress <= 0.0001f;
			}
		}

		[SerializeField]
		private SpriteRenderer mask;

		public override void ResetBlock() {
			base.ResetBlock();
			this.DiggingProgress = 0;
			this.DiggingDirection = DigStep.Down;
		}

		private void UpdateMaskDirection() {
			Vector3 euler = Vector3.zero;

			// Left means no rotation, Right 180 degrees and Down 90 degrees about Z; any other
			// value also gives no rotation.
			switch (DiggingDirection) {
				case DigStep.Left:
					euler = new Vector3(0, 0, 0);
					break;

				case DigStep.Right:
					euler = new Vector3(0, 0, 180f);
					break;

				case DigStep.Down:
					euler = new Vector3(0, 0, 90f);
					break;
			}

			mask.transform.eulerAngles = euler;
		}

		private void UpdateProgress() {
			var progress = DiggingProgress;

			if (progress >= 1) {
				CurrentRenderer.enabled = false;
				mask.enabled = false;
			} else {
				SetStencilThresholdValue(progress);

				CurrentRenderer.enabled = true;
				mask.enabled = true;
			}
		}
		private void SetStencilThresholdValue(float value) {
			var color = mask.color;

			// Alpha falls as progress rises: progress 0.25 gives alpha 0.75.
			color.a = Mathf.Clamp01(1f - value);

			mask.color = color;
		}
	}
}
