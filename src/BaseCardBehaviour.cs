using UnityEngine;

/**
 * Base class for scripts attached to Card instances, containing card specific behaviour,
 * used when subclassed.
 * */
[RequireComponent(typeof(Card))]
public abstract class BaseCardBehaviour : MonoBehaviour {
	private Card card = null;
	public abstract bool Use();

	public abstract CardCategory GetCategory();

	/// <summary>
	/// Resolved lazily from the required Card component; the setter replaces the cached value.
	/// </summary>
	public Card Card {
		get {
			if (card == null) {
				card = GetComponent<Card> ();
			}

			return card;
		}

		set {
			card = value;
		}
	}

	// Determine wheter this card is applicable at this moment.
	public virtual bool CanUse() {
		return true;
	}

	public virtual CardPermanentType GetPermanentType() {
		return CardPermanentType.NOT_PERMANENT;
	}

	/// <summary>
	/// Sorting uses the concrete class name, so renaming a subclass changes its sort key.
	/// </summary>
	public string GetSortingCategory() {
		return this.GetType().Name;
	}
}
