/*
 * Builds the shop's card list and stores per-shop progress in player settings. GatherCards loads
 * cards from CardsMap into a static cache shared by every instance. It filters them by this
 * component's category and feature flags, removes blacklisted IDs, appends whitelisted ones and
 * can sort the result with CARD_COMPARER. The static helpers read and write dictionaries keyed by
 * shop name in the current player's progress settings.
 */
using QuateVia;
using QuateVia.game;
using QuateVia.player;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ShopInventory : MonoBehaviour
{
    /// <summary> Sorts ONLY shop inventory. </summary>
    public class CardComparer : IComparer<CardInfo>
    {
        /// <summary>
        /// Unlocked cards go before locked ones. Cards with the same lock state are ordered by card
        /// category, then sorting category, then ascending price. For example, two unlocked cards
        /// matching on both categories and priced 50 and 20 give 50.CompareTo(20) &gt; 0, so the 20
        /// card comes first.
        /// </summary>
        public int Compare(CardInfo card1, CardInfo card2)
        {
            if (!card1.locked && card2.locked)
            {
                // card1 is unlocked, so it goes first
                return -1;
            }
            else if (card1.locked && !card2.locked)
            {
                // cardInfo2 is unlocked, so it goes first
                return 1;
            }
            else if (card1.cardCategory == card2.cardCategory)
            {
                if (card1.sortingCategory == card2.sortingCategory)
                {
                    // Same category, so sort by price
                    return card1.price.CompareTo(card2.price);
                }
                // Same category, so sort by sorting category
                return card1.sortingCategory.CompareTo(card2.sortingCategory);
            }
            else
            {
                // Different categories, so sort by category
                return card1.cardCategory.CompareTo(card2.cardCategory);
            }
        } // Compare
    } // CardComparer

    /// <summary>
    /// One shared comparer instance is used for every sort.
    /// </summary>
    public static readonly CardComparer CARD_COMPARER = new CardComparer();


    [Tooltip("Blacklist card IDs to exclude them from the shop, no matter what settings.")]
    public List<int> blacklistedCardIDs;
    [Tooltip("Whitelist card IDs to include them in the shop, no matter what settings.")]
    public List<int> whitelistedCardIDs;
    public CardCategory categories = CardCategory.ALL;
    public CardFeature features = CardFeature.ALL;

    /// <summary> Return the group of cards for this Inventory given the current settings.
    /// This can be checked to see how many cards are in the shop. </summary>
    public List<CardInfo> FilteredCards => GatherCards();
    /// <summary>
    /// Uses the same filtering as FilteredCards but keeps the cached load order, and each access
    /// builds a new list.
    /// </summary>
    public List<CardInfo> FilteredNonSortedCards => GatherCards(false);

    /// <summary>
    /// Null means not loaded yet. Once it is filled, every ShopInventory reuses it and nothing here
    /// reloads it.
    /// </summary>
    private static List<CardInfo> cachedCards = null;

    /// <summary> Get the filtered cards from the map. </summary>
    private List<CardInfo> GatherCards(bool sort = true)
    {
        bool cacheCards = true;
        List<CardInfo> unfilteredCards = cachedCards;
        // Only a null cache triggers the load, so later calls skip CardsMap unless the first load
        // left the list null.
        if (unfilteredCards == null)
        {
            // Load cards from database
            CardsMap.Instance.GetFilteredCardInfoList(ref unfilteredCards);
            if (cacheCards)
            {
                cachedCards = unfilteredCards;
            }
        }

        // Filtering works on a copy, so the removals and additions below never change the shared
        // cache.
        List<CardInfo> filteredCards = FilterCards(unfilteredCards);
        if (sort) filteredCards = SortCards(filteredCards);
        return filteredCards;
    } // GatherCards


    /// <summary> Stateless filtering of a list of cards by categories and features. Makes new list. </summary>
    public static List<CardInfo> ApplyCardFilters(List<CardInfo> cards, CardCategory categories, CardFeature features)
    {
        // The copy keeps RemoveAll from altering the caller's list, which may be the static cache.
        List<CardInfo> filteredCards = new List<CardInfo>(cards);
        // Re-filter cards based on current state.
        filteredCards.RemoveAll(c => (c.cardCategory & categories) == 0);
        // Except if we have no cards, because that may be because some NotForSale cards were just paid for.
        if (filteredCards.Count > 0)
        {
            // A card stays if it shares at least one flag with features. For example, a card with
            // two feature bits passes when either bit is set.
            filteredCards.RemoveAll(c => (c.features & features) == 0);
            // NotForSale cards are dropped even when features includes that flag.
            filteredCards.RemoveAll(c => (c.features & CardFeature.NotForSale) == CardFeature.NotForSale);
        }

        return filteredCards;
    }

    private List<CardInfo> FilterCards(List<CardInfo> cards)
    {
        List<CardInfo> filteredCards = ApplyCardFilters(cards, this.categories, this.features);

        if (blacklistedCardIDs != null && blacklistedCardIDs.Count > 0)
        {
            // Walking backwards keeps RemoveAt from shifting indices that have not been visited
            // yet.
            for (int i = filteredCards.Count - 1; i >= 0; i--)
            {
                if (blacklistedCardIDs.Contains(filteredCards[i].prefabID))
                {
                    filteredCards.RemoveAt(i);
                }
            }
        }

        if (whitelistedCardIDs != null && whitelistedCardIDs.Count > 0)
        {
            // Whitelisted cards are looked up in the unfiltered list, so they bypass the category,
            // feature, NotForSale and blacklist filters. The Contains check adds each card at most
            // once.
            for (int i = 0; i < whitelistedCardIDs.Count; i++)
            {
                int prefabID = whitelistedCardIDs[i];
                CardInfo whitelistedCard = cards.Find(c => c.prefabID == prefabID);
                if (whitelistedCard.prefabID != prefabID)
                {
                    Debug.LogWarning("Whitelisted card ID " + prefabID + " was not found in CardsMap!");
                }
                else if (!filteredCards.Contains(whitelistedCard))
                {
                    filteredCards.Add(whitelistedCard);
                }
            }
        }

        return filteredCards;
    }

    private List<CardInfo> SortCards(List<CardInfo> cards)
    {
        // Sorts a copy, so the list passed in keeps its order.
        var sortedCards = new List<CardInfo>(cards);
        sortedCards.Sort(CARD_COMPARER);
        return sortedCards;
    }

    /// <summary>
    /// Increments the shop's counter, starting at 1 for a shop with no entry, then saves it and
    /// clears the seen-prices setting without triggering a server save. For example, a stored 3
    /// becomes 4, and 4 is returned.
    /// </summary>
    public static int AdvanceShopProgress(string shopName)
    {
        PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
        // When the setting is absent, a new empty dictionary is used and is written back below
        // with this shop's entry.
        Dictionary<string, int> shopProgressData = progress.GetSetting(ProgressID.shopProgressData, new Dictionary<string, int>());
        int shopProgress = 0;
        if (shopProgressData.ContainsKey(shopName))
        {
            shopProgress = shopProgressData[shopName] + 1;
        }
        else
        {
            shopProgress = 1;
        }
        shopProgressData[shopName] = shopProgress;
        progress.SetSetting(ProgressID.shopProgressData, shopProgressData, DataChangeImportance.Normal);
        PlayerHandler.CurrentPlayer.progress.RemoveSetting(ProgressID.seenPricesInShop,
            DataChangeImportance.DoesNotTriggerSaveToServer);

        if (Game.IsDebugBuild)
        {
            UnityEngine.Debug.Log(" - Advanced shop progress for " + shopName + " TO " + shopProgress);
        }
        return shopProgress;
    }


    /// <summary>
    /// Returns 0 for a shop that has never advanced, which is the base from which
    /// AdvanceShopProgress counts up to 1.
    /// </summary>
    public static int GetShopProgress(string shopName)
    {
        PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
        Dictionary<string, int> shopProgressData = progress.GetSetting(ProgressID.shopProgressData, new Dictionary<string, int>());
        if (shopProgressData.ContainsKey(shopName))
        {
            return shopProgressData[shopName];
        }
        return 0;
    }


    public static System.Collections.Generic.List<int> GetShopAvailableInventory(string shopName)
    {
        PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
        var all = progress.GetSetting(ProgressID.ShopAvailableInventories, new Dictionary<string, List<int>>());

        List<int> found;
        if (all.TryGetValue(shopName, out found))
        {
            if (Game.IsDebugBuild)
            {
                Debug.Log("LOAD: Shop " + shopName + " has " + found.Count + " items available.");
            }
            // Returns a copy, so callers can change the list without touching the stored setting.
            return new List<int>(found);
        }
        else
        {
            // An unknown shop gives a new empty list rather than null.
            return new List<int>();
        }
    }


    public static void StoreShopAvailableInventory(string shopName, List<int> inventory)
    {
        PlayerProgress progress = PlayerHandler.CurrentPlayer.progress;
        var all = progress.GetSetting(ProgressID.ShopAvailableInventories, new Dictionary<string, List<int>>());
        // Replaces any earlier entry for this shop before the whole dictionary is saved back.
        all[shopName] = inventory;
        if (Game.IsDebugBuild)
        {
            Debug.Log("STORE: Shop " + shopName + " now has " + inventory.Count + " items available.");
        }
        PlayerHandler.CurrentPlayer.progress.SetSetting(ProgressID.ShopAvailableInventories, all, DataChangeImportance.Normal);
    }

} // ShopInventory
