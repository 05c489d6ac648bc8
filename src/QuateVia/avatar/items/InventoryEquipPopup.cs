/*
 * An animated detail popup for an inventory item that lets the player equip or unequip it and, for
 * colorable items, pick a color. PopulatePopup stores the current item and the equip callback.
 * ShowPopup then grows, fades and slides the content in from a given position. HidePopup reverses
 * this toward the same position and deactivates the object when done. isAnimating blocks
 * overlapping show and hide calls, and the Escape handler is subscribed on show and removed on
 * hide and on destroy.
 */
using QuateVia.avatar.customization;
using QuateVia.game;
using QuateVia.pets;
using QuateVia.sound;
using Prime31.GoKitLite;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace QuateVia.avatar.items
{

	[RequireComponent(typeof(CanvasGroup))]
	public class InventoryEquipPopup : MonoBehaviour
	{
		public InventoryHandler InventoryHandler { get; set; }

		/// <summary>
		/// Gets the item and the toggle's new state; the popup only forwards the call, and the
		/// equipping itself is left to the caller.
		/// </summary>
		public delegate void OnEquipItem(InventoryItem item, bool equipped);

		[SerializeField] private TMP_Text titleText;
		[SerializeField] private TMP_Text descriptionText;
		[SerializeField] private Image itemImage;
		[SerializeField] private ConfigurableColorChooser colorChooser;
		[SerializeField] private Toggle equipToggle;

		[Space]
		[SerializeField] private RectTransform contentHolder;

		/// <summary>
		/// The scale tween's length in seconds, and that tween alone clears isAnimating; the slide
		/// takes 80% of it (0.16 s), and on show the fade takes 90% (0.18 s).
		/// </summary>
		private const float ANIM_DURATION = 0.2f;
		private static readonly Vector3 ANIM_SCALE = new Vector3(0.2f, 0.2f, 0.2f);

		private InventoryItem currentItem;
		private bool isAnimating;
		private Vector3 expandedFromPosition;

		/// <summary>
		/// Kept so that OnDestroy can stop tweens that are still running.
		/// </summary>
		private int scaleTweenId;
		private int fadeTweenId;
		private int positionTweenId;

		private CanvasGroup canvasGroup;

		private OnEquipItem onEquipAction;

		private void Awake()
		{
			canvasGroup = GetComponent<CanvasGroup>();
		}

		private void OnDestroy()
		{
			if (GoKitLite.HasInstance)
			{
				GoKitLite.instance.stopTween(scaleTweenId);
				GoKitLite.instance.stopTween(fadeTweenId);
				GoKitLite.instance.stopTween(positionTweenId);
			}
			GInput.OnEscapePressedEvent -= OnESCPressed;
		}

		private bool OnESCPressed()
		{
			// Returns true only when the popup was open and idle, so the hide has started.
			if (!isAnimating && this.gameObject.activeInHierarchy)
			{
				HidePopup();
				return true;
			}

			return false;
		}

		public void PopulatePopup(InventoryItem item, PlayerAvatar avatar, OnEquipItem equipAction)
		{
			var asWearable = item.Card.CardBehaviour as WearableItemCard;
			var asPet = item.Card.CardBehaviour as PetCardBehaviour;

			onEquipAction = equipAction;
			if (item.Colorable)
			{
				var flags = item.Card.Features;

				// Hair takes priority; the legs flag means pants only when no torso flag is set,
				// so a card flagged for both legs and torso gets the Clothes chooser.
				if ((flags & CardFeature.AvatarHair) == CardFeature.AvatarHair)
				{
					colorChooser.colorChooserType = ColorChooserType.Hair;
				}
				else if ((flags & CardFeature.AvatarClothingLegs) == CardFeature.AvatarClothingLegs && (flags & CardFeature.AvatarClothingTorso) == 0) //This only supports wearables with confined type of wearable
				{
					colorChooser.colorChooserType = ColorChooserType.Pants;
				}
				else
				{
					colorChooser.colorChooserType = ColorChooserType.Clothes;
				}
				colorChooser.avatar = avatar;
			}
			else
			{
				colorChooser.gameObject.SetActive(false);
			}

			titleText.text = item.Card.TranslatedTitle;
			if (GameSettings.researchSettings.hideItemDescription)
			{
				descriptionText.enabled = false;
			}
			else
			{
				descriptionText.text = item.Card.TranslatedDescription;
				descriptionText.enabled = true;
			}
			
			itemImage.sprite = item.Card.GetPictureOrOverride();

			// Cards that are neither wearables nor pets keep the toggle state left by the previous
			// item.
			if (asWearable != null)
			{
				equipToggle.isOn = asWearable.HasItemsEquipped(avatar.playerAvatarSettings);
			}
			else if (asPet != null)
			{
				equipToggle.isOn = PlayerPets.CurrentPlayerPetID == asPet.Card.prefabID;
			}

			// Colorable items show the chooser only while equipped; non-colorable items already
			// hid it above.
			if (item.Colorable)
			{
				colorChooser.gameObject.SetActive(equipToggle.isOn);
			}
			currentItem = item;
		}

		public void OnItemEquip(bool equipped)
		{
			// Toggle changes made while the popup is inactive, or when it has no current item (as
			// after HidePopup), do not reach the callback.
			if (gameObject.activeInHierarchy && currentItem != null)
			{
				SoundEngine.Instance.PlayClickEffect();
				if (onEquipAction != null)
					onEquipAction(currentItem, equipped);
			}
		}

		public void ShowPopup(Vector3 fromPos)
		{
			if (isAnimating)
			{
				return;
			}

			this.gameObject.SetActive(true);
			GInput.OnEscapePressedEvent += OnESCPressed;

			if(equipToggle.targetGraphic != null)
				equipToggle.targetGraphic.canvasRenderer.SetAlpha(1.0f);

			isAnimating = true;
			expandedFromPosition = fromPos;

			// scaleFrom animates from ANIM_SCALE back to the scale set here, so the content grows
			// from 20% to full size; the Back ease overshoots slightly before settling.
			contentHolder.localScale = Vector3.one;
			GoKitLite.Tween scaleTween = GoKitLite.instance.scaleFrom(contentHolder, ANIM_DURATION, ANIM_SCALE).setEaseFunction(GoKitLiteEasing.Back.EaseOut);
			scaleTween.setTimeScaleIndependent();
			scaleTweenId = scaleTween.getId();
			scaleTween.setCompletionHandler(delegate (Transform t)
			{
				isAnimating = false;
			});

			canvasGroup.alpha = 0.0f;
			FloatTweenProperty alphaProp = new FloatTweenProperty(canvasGroup, "alpha", 1.0f);
			fadeTweenId = GoKitLite.instance.propertyTween(contentHolder, alphaProp, ANIM_DURATION * 0.9f)
				.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut)
				.setTimeScaleIndependent()
				.getId();

			// positionFrom slides from fromPos to local zero; fromPos is stored so HidePopup can
			// slide back to it.
			contentHolder.localPosition = Vector3.zero;
			positionTweenId = GoKitLite.instance.positionFrom(contentHolder, ANIM_DURATION * 0.8f, fromPos)
				.setEaseFunction(GoKitLiteEasing.Cubic.EaseOut)
				.setTimeScaleIndependent()
				.getId();
		}

		public void HidePopup()
		{
			if (isAnimating)
			{
				return;
			}

			// Clearing these first means OnItemEquip ignores toggle events during the hide
			// animation.
			currentItem = null;
			onEquipAction = null;
			isAnimating = true;

			GInput.OnEscapePressedEvent -= OnESCPressed;
			contentHolder.localScale = Vector3.one;
			GoKitLite.Tween scaleTween = GoKitLite.instance.scaleTo(contentHolder, ANIM_DURATION, ANIM_SCALE).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut);
			scaleTween.setTimeScaleIndependent();
			scaleTweenId = scaleTween.getId();
			// Deactivation waits for the scale tween, so the object stays active until the content
			// has shrunk to 20%.
			scaleTween.setCompletionHandler(delegate (Transform t)
			{
				isAnimating = false;
				this.gameObject.SetActive(false);
			});

			canvasGroup.alpha = 1.0f;
			FloatTweenProperty alphaProp = new FloatTweenProperty(canvasGroup, "alpha", 0.0f);
			fadeTweenId = GoKitLite.instance.propertyTween(contentHolder, alphaProp, ANIM_DURATION).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).setTimeScaleIndependent().getId();

			positionTweenId = GoKitLite.instance.positionTo(contentHolder, ANIM_DURATION * 0.8f, expandedFromPosition).setEaseFunction(GoKitLiteEasing.Cubic.EaseOut).setTimeScaleIndependent().getId();
		}

		internal void ShowColorChooser(bool visible)
		{
			colorChooser.gameObject.SetActive(visible);
		}
	}
}
