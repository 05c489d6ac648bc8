/*
 * Offers hooks that switch to the pause menu and open a text-input dialog through MenuManager,
 * logging either the typed text or the cancellation.
 */
using UnityEngine;

namespace QuateVia.playerregistration {
	public class AdoptionTest : MonoBehaviour {
		
		public void TestPauseMenu() {
			MenuManager.Instance.SwitchMenu("Pause Menu", null);
		}

		public void TestInputDialog() {
			MenuManager.Instance.ShowTextFieldDialog("dialogTitle", "type stuff", (canceled, text) => {
				if (canceled) {
					Debug.Log("CANCELED!");
				} else {
					Debug.Log(text);
				}
			});
		}
		
		public void TestAdoption() {
		}
	}
}
