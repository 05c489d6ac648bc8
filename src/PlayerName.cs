/*
 * Shows the current player's name in the required TextMeshPro text on Start, looking that
 * component up only the first time a name is set.
 */
using UnityEngine;
using TMPro;
using QuateVia.player;

[RequireComponent(typeof(TextMeshProUGUI))]
public class PlayerName : MonoBehaviour {
	private TextMeshProUGUI textComponent;

	// Use this for initialization
	void Start () {
		SetName(PlayerHandler.CurrentPlayer.playerName);
	}

	private void SetName(string text) {
		if (textComponent == null)
			textComponent = GetComponent<TextMeshProUGUI>();
		textComponent.SetText(text);
	}
}
