/*
 * Picks which cards a shop shows and builds their on-screen grid. Reload calls GetInventoryCards,
 * which either returns every filtered card (for an ALL inventory) or applies the configured
 * progression mode. It then starts GenerateInventoryCardObjects on Game.Instance, which creates
 * ShopCard objects, fills them through SetCard, raises ShopCardsChangedListeners, freezes the
 * layout and enables scroll culling. The shared state is currentCards, newlyAddedCardIDs (written
 * during selection and read by SetCard) and allCardsLoaded (which gates ScrollPanelMoved).
 * inventoryPrefab must be assigned before Reload, because GetInventoryCards reads it directly.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using QuateVia;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public class ShopContents : MonoBehaviour {
    public delegate void ShopCardClickedDelegate(ShopCard card);
    public delegate void ShopCardsChangedDelegate(List<ShopCard> cards);

    [SerializeField]
    private ShopCard m_cardPrefab;
    [SerializeField]
    private GameObject loadingAnim;

    [NonSerialized]
    public ShopInventory inventoryPrefab;

    public AvatarSyncWithScrollBar avatarSync;

    public GameObject nonVisibleCardsParent;

    public List<ShopCard> currentCards { get; private set; }

    /// <summary>
    /// IDs added to the persisted stock during the last selection while earlier stock existed;
    /// SetCard flags these cards as new. Only the progression path clears this list.
    /// </summary>
    private List<int> newlyAddedCardIDs = new List<int>();

    /// <summary>
    /// This object's RectTransform; its anchored x position is the scroll offset that
    /// ScrollPanelMoved reads.
    /// </summary>
    private RectTransform itemsrect;

    /// <summary>
    /// Created on the first DynamicShop call and reset on later calls, so each selection draws from
    /// a sequence keyed by the player, shop name and progress.
    /// </summary>
    private HashRandom random;

    public event ShopCardsChangedDelegate ShopCardsChangedListeners;

    public event ShopCardClickedDelegate ShopCardClickedListeners;

    /// <summary>
    /// Zero means not measured yet; ScrollPanelMoved computes it once from the grid.
    /// </summary>
    private float distanceBetweenColumns = 0;
    /// <summary>
    /// Captured once in Awake from the parent rect, so later resizes of the viewport are not picked
    /// up.
    /// </summary>
    private float viewPortRectWidth;

    /// <summary>
    /// False while cards are being generated; ScrollPanelMoved does nothing until the coroutine
    /// sets it.
    /// </summary>
    private bool allCardsLoaded;

    public string InventoryPrefabName {
        get { return inventoryPrefab != null ? inventoryPrefab.name : string.Empty; }
    }

    private void Awake() {
        currentCards = new List<ShopCard>();
        // Paired with the removal in OnDestroy so the coin handler does not outlive this object.
        PlayerHandler.CurrentPlayer.progress.CoinCountChangeListener += CoinsChanged;
        itemsrect = GetComponent<RectTransform>();
        viewPortRectWidth = ((RectTransform)itemsrect.parent).rect.width;
    }

    private void OnDestroy() {
        PlayerHandler.CurrentPlayer.progress.CoinCountChangeListener -= CoinsChanged;        
    }

    private void CoinsChanged(int amount) {
        ColorizePriceTags();
    }

    public void Reload() {
        var cards = GetInventoryCards();
        // Runs on Game.Instance rather than on this behaviour, so the coroutine checks for a
        // destroyed self itself.
        Game.Instance.StartCoroutine(GenerateInventoryCardObjects(this, cards));
    }

    private List<CardInfo> GetInventoryCards() {
        // An inventory with every category and feature (ALL) skips progression and shows its whole
        // filtered list.
        if (inventoryPrefab.categories == CardCategory.ALL && inventoryPrefab.features == CardFeature.ALL) {
            var inventoryCards = inventoryPrefab.FilteredCards;
            ConvertCardPrices(inventoryCards);
            return inventoryCards;
        }

        // A new list, so the progression methods can sort, shuffle and remove entries freely.
        var sellableCards = new List<CardInfo>(inventoryPrefab.FilteredNonSortedCards);
        var availableCards = new List<CardInfo>();
        newlyAddedCardIDs.Clear();

        if (GameSettings.shopSettings.progressType == ShopSettings.ProgressType.Dynamic) {
            DynamicShop(sellableCards, availableCards);
        } else if (GameSettings.shopSettings.progressType == ShopSettings.ProgressType.PassedLevelsPercentage ||
                   GameSettings.shopSettings.progressType == ShopSettings.ProgressType.PassedLevelCountPercentage) {
            LinearShop(sellableCards, availableCards);
        } else if (GameSettings.shopSettings.progressType == ShopSettings.ProgressType.RandomAndFull) {
            RandomFullShop(sellableCards, availableCards);
        }

        // Stays empty when the progress type matches none of the handled modes.
        return availableCards;
    }

    /// <summary>
    /// Keeps a persisted stock of up to ten cards. The stock is topped up with random cards, and
    /// one old card is rotated out each time shop progress advances.
    /// </summary>
    private void RandomFullShop(List<CardInfo> sellableCards, List<CardInfo> availableCards) {
        int shopMaxSize = 10;

        string inventoryPrefabName = InventoryPrefabName;
        int currentProgress = ShopInventory.GetShopProgress(inventoryPrefabName);
        // The counter stored under the name plus "_" records the progress the stock last caught up
        // to. The loop advances it to the current progress and notes whether that happened on this
        // call.
        int lastFinishedProgress = ShopInventory.GetShopProgress(inventoryPrefabName + "_");
        bool progressedNow = false;
        while (lastFinishedProgress < currentProgress) {
            lastFinishedProgress = ShopInventory.AdvanceShopProgress(inventoryPrefabName + "_");
            progressedNow = true;
        }

        var cardIDs = ShopInventory.GetShopAvailableInventory(inventoryPrefabName);
        // After progress, with more than four stored IDs and progress above 3, the oldest entry is
        // dropped. For example, at progress 5 with 10 stored IDs, 9 remain and one new card is
        // drawn.
        if (progressedNow && cardIDs.Count > shopMaxSize - 6 && currentProgress > 3) {
            Debug.Log("Remove first item.");
            cardIDs.RemoveAt(0);
        }

        var playerInv = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, (PlayerInventory)null);
        var playerInvIds = playerInv?.GetCardPrefabIDsList(permanentOnly: false);

        // Only IDs still known to the color or card maps are used.
        var ids = new List<int>(cardIDs.Count);
        foreach (int key in cardIDs) {
            if (ColorsMap.Instance.ColorExists(key) || CardsMap.CheckIDExists(key)) {
                ids.Add(key);
            }
        }

        int sameIds = 0;
        int newColorCount = 0;
        // The count of valid stored IDs. Comparing against it later shows whether anything was
        // added, and a value of zero (first fill) means nothing is flagged new.
        int savedShopProgress = ids.Count;
        foreach (int cardId in ids) {
            int cardInfoIndex = sellableCards.FindIndex(c => c.prefabID == cardId);
            if (cardInfoIndex < 0) {
                Debug.LogWarning("Didn't find shop stored inventory card " + cardId + " from shops sellable cards!?");
                continue;
            }

            var cardInfo = sellableCards[cardInfoIndex];

            // Owned permanent cards stay in the stored stock but are not shown.
            if (cardInfo.IsPermanent() && playerInvIds != null && playerInvIds.Contains(cardInfo.prefabID)) {
                // This is a soulbound item, don't show it. 
                sameIds++;
                continue;
            }
            
            if(cardInfo.isColorUnlock()) {
                newColorCount++;
            }
            
            AddCardUnlessExists(availableCards, cardInfo);
        }
        
        // Shuffled only when filling is needed, because the fill loop takes cards from the end of
        // the list.
        if (availableCards.Count < shopMaxSize) {
            sellableCards.Shuffle();
        }
        
        while (availableCards.Count < shopMaxSize && sellableCards.Count > 0) {
            var cardInfo = sellableCards[sellableCards.Count-1];
            sellableCards.RemoveAt(sellableCards.Count-1);

            // Counts stored color unlocks too. Once two are present, further color unlocks are
            // skipped during filling.
            if (newColorCount >= 2 && cardInfo.isColorUnlock()) {
                continue;
            }

            // During filling, any owned card is skipped, not just permanent ones, because the IDs
            // were fetched with permanentOnly false.
            if (playerInvIds != null && playerInvIds.Contains(cardInfo.prefabID)) {
                continue;
            }

            if (AddCardUnlessExists(availableCards, cardInfo)) {
                if(cardInfo.isColorUnlock()) {
                    newColorCount++;
                }
                // ids tracks whether the count changed; cardIDs is the list that gets persisted.
                ids.Add(cardInfo.prefabID);
                cardIDs.Add(cardInfo.prefabID);
                if (savedShopProgress > 0) {
                    newlyAddedCardIDs.Add(cardInfo.prefabID);    
                }
            }
        }
        
        if (ids.Count != savedShopProgress) {
            ShopInventory.StoreShopAvailableInventory(inventoryPrefabName, cardIDs);    
        }
        
        // Prices are converted only for the chosen cards, after selection.
        ConvertCardPrices(availableCards);
    }

    private void LinearShop(List<CardInfo> sellableCards, List<CardInfo> availableCards) {
        // Sorting ascending by raw price means each category's cards below are in price order.
        sellableCards.Sort((c1, c2) => c1.price.CompareTo(c2.price));
        ConvertCardPrices(sellableCards);

        float progress = 0;
        if (GameSettings.shopSettings.progressType == ShopSettings.ProgressType.PassedLevelsPercentage) {
            progress = PlayerHandler.CurrentPlayer.playedLevels.GetPassedPercentage(GameLevels.Instance);
        } else if (GameSettings.shopSettings.progressType == ShopSettings.ProgressType.PassedLevelCountPercentage) {
            // Capped at 1, so passing more levels than the target does not unlock further.
            progress = Mathf.Min(1, PlayerHandler.CurrentPlayer.playedLevels.GetTimesPassed() / GameSettings.shopSettings.passedLevelsTarget);
        }

        // Dividing by dynamicLimit lets everything unlock before full progress. For example,
        // progress 0.3 with a limit of 0.6 gives 0.5.
        float dynamicPercentage = progress / GameSettings.shopSettings.dynamicLimit;

        int shopItems = sellableCards.Count;
        if (Game.IsDebugBuild) {
            Debug.Log($"{shopItems} cards, progress {progress}, dynamic percentage {dynamicPercentage}");
        }

        CardCategory[] allCategories = typeof(CardCategory).GetEnumValues() as CardCategory[];
        var categoryCards = new List<CardInfo>();
        foreach (CardCategory category in allCategories) {
            categoryCards.Clear();
            for (int i = 0; i < shopItems; i++) {
                var card = sellableCards[i];
                if (card.cardCategory == category) {
                    categoryCards.Add(card);
                }
            }

            var categoryCardCount = categoryCards.Count;
            if (categoryCardCount > 0) {
                for (int i = 0; i < categoryCardCount; i++) {
                    var categoryItem = categoryCards[i];
                    if (i > 0) {
                        // The card at index i stays unlocked while i/(n-1) is at most
                        // dynamicPercentage; index 0 keeps its existing locked value. With 5 cards
                        // and 0.5, the fractions are 0.25, 0.5, 0.75 and 1.0, so cards 1 and 2 are
                        // open and cards 3 and 4 are locked.
                        float priceFraction = i / (float)(categoryCardCount - 1);
                        categoryItem.locked = priceFraction > dynamicPercentage;
                    }

                    // Fractions rise with i, so after the first locked card every later card in
                    // the category is locked too.
                    if (!GameSettings.shopSettings.showLockedItems && categoryItem.locked) {
                        break;
                    }

                    AddCardUnlessExists(availableCards, categoryItem);
                }
            }
        }

        availableCards.Sort(ShopInventory.CARD_COMPARER);
    }

    private void DynamicShop(List<CardInfo> sellableCards, List<CardInfo> availableCards) {
        string inventoryPrefabName = InventoryPrefabName;
        // Clamped to at least 1, so a new shop counts as progress 1.
        int currentProgress = Mathf.Max(1, ShopInventory.GetShopProgress(inventoryPrefabName));
        int hash = inventoryPrefabName.GetHashCode();

        if (random == null) {
            random = new HashRandom((int)PlayerHandler.CurrentPlayer.playerID, hash, currentProgress);
        } else {
            random.Reset(hash, currentProgress);
        }

        sellableCards.Sort((c1, c2) => c1.price.CompareTo(c2.price));
        ConvertCardPrices(sellableCards);

        int inventorySize = sellableCards.Count;

        // For example, progress 4 targets 6 shown cards in total.
        int shopItemsNeeded = 2 + currentProgress; // At start this will be 3 items.

        // Stored IDs for cards no longer in the color or card maps are left out of ids.
        var cardIDs = ShopInventory.GetShopAvailableInventory(inventoryPrefabName);
        var ids = new List<int>(cardIDs.Count);
        foreach (var key in cardIDs) {
            if (ColorsMap.Instance.ColorExists(key)
                || CardsMap.CheckIDExists(key)) {
                ids.Add(key);
            }
        }

        var playerInv = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, (PlayerInventory)null);
        var playerInvIds = playerInv?.GetCardPrefabIDsList(permanentOnly: false);

        int hiddenItems = 0;
        int savedShopProgress = ids.Count;
        foreach (int cardId in ids) {
            int cardInfoIndex = sellableCards.FindIndex(c => c.prefabID == cardId);
            if (cardInfoIndex < 0) {
                Debug.LogWarning("Didn't find shop stored inventory card " + cardId + " from shops sellable cards!?");
                continue;
            }

            var cardInfo = sellableCards[cardInfoIndex];

            if (cardInfo.IsPermanent() && playerInvIds != null && playerInvIds.Contains(cardInfo.prefabID)) {
                // This is a soulbound item, don't show it. 
                hiddenItems++;
                continue;
            }

            AddCardUnlessExists(availableCards, cardInfo);
        }

        
        // New cards are drawn only when the stored stock falls short of the target and the
        // inventory has more cards than are stored.
        if (shopItemsNeeded > ids.Count && ids.Count < inventorySize) {
            CardCategory[] categories = typeof(CardCategory).GetEnumValues() as CardCategory[];
            var categoryCardsLists = new Dictionary<CardCategory, List<CardInfo>>();
            foreach (var category in categories) {
                categoryCardsLists[category] = new List<CardInfo>();
            }

            foreach (var card in sellableCards) {
                if (ids.Contains(card.prefabID)) {
                    continue;
                }

                if (card.IsPermanent() && playerInvIds != null && playerInvIds.Contains(card.prefabID)) {
                    continue;
                }

                // Candidates are grouped by category; each bucket keeps the ascending price order.
                categoryCardsLists[card.cardCategory].Add(card);
            }

            var categoriesWithCards = new List<CardCategory>();
            foreach (var category in categories) {
                if (categoryCardsLists[category].Count > 0) {
                    categoriesWithCards.Add(category);
                }
            }

            // Counting starts from the stored stock, so only the shortfall is added.
            int newItemsFound = savedShopProgress;
            // Each progress level starts the round at a different category. Progress 1 starts at
            // the first category with cards, and progress 2 starts at the second.
            int currCategoryI = currentProgress - 1;

            // This is needed so that no player doesn't permanently get the first item from the CollectableCategory.
            while (newItemsFound < shopItemsNeeded) {
                for (int i = 0; i < categoriesWithCards.Count; i++) {
                    if (newItemsFound >= shopItemsNeeded) {
                        break;
                    }

                    var category = categoriesWithCards[(i + currCategoryI) % categoriesWithCards.Count];
                    var categoryCards = categoryCardsLists[category];

                    if (categoryCards.Count <= 0) {
                        continue;
                    }

                    var rand = random.Value();
                    // About 15% of draws come from the top four entries of the bucket (the most
                    // expensive). The rest come from a low range that widens with progress; for
                    // example, progress 2 draws from Range(0, 5).
                    bool isSelectedCardBeginningOftheList = rand <= 0.15f;
                    int newItemIndex = !isSelectedCardBeginningOftheList ? random.Range(0, currentProgress * 2 + 1) : random.Range(categoryCards.Count - 4, categoryCards.Count);
                    // Clamping keeps the index valid for small buckets. With 3 cards, an index of
                    // 4 becomes 2, and Count-4 = -1 becomes 0.
                    newItemIndex = Mathf.Clamp(newItemIndex, 0, categoryCards.Count-1);
                    
                    var newItem = categoryCards[newItemIndex];

                    if (AddCardUnlessExists(availableCards, newItem)) {
                        newItemsFound++;
                        // Removing the card from its bucket prevents it from being drawn again.
                        categoryCards.RemoveAt(newItemIndex);
                        ids.Add(newItem.prefabID);
                        cardIDs.Add(newItem.prefabID);

                        if (savedShopProgress > 0) {
                            newlyAddedCardIDs.Add(newItem.prefabID);
                        }
                    }
                }

                int leftOverItems = 0;
                foreach (var kvp in categoryCardsLists) {
                    leftOverItems += kvp.Value.Count;
                }

                // Rounds repeat until the target is reached or every bucket is empty.
                if (leftOverItems <= 0) {
                    break; // No more cards left.
                }
            }

            if (Game.IsDebugBuild) {
                Debug.Log($"{availableCards.Count}/{inventorySize} cards, shop progress {currentProgress}, new items needed: {shopItemsNeeded}, shop items: {ids.Count} (owned & hidden from shop: {hiddenItems})");
            }

            if (ids.Count != savedShopProgress) {
                ShopInventory.StoreShopAvailableInventory(inventoryPrefabName, cardIDs);
            }
        }

        // Reversing puts the most recently added cards first.
        availableCards.Reverse();

        // Every other sellable card is appended as locked after the reversal. Cards already in the
        // list are skipped by the ID check, so shown cards keep their unlocked state.
        if (GameSettings.shopSettings.showLockedItems) {
            for (int i = 0; i < sellableCards.Count; i++) {
                var card = sellableCards[i];
                card.locked = true;
                AddCardUnlessExists(availableCards, card);
            }
        }
    }

    /// <summary>
    /// Linear scan by prefabID. Returns true only when the card was actually added, which the
    /// callers use to count additions.
    /// </summary>
    private bool AddCardUnlessExists(List<CardInfo> cards, CardInfo card) {
        for (int i = 0; i < cards.Count; i++) {
            if (cards[i].prefabID == card.prefabID) {
                return false;
            }
        }

        cards.Add(card);
        return true;
    }

    /// <summary>
    /// In Fixed mode, or for the NONE category, the price is scaled, rounded half away from zero
    /// and floored at 1. For example, 15 × 0.5 = 7.5 becomes 8, and 1 × 0.3 becomes 0 and then 1.
    /// Adaptive mode ignores originalPrice.
    /// </summary>
    public static int ConvertCardPrice(int originalPrice, string priceID = null, CardPriceCategory priceCategory = CardPriceCategory.NORMAL, bool buying = true) {
        if (GameSettings.shopSettings.priceSystem == ShopSettings.ShopPriceType.Fixed || priceCategory == CardPriceCategory.NONE) {
            return Math.Max(1, (int)Math.Round((double)(originalPrice * GameSettings.shopSettings.shopPriceMultiplier), MidpointRounding.AwayFromZero));
        }

        if (GameSettings.shopSettings.priceSystem == ShopSettings.ShopPriceType.Adaptive) {
            return GetPriceAdaptive(priceID, priceCategory, buying);
        } else {
            Debug.LogError("Not implemented");
            return originalPrice;
        }
    }

    public static void ConvertCardPrices(List<CardInfo> cards) {
        for (int i = 0; i < cards.Count; i++) {
            CardInfo cardInfo = cards[i];
            // The "card_" plus prefabID key ties the saved adaptive price to this card. The
            // converted entry is written back into the list, which matters if CardInfo is a value
            // type.
            cardInfo.price = ConvertCardPrice(cardInfo.price, "card_" + cardInfo.prefabID, cardInfo.priceCategory, true);
            cards[i] = cardInfo;
        }
    }

    /// <summary>
    /// A fresh price is always computed, but a price already saved under priceID wins. A card's
    /// adaptive price is therefore fixed the first time it is seen. Null or empty IDs are never
    /// saved, so they get a new random price on each call.
    /// </summary>
    private static int GetPriceAdaptive(string priceID, CardPriceCategory priceCategory, bool TakeCashIntoAccount) {
        int newPrice = AdaptivePrice(priceCategory, TakeCashIntoAccount);

        var seenPricesInShop = new Dictionary<string, int>();
        if (!string.IsNullOrEmpty(priceID)) {
            int savedPrice = 0;
            seenPricesInShop = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.seenPricesInShop, seenPricesInShop);
            if (seenPricesInShop.TryGetValue(priceID, out savedPrice)) {
                return savedPrice;
            }
        }

        if (!string.IsNullOrEmpty(priceID)) {
            seenPricesInShop[priceID] = newPrice;
            // Saved locally without triggering a server save.
            PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.seenPricesInShop, seenPricesInShop, DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        return newPrice;
    }

    private static int AdaptivePrice(CardPriceCategory priceCategory, bool TakeCashIntoAccount) {
        int ret;
        float average = 5f;
        if (PlayerHandler.CurrentPlayer != null) {
            // The average of correct answers is floored at 5, which also covers the case with no
            // player.
            average = Mathf.Max(5, PlayerHandler.CurrentPlayer.MiniLogs.GetAverageCorrectAnswers(10));
        }
        
        float baseVar = average;
        float multi = 1;
        // Categories not listed here keep a multiplier of 1.
        switch (priceCategory) {
            case CardPriceCategory.TRASH:
                multi = 1f;
                break;
            case CardPriceCategory.LOW:
                multi = 2f;
                break;
            case CardPriceCategory.NORMAL:
                multi = 3f;
                break;
            case CardPriceCategory.COOL:
                multi = 4f;
                break;
            case CardPriceCategory.SUPERCOOL:
                multi = 10f;
                break;

        }

        // For example, NORMAL with an average of 8 gives 3 × 8 plus a random amount from 0 to 8,
        // truncated to an int.
        ret = (int)(multi * baseVar + UnityEngine.Random.Range(0f, baseVar));

        if (TakeCashIntoAccount) {
            if (PlayerHandler.CurrentPlayer != null) {
                // Rich players pay a quarter of the coins they hold beyond four times the average,
                // after the price is taken. For example, with an average of 8, a price of 28 and
                // 100 coins: 72 coins remain, the threshold is 32, so the price rises by 10 to 38.
                int cash = PlayerHandler.CurrentPlayer.progress.CoinCount - ret;

                int baseCash = (int)(baseVar * 4);
                if (cash > baseCash) {
                    int multiplus = (int)((cash - baseCash) * 0.25f);
                    ret += multiplus;
                }
            }
        }

        return ret;
    }

    /// <summary>
    /// Static and given self because it runs on Game.Instance. It yields between stages so the
    /// loading animation can show and newly created objects can initialize.
    /// </summary>
    private static IEnumerator GenerateInventoryCardObjects(ShopContents self,
                                                            List<CardInfo> sellableCards) {
        self.allCardsLoaded = false;

        self.loadingAnim.SetActive(true);
        yield return null;

        if (self.currentCards == null) {
            self.currentCards = new List<ShopCard>();
        }
        
        var playerInv = PlayerHandler.CurrentPlayer.progress.GetSetting(ProgressID.playerInventory, (PlayerInventory)null);
        var playerInvIds = playerInv?.GetCardPrefabIDsList(permanentOnly: true);

        self.currentCards.Clear();
        // Destroy takes effect at the end of the frame, so childCount does not shrink during this
        // loop.
        for (int i = 0; i < self.transform.childCount; ++i) {
            Destroy(self.transform.GetChild(i).gameObject);
        }

        for (int i = 0; i < sellableCards.Count; ++i) {
            var sellableCard = sellableCards[i];
            var isSoulboundAndOwned = sellableCard.IsPermanent() && playerInvIds != null && playerInvIds.Contains(sellableCard.prefabID);
            if (isSoulboundAndOwned) {
                // Owned permanent cards are removed from the list itself. This keeps sellableCards
                // index-aligned with currentCards for the fill loop below.
                sellableCards.RemoveAt(i--);
                continue;
            }

            ShopCard shopCardObject = Instantiate(self.m_cardPrefab);
            self.currentCards.Add(shopCardObject);
            shopCardObject.transform.SetParent(self.transform, false);

            shopCardObject.transform.localScale = Vector3.one;
            shopCardObject.visibleNow = true;
        }

        yield return null;

        self.avatarSync.Init();

        for (int index = 0; index < self.currentCards.Count; ++index) {
            // The shop may be destroyed between frames while cards load.
            if (self == null)
                yield break;

            ShopCard shopCardObject = self.currentCards[index];

            var sellableCard = sellableCards[index];
            var isColorUnlock = (sellableCard.features & CardFeature.AvatarColorUnlock) == CardFeature.AvatarColorUnlock;
            // Color unlocks are built synchronously; other cards wait for the asynchronous card
            // load, and the callback checks that self still exists.
            if (isColorUnlock) {
                Card card = ColorsMap.Instance.CreateCardInstance(sellableCard);
                self.SetCard(sellableCard, card, shopCardObject);
                yield return null;
            } else {
                var cardAsyncCall = CardsMap.Instance.GetCardAsync(sellableCard, (card) =>  {
                    if (self != null) {
                        self.SetCard(sellableCard, card, shopCardObject);
                    }
                });
                yield return cardAsyncCall;
            }
        }

        if (self == null)
            yield break;

        if (self.ShopCardsChangedListeners != null)
            self.ShopCardsChangedListeners(self.currentCards);

        self.loadingAnim.SetActive(false);

        // Waits until the grid is active, then disables the layout components. Cards keep their
        // positions, so ScrollPanelMoved can reparent cards without the grid reflowing.
        yield return new WaitUntil(() => self.gameObject.activeInHierarchy);
        yield return Game.Instance.StartCoroutine(SetLayoutsEnabled(self, false));
        self.allCardsLoaded = true;
        // Called once here to hide the off-screen cards straight after loading.
        self.ScrollPanelMoved();
    }

    private void SetCard(CardInfo sellableCard, Card card, ShopCard shopCardObject) {
        // Exceptions are logged instead of thrown, so one faulty card does not stop the loading
        // coroutine.
        try {
            shopCardObject.transform.localScale = Vector3.one;
            shopCardObject.Card = card;

            shopCardObject.name = sellableCard.name;
            shopCardObject.Price = sellableCard.price;
            shopCardObject.Colorable = ((sellableCard.features & CardFeature.Colorable) != 0);
            shopCardObject.SoldOut = false;

            int coin = PlayerHandler.CurrentPlayer.progress.CoinCount;

            shopCardObject.TooExpensive = coin < shopCardObject.Price;

            shopCardObject.Locked = sellableCard.locked;
            shopCardObject.IsNewItem = newlyAddedCardIDs.Contains(sellableCard.prefabID);

            var clickable = shopCardObject.gameObject.AddOrGetComponent<TestRobotClickable>();
            // Each card gets an equal share of click probability.
            clickable.ClickProbability = 1f / currentCards.Count;

            shopCardObject.RemoveUnusedChildren(shopCardObject.transform);

            AddClickListener(shopCardObject);
        } catch (Exception e) {
            Debug.LogException(e);
        }
    }

    private void AddClickListener(ShopCard card) {
        // Clearing old listeners first prevents handlers from stacking if a card is set more than
        // once.
        card.button.onClick.RemoveAllListeners();
        card.button.onClick.AddListener(() => {
            card.IsNewItem = false;
            if (ShopCardClickedListeners != null)
                ShopCardClickedListeners(card);
        });
    }

    public void ColorizePriceTags() {
        int coin = PlayerHandler.CurrentPlayer.progress.CoinCount;

        for (int i = 0; i < currentCards.Count; i++) {
            var card = currentCards[i];
            card.TooExpensive = coin < card.Price;
        }
    }

    /// <summary>
    /// Toggles this grid's fitter and layout and each card's size fitter first, then after another
    /// frame each card's inner layouts.
    /// </summary>
    private static IEnumerator SetLayoutsEnabled(ShopContents self, bool value) {
        yield return null;

        var gridSizeFitter = self.GetComponent<ContentSizeFitter>();
        gridSizeFitter.enabled = value;

        var grid = self.GetComponent<GridLayoutGroup>();
        grid.enabled = value;

        for (int i = 0; i < self.currentCards.Count; i++) {
            var card = self.currentCards[i];
            card.SetContentSizeFitterEnabled(value);

        }

        yield return null;

        for (int i = 0; i < self.currentCards.Count; i++) {
            var card = self.currentCards[i];
            card.SetLayoutsEnabled(value);
        }
    }

    public void ScrollPanelMoved() {
        // Culling runs only with more than eight cards and after loading has finished.
        if (currentCards != null && currentCards.Count > 8 && allCardsLoaded) {
            var anchor = itemsrect.anchoredPosition.x;
            if (distanceBetweenColumns == 0) {
                var grid = GetComponent<GridLayoutGroup>();
                distanceBetweenColumns = grid.cellSize.x + grid.spacing.x;
            }

            // Two cards per column. For example, with a cell of 200 plus spacing of 20 (220), an
            // anchor of -500 and a viewport of 800, columns 2 to 6 are in range, so cards 4 to 11
            // are visible.
            var fromColumn = (int)(-anchor / distanceBetweenColumns);
            var toColumn = (int)((-anchor + viewPortRectWidth) / distanceBetweenColumns) + 1;
            for (int i = 0; i < currentCards.Count; i++) {
                var visibleCard = i >= fromColumn * 2 && i < toColumn * 2;

                var card = currentCards[i];
                if (card.visibleNow != visibleCard) {
                    card.visibleNow = visibleCard;

                    if (visibleCard) {
                        // Reparenting with worldPositionStays false keeps the local position, and
                        // the layout is disabled, so a returning card lands back in its old slot.
                        card.transform.SetParent(this.transform, false);
                    } else {
                        card.transform.SetParent(nonVisibleCardsParent.transform, false);
                    }
                }
            }
        }
    }
}
