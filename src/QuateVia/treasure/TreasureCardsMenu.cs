using System.Collections.Generic;
using UnityEngine;
using QuateVia.ui.menus;
using QuateVia.game;
using QuateVia.adventuremap;
using QuateVia.player;

/**
* Handles behaviour for the Menu that shows the cards that you get as rewards and lets the user
* add them to the player collection
* Also handles how the random card is chosen
*/
namespace QuateVia.treasure
{
    public class TreasureCardsMenu : BaseMenu
    {
        /// <summary>
        /// The parent transform for the cards we will instantiate
        /// </summary>
        public Transform cardsHolder;
        /// <summary>
        /// Reference to the close button, that will be disabled when the close listener is invoked
        /// </summary>
        public UnityEngine.UI.Button closeButton;
        /// <summary>
        /// Invoked when the close button is clicked
        /// </summary>
        public DefaultDelegate closeListener;

        /// <summary>
        /// Prefab for the GenericSticker. This is used to build sticker collectible cards
        /// </summary>
        private GameObject stickerCardPrefab;

        internal override void OnShowMenu()
        {
            // On occasion this does not update properly until we activate it here at the correct time
            cardsHolder.GetComponent<UnityEngine.UI.ContentSizeFitter>().enabled = true;
            cardsHolder.GetComponent<UnityEngine.UI.LayoutGroup>().enabled = true;
        }

        /// <summary>
        /// Returning true here consumes the ESC press, so this menu cannot be closed with ESC.
        /// </summary>
        internal override bool HandleESCPress()
        {
            // Disable the ESC button on this menu
            return true;
        }

        #region Get Random Card

        /// <summary>
        /// Searches for a random reward color you don't have in your collection and returns it
        /// Returns default card if every reward color is already present in player's collection
        /// </summary>
        public ColorCardInfo GetRandomColorCard()
        {
            // First create a list of cards we know the player has, so we can exclude them
            List<int> colorCardList = PlayerHandler.CurrentPlayer.avatarColors.GetUnlockedColorIDs();

            // Iterate over colors and add the possible cost 1 cards to the list
            List<ColorCardInfo> possibleCards = new List<ColorCardInfo>();
            foreach (ColorCardInfo colorInfo in ColorsMap.Instance.GetColors())
            {
                if (!colorInfo.rewardColor)
                    continue;
                if (colorCardList.Contains(colorInfo.prefabID))
                    continue;

                possibleCards.Add(colorInfo);
            }

            // When every reward colour is already unlocked, the default card is returned, and
            // PrepareCards skips it because its prefabID is 0.
            if (possibleCards.Count <= 0)
                return ColorCardInfo.defaultCard;

            int lucky_color_index = Random.Range(0, possibleCards.Count);
            return possibleCards[lucky_color_index];
        }
        /// <summary>
        /// Picks a random card that may be given as a reward and returns it
        /// Returns default card if there are no possible reward cards
        /// </summary>
        public CardInfo GetRandomItemCard()
        {

            List<CardInfo> possibleCards = new List<CardInfo>();
            CardsMap.Instance.GetFilteredCardInfoList(ref possibleCards);

            // iterate over cards and add the ones you might get to the list
            List<CardInfo> randomizeCandidates = new List<CardInfo>();
            for (int i = 0; i < possibleCards.Count; i++)
            {
                CardInfo card = possibleCards[i];
                // Pets, colour-unlock cards and cards without the PossibleReward feature are never
                // given by the random item roll.
                if (card.cardCategory == CardCategory.PETS)
                    continue;
                if ((card.features & CardFeature.AvatarColorUnlock) == CardFeature.AvatarColorUnlock)
                    continue;
                if ((card.features & CardFeature.PossibleReward) != CardFeature.PossibleReward)
                    continue;

                // if the player is playing the adventure map then skip blacklisted cards
                if (AdventureMapLevelSelector.IsPlayingAdventureMap() && AdventureMapLevelSelector.IsCardBlacklisted(card.prefabID))
                    continue;

                randomizeCandidates.Add(card);
            }

            if (randomizeCandidates.Count <= 0)
                return CardInfo.defaultCard;

            // The bunny is added after the empty check, so a list with no other candidates still
            // returns the default card rather than the bunny.
            if (AdventureMapLevelSelector.IsPlayingAdventureMap())
            {
                // Add the bunny card multiple times to increase the chances
                CardInfo bunny = CardsMap.Instance.GetCardInfo(371354957);
                // Three extra bunny entries are added on the adventure map. With 10 candidates,
                // the bunny fills 3 of 13 slots, about 23%, or 4 of 13 if it was already a
                // candidate.
                for (int i = 0; i < 3; ++i)
                {
                    randomizeCandidates.Add(bunny);
                }
            }

            // The actual randomization
            int lucky_card_index = Random.Range(0, randomizeCandidates.Count);

            return randomizeCandidates[lucky_card_index];
        }

