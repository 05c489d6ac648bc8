/// <summary>
/// Whether a card is temporary, permanent, or permanent and hidden.
/// </summary>
public enum CardPermanentType{
	NOT_PERMANENT = 0,
	PERMANENT = 1,
	PERMANENT_HIDDEN = 2
}
