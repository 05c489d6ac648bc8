/*
 * Runs the shop screen: Awake subscribes to the card selector's insta-buy, selection and buy
 * events, to the inventory's card change and activation events, and to the inventory panel's open
 * and close events. It also picks the shop inventory that the selector's contents reload from.
 * Every purchase goes through BuyCard, which charges coins, saves the card into the player's
 * stored inventory and marks permanent cards as sold out. Opening the pause menu disables the
 * screen's buttons and pauses the game until the menus are left.
 */
using UnityEngine;
using UnityEngine.UI;
using QuateVia.player;
using QuateVia.adventuremap;
using QuateVia.avatar.items;
using QuateVia.avatar;
using QuateVia;
using QuateVia.game;
using QuateVia.ui.menus;
using QuateVia.pets;
using QuateVia.ui;
using UnityEngine.Events;
using QuateVia.levelselector.map;
using QuateVia.levelselector;

/// <summary>
/// Shop for buying and using cards that are added to PlayerInventory.
/// </summary>
public class ShopScreen : GameModule {

    [Header("Shop Screen")]
    public ShopInventory debugShopInventory;
    /// <summary>
    /// Static so it can be set before this screen is created; Awake consumes it and resets it to
    /// null, so it applies to one visit only and takes precedence over debugShopInventory.
    /// </summary>
    public static ShopInventory shopInventory = null;

    public InventoryHandler inventory;
    public InventoryActivator inventoryActivator;

    public ShowCardSelector cardSelector;
    
    public AudioClip transactionSound;
    public AudioClip clickSound;

    public Button menuButton;
    public Button inventoryButton;
    public Button avatarButton;

    public GameObject shopKeeper;

    [SerializeField]
    private PetSpawner petHolder;

    private bool enableInputs = true;
    /// <summary>
    /// The setter changes the exit, menu, inventory and avatar buttons together, and only when the
    /// value actually changes.
    /// </summary>
    public bool EnableInputs {
        get { return enableInputs; }
        set {
            if (enableInputs != value) {
                enableInputs = value;

                exitButton.GetComponent<Button>().interactable = value;
                menuButton.interactable = value;
                inventoryButton.interactable = value;
                avatarButton.interactable = value;
            }
        }
    }

    void Awake() {
        // The shopkeeper object stays active only under the AppearingShopkeeper shop system.
        if (GameSettings.shopSettings.shopSystem != ShopSettings.ShopSystemType.AppearingShopkeeper) {
            shopKeeper.SetActive(false);
        }
        cardSelector.CardInstaBuyListeners += CardInstaBuy;
        cardSelector.CardSelectedListeners += HandleCardSelected;
        cardSelector.CardBoughtListeners += HandleCardBuying;

        inventory.CardChangedListeners += HandleCardChanged;
        inventory.CardActivatedListeners += HandleCardActivated;

        inventoryActivator.InventoryOpenedListeners += HandleInventoryOpening;
        inventoryActivator.InventoryClosedListeners += HandleInventoryClosing;

        if (shopInventory != null) {
            cardSelector.shopCards.inventoryPrefab = shopInventory;
            cardSelector.shopCards.Reload();
            shopInventory = null;
        } else if (debugShopInventory != null) {
            cardSelector.shopCards.inventoryPrefab = debugShopInventory;
            cardSelector.shopCards.Reload();
        }
    }

    void OnDestroy() {
        // Clears the temporary pause cause when the screen is destroyed, so leaving the shop does
        // not leave the game paused for that cause.
        Game.SetPaused(false, PauseCause.TEMPORARY);
    }

    public void OpenMenu() {

        MenuManager.Instance.SwitchMenu("Pause Menu", (m) => {
            m.GetComponent<PauseMenu>().menuType = PauseMenu.MenuType.MinimalPauseMenu;
        });

        // MenusClosed removes itself from this event, so each OpenMenu call gets exactly one
        // matching unpause and input re-enable.
        MenuManager.Instance.OnLeavingMenusListener += MenusClosed;

        EnableInputs = false;


        Game.SetPaused(true, PauseCause.SCREEN_MENU);
    }

    private void MenusClosed(GameObject lastMenu) {
        MenuManager.Instance.OnLeavingMenusListener -= MenusClosed;

        EnableInputs = true;

        Game.SetPaused(false, PauseCause.SCREEN_MENU);
    }

