/*
 * Drives an inventory screen. It reads the player's card list from saved progress, filters it by
 * the current tab and hands the result to an InventoryContents view. It then keeps a selected-card
 * panel, a pet preview and an equip popup in step with item clicks. Setting CurrentTab or enabling
 * the component reloads the list. Item clicks arrive through an event subscribed in the Contents
 * setter, which Awake wires and OnDestroy unwires. Equipping wearables or pets rewrites the
 * CardEquipped markers of the listed items, and the coin counter's display flags are overridden
 * while enabled and restored on disable.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia.adventuremap;
using QuateVia.pets;
using QuateVia.player;
using QuateVia.sound;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.Serialization;
using UnityEngine.UI;

namespace QuateVia.avatar.items
{
	public class InventoryHandler : BaseInventory
	{
		[SerializeField]
		private InventoryContents inventoryContents;
		[SerializeField]
		private Scrollbar inventoryContentsScrollbar;
		public InventoryInfoPanelSwitcher infoPanelSwitcher;
		public InventoryCard selectedCard;
		public PlayerAvatar panelAvatar;
		[SerializeField]
		[FormerlySerializedAs("wearableEquipPopup")]
		private InventoryEquipPopup equipPopup;
		public AvatarButtonManager buttonManager;
		public CoinCounterNew coinCounter;
		/// <summary>
		/// Hold the coin counter's own flags from OnEnable so OnDisable can put them back.
		/// </summary>
		private bool coinCounterIndicatorWasEnabled;
		private bool coinCounterCanAnimateWasEnabled;
		[SerializeField]
		private Transform petHolder;
		private GameObject currentPet;
		private int currentPetID;
		/// <summary>
		/// Starting at None means the first real tab assignment differs and triggers a load, and
		/// OnEnable skips loading until a tab is chosen.
		/// </summary>
		private InventoryTab currentTab = InventoryTab.None;
		public bool AnimatingCard { get; private set; }

		public override InventoryTab CurrentTab
		{
			get
			{
				return this.currentTab;
			}
			set
			{
				// The info panel switch and the reload run only on an actual change, but the
				// button manager below is told on every assignment, even of the same tab.
				if (value != this.currentTab)
				{
					this.currentTab = value;
					if (this.infoPanelSwitcher)
					{
						this.infoPanelSwitcher.SwitchTab(value);
					}
					this.LoadInventory();
				}
				if (this.buttonManager)
				{
					this.buttonManager.SwitchTab(value);
				}
			}
		}

		public InventoryContents Contents
		{
			get
			{
				return this.inventoryContents;
			}
			set
			{
				// Removing the handler from the old view first keeps exactly one subscription.
				// Reassigning the same instance removes and re-adds it, so clicks are still
				// handled once.
				if (this.inventoryContents != null)
				{
					this.inventoryContents.InventoryItemClickedListeners -= new InventoryContents.InventoryItemClicked(this.HandleItemClicked);
				}
				if (value != null)
				{
					value.InventoryItemClickedListeners += new InventoryContents.InventoryItemClicked(this.HandleItemClicked);
				}
				this.inventoryContents = value;
			}
		}

		public InventoryItem SelectedItem
		{
			get
			{
				return (!(this.selectedCard != null)) ? null : this.selectedCard.SelectedItem;
			}
			set
			{
				this.selectedCard.SelectedItem = value;
			}
		}

		private void Awake()
		{
			this.AnimatingCard = false;
			this.selectedCard.UseButton.GetComponent<Button>().onClick.AddListener(new UnityAction(this.HandleCardUseButtonClicked));
			// Assigning the serialized field to itself routes it through the setter so the click
			// handler gets subscribed.
			this.Contents = this.inventoryContents;
		}

		private void OnDestroy()
		{
			// Setting null through the setter unsubscribes from the view.
			this.Contents = null;
		}

		private void OnEnable()
		{
			if (this.coinCounter != null)
			{
				this.coinCounterIndicatorWasEnabled = this.coinCounter.showChangeIndicator;
				this.coinCounterCanAnimateWasEnabled = this.coinCounter.CanAnimate;
				this.coinCounter.showChangeIndicator = true;
				this.coinCounter.CanAnimate = true;
			}
			if (this.currentTab != InventoryTab.None)
			{
				this.LoadInventory();
			}
			// The first flag is true only on the Cards tab and the second only on Wearables or
			// Pets, so None shows neither group.
			this.infoPanelSwitcher.ShowHideObjects(this.currentTab == InventoryTab.Cards, this.currentTab == InventoryTab.Wearables || this.currentTab == InventoryTab.Pets);
		}

		private void OnDisable()
		{
			this.infoPanelSwitcher.ShowHideObjects(false, false);
			if (this.coinCounter != null)
			{
				this.coinCounter.showChangeIndicator = this.coinCounterIndicatorWasEnabled;
				this.coinCounter.CanAnimate = this.coinCounterCanAnimateWasEnabled;
			}
		}

		private void LoadInventory()
		{
			// A new empty PlayerInventory is passed as the default for when no saved inventory
			// exists.
			PlayerInventory setting = PlayerHandler.CurrentPlayer.progress.GetSetting<PlayerInventory>(ProgressID.playerInventory, new PlayerInventory());
			List<CardInfo> list = new List<CardInfo>();
			List<CardInfo> cardList = setting.GetCardList();
			switch (this.CurrentTab)
			{
			case InventoryTab.Cards:
			// The default branch shares the Cards filter, so any other tab value also lists every
			// card that is neither wearable nor pet.
			default:
				for (int i = 0; i < cardList.Count; i++)
				{
					CardInfo cardInfo = cardList[i];
					if (cardInfo.cardCategory != CardCategory.WEARABLE && cardInfo.cardCategory != CardCategory.PETS)
					{
						list.Add(cardInfo);
					}
				}
				break;
			case InventoryTab.Wearables:
				for (int j = 0; j < cardList.Count; j++)
				{
					CardInfo cardInfo2 = cardList[j];
					if (cardInfo2.cardCategory == CardCategory.WEARABLE)
					{
						list.Add(cardInfo2);
					}
				}
				break;
			case InventoryTab.Pets:
				for (int k = 0; k < cardList.Count; k++)
				{
					CardInfo cardInfo3 = cardList[k];
					if (cardInfo3.cardCategory == CardCategory.PETS)
					{
						list.Add(cardInfo3);
					}
				}
				break;
			}
			// Hidden permanent cards are dropped on every tab, while the blacklist filter applies
			// only while an adventure map is being played.
			list.RemoveAll((CardInfo x) => x.cardPermanentType == CardPermanentType.PERMANENT_HIDDEN);
			if (AdventureMapLevelSelector.IsPlayingAdventureMap())
			{
				list.RemoveAll((CardInfo x) => AdventureMapLevelSelector.IsCardBlacklisted(x.prefabID));
			}
			this.Contents.Populate(list, this);
			// An asset ID of 0 means no pet, so the preview is left alone.
			if (PlayerPets.CurrentPlayerPetAssetID != 0)
			{
				this.ShowPetInInfoPanel(PlayerPets.CurrentPlayerPetAssetID);
			}
			// With three cards listed the first populated item becomes selected. With none, the
			// previous selection stays, but SelectionChanged still notifies the base.
			if (list.Count > 0)
			{
				this.SelectedItem = this.Contents.currentItems[0];
			}
			this.SelectionChanged();
			this.inventoryContentsScrollbar.value = 0f;
			this.inventoryContentsScrollbar.size = 1f;
		}

		/// <summary>
		/// AnimatingCard stays true and selecting stays disabled for the whole card effect, and the
		/// reload afterwards shows the inventory after the card was used.
		/// </summary>
		private IEnumerator UseCurrentCard()
		{
			this.AnimatingCard = true;
			this.selectedCard.EnableSelecting = false;
			yield return base.StartCoroutine(this.selectedCard.PlayCardEffect());
			this.selectedCard.EnableSelecting = true;
			this.LoadInventory();
			this.AnimatingCard = false;
			yield break;
		}

		public void HandleCardUseButtonClicked()
		{
			SoundEngine.Instance.PlayClickEffect();
			// The base is notified for every card, but only INVENTORY-category cards play the
			// effect and reload.
			base.OnCardActivated(this.selectedCard.SelectedItem.Card);
			if (this.selectedCard.SelectedItem.Card.Category == CardCategory.INVENTORY)
			{
				base.StartCoroutine(this.UseCurrentCard());
			}
		}

		private void HandleItemClicked(InventoryItem item)
		{
			// Clicking the already selected item skips the change notification but still reopens
			// the equip popup.
			if (this.SelectedItem != item)
			{
				this.SelectedItem = item;
				this.SelectionChanged();
			}
			if (this.CurrentTab == InventoryTab.Wearables || this.CurrentTab == InventoryTab.Pets)
			{
				if (this.CurrentTab == InventoryTab.Wearables)
				{
					// The popup receives a callback matching the tab, so its equip toggle ends in
					// OnEquipWearable or OnEquipPet.
					this.equipPopup.PopulatePopup(item, this.panelAvatar, new InventoryEquipPopup.OnEquipItem(this.OnEquipWearable));
				}
				else
				{
					this.equipPopup.PopulatePopup(item, this.panelAvatar, new InventoryEquipPopup.OnEquipItem(this.OnEquipPet));
				}
				this.equipPopup.ShowPopup(item.transform.position);
			}
		}

		private void OnEquipWearable(InventoryItem item, bool equipped)
		{
			WearableItemCard wearableItemCard = item.Card.CardBehaviour as WearableItemCard;
			if (wearableItemCard == null)
			{
				throw new InvalidOperationException("OnEquipWearable expects wearable card!");
			}
			// Markers and the color chooser change only when Use succeeds. A failure is only
			// logged.
			if (wearableItemCard.Card.Use())
			{
				item.CardEquipped = equipped;
				if (equipped)
				{
					// Equipping clears the marker of other equipped wearables that share slots
					// with this one.
					this.CleanEquippedMarkers(wearableItemCard);
				}
				if (item.Colorable)
				{
					this.equipPopup.ShowColorChooser(equipped);
				}
			}
			else
			{
				Debug.LogError("Failed to use wearable card: " + wearableItemCard.Card);
			}
		}

		private void OnEquipPet(InventoryItem item, bool equipped)
		{
			// CanUse is checked first, and the && skips Use when it is false.
			if (item.Card.CanUse() && item.Card.Use())
			{
				// If the used pet is now the player's current pet its preview is shown. Otherwise
				// the existing preview is hidden rather than destroyed.
				if (item.Card.prefabID == PlayerPets.CurrentPlayerPetID)
				{
					this.ShowPetInInfoPanel(item.Card.GetComponent<PetCardBehaviour>().petAsset.PetAssetID);
				}
				else if (this.currentPet != null)
				{
					this.currentPet.SetActive(false);
				}
				Debug.Log(string.Concat(new object[]
				{
					"<color=orange>",
					(!equipped) ? "Deactivated " : "Activated ",
					"pet ",
					item.Card.name,
					"</color>"
				}));
				this.RefreshPetEquippedMarkers();
			}
			else
			{
				Debug.LogError("Could not use pet card " + item.Card.name);
			}
		}

		internal void ShowPetInInfoPanel(int petAssetID)
		{
			// For the same ID the existing instance is only reactivated, undoing a hide from
			// OnEquipPet. A different ID destroys the old instance and builds the new one under
			// petHolder.
			if (this.currentPetID != petAssetID)
			{
				if (this.currentPet != null)
				{
					UnityEngine.Object.Destroy(this.currentPet);
					this.currentPet = null;
				}
				PetAsset petAsset = PlayerPets.Instance.GetPetAsset(petAssetID);
				if (petAsset != null && petAsset.inventoryPetPrefab != null)
				{
					this.currentPet = UnityEngine.Object.Instantiate<GameObject>(petAsset.inventoryPetPrefab, this.petHolder);
					// The ID is recorded only when a prefab was found.
					this.currentPetID = petAssetID;
					if (this.currentPet != null)
					{
						// The preview takes the avatar's layer so it renders alongside the panel
						// avatar.
						this.currentPet.SetLayerRecursively(this.panelAvatar.gameObject.layer);
						this.currentPet.transform.localPosition = petAsset.stationaryOffset;
					}
				}
				else
				{
					Debug.LogWarning("Couldn't get pet asset for pet asset ID " + petAssetID);
				}
			}
			else if (this.currentPet != null)
			{
				this.currentPet.SetActive(true);
			}
		}

		private void RefreshPetEquippedMarkers()
		{
			int currentPlayerPetID = PlayerPets.CurrentPlayerPetID;
			foreach (InventoryItem inventoryItem in this.Contents.currentItems)
			{
				if (inventoryItem.Card.Category == CardCategory.PETS)
				{
					// Each pet item is marked equipped exactly when its prefabID matches the
					// current pet, so at most the matching pet stays marked.
					inventoryItem.CardEquipped = (inventoryItem.Card.prefabID == currentPlayerPetID);
				}
			}
		}

		internal void CleanEquippedMarkers(WearableItemCard wcard)
		{
			foreach (WearableItem wearableItem in wcard.itemDefinitions)
			{
				for (int j = 0; j < this.Contents.currentItems.Count; j++)
				{
					InventoryItem inventoryItem = this.Contents.currentItems[j];
					// The category is tested as a flag, and the selected item is skipped because
					// it is the one just equipped.
					if ((inventoryItem.Card.Category & CardCategory.WEARABLE) == CardCategory.WEARABLE && inventoryItem.CardEquipped && !(inventoryItem == this.selectedCard.SelectedItem))
					{
						WearableItemCard wearableItemCard = inventoryItem.Card.CardBehaviour as WearableItemCard;
						// For example, if an equipped item uses a slot that any of the new card's
						// item definitions use, that item's marker is cleared.
						if (wearableItemCard && wearableItemCard.UsesSlots(wearableItem.UsedSlots))
						{
							inventoryItem.CardEquipped = false;
						}
					}
				}
			}
		}

		private void SelectionChanged()
		{
			// Selecting is turned off before the base is told the new card, which is null when
			// nothing is selected.
			this.selectedCard.EnableSelecting = false;
			base.OnCardChanged((!(this.selectedCard.SelectedItem != null)) ? null : this.selectedCard.SelectedItem.Card);
		}
	}
}
