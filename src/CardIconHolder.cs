using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The button that holds one card in a CardHolderPanel. Setting the card shows its picture, in the
/// card's icon colour, in the icon.
/// </summary>
public class CardIconHolder : MonoBehaviour {

	public Image icon;

	private Card card;

	/// <summary>
	/// Set once the card has been used; it is not offered again.
	/// </summary>
	public bool IsUsed { get; private set; }

	/// <summary>
	/// Set from the start of the card's use until its use ends.
	/// </summary>
	public bool IsInUse { get; private set; }

	public Card Card {
		get {
			return card;
		}

		set {
			if (card != null) {
				card.CardUsingStartedListeners -= HandleUsingStarted;
				card.CardUsedListeners -= HandleUsed;
				card.CardUsingEndedListeners -= HandleUsingEnded;
			}
			card = value;
			if (card != null) {
				card.CardUsingStartedListeners += HandleUsingStarted;
				card.CardUsedListeners += HandleUsed;
				card.CardUsingEndedListeners += HandleUsingEnded;
			}
			if (card != null && icon != null) {
				icon.sprite = card.GetPictureOrOverride();
				CardIconColor.ApplyColor(icon, card.gameObject);
			}
		}
	}

	void HandleUsingStarted(Card usedCard) {
		IsInUse = true;
	}

	void HandleUsed(Card usedCard) {
		IsUsed = true;
	}

	void HandleUsingEnded(Card usedCard) {
		IsInUse = false;
	}
}