    void HandleInventoryOpening() {
        // With animations off, SetState's HIDDEN branch has no yield and runs to completion inside
        // the State setter. That happens before the flag is turned back on, so the detail panel
        // hides instantly.
        cardSelector.enableAnimations = false;
        cardSelector.State = ShowCardSelector.CardState.HIDDEN;
        cardSelector.enableAnimations = true;
    }

    void HandleInventoryClosing() {
        // Activates the pet again each time the inventory panel closes.
        petHolder.ActivatePet();
    }

    void HandleCardChanged(Card card) {
        bool isInventoryCard = false;

        // Selecting is enabled only for INVENTORY or MAP cards whose CanUse returns true; a null
        // card disables it.
        if(card != null) {
            isInventoryCard = card.Category == CardCategory.INVENTORY || card.Category == CardCategory.MAP;

            if (isInventoryCard && !card.CanUse()) { // take cannotUse overrides in account
                isInventoryCard = false;
            }
        }

        inventory.selectedCard.EnableSelecting = isInventoryCard;
    }

    void HandleCardActivated(Card card) {
        // Only MAP cards are handled. The card is left in MapScreen's static queue for the map
        // screen to pick up, and then the shop module is exited.
        if(card.Category == CardCategory.MAP) {
            inventoryActivator.CloseInventory();

            // open map screen

            MapScreen.UseCardQueue = card;
            ExitModule();
        }
    }

    void HandleDragAreaTouchStarted(GridDragUpdater dragUpdater) {
        cardSelector.SelectedShopCard = null;
    }

    void HandleCardBuying(ShopCard shopCard) {
        BuyCard(shopCard, false);
    }

    void BuyCard(ShopCard shopCard, bool stolen) {
        // Set before any other step, so the flag is raised even when the card is not added to the
        // inventory.
        Shopkeeper.boughtSomething = true;


        PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;

        GetComponent<AudioSource>().PlayOneShot(transactionSound);
        // A stolen card skips charging; otherwise, for example, a price of 30 with 100 coins
        // leaves 70, and the price tags are recoloured for the new balance.
        if (!stolen) {
            progress.ChangeCoinCount(-shopCard.Price);
            cardSelector.ShopCards.ColorizePriceTags();
        }
        // The inventory is read with an empty PlayerInventory as the default, changed, and written
        // back only when AddCard succeeded.
        PlayerInventory playerInventory = progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
        bool cardAdded = playerInventory.AddCard(shopCard.Card, false);
        if (cardAdded) {
            progress.SetSetting(ProgressID.playerInventory, playerInventory, DataChangeImportance.Normal);
            
            // Consumable cards stay buyable; only permanent cards become sold out.
            shopCard.SoldOut = shopCard.Card.IsPermanent;
        }
        AvatarButtonManager.UpdateButtonsAvailability();
    }

    void CardInstaBuy(ShopCard shopCard) {
        // Insta-buy bypasses the buy button, so it checks coins itself; equal values pass, so 50
        // coins can buy a card priced 50 and leave 0.
        bool canBuy = shopCard.Price <= PlayerHandler.CurrentPlayer.progress.CoinCount;
        if (canBuy) {
            BuyCard(shopCard, false);
            // Refreshes the selected card's buy button against the new coin balance.
            cardSelector.UpdateBuyButton();
        }
    }

    void HandleCardSelected(ShopCard shopCard) {
        GetComponent<AudioSource>().PlayOneShot(clickSound);
    }

    /// <summary>
    /// Exiting takes two steps: with a card selected, the first call only clears the selection and
    /// returns false; the next call starts the level selector and returns true.
    /// </summary>
    public override bool ExitModule() {
        // close currently open card list
        if (cardSelector.SelectedShopCard) {
            cardSelector.SelectedShopCard = null;
            return false;
        } else {
            BaseLevelSelector.StartLevelSelector();
        }
        return true;
    }

    /// <summary>
    /// Module cheat: adds money to player
    /// </summary>
    public override void ProcessModuleCheat() {
        Debug.Log("Add money");
        // Adds 1000 coins to the current player.
        PlayerHandler.CurrentPlayer.progress.ChangeCoinCount(1000);
    }
}
