/*
 * Lets the user set or clear a PIN for the player being created and shows that state in the UI.
 * The playerPIN setter is the one place that toggles the PIN label and the set/clear buttons.
 * SetPIN opens PlayerCodeDialog, seeded from the creation form, and writes the entered code back
 * through that setter.
 */
using System;
using QuateVia.ui.menus;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Localization;

namespace QuateVia.playercreation {
	public class PlayerPINForm : MonoBehaviour {
		[SerializeField]
		private Button setPINButton;
		[SerializeField]
		private Button clearPINButton;
		[SerializeField]
		private TMP_Text pinText;

		private BasePlayerCreationForm creationForm;
		private string _playerPIN;

		public string playerPIN {
			get { return _playerPIN; }
			set {
				if ( !String.IsNullOrEmpty(value) ) {
					_playerPIN = value;

					// Only the part after the first underscore is shown: "ab_1234" displays as
					// "PIN: 1234", while _playerPIN keeps the whole string.
					if ( _playerPIN.Contains("_") ) {
						pinText.text = "PIN: "+_playerPIN.Substring( _playerPIN.IndexOf('_')+1  );
					} else {
						pinText.text = "PIN: "+_playerPIN;
					}

					pinText.gameObject.SetActive(true);
					clearPINButton.gameObject.SetActive(true);
					setPINButton.gameObject.SetActive(false);
				} else {
					// An empty string is stored as null, so both empty and null mean no PIN.
					_playerPIN = null;
					pinText.gameObject.SetActive(false);
					clearPINButton.gameObject.SetActive(false);
					setPINButton.gameObject.SetActive(true);
				}
			}
		}

		void Start() {
			creationForm = GameObject.FindObjectOfType<BasePlayerCreationForm>();
			if (game.GameSettings.playerCreation.PinSettingType != player.PINType.Default) {
				gameObject.SetActive(false);
			}
		}

		public void SetPIN() {
			MenuManager.Instance.SwitchMenu("PlayerCodeDialog", delegate (GameObject go) {
				PlayerCodeDialog dialog = go.GetComponent<PlayerCodeDialog>();
				dialog.Init(creationForm.playerPINSeed, Language.Get("choosePIN"));
				dialog.codeAppliedListener = delegate (string code) {
					if ( !string.IsNullOrEmpty(code) ) {
						playerPIN = code;
					} else {
						playerPIN = null;
					}
				};
			});
		}

		public void ClearPIN() {
			playerPIN = null;
		}

	}
}
