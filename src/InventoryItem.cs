/*
 * Drives one inventory slot's visuals from its assigned card. Setting Card picks the picture, the
 * object name and a background color by category, while CardCount and CardEquipped toggle their
 * badges. Wearable and pet backgrounds follow the equipped flag, so CardEquipped recolors them
 * whenever it is set. InitItem assigns the card, resets the slot to one copy and unequipped, then
 * applies icon color and detail sprites.
 */
using QuateVia;
using QuateVia.avatar;
using QuateVia.sound;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class InventoryItem : MonoBehaviour, IPointerEnterHandler, IPointerExitHandler
{
	[SerializeField] private Card card;
	[SerializeField] private int cardCount;
	[SerializeField] private GameObject cardCountObj;
	[SerializeField] private TextMeshProUGUI cardCountText;
	[SerializeField] private GameObject cardEquippedObj;
	[SerializeField] private Image cardPicture;
	[SerializeField] private Image colorableTag;
	[SerializeField] private Image cardBackground;

	private bool cardEquipped = false;

	public Color wearableColor = Color.white;
	public Color equippedColor = Color.white;
	public Color levelCardColor = Color.white;
	public Color mapCardColor = Color.white;
	public Color usableCardColor = Color.white;

	public Image CardPicture { get { return cardPicture; } }

	public int CardCount
	{
		get
		{
			return cardCount;
		}

		set
		{
			cardCount = value;
			// The text is only rewritten for counts above one; at one or less the badge object is
			// hidden instead.
			if (value > 1)
			{
				cardCountText.text = value.ToString();
			}

			if (cardCountObj != null)
			{
				cardCountObj.SetActive(value > 1);
			}
		}
	}

	public bool Colorable
	{
		get
		{
			return colorableTag.gameObject.activeSelf;
		}

		set
		{
			colorableTag.gameObject.SetActive(value);
		}
	}

	public bool CardEquipped
	{
		get
		{
			return cardEquipped;
		}

		set
		{
			cardEquipped = value;
			cardEquippedObj.SetActive(value);
			if (card != null)
			{
				// After this runs, a pet's background switches from the usable color set by the
				// Card setter to equippedColor or wearableColor.
				if (card.Category == CardCategory.WEARABLE || card.Category == CardCategory.PETS)
				{
					SetWearableColor();
				}
			}
		}
	}


	private void SetWearableColor()
	{
		if (cardEquipped)
		{
			this.cardBackground.color = this.equippedColor;
		}
		else
		{
			this.cardBackground.color = this.wearableColor;
		}
	}

	public Card Card
	{
		get
		{
			return card;
		}

		set
		{
			card = value;

			// A null card clears the sprite and names the object "(Invalid card)", then returns
			// without changing the background color.
			var cardPic = card != null ? card.GetPictureOrOverride() : null;
			cardPicture.sprite = cardPic;
			this.name = card != null ? card.name : "(Invalid card)";

			if (card == null)
			{
				return;
			}

			switch (this.Card.Category)
			{
				case CardCategory.WEARABLE:
					SetWearableColor();
					break;
				case CardCategory.MAP:
					cardBackground.color = this.mapCardColor;
					break;
				case CardCategory.INGAME:
					cardBackground.color = this.levelCardColor;
					break;
				case CardCategory.INVENTORY:
				case CardCategory.PETS:
					cardBackground.color = this.usableCardColor;
					break;
				default:
					break;
			}
		}
	}

	// Use this for initialization
	private void Awake()
	{
		// Passing the serialized count back through the property syncs the badge with it:
		// cardCount 3 shows "3", while cardCount 1 hides the badge.
		CardCount = cardCount;
		CardEquipped = false;
	}

	private void OnDisable()
	{

	}

	internal void UpdateColors()
	{
		CardIconColor.ApplyColor(cardPicture, this.gameObject);
		CardIconDetail.ApplyDetailSprite(cardPicture, this.gameObject);
	}

	public void InitItem(Card card)
	{
		this.Card = card;

		this.CardCount = 1;
		this.CardEquipped = false;
		// Unlike UpdateColors, which passes the slot's root object, these calls pass the picture's
		// own GameObject.
		CardIconColor.ApplyColor(this.cardPicture, this.cardPicture.gameObject);
		CardIconDetail.ApplyDetailSprite(this.cardPicture, this.cardPicture.gameObject);
	}

	#region Interface implementations

	public void OnPointerEnter(PointerEventData eventData)
	{
	}

	public void OnPointerExit(PointerEventData eventData)
	{
	}

	#endregion
}
