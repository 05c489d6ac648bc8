/*
 * Controls which HUD buttons are visible for the inventory: menu, exit, inventory, avatar, avatar
 * colors and pets, along with the tab highlights. Start finds any button that is not assigned by
 * looking up its scene name, and removes the pets button when the pets category is not available.
 * It then records the menu button's state and subscribes to the inventory activator's open and
 * close events. Each open or close works out visibility again from the current player's inventory
 * cards and unlocked colors. Closing also clears every highlight through SwitchTab. Other code can
 * force a refresh through the static UpdateButtonsAvailability.
 */
using QuateVia.avatar;
using QuateVia.game;
using QuateVia.levelselector;
using QuateVia.player;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class AvatarButtonManager : MonoBehaviour
{
    public GameObject exitButton, menuButton, inventoryButton, avatarButton, avatarColorsButton, petsButton;
    /// <summary>
    /// Holds the menu button's active state, captured only when UpdateButtonAvailability gets true
    /// (at Start and on inventory open). Later refreshes reuse it, so hiding the menu while the
    /// inventory is open does not overwrite the state to restore on close.
    /// </summary>
    bool wasMenuButtonEnabled;
    public InventoryActivator InventoryActivatorNew;

    [SerializeField]
    private GameObject inventoryButtonHilight, avatarButtonHilight, petsButtonHilight;

    /// <summary>
    /// False while the current game module is a level selector. When true, the exit button stays
    /// visible next to the menu button.
    /// </summary>
    bool showMenuAndExit;
    // Used to decide whether the avatar button should be visible.
    // Ignores defaultColors
    bool excludeDefaultColors = true;

    void Start()
    {
        showMenuAndExit = !(GameModule.FindModule() is BaseLevelSelector);
        if (inventoryButton == null)
        {
            inventoryButton = GameObject.Find("InventoryButton");
            if (inventoryButton != null)
            {
                // A highlight is looked up only for a button found by name; a button assigned in
                // the inspector keeps its serialized highlight reference.
                inventoryButtonHilight = inventoryButton.transform.Find("Highlight").gameObject;
                if (inventoryButtonHilight != null) inventoryButtonHilight.SetActive(false);
            }
        }

        if (avatarButton == null)
        {
            avatarButton = GameObject.Find("AvatarButton");
            if (avatarButton != null)
            {
                avatarButtonHilight = avatarButton.transform.Find("Highlight").gameObject;
                if (avatarButtonHilight != null) avatarButtonHilight.SetActive(false);
            }
        }

        // The pets bit is missing from the available-category mask, so the pets button is
        // destroyed and nulled, and every later visibility and highlight update skips it.
        if ((GameSettings.cardSettings.availableCardCategories & CardCategory.PETS) == CardCategory.NONE)
        {
            if (petsButton != null)
            {
                Destroy(petsButton);
                petsButton = null;
            }
        }
        else
        {
            if (petsButton == null)
            {
                petsButton = GameObject.Find("PetsButton");
                if (petsButton != null)
                {
                    petsButtonHilight = petsButton.transform.Find("Highlight").gameObject;
                    if (petsButtonHilight != null) petsButtonHilight.SetActive(false);
                }
            }
        }

        // Passing true records the menu button's state as the scene set it up, before any
        // inventory event can hide it.
        UpdateButtonAvailability(true);

        if (InventoryActivatorNew)
        {
            // These subscriptions are removed again in OnDestroy.
            InventoryActivatorNew.InventoryOpenedListeners += InventoryOpened;
            InventoryActivatorNew.InventoryClosedListeners += InventoryClosed;
        }
    }

    private void OnDestroy()
    {

        if (InventoryActivatorNew)
        {
            InventoryActivatorNew.InventoryOpenedListeners -= InventoryOpened;
            InventoryActivatorNew.InventoryClosedListeners -= InventoryClosed;
        }
    }

    void InventoryOpened()
    {
        UpdateButtonAvailability(true);
    }

    void InventoryClosed()
    {
        // SwitchTab(None) clears all highlights and hides the colors button. Passing false keeps
        // the menu state recorded at open time, so the menu button comes back as it was before the
        // inventory hid it.
        SwitchTab(BaseInventory.InventoryTab.None);
        UpdateButtonAvailability(false);
    }

    public static void UpdateButtonsAvailability()
    {
        // Refreshes the first instance FindObjectOfType returns and does nothing when none exists.
        AvatarButtonManager button = FindObjectOfType<AvatarButtonManager>();
        if (button != null) button.UpdateButtonAvailability(false);
    }

    public void UpdateButtonAvailability(bool checkMenuButtonStatus)
    {
        if (checkMenuButtonStatus)
        {
            if (menuButton != null) wasMenuButtonEnabled = menuButton.activeSelf;
        }

        bool showMenuButton = wasMenuButtonEnabled;
        // In a level selector with the menu visible, showMenuAndExit is false, so exit is hidden.
        // If the menu is hidden there, exit is shown in its place.
        bool showExitButton = !showMenuButton || showMenuAndExit;
        bool showInventoryButton = false;
        bool showAvatarButton = false;
        bool showPetsButton = false;

        // excludeDefaultColors is true, so only unlocked non-default colors can make the avatar
        // button appear.
        int shownColors = (excludeDefaultColors ? PlayerHandler.CurrentPlayer.avatarColors.UnlockedNonDefaultColorsCount : PlayerHandler.CurrentPlayer.avatarColors.UnlockedColorsCount);
        bool showColors = shownColors > 0;

        // An empty PlayerInventory is passed as the default value for the setting lookup.
        PlayerInventory plInv = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
        List<CardInfo> stdCards = new List<CardInfo>();
        List<CardInfo> wearCards = new List<CardInfo>();
        List<CardInfo> pets = new List<CardInfo>();
        List<CardInfo> plInvCards = plInv.GetCardList();

        bool playingAdventureMap = QuateVia.adventuremap.AdventureMapLevelSelector.IsPlayingAdventureMap();

        // Sorts cards into wearables, pets and everything else. Permanently hidden cards are
        // dropped only from the standard bucket. On the adventure map, blacklisted prefab IDs are
        // skipped entirely, so they never cause a button to show.
        for (int i = 0; i < plInvCards.Count; i++)
        {
            CardInfo cardInfo = plInvCards[i];
            if (playingAdventureMap && QuateVia.adventuremap.AdventureMapLevelSelector.IsCardBlacklisted(cardInfo.prefabID))
                continue;

            var cardCategory = cardInfo.cardCategory;

            if (cardCategory == CardCategory.WEARABLE)
            {
                wearCards.Add(cardInfo);
            }
            else if (cardCategory == CardCategory.PETS)
            {
                pets.Add(cardInfo);
            }
            else if (cardInfo.cardPermanentType != CardPermanentType.PERMANENT_HIDDEN)
            {
                stdCards.Add(cardInfo);
            }
        }

        // A button can only be shown when its reference exists.
        showInventoryButton = stdCards.Count > 0 && inventoryButton != null;
        showAvatarButton = (showColors || wearCards.Count > 0) && avatarButton != null;
        showPetsButton = pets.Count > 0 && petsButton != null;

        // While the inventory is open, exit replaces the menu. If just one of the inventory or
        // avatar tabs has content, its button is hidden because there is no other tab to switch
        // to. For example, with 3 standard cards and no wearables or colors, the inventory button
        // is hidden as well. Pets are not affected by this.
        if (InventoryActivatorNew && InventoryActivatorNew.IsInventoryOpen)
        {
            showExitButton = true;
            showMenuButton = false;

            if (showInventoryButton && !showAvatarButton)
            {
                showInventoryButton = false;
            }
            else if (showAvatarButton && !showInventoryButton)
            {
                showAvatarButton = false;
            }
        }

        // Without a menu button, the exit button is forced visible regardless of showExitButton.
        if (menuButton != null)
        {
            menuButton.SetActive(showMenuButton);
            if (exitButton != null) exitButton.SetActive(showExitButton);
        }
        else if (exitButton != null)
        {
            exitButton.SetActive(true);
        }

        if (inventoryButton != null) inventoryButton.SetActive(showInventoryButton);
        if (avatarButton != null) avatarButton.SetActive(showAvatarButton);
        if (avatarColorsButton != null)
        {
            // The colors button is visible only while the inventory is open on the Wearables tab,
            // and its toggle is reset to off on every refresh.
            avatarColorsButton.SetActive(InventoryActivatorNew && InventoryActivatorNew.IsInventoryOpen && InventoryActivatorNew.CurrentTab == BaseInventory.InventoryTab.Wearables);
            avatarColorsButton.GetComponent<Toggle>().isOn = false;
        }
        if (petsButton != null) petsButton.SetActive(showPetsButton);
    }

    /// <summary>
    /// Lights the highlight of the given tab and shows the colors button only for Wearables.
    /// Returns without change if the inventory, avatar or colors button is missing. The pets
    /// highlight is optional because the pets button may have been destroyed. Any other tab, None
    /// included, clears everything and resets the colors toggle.
    /// </summary>
    internal void SwitchTab(BaseInventory.InventoryTab tab)
    {
        if (inventoryButton == null || avatarButton == null || avatarColorsButton == null) return;
        switch (tab)
        {
            case BaseInventory.InventoryTab.Cards:
                inventoryButtonHilight.SetActive(true);
                avatarButtonHilight.SetActive(false);
                avatarColorsButton.SetActive(false);
                if (petsButtonHilight != null) petsButtonHilight.SetActive(false);
                break;
            case BaseInventory.InventoryTab.Wearables:
                inventoryButtonHilight.SetActive(false);
                avatarButtonHilight.SetActive(true);
                avatarColorsButton.SetActive(true);
                if (petsButtonHilight != null) petsButtonHilight.SetActive(false);
                break;
            case BaseInventory.InventoryTab.Pets:
                inventoryButtonHilight.SetActive(false);
                avatarButtonHilight.SetActive(false);
                avatarColorsButton.SetActive(false);
                if (petsButtonHilight != null) petsButtonHilight.SetActive(true);
                break;
            default:
                inventoryButtonHilight.SetActive(false);
                avatarButtonHilight.SetActive(false);
                avatarColorsButton.SetActive(false);
                avatarColorsButton.GetComponent<Toggle>().isOn = false;
                if (petsButtonHilight != null) petsButtonHilight.SetActive(false);
                break;
        }
    }
}
