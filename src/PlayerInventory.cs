/*
 * Keeps the player's owned cards as a list of CardInfo and converts that list to and from a list
 * of prefab IDs. Cards come in through the two AddCard overloads, which also record first-acquire
 * tutorial keys; the Card overload also uses use-on-acquire cards and grants points. Deserialize
 * rebuilds entries through CardsMap. IDs it cannot resolve are kept aside so Serialize writes them
 * back instead of dropping them.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using QuateVia.game;
using QuateVia.ValtaNix.serialization;
using QuateVia.player;

public class PlayerInventory : IGraphoSerializable {

    // Cards in this list are currently not existing
    private List<int> nonExistingItems = null;

    /// <summary>
	/// List of cards - these can be spawned to game world by player
	/// </summary>
	private List<CardInfo> m_cards = new List<CardInfo>();

    /**
         * Constructor
         */
    public PlayerInventory() {

    }

    /**
     * Gets Cards list, note that this returns a copy
     */
    public List<CardInfo> GetCardList() {

        return new List<CardInfo>(m_cards);
    }

    /// <summary>
    /// With permanentOnly false, every card's prefabID is returned in list order, duplicates
    /// included; with true, only cards whose IsPermanent() returns true are included.
    /// </summary>
    public List<int> GetCardPrefabIDsList(bool permanentOnly = false) {

        List<int> returnList = new List<int>(m_cards.Count);

        foreach (CardInfo card in m_cards) {

            if (!permanentOnly || card.IsPermanent()) {
                returnList.Add(card.prefabID);
            }
        }

        return returnList;
    }

    /// <summary>
    /// Gets items based on given category
    /// </summary>
    internal List<CardInfo> GetCardsOfCategory(CardCategory cardCategory) {

        var cardList = new List<CardInfo>();

        for (int i = 0; i < m_cards.Count; i++) {

            var card = m_cards[i];

            // A card matches when it carries every bit of the requested category, so asking for
            // A|B skips a card flagged only A, and a zero category matches all cards.
            if ((card.cardCategory & cardCategory) == cardCategory) {
                cardList.Add(card);
            }
        }

        return cardList;
    }

    /**
     * Adds new card to inventory, does not perform public use, avoid this if card is PUBLIC!
     */
    public void AddCard(CardInfo card) {

        UpdateTutorial(card);
        m_cards.Add(card);
    }

    public bool HasCard(int cardID) {

        // This is a linear search on prefabID only, and it returns true if at least one copy is
        // held.
        return m_cards.FindIndex((card) => {

            return card.prefabID == cardID;

        }) >= 0;
    }

    private void UpdateTutorial(CardInfo card) {
        if (QuateVia.player.PlayerHandler.CurrentPlayer != null) {

            // These are exact equality tests, so a card whose category combines several flags sets
            // none of these keys.
            if (card.cardCategory == CardCategory.INGAME ||
                card.cardCategory == CardCategory.INVENTORY ||
                card.cardCategory == CardCategory.MAP) {

                QuateVia.player.PlayerHandler.CurrentPlayer.progress.AddToList<TutorialKey>(QuateVia.player.ProgressID.playerTutorial,
                    TutorialKey.FirstUsableAcquired,
                    unique: true);
            } else if (card.cardCategory == CardCategory.WEARABLE) {
                QuateVia.player.PlayerHandler.CurrentPlayer.progress.AddToList<TutorialKey>(QuateVia.player.ProgressID.playerTutorial,
                    TutorialKey.FirstWearableAcquired,
                    unique: true);
            } else if (card.cardCategory == CardCategory.PETS) {
                QuateVia.player.PlayerHandler.CurrentPlayer.progress.AddToList<TutorialKey>(QuateVia.player.ProgressID.playerTutorial,
                    TutorialKey.FirstPetAcquired,
                    unique: true);
            }
        }
    }

    /**
     * Adds new card to inventory, uses it right away if it is used on acquire and disableUse is false
     * Always returns true
     */
    public bool AddCard(Card card, bool disableUse = false) {

        if (card != null) {

            if (disableUse == false && card.Category == CardCategory.USE_ON_ACQUIRE) {
                card.Use();
            }

            // Cards with prefabID 0 are still used above but are never stored, get no tutorial key
            // and give no points.
            if (card.prefabID != 0) {

                CardInfo cardInfo = card.GetCardInfo();

                UpdateTutorial(cardInfo);

                m_cards.Add(cardInfo);

                // Point reward for a new item
                if (QuateVia.player.PlayerHandler.CurrentPlayer != null) {
                    // Each stored card adds 1000 points, including duplicates.
                    QuateVia.player.PlayerHandler.CurrentPlayer.ChangeGraphoPointsCount(1000);
                }
            }
        }

        return true;
    }

    /**
     * Removes a card from inventory
     */
    public bool RemoveCard(CardInfo card) {

        // Only the first entry that IndexOf finds equal is removed.
        int index = m_cards.IndexOf(card);

        if (index >= 0) {

            RemoveCardAt(index);

            return true;
        }

        return false;
    }


    public void RemoveCardAt(int index) {

        // Thread safety
        lock (m_cards) {

            m_cards.RemoveAt(index);
        }
    }

    public byte[] Serialize() {

        List<int> cardIds = null;

        lock (m_cards) {

            cardIds = new List<int>(m_cards.Count);

            for (int i = 0; i < m_cards.Count; i++) {

                cardIds.Add(m_cards[i].prefabID);
            }
        }

        // Unresolved IDs are appended after the known cards, so a load-save round trip keeps them
        // but moves them to the end: loading 7,99,8 with 99 unknown saves 7,8,99.
        if (nonExistingItems != null) {
            for (int i = 0; i < nonExistingItems.Count; i++) {
                cardIds.Add(nonExistingItems[i]);
            }
        }

        return ProtoSerializer.SerializeProtoObject(cardIds);
    }

    public void Deserialize(byte[] data) {

        if (data == null || data.Length <= 0) return;

        List<int> cardIds = ProtoSerializer.DeserializeProtoObject<List<int>>(data);

        // Loaded entries are appended to whatever the inventory already holds, because the list is
        // not cleared first.
        if (cardIds != null && cardIds.Count > 0) {

            for (int i = 0; i < cardIds.Count; i++) {

                int prefabID = cardIds[i];

                CardInfo card = QuateVia.game.CardsMap.Instance.GetCardInfo(prefabID);

                // CardsMap signals an unknown ID by returning prefabID 0.
                if (card.prefabID != 0) {
                    m_cards.Add(card);
                } else {
                    if (nonExistingItems == null) nonExistingItems = new List<int>();

                    nonExistingItems.Add(prefabID);
                }
            }
        }
    }

    public GraphoSerializableID GetSerializableID() {
        return GraphoSerializableID.PlayerInventory;
    }
}