        public StickerInfo GetRandomSticker()
        {
            List<StickerInfo> stickers = StickersMap.Instance.stickers;
            // This assumes the sticker list is not empty; with no stickers, the index is out of
            // range and this throws.
            return stickers[Random.Range(0, stickers.Count)];
        }

        #endregion

        #region Prepare Cards
        /// <summary>
        /// Gets the list of cards the player should see as the reward
        /// This uses a few random factors to pick the reward cards
        /// and fills the rest with sticker cards
        /// </summary>
        public List<Card> PrepareCards(TreasureContents treasureContents)
        {
            int totalCards = treasureContents.totalCards;
            // A chest always deals at least one card, even when totalCards is zero or negative.
            if (totalCards <= 0)
            {
                totalCards = 1;
            }

            List<Card> prepared_cards = new List<Card>();

            // Add predetermined rewards first
            if (treasureContents.predeterminedCards != null)
            {
                int predIndex = 0;
                // Predetermined cards beyond totalCards are dropped, so they can fill the whole
                // chest and shut out the random rewards.
                int predNum = Mathf.Min(treasureContents.predeterminedCards.Length, totalCards);
                for (; predIndex < predNum; ++predIndex)
                {
                    Card predeterminedCard = treasureContents.predeterminedCards[predIndex];
                    prepared_cards.Add(predeterminedCard);
                    Debug.Log("Added predetermined reward card " + predeterminedCard.prefabID);
                }
            }

            // color avatar unlock.
            if (UnityEngine.Random.value < 0.07f)
            {
                ColorCardInfo colorcardinfo = GetRandomColorCard();

                // A prefabID of 0 marks the default card, meaning no colour was left to unlock.
                if (colorcardinfo.prefabID != 0)
                {
                    Card colorCard = ColorsMap.CreateCardInstance(colorcardinfo, null);
                    prepared_cards.Add(colorCard);
                    Debug.Log("Added color unlock reward " + colorcardinfo.prefabID);
                }
            }

            // Other cards
            if (prepared_cards.Count < totalCards)
            {
                CardInfo otherinfo = GetRandomItemCard();

                if (otherinfo.prefabID != 0)
                {
                    Card otherCard = CardsMap.Instance.GetCard(otherinfo);
                    prepared_cards.Add(otherCard);
                    Debug.Log("Added item reward " + otherinfo.prefabID);
                }
            }

            // Chance for a money card
            if (prepared_cards.Count < totalCards)
            {
                if (treasureContents.moneyCardID != 0)
                {
                    if (Random.value < 0.3f)
                    {
                        Card moneyCard = CardsMap.Instance.GetCard(treasureContents.moneyCardID);
                        prepared_cards.Add(moneyCard);
                        Debug.Log("Added money bag reward");
                    }
                }
            }

            // Rest with sticker cards, because they're basically filler
            while (prepared_cards.Count < totalCards)
            {
                StickerInfo info = GetRandomSticker();
                Card stickerCard = CreateStickerCard(info);
                prepared_cards.Add(stickerCard);
                Debug.Log("Added sticker reward " + info.spriteName);
            }

            return prepared_cards;
        }

        private Card CreateStickerCard(StickerInfo stickerInfo)
        {
            if (stickerCardPrefab == null)
            {
                // The prefab is loaded once and cached for later sticker cards.
                stickerCardPrefab = Resources.Load<GameObject>("GenericStickerCard");
            }

            GameObject cardGO = GameObject.Instantiate(stickerCardPrefab);
            // Sticker cards are hidden from the hierarchy view while they are created.
            cardGO.hideFlags = HideFlags.HideInHierarchy;
            Card card = cardGO.GetComponent<Card>();
            card.name = "StickerCard_" + stickerInfo.spriteName;

            StickerCard stickerCard = cardGO.GetComponent<StickerCard>();
            stickerCard.stickerInfo = stickerInfo;

            return card;
        }

        #endregion

        /// <summary>
        /// Invoke the close listener and disable the close button
        /// </summary>
        public void InvokeCloseListener()
        {
            // The close button is disabled before the listener runs, so a second click cannot call
            // it again.
            closeButton.interactable = false;
            if (closeListener != null)
            {
                closeListener();
            }
        }
    }
}
