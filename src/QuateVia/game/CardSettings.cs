/*
 * Describes which card categories and features are available and which card IDs are excluded, plus
 * a coin and chest pair for new players.
 */
namespace QuateVia.game
{
    public struct NewPlayerReward
    {
        public int initialCoins;
        public string initialTreasureChestPrefab;

        public NewPlayerReward(int coins, string treasureChestPrefab)
        {
            initialCoins = coins;
            initialTreasureChestPrefab = treasureChestPrefab;
        }
    }

    public class CardSettings
    {
        internal CardSettings()
        {
            // Casting -1 sets every bit of each flags enum, so all categories and features start
            // enabled before KnowledgeCards is cleared from the categories.
            availableCardCategories = (CardCategory)(-1);
            availableCardFeatures = (CardFeature)(-1);
            availableCardCategories &= ~CardCategory.KnowledgeCards;
        }

        public CardCategory availableCardCategories
        {
            get;
            internal set;
        }
        public CardFeature availableCardFeatures
        {
            get;
            internal set;
        }
        public System.Collections.Generic.List<int> BlacklistedCardIDs { get; private set; }

        protected internal void BlacklistCardIDs(params int[] cardIDs)
        {
            // The list is created on the first call, so BlacklistedCardIDs stays null until then,
            // and repeated IDs are kept.
            if (BlacklistedCardIDs == null)
                BlacklistedCardIDs = new System.Collections.Generic.List<int>();
            BlacklistedCardIDs.AddRange(cardIDs);
        }
    }
}
