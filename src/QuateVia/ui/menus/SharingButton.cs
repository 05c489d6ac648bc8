using UnityEngine;

using QuateVia.user;

namespace QuateVia.ui.menus {
	/// <summary>
	/// Sharing main button listener
	/// </summary>
	public class SharingButton : MonoBehaviour {
		/// <summary>
		/// Tooltip which may show up if you have incoming shares
		/// </summary>
		public GameObject tooltip;

		public void OnClick() {
			// The tooltip is looked up by name once, and cached if found.
			if(tooltip == null) {
				tooltip = GameObject.Find("IncomingShareNotification");
			}

			if(tooltip != null) {
				tooltip.SetActive(false);
			}

			PlayerManager pManager = GameModule.FindModule<PlayerManager>();

			// The password is asked unless already verified. Any result but correct leaves the
			// menu closed.
			if(pManager != null && PlayerManager.PasswordVerifiedPriorEntering) {
				MenuManager.Instance.SwitchMenu("SharingSubmenu");
			} else {
				PasswordChecker.PasswordCheck(pwResult => {
					if(pwResult == PasswordChecker.PasswordResult.OK) {
						MenuManager.Instance.SwitchMenu("SharingSubmenu");
					}
				});
			}
		}
	}
}
