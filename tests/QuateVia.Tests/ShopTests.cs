// The jobs of the shop, inventory, avatar, pet, treasure and sticker classes. The cards are the
// ones in QuateVia/Resources/CardsMap.txt.
using System;
using System.IO;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.ingame;
using QuateVia.pets;
using QuateVia.player;
using QuateVia.treasure;
using QuateVia.user;
using UnityEngine;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public class ShopTests
    {
        private const int LEVEL_CARD = -1001;
        private const int RED_CAP_CARD = -1002;
        private const int RED_CAP_ITEM = -2001;
        private const int PUPPY_CARD = -1003;
        private const int STAR_STICKER_CARD = -1004;

        /// <summary>
        /// The game's settings, the card data of QuateVia/Resources and a new local player who is the
        /// current player, in a new data folder.
        /// </summary>
        private static Player StartGame()
        {
            Engine.Reset();
            Engine.LogToConsole = false;
            Engine.DataRoot = Path.Combine(Path.GetTempPath(), "quatevia-shop-" + Guid.NewGuid().ToString("N"));
            Engine.ResourcesRoot = FindResources();
            GameSettings.LoadSettings(GameID.Ekapeli_Alku);
            PlayerHandler.ClearCacheForTesting();
            UserHandler.CreateInstance();
            Loom.Initialize();
            PlayerDataSaver.CreateInstance();
            CardsMap.ForceInit();
            WearableItems.ForceInit();
            GameHandler.CreateInstance();

            // Registered as the creation form's avatar step does: a local player, saved in the group.
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = "Aino";
            PlayerHandler.RegisterNewPlayer(player, new System.Collections.Generic.List<long>(), (result, p, oldID, newID) => { });
            Engine.Step(2);
            PlayerHandler.CurrentPlayer = player;
            return player;
        }

        private static string FindResources()
        {
            DirectoryInfo dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "QuateVia", "Resources")))
            {
                dir = dir.Parent;
            }
            return Path.Combine(dir.FullName, "QuateVia", "Resources");
        }

        private static PlayerInventory Inventory(Player player)
        {
            return player.progress.GetSetting(ProgressID.playerInventory, new PlayerInventory());
        }

        private static void GiveCard(Player player, int cardID)
        {
            TreasureCard.AddCardToPlayerProfile(CardsMap.Instance.GetCard(cardID), true);
        }

        [Fact]
        public void ATreasuresCardsGoIntoTheInventoryAndAreKeptWithThePlayersData()
        {
            Player player = StartGame();

            GiveCard(player, LEVEL_CARD);
            GiveCard(player, PUPPY_CARD);
            PlayerDataSaver.Instance.SaveToDisk();

            PlayerHandler.ClearCacheForTesting();
            Player loaded = PlayerHandler.LoadPlayer(player.playerID);
            loaded.LoadLocalData();
            Assert.Equal(new[] { LEVEL_CARD, PUPPY_CARD }, Inventory(loaded).GetCardPrefabIDsList().ToArray());
        }

        [Fact]
        public void ALevelCardIsUsedUpAndItsActionWaitsForTheNextLevel()
        {
            Player player = StartGame();
            GiveCard(player, LEVEL_CARD);
            GiveCard(player, LEVEL_CARD);
            Card card = CardsMap.Instance.GetCard(LEVEL_CARD);

            Assert.True(card.Use());
            Assert.Single(Inventory(player).GetCardList());
            Assert.NotNull(GameHandler.Instance.ActiveLevelCardAction);

            // A second level card waits until the first one's level has started.
            Assert.False(card.Use());
            Assert.Single(Inventory(player).GetCardList());
        }

        [Fact]
        public void ACardThatIsNotInTheInventoryIsRefused()
        {
            Player player = StartGame();

            Assert.False(CardsMap.Instance.GetCard(LEVEL_CARD).Use());
            Assert.Null(GameHandler.Instance.ActiveLevelCardAction);
        }

        [Fact]
        public void AWearableCardDressesTheAvatarAndUndressesItOnTheNextUse()
        {
            Player player = StartGame();
            GiveCard(player, RED_CAP_CARD);
            Card card = CardsMap.Instance.GetCard(RED_CAP_CARD);

            Assert.True(card.Use());
            Assert.Contains(RED_CAP_ITEM, player.avatarSettings.GetEquippedItems());
            Assert.True(card.Use());
            Assert.DoesNotContain(RED_CAP_ITEM, player.avatarSettings.GetEquippedItems());
            // Wearables are permanent: the card stays in the inventory.
            Assert.Equal(new[] { RED_CAP_CARD }, Inventory(player).GetCardPrefabIDsList().ToArray());
        }

        [Fact]
        public void APetCardMakesThePetThePlayersAndTheNextUseSendsItAway()
        {
            Player player = StartGame();
            GiveCard(player, PUPPY_CARD);
            Card card = CardsMap.Instance.GetCard(PUPPY_CARD);

            Assert.True(card.Use());
            Assert.Equal(PUPPY_CARD, PlayerPets.CurrentPlayerPetID);
            Assert.True(card.Use());
            Assert.Equal(0, PlayerPets.CurrentPlayerPetID);
        }

        [Fact]
        public void NoMorePetsAreGivenOnceThePlayerHasEveryPet()
        {
            Player player = StartGame();
            PlayerPets.ForceInit();
            int owned;
            Assert.True(PlayerPets.CanGivePets(player, out owned));

            GiveCard(player, PUPPY_CARD);

            Assert.False(PlayerPets.CanGivePets(player, out owned));
            Assert.Equal(1, owned);
        }

        [Fact]
        public void AStickerCardPutsItsStickerInTheStickerBookWhenItIsGot()
        {
            Player player = StartGame();

            Inventory(player).AddCard(CardsMap.Instance.GetCard(STAR_STICKER_CARD));

            StickerBook book = player.progress.GetSetting<StickerBook>(ProgressID.stickerBook, null);
            Assert.Equal(new[] { 5 }, book.PendingStickers.ToArray());
        }
    }
}
