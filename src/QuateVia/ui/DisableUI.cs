/*
 * Makes the listed canvas groups and selectables non-interactable and later restores their
 * previous interactable states, either on request or, when disableOnPause is set, following the
 * game's pause event. Previous states are keyed by each component's hash code and recorded only on
 * the first disable of a run, so a repeated disable doesn't overwrite them with false. The
 * processing flag is true while the UI is disabled.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace  QuateVia.ui{
	public class DisableUI : MonoBehaviour {
		
		public bool disableOnPause;
		[SerializeField] CanvasGroup[] canvasGroups;
		[SerializeField] Selectable[] selectables;
		Dictionary<int, bool> interactableValues = new Dictionary<int, bool>();

		public bool processing { get; private set; }

		void Start() {
			if (disableOnPause && Game.Instance != null) {
				Game.Instance.PauseEvent += PauseListener;
			}
		}

		void OnDestroy() {
			// Skips unsubscribing once Game reports that it has exited, so Game.Instance isn't
			// touched then.
			if (disableOnPause && !Game.Exited) {
				Game.Instance.PauseEvent -= PauseListener;
			}
		}

		void PauseListener(bool value, PauseCause cause) {
			SetUIEnabled(!value);
		}

		/// <summary>
		/// Disabling from an enabled state clears old entries first. Enabling restores only entries that were recorded,
		/// then forgets them.
		/// </summary>
		public void SetUIEnabled(bool value) {
			// Captured before processing is overwritten, to tell a first disable apart from a
			// repeated one.
			bool wasProcessing = processing;
			processing = !value;
			if (value) {
				foreach (CanvasGroup cg in canvasGroups) {
					int hash = cg.GetHashCode();
					if (interactableValues.ContainsKey(hash)) {
						cg.interactable = interactableValues[hash];
					}
				}
				foreach (Selectable s in selectables) {
					int hash = s.GetHashCode();
					if (interactableValues.ContainsKey(hash)) {
						s.interactable = interactableValues[hash];
					}
				}

				interactableValues.Clear();
			} else {
				if (!wasProcessing) {
					interactableValues.Clear();
				}
				foreach (CanvasGroup cg in canvasGroups) {
					if (!wasProcessing) {
						interactableValues[cg.GetHashCode()] = cg.interactable;
					}
					cg.interactable = false;
				}
				foreach (Selectable s in selectables) {
					if (!wasProcessing) {
						interactableValues[s.GetHashCode()] = s.interactable;
					}
					s.interactable = false;
				}
			}
		}
	}
}
