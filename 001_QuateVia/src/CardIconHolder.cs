using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The button that holds one card in a CardHolderPanel. Setting the card shows its picture, in the
/// card's icon colour, in the icon.
/// </summary>
public class CardIconHolder : MonoBehaviour {

	public Image icon;

	private Card card;

	public Card Card {
		get {
			return card;
		}

		set {
			card = value;
			if (card != null && icon != null) {
				icon.sprite = card.GetPictureOrOverride();
				CardIconColor.ApplyColor(icon, card.gameObject);
			}
		}
	}
}
