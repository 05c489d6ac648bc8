/*
 * Fills a grid with one button per distinct inventory card and keeps the cells square and sized to
 * the parent's height. Populate reuses existing child buttons by position and instantiates more
 * when needed. It stacks repeated cards into a count and marks equipped wearables and the current
 * pet. On the pet tab it can append greyed silhouettes for pets that are not owned. It then hands
 * the item list to InventoryChangedListeners. Button clicks go through HandleItemClicked to
 * InventoryItemClickedListeners. OnRectTransformDimensionsChange resizes the cells whenever the
 * layout's size changes and may add one extra row.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

using QuateVia.avatar.items;
using QuateVia.pets;
using QuateVia.avatar;

[RequireComponent(typeof(GridLayoutGroup))]
public class InventoryContents : UIBehaviour
{
    public delegate void InventoryChangedHandler(List<InventoryItem> cards);
    /// <summary>
    /// Receives the currentItems list itself, which the next Populate clears and refills.
    /// </summary>
    public event InventoryChangedHandler InventoryChangedListeners;

    public delegate void InventoryItemClicked(InventoryItem item);
    public event InventoryItemClicked InventoryItemClickedListeners;
    public GameObject itemPrefab;

    public Color wearableColor = Color.white;
    public Color equippedColor = Color.white;

    // Card colors
    public Color levelCardColor = Color.white;
    public Color mapCardColor = Color.white;
    public Color usableCardColor = Color.white;

    /// <summary>
    /// Holds one entry per distinct prefabID in the order first seen; silhouette entries are not
    /// added.
    /// </summary>
    public List<InventoryItem> currentItems { get; private set; }
    private GridLayoutGroup layout;
    /// <summary>
    /// The inspector's row count, captured in Awake as the baseline for the extra-row check.
    /// </summary>
    private int layoutRows;

    private RectTransform rectTr;
    private RectTransform parentTr;
    private Canvas parentCanvas;
    public RectTransform spacerPanel;

    public InventoryContents()
    {
    }

    protected override void Awake()
    {
        base.Awake();
        if (layout == null)
        {
            layout = GetComponent<GridLayoutGroup>();
        }
        layoutRows = layout.constraintCount;
    }

    /// <summary>
    /// Components are looked up here if still unset, so this method does not depend on Awake having
    /// run first.
    /// </summary>
    protected override void OnRectTransformDimensionsChange()
    {
        base.OnRectTransformDimensionsChange();
        if (rectTr == null)
        {
            rectTr = GetComponent<RectTransform>();
            parentTr = rectTr.parent as RectTransform;
        }
        if (layout == null)
        {
            layout = GetComponent<GridLayoutGroup>();
        }

        if (parentCanvas == null)
        {
            parentCanvas = GetComponentInParent<Canvas>();
        }

        // The layout generation can add one more row to the grid
        // if the cells would otherwise be too large (over 3 cm height per cell)
        bool columnsChecked = false;
        float currentCellSize = layout.cellSize.x;
        // Usually runs once. It runs a second time only when one extra row was added. The size
        // check applies only at the baseline row count, so at most one row is added. Later calls
        // keep that extra row, because the check is skipped at the new count.
        do
        {
            // Calculate height of cells by
            // (panel height - panel padding - panel spacing * (num rows - 1)) / num rows
            var height = parentTr.rect.height;
            height -= layout.padding.top;
            height -= layout.padding.bottom;
            height -= (layout.constraintCount - 1) * layout.spacing.y;
            if(spacerPanel != null)
            {
                height -= spacerPanel.rect.height;
            }
            // Example: a parent height of 600, padding of 10 top and bottom, spacing of 20 and 3
            // rows, with no spacer, give (600 - 20 - 40) / 3 = 180.
            currentCellSize = height / layout.constraintCount;
            columnsChecked = true;
            // Check that the cells are not too large
            if (parentCanvas != null && layout.constraintCount == layoutRows)
            {
                // Get a cell size in centimetres
                var currCentresCellSize = (currentCellSize * parentCanvas.scaleFactor / ScreenDPI.DPI) * ComponentDPIScaler.INCH_TO_CM;
                if (currCentresCellSize > 3)
                {
                    columnsChecked = false;
                    layout.constraintCount = (layoutRows + 1);
                }
            }
        } while (columnsChecked == false);

        // Width is set equal to height, so the cells are square.
        layout.cellSize = new Vector2(currentCellSize, currentCellSize);
        Canvas.ForceUpdateCanvases();
    }

    public void Populate(List<CardInfo> cards, QuateVia.avatar.items.InventoryHandler inventoryHandler)
    {
        if (currentItems == null)
        {
            currentItems = new List<InventoryItem>();
        }
        else
        {
            currentItems.Clear();
        }
        Dictionary<int, InventoryItem> itemMap = new Dictionary<int, InventoryItem>();
        List<CardInfo> missingPetCards = null;

        // Silhouettes are prepared only on the pet tab with the setting enabled; every known card
        // info is fetched and all non-pet entries are dropped.
        if(inventoryHandler.CurrentTab == BaseInventory.InventoryTab.Pets
            && QuateVia.game.GameSettings.uiSettings.showPetSilhouettes)
        {
            QuateVia.game.CardsMap.Instance.GetFilteredCardInfoList(ref missingPetCards);
            missingPetCards.RemoveAll(c => c.cardCategory != CardCategory.PETS);
        }

        GameObject player = PlayerAvatar.FindActivePlayerAvatar();
        // Stays null when no active player avatar is found; wearables then get no equipped state
        // set.
        PlayerAvatarSettings settings = null;

        if (player != null)
        {
            PlayerAvatar playerAvatar = player.GetComponent<PlayerAvatar>();
            settings = playerAvatar.playerAvatarSettings;
        }

        // reset existing items
        int currentChildCount = transform.childCount;
        // Every child is hidden first; the ones reused below are shown again, and any leftovers
        // stay hidden.
        for (int i = 0; i < currentChildCount; ++i)
        {
            Transform cardTr = transform.GetChild(i);
            cardTr.gameObject.SetActive(false);
        }

        // The current pet is shown as equipped
        int currentPetID = PlayerPets.CurrentPlayerPetID;

        // refresh 
        for (int index = 0; index < cards.Count; index++)
        {
            CardInfo cardInfo = cards[index];
            // Repeated prefabIDs stack onto the first item: three cards with prefabID 7 make one
            // button whose CardCount is incremented twice.
            if (itemMap.ContainsKey(cardInfo.prefabID))
            {
                itemMap[cardInfo.prefabID].CardCount++;
            }
            else
            {
                Transform cardTranform = null;
                Button button = null;
                if (index >= currentChildCount)
                {
                    GameObject cardItem = Instantiate(itemPrefab);
                    button = cardItem.GetComponent<Button>();
                    var testRobotButtonData = button.gameObject.AddOrGetComponent<TestRobotClickable>();
                    // Spreads the click chance evenly over the cards: 4 cards give 0.25 each.
                    testRobotButtonData.ClickProbability = 1.0F / cards.Count;
                    cardTranform = cardItem.transform;
                    cardTranform.SetParent(transform, false);
                }
                else
                {
                    cardTranform = transform.GetChild(index);
                    cardTranform.gameObject.SetActive(true);
                    button = cardTranform.GetComponent<Button>();
                    button.interactable = true;
                    // Clears old listeners so a reused button does not also report the item it
                    // showed before.
                    button.onClick.RemoveAllListeners();
                }

                InventoryItem item = cardTranform.GetComponent<InventoryItem>();
                Card card = QuateVia.game.CardsMap.Instance.GetCard(cardInfo);

                item.InitItem(card);
                item.Colorable = (cardInfo.features & CardFeature.Colorable) != 0;

                AddItemClickListener(button, item);

                itemMap[cardInfo.prefabID] = item;
                currentItems.Add(item);

                if (item.Card.Category == CardCategory.WEARABLE && settings != null)
                {
                    WearableItemCard itemInfo = item.Card.CardBehaviour as WearableItemCard;
                    item.CardEquipped = itemInfo.HasItemsEquipped(settings);
                }
                else if (item.Card.Category == CardCategory.PETS)
                {
                    // The pet counts as equipped when its prefabID equals the player's current pet
                    // ID.
                    item.CardEquipped = currentPetID == item.Card.prefabID;

                    // Remove from the missing pet card list
                    if(missingPetCards != null)
                    {
                        // Owned pets are removed here, so only unowned pets remain to be drawn as
                        // silhouettes.
                        int removableMissingIndex = missingPetCards.FindIndex(c => c.prefabID == cardInfo.prefabID);
                        if(removableMissingIndex >= 0)
                        {
                            missingPetCards.RemoveAt(removableMissingIndex);
                        }
                    }
                }

            }
        }
        
        // Render missing pet cards
        if(missingPetCards != null && missingPetCards.Count > 0
            && QuateVia.game.GameSettings.uiSettings.showPetSilhouettes)
        {
            currentChildCount = transform.childCount;
            // Silhouettes are placed from child position cards.Count onwards, reusing children
            // there or instantiating new ones.
            int filterCount = cards.Count;
            for (int index = 0; index < missingPetCards.Count; index++)
            {
                CardInfo cardInfo = missingPetCards[index];
                GameObject missingObj = null;
                if (filterCount + index >= currentChildCount)
                {
                    missingObj = Instantiate(itemPrefab);
                    Button button = missingObj.GetComponent<Button>();
                    // Silhouette buttons are non-interactable and get no click listener.
                    button.interactable = false;
                    missingObj.transform.SetParent(transform, false);
                }
                else
                {
                    missingObj = transform.GetChild(filterCount + index).gameObject;
                    missingObj.SetActive(true);
                    Button button = missingObj.GetComponent<Button>();
                    button.interactable = false;
                    button.onClick.RemoveAllListeners();
                }

                Card card = QuateVia.game.CardsMap.Instance.GetCard(cardInfo);
                InventoryItem item = missingObj.GetComponent<InventoryItem>();
                item.InitItem(card);
                item.Colorable = false;
                // A black tint at 0.2 alpha draws the picture as a faint silhouette.
                item.CardPicture.color = new Color(0, 0, 0, 0.2F);
            }
        }

        // Raised after the grid is rebuilt, with the owned items only.
        if (InventoryChangedListeners != null)
        {
            InventoryChangedListeners(currentItems);
        }
    }

    private void AddItemClickListener(Button button, InventoryItem item)
    {
        // The delegate captures this item, so each button reports its own item when clicked.
        button.onClick.AddListener(delegate { HandleItemClicked(item); });
    }

    public void HandleItemClicked(InventoryItem item)
    {
        if (InventoryItemClickedListeners != null)
        {
            InventoryItemClickedListeners(item);
        }
    }
}
