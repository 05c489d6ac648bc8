/*
 * A questionnaire button whose label and picture follow its assigned item. Setting Item refreshes
 * the rich text and picks the sprite. Awake finds the TextMeshPro label if none is set and
 * remembers the starting sprite so it can be used again.
 */
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using QuateVia;

public class TrialQuestionnaireObject : UITrialObject
{
	private Sprite defaultImage;

	protected override void Awake()
	{
		base.Awake();

		if (text == null)
		{
			text  = GetComponentInChildren<TextMeshProUGUI>();
		}

		this.UpdateText();
		this.defaultImage = this.itemImage.sprite;
	}

	public override QuateVia.adaptation.TrialItem Item
	{
		get
		{
			return base.Item;
		}

		set
		{
			base.Item = value;
			this.UpdateText();
			itemImage.gameObject.SetActive(true);

			// An Image of "-" hides the picture, while a null item or an empty Image brings back
			// the sprite stored in Awake.
			if (value != null && !string.IsNullOrEmpty(value.Image))
			{
				if (value.Image.Equals("-"))
				{
					itemImage.gameObject.SetActive(false);
				}
				else
				{
					this.itemImage.sprite = ResourceList.Instance.GetSprite(value.Image);
				}
			}
			else
			{
				this.itemImage.sprite = this.defaultImage;
			}
		}
	}

	private void UpdateText()
	{
		if (this.text != null)
		{
			this.text.text = (this.Item != null) ? this.Item.RichText : string.Empty;
		}
	}
}
