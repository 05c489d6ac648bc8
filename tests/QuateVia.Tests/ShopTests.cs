// The jobs of the shop, inventory, avatar, pet, treasure and sticker classes, through the game's
// screens as their scenes hold them (the held forms of QuateVia/Resources/Scenes, opened from the
// level selector; the others described below in the stand-in's prefab form): buying in the
// shop screen (too few coins refused, an owned permanent card not sold again); using the
// inventory's cards (a coins booster from the use button, a level card at the next level's start,
// a trial card in a trial); dressing the avatar (wearables from the equip popup, bought colours
// from the colour chooser); pets; opening a treasure chest; the sticker book and its shop; and
// that all of it is kept with the player's data. The cards are the ones in
// QuateVia/Resources/CardsMap.txt.
using System;
using System.IO;
using System.Text.Json;
using QuateVia;
using QuateVia.adaptation;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.avatar;
using QuateVia.avatar.customization;
using QuateVia.avatar.items;
using QuateVia.game;
using QuateVia.game.Logging;
using QuateVia.game.Reward;
using QuateVia.ingame;
using QuateVia.levelselector;
using QuateVia.levelselector.map;
using QuateVia.levelselector.stars;
using QuateVia.pets;
using QuateVia.Protobuf.Player;
using QuateVia.player;
using QuateVia.treasure;
using QuateVia.user;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    public class ShopTests : IDisposable
    {
        private const int LEVEL_CARD = -1001;
        private const int RED_CAP_CARD = -1002;
        private const int RED_CAP_ITEM = -2001;
        private const int PUPPY_CARD = -1003;
        private const int STAR_STICKER_CARD = -1004;
        private const int COINS_CARD = -1005;
        private const int TRIAL_CARD = -1006;
        private const int YELLOW_CLOTHES_COLOR = -3002;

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
            ModuleTime.CreateInstance();
            Ekapeli.CreateInstance();

            // Registered as the creation form's avatar step does: a local player, saved in the group.
            Player player = new Player(PlayerHandler.GetUniqueTempPlayerID());
            player.playerName = "Aino";
            PlayerHandler.RegisterNewPlayer(player, new System.Collections.Generic.List<long>(), (result, p, oldID, newID) => { });
            Engine.Step(2);
            PlayerHandler.CurrentPlayer = player;
            return player;
        }

        /// <summary>
        /// The saver outlives a test: what this test's player changed is written now, into this
        /// test's folder, not into the next test's.
        /// </summary>
        public void Dispose()
        {
            if (PlayerDataSaver.Instance != null)
            {
                PlayerDataSaver.Instance.SaveToDisk();
            }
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

        /// <summary>
        /// Opens a screen with its opener on the stars level selector (Buttons/ShopButton,
        /// Buttons/StickerBookButton), as the player opens it there.
        /// </summary>
        private static T OpenFromLevelSelector<T>(string opener) where T : GameModule
        {
            Game.Instance.ActivateModule(SceneName.StarsLevelSelector);
            Assert.True(Engine.RunUntil(() => GameModule.FindModule<StarsLevelSelector>() != null && GInput.inputEnabled, 600));
            Click(GameModule.FindModule().transform.Find("Buttons/" + opener));
            T screen = null;
            Assert.True(Engine.RunUntil(() => (screen = GameModule.FindModule<T>()) != null && GInput.inputEnabled, 600));
            return screen;
        }

        /// <summary>
        /// Opens the shop screen and waits until its shelf holds the cards.
        /// </summary>
        private static ShopScreen OpenShop()
        {
            ShopScreen shop = OpenFromLevelSelector<ShopScreen>("ShopButton");
            GameObject loading = shop.transform.Find("Loading").gameObject;
            Assert.True(Engine.RunUntil(() => !loading.activeSelf, 300));
            return shop;
        }

        private static void Click(Component target)
        {
            ExecuteEvents.Execute(target.gameObject, new PointerEventData(EventSystem.current), ExecuteEvents.pointerClickHandler);
        }

        [Theory]
        [InlineData(60, true)]
        [InlineData(49, false)]
        public void TheShopSellsACardForItsPriceAndRefusesItForTooFewCoins(int coins, bool bought)
        {
            Player player = StartGame();
            player.progress.ChangeCoinCount(coins);
            ShopScreen shop = OpenShop();

            ShopCard redCap = shop.cardSelector.ShopCards.currentCards.Find(c => c.Card.prefabID == RED_CAP_CARD);
            Assert.Equal(50, redCap.Price);
            Assert.Equal(!bought, redCap.TooExpensive);
            Click(redCap.button);
            Assert.True(Engine.RunUntil(() => shop.cardSelector.State == ShowCardSelector.CardState.VISIBLE, 120));
            Click(shop.cardSelector.transform.Find("Buy").GetComponent<Button>());
            Engine.Step(2);

            Assert.Equal(bought ? coins - 50 : coins, player.progress.CoinCount);
            Assert.Equal(bought, Inventory(player).HasCard(RED_CAP_CARD));
            Assert.Equal(bought, redCap.SoldOut);
        }

        /// <summary>
        /// The shop's buttons, clicked through the event system: the inventory's cards and
        /// wearables, the pause menu, and exit (the open inventory first, then the shop).
        /// </summary>
        [Fact]
        public void TheShopsButtonsOpenTheInventorysTabsAndThePauseMenuAndExit()
        {
            Player player = StartGame();
            GiveCard(player, COINS_CARD);
            GiveCard(player, RED_CAP_CARD);
            ShopScreen shop = OpenShop();

            Click(shop.inventoryButton);
            Assert.Equal(COINS_CARD, Assert.Single(shop.inventory.Contents.currentItems).Card.prefabID);
            Click(shop.avatarButton);
            Assert.Equal(RED_CAP_CARD, Assert.Single(shop.inventory.Contents.currentItems).Card.prefabID);
            // A frame after the inventory opens, the exit button closes only the inventory.
            Engine.Step();
            Click(shop.exitButton.transform);
            Engine.Step();
            Assert.False(shop.inventory.gameObject.activeSelf);
            Assert.Same(shop, GameModule.FindModule());

            Click(shop.menuButton);
            Assert.NotNull(MenuManager.Instance.GetTopmostMenu().GetComponent<QuateVia.ui.menus.PauseMenu>());
            Assert.False(shop.exitButton.GetComponent<Button>().interactable);
            Click(MenuManager.Instance.GetTopmostMenu().transform.Find("Buttons/ContinueButton"));
            Click(shop.exitButton.transform);
            Assert.True(Engine.RunUntil(() => UnityEngine.SceneManagement.SceneManager.GetActiveScene().name == BaseLevelSelector.DefaultLevelSelectorType.ToString(), 600));
        }

        [Theory]
        [InlineData(typeof(MapShopPawn), typeof(ShopScreen))]
        [InlineData(typeof(StickerBookPawn), typeof(StickerBookModule))]
        public void AfterAPassedLevelTheMapsShopAndStickerBookPawnsOpenTheirScreens(Type pawn, Type screen)
        {
            Player player = StartGame();
            // The start's edition, whose map places both pawns after the first passed level.
            GameSettings.LoadSettings(GameID.SPELLO_EKAPELI);
            ResourceList.ForceInit();
            GameLevels.CreateInstance();
            player.playedLevels.AddTimes("Practice:1", 1, 1);
            BaseLevelSelector.StartLevelSelector();
            Assert.True(Engine.RunUntil(() => MapScreen.Instance != null && MapScreen.Instance.EnableInputs, 1200));
            MapScreen.Instance.levelCreator.LastLevel.levels.Pawns.Find(pawn.IsInstanceOfType).GetComponent<EventDispatcher>().NotifyMouseClicked();
            Assert.True(Engine.RunUntil(() => screen.IsInstanceOfType(GameModule.FindModule()), 1200));
        }

        [Fact]
        public void APermanentCardThePlayerOwnsIsNotSoldAgain()
        {
            Player player = StartGame();
            GiveCard(player, RED_CAP_CARD);
            GiveCard(player, LEVEL_CARD);
            ShopScreen shop = OpenShop();

            System.Collections.Generic.List<ShopCard> shelf = shop.cardSelector.ShopCards.currentCards;
            Assert.DoesNotContain(shelf, c => c.Card.prefabID == RED_CAP_CARD);
            // A level card is used up, so one more can be bought.
            Assert.Contains(shelf, c => c.Card.prefabID == LEVEL_CARD);
        }

        [Fact]
        public void ABoughtColourIsOfferedDressesTheAvatarAndIsKept()
        {
            Player player = StartGame();
            // Bought as the shop buys: a colour card is used as it goes into the inventory.
            Card colourCard = ColorsMap.Instance.CreateCardInstance(CardsMap.Instance.GetCardInfo(YELLOW_CLOTHES_COLOR));
            Inventory(player).AddCard(colourCard, false);
            // The avatar screen dresses the player that it is given, as the creation form gives it.
            QuateVia.playercreation.BasePlayerCreationForm.newPlayer = player;
            Game.Instance.ActivateModule(SceneName.PlayerAvatarCustomization);
            Assert.True(Engine.RunUntil(() => GameModule.FindModule<PlayerAvatarCustomization>() != null && GInput.inputEnabled, 600));
            Engine.Step(2);
            ClothesColorChooser chooser = GameModule.FindModule().GetComponentInChildren<ClothesColorChooser>();
            Assert.Equal(new System.Collections.Generic.SortedSet<int>(AvatarColors.DEFAULT_CLOTHES_COLOR_IDS) { YELLOW_CLOTHES_COLOR },
                new System.Collections.Generic.SortedSet<int>(ColorButtons(chooser).ConvertAll(b => b.colorUnlock.prefabID)));
            ColorSelectionButton yellow = ColorButtons(chooser).Find(b => b.colorUnlock.prefabID == YELLOW_CLOTHES_COLOR);
            Click(yellow);
            Assert.Equal(YELLOW_CLOTHES_COLOR, player.avatarSettings.ClothesColorPrefabID);

            PlayerDataSaver.Instance.SaveToDisk();
            PlayerHandler.ClearCacheForTesting();
            Player loaded = PlayerHandler.LoadPlayer(player.playerID);
            loaded.LoadLocalData();
            Assert.True(loaded.avatarColors.IsClothesColorUnlocked(YELLOW_CLOTHES_COLOR));
            Assert.Equal(YELLOW_CLOTHES_COLOR, loaded.avatarSettings.ClothesColorPrefabID);
        }

        [Fact]
        public void AnotherPlayerGivenToTheColourChoosersIsShownItsOwnColour()
        {
            QuateVia.playercreation.BasePlayerCreationForm.newPlayer = StartGame();
            Game.Instance.ActivateModule(SceneName.PlayerAvatarCustomization);
            Assert.True(Engine.RunUntil(() => GameModule.FindModule<PlayerAvatarCustomization>() != null && GInput.inputEnabled, 600));
            Engine.Step(2);
            PlayerAvatarCustomization screen = GameModule.FindModule<PlayerAvatarCustomization>();
            ClothesColorChooser chooser = screen.GetComponentInChildren<ClothesColorChooser>();
            // Another player with as many clothes colours, wearing another of them than the first.
            Player other = new Player(PlayerHandler.GetUniqueTempPlayerID());
            other.avatarSettings.ClothesColorPrefabID = AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[2];
            screen.colorChoosers.SetPlayer(other);
            screen.playerAvatar.playerAvatarSettings = other.avatarSettings;
            chooser.gameObject.SetActive(false);
            chooser.gameObject.SetActive(true);
            Assert.Equal(AvatarColors.DEFAULT_CLOTHES_COLOR_IDS[2], chooser.selectionHighlight.parent.GetComponent<ColorSelectionButton>().colorUnlock.prefabID);
        }

        private static System.Collections.Generic.List<ColorSelectionButton> ColorButtons(ClothesColorChooser chooser)
        {
            return new System.Collections.Generic.List<ColorSelectionButton>(chooser.colorsHolder.GetComponentsInChildren<ColorSelectionButton>());
        }

        private static StickerBookModule OpenStickerBook()
        {
            StickerBookModule book = OpenFromLevelSelector<StickerBookModule>("StickerBookButton");
            Assert.True(Engine.RunUntil(() => book.AllowInputs, 600));
            return book;
        }

        [Fact]
        public void AGotStickerIsPlacedInTheStickerBookAndKept()
        {
            Player player = StartGame();
            Inventory(player).AddCard(CardsMap.Instance.GetCard(STAR_STICKER_CARD));
            StickerBookModule module = OpenStickerBook();

            // The pending sticker waits on the buy panel until the player clicks it onto the page.
            StickerObject sticker = module.stickerShop.stickerbuyPanel.GetComponentInChildren<StickerObject>();
            Assert.Equal(5, sticker.StickerID);
            Click(sticker.GetComponent<Button>());
            Engine.Step(2);
            Assert.Same(module.stickerObjectContainer, sticker.transform.parent);

            PlayerDataSaver.Instance.SaveToDisk();
            PlayerHandler.ClearCacheForTesting();
            Player loaded = PlayerHandler.LoadPlayer(player.playerID);
            loaded.LoadLocalData();
            StickerBook book = loaded.progress.GetSetting<StickerBook>(ProgressID.stickerBook, null);
            Assert.Empty(book.PendingStickers);
            Assert.Equal(5, Assert.Single(book.pages[0].stickers).stickerID);
        }

        [Theory]
        [InlineData(10, true)]
        [InlineData(9, false)]
        public void TheStickerShopSellsAStickerForItsPriceAndRefusesItForTooFewCoins(int coins, bool bought)
        {
            Player player = StartGame();
            player.progress.ChangeCoinCount(coins);
            StickerBookModule module = OpenStickerBook();

            module.ToggleShop();
            Engine.Step(2);
            StickerObject star = module.stickerShop.stickerContainer.GetComponentInChildren<StickerObject>();
            Assert.Equal(10, star.Price);
            Click(star.GetComponent<Button>());
            Engine.Step(2);

            Assert.Equal(bought ? 0 : coins, player.progress.CoinCount);
            StickerBook book = player.progress.GetSetting<StickerBook>(ProgressID.stickerBook, null);
            Assert.Equal(bought ? new[] { 5 } : new int[0], book.PendingStickers.ToArray());
        }

        /// <summary>
        /// The sticker book's buttons, clicked through the event system. A new page is offered once
        /// the last page holds five stickers: it is refused for too few coins, bought for its price
        /// and turned to; the previous and next page buttons turn the pages (each turn ends by
        /// itself); the shop's toggle opens the sticker shop.
        /// </summary>
        [Fact]
        public void TheStickerBooksButtonsBuyAPageForItsPriceTurnThePagesAndOpenTheShop()
        {
            Player player = StartGame();
            player.progress.ChangeCoinCount(99);
            var full = new StickerBook();
            full.pages.Add(new ProtoStickerBook.ProtoStickerBookPage { pageBackground = "Meadow", stickers = new System.Collections.Generic.List<ProtoStickerBook.ProtoSticker>() });
            for (int i = 0; i < 5; i++)
            {
                full.pages[0].stickers.Add(new ProtoStickerBook.ProtoSticker { stickerID = 5, position = new QuateVia.Protobuf.GameObject.ProtoVector3() });
            }
            full.Save();
            StickerBookModule module = OpenStickerBook();

            Click(module.newPageButton);
            Assert.Equal(99, player.progress.CoinCount);
            player.progress.ChangeCoinCount(1);
            Click(module.newPageButton);
            Assert.Equal(2, player.progress.GetSetting<StickerBook>(ProgressID.stickerBook, null).pages.Count);
            Assert.Equal(0, player.progress.CoinCount);
            Assert.Equal(1, module.lastVisitedPageNumber);
            AssertTheTurnEnds(module, "Sea", 0);
            Click(module.previousPageButton);
            Assert.Equal(0, module.lastVisitedPageNumber);
            AssertTheTurnEnds(module, "Meadow", 5);
            Click(module.nextPageButton);
            Assert.Equal(1, module.lastVisitedPageNumber);
            AssertTheTurnEnds(module, "Sea", 0);

            Click(module.stickerShop.toggleShopButton);
            Assert.True(module.stickerShop.IsOpen);
        }

        /// <summary>
        /// A page turn ends by itself within a few seconds, through its animation's events: the front
        /// leaf is hidden, the buttons answer again, and the main page shows the page turned to.
        /// </summary>
        private static void AssertTheTurnEnds(StickerBookModule module, string background, int stickers)
        {
            Assert.False(module.AllowInputs);
            Assert.True(Engine.RunUntil(() => module.AllowInputs, 300));
            Assert.False(module.frontPage.activeSelf);
            Assert.Equal(background, module.pageBackground.material.mainTexture.name);
            Assert.Equal(stickers, module.stickerObjectContainer.childCount);
        }

        /// <summary>
        /// A treasure chest holding a level card and a puppy, and the card it deals them on.
        /// </summary>
        private const string TREASURE_CHEST = @"{
  ""name"": ""TreasureChest"",
  ""components"": [
    { ""type"": ""Animator"" },
    { ""type"": ""QuateVia.treasure.TreasureChest"", ""fields"": {
        ""cardPrefab"": { ""ref"": ""Templates/TreasureCard"" },
        ""treasureContents"": { ""totalCards"": 2, ""moneyCardID"": 0,
            ""predeterminedCards"": [ { ""resource"": ""CardPrefabs/LimitDistractorsCard"" }, { ""resource"": ""CardPrefabs/PuppyCard"" } ] },
        ""chestTransform"": { ""ref"": ""Chest"", ""type"": ""Transform"" },
        ""lockImage"": { ""ref"": ""Lock"" },
        ""fluff"": { ""ref"": ""Fluff"" } } }
  ],
  ""children"": [
    { ""name"": ""Chest"", ""components"": [ { ""type"": ""QuateVia.treasure.ChestClicked"" } ] },
    { ""name"": ""Lock"" },
    { ""name"": ""Fluff"" },
    { ""name"": ""Templates"", ""active"": false, ""children"": [
      { ""name"": ""TreasureCard"",
        ""components"": [ { ""type"": ""Animator"" }, { ""type"": ""QuateVia.treasure.TreasureCard"", ""fields"": {
            ""cardBGImage"": { ""ref"": ""Templates/TreasureCard/Face"", ""type"": ""Image"" },
            ""smokePuff"": { ""ref"": ""Templates/TreasureCard/Smoke"" },
            ""starParticles"": { ""ref"": ""Templates/TreasureCard/Stars"" },
            ""cardContent"": { ""ref"": ""Templates/TreasureCard/Content"" },
            ""cardAppearParticles"": { ""ref"": ""Templates/TreasureCard/Appear"" },
            ""animator"": { ""ref"": ""Templates/TreasureCard"", ""type"": ""Animator"" },
            ""picture"": { ""ref"": ""Templates/TreasureCard/Content/Picture"", ""type"": ""Image"" },
            ""title"": { ""ref"": ""Templates/TreasureCard/Content/Title"", ""type"": ""TMPro.TextMeshProUGUI"" },
            ""description"": { ""ref"": ""Templates/TreasureCard/Content/Description"", ""type"": ""TMPro.TextMeshProUGUI"" },
            ""cardRevealSound"": { ""ref"": ""Templates/TreasureCard"", ""type"": ""AudioSource"" } } },
          { ""type"": ""AudioSource"" } ],
        ""children"": [
          { ""name"": ""Face"", ""components"": [ { ""type"": ""Image"" }, { ""type"": ""Button"" } ] },
          { ""name"": ""Smoke"", ""active"": false },
          { ""name"": ""Stars"", ""active"": false },
          { ""name"": ""Appear"", ""active"": false },
          { ""name"": ""Content"", ""active"": false, ""children"": [
            { ""name"": ""Picture"", ""components"": [ { ""type"": ""Image"" } ] },
            { ""name"": ""Title"", ""components"": [ { ""type"": ""TMPro.TextMeshProUGUI"" } ] },
            { ""name"": ""Description"", ""components"": [ { ""type"": ""TMPro.TextMeshProUGUI"" } ] } ] } ] } ] }
  ]
}";

        [Fact]
        public void AnOpenedChestsCardsAreRevealedOneByOneAndGoIntoTheInventory()
        {
            Player player = StartGame();
            GameObject template;
            using (JsonDocument doc = JsonDocument.Parse(TREASURE_CHEST))
            {
                template = PrefabLoader.Build(doc.RootElement, "TreasureChest");
            }
            TreasureChest chest = UnityEngine.Object.Instantiate(template).GetComponent<TreasureChest>();
            bool closed = false;
            chest.ClosedListeners += c => closed = true;

            chest.transform.Find("Chest").GetComponent<ChestClicked>().OnClick();
            Engine.RunFor(3f);
            TreasureCardsMenu menu = UnityEngine.Object.FindObjectOfType<TreasureCardsMenu>();
            TreasureCard[] cards = menu.cardsHolder.GetComponentsInChildren<TreasureCard>();
            Assert.Equal(2, cards.Length);

            // Each card is turned by a click on its face (the face's button also reveals it, as
            // the card's prefab wires it); the menu closes only once every card is turned.
            Reveal(cards[0]);
            Assert.False(menu.closeButton.gameObject.activeSelf && menu.closeButton.interactable);
            Reveal(cards[1]);
            Assert.True(menu.closeButton.gameObject.activeSelf && menu.closeButton.interactable);
            Assert.Empty(Inventory(player).GetCardList());

            Click(menu.closeButton);
            Assert.True(Engine.RunUntil(() => closed, 300));
            Assert.Equal(new[] { LEVEL_CARD, PUPPY_CARD }, Inventory(player).GetCardPrefabIDsList().ToArray());
        }

        private static void Reveal(TreasureCard card)
        {
            Button face = card.transform.GetChild(0).GetComponent<Button>();
            face.onClick.AddListener(card.RevealCard);
            Click(face);
            Engine.Step();
        }

        /// <summary>
        /// Opens the shop's inventory from its button (the cards' tab) or another of its tab buttons.
        /// </summary>
        private static InventoryHandler OpenInventory(string button = "InventoryButton")
        {
            ShopScreen shop = OpenShop();
            Click(shop.transform.Find(button));
            return shop.inventory;
        }

        private static InventoryItem Item(InventoryHandler inventory, int cardID)
        {
            return inventory.Contents.currentItems.Find(i => i.Card.prefabID == cardID);
        }

        [Fact]
        public void AWearableIsPutOnFromTheInventorysEquipPopup()
        {
            Player player = StartGame();
            GiveCard(player, RED_CAP_CARD);
            InventoryHandler inventory = OpenInventory("AvatarMenuButton");
            InventoryEquipPopup popup = inventory.transform.Find("InfoPanel/EquipPopup").GetComponent<InventoryEquipPopup>();
            Toggle equip = popup.transform.Find("Content/Equip").GetComponent<Toggle>();

            InventoryItem redCap = Item(inventory, RED_CAP_CARD);
            Click(redCap.GetComponent<Button>());
            Engine.Step();
            Assert.True(popup.gameObject.activeSelf);
            Assert.False(equip.isOn);
            equip.isOn = true;

            Assert.Contains(RED_CAP_ITEM, player.avatarSettings.GetEquippedItems());
            Assert.True(redCap.CardEquipped);
        }

        [Fact]
        public void AnInventoryCardIsUsedWithTheUseButtonAndATrialCardWaitsForATrial()
        {
            Player player = StartGame();
            GiveCard(player, COINS_CARD);
            GiveCard(player, TRIAL_CARD);
            int coins = player.progress.CoinCount;
            InventoryHandler inventory = OpenInventory();
            GameObject useButton = inventory.selectedCard.UseButton;

            // A trial card can be used only in a trial: the use button stays off.
            Click(Item(inventory, TRIAL_CARD).GetComponent<Button>());
            Assert.False(useButton.activeSelf);

            Click(Item(inventory, COINS_CARD).GetComponent<Button>());
            Assert.True(useButton.activeSelf);
            Click(useButton.GetComponent<Button>());
            Assert.True(Engine.RunUntil(() => !inventory.AnimatingCard, 300));

            // The card's curve gives half the way from 5 to 100 coins.
            Assert.Equal(coins + 52, player.progress.CoinCount);
            Assert.Equal(new[] { TRIAL_CARD }, Inventory(player).GetCardPrefabIDsList().ToArray());
            Assert.Equal(TRIAL_CARD, Assert.Single(inventory.Contents.currentItems).Card.prefabID);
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

        /// <summary>
        /// Starts a level of the classic game of three trials (the items a, o and i), as the
        /// mini-game tests start it, in the module's held scene, under the settings the mini-game tests run levels with
        /// (Ekapeli_Alku's settings name no item sound folder yet). The game's common folder is
        /// kept in the test's folder.
        /// </summary>
        private static ClassicGame StartClassicGameLevel()
        {
            GameSettings.LoadSettings();
            GameSettings.rewardSettings.levelSummary = LevelSummaryType.Stars;
            Directory.CreateDirectory(Path.Combine(Engine.DataRoot, "config"));
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(Engine.DataRoot, "config"));
            ResourceList.ForceInit();
            SoundEngine.CreateInstance();
            ModuleTime.CreateInstance();
            GameLogger.CreateInstance();
            GameLogger.instance.SubscribeEvents();
            GameLevel level = new GameLevel("ClassicGame");
            level.FullName = "Test:Classic";
            level.settings.adaptationSettings.adaptation = AdaptationType.PseudoRandomAdaptation;
            level.contentRawData.AddRange(new[] { "a", "o", "i" });

            Assert.True(GameHandler.Instance.StartLevel(level));
            Assert.True(Engine.RunUntil(() => GameModule.FindModule<ClassicGame>() != null, 600));
            return GameModule.FindModule<ClassicGame>();
        }

        /// <summary>
        /// A used level card's action waits for the next level: when the level starts, the card's
        /// cap on distractors is on that level's adaptation.
        /// </summary>
        [Fact]
        public void AUsedLevelCardsActionRunsWhenTheNextLevelStarts()
        {
            Player player = StartGame();
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            try
            {
                GiveCard(player, LEVEL_CARD);
                Assert.True(CardsMap.Instance.GetCard(LEVEL_CARD).Use());

                StartClassicGameLevel();
                Assert.True(Engine.RunUntil(() => GameHandler.Instance.ActiveLevelCardAction == null, 600));
                Assert.Equal(3, GameHandler.Instance.adaptation.MaxDistractors);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            }
        }

        /// <summary>
        /// A trial card is used in a level's trial: it is used up, and a moment later it disables
        /// one of the trial's distractors, never its target.
        /// </summary>
        [Fact]
        public void ATrialCardIsUsedInATrialAndDisablesADistractor()
        {
            Player player = StartGame();
            string configHome = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
            try
            {
                GiveCard(player, TRIAL_CARD);
                ClassicGame game = StartClassicGameLevel();
                Assert.True(Engine.RunUntil(() => game.trialBehaviour.trialState == BaseTrialBehaviour.TrialState.Active && game.trialBehaviour.GetTargetAnswerObject() != null, 1200));

                Assert.True(CardsMap.Instance.GetCard(TRIAL_CARD).Use());
                Assert.Empty(Inventory(player).GetCardList());
                Engine.RunFor(1.1f);
                System.Collections.Generic.List<BaseTrialObject> disabled = game.trialItemFactory.activeTrialObjects.FindAll(o => o.ItemState == BaseTrialObject.TrialItemState.DISABLED);
                Assert.False(Assert.Single(disabled).Item.isTarget);
            }
            finally
            {
                Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
            }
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
        public void APetCardMakesThePetThePlayersItIsKeptAndShownAndTheNextUseSendsItAway()
        {
            Player player = StartGame();
            GiveCard(player, PUPPY_CARD);
            Card card = CardsMap.Instance.GetCard(PUPPY_CARD);

            Assert.True(card.Use());
            Assert.Equal(PUPPY_CARD, PlayerPets.CurrentPlayerPetID);

            // The pet is kept with the player's data, and a scene's pet holder shows it.
            PlayerDataSaver.Instance.SaveToDisk();
            PlayerHandler.ClearCacheForTesting();
            Player loaded = PlayerHandler.LoadPlayer(player.playerID);
            loaded.LoadLocalData();
            PlayerHandler.CurrentPlayer = loaded;
            PetSpawner holder = new GameObject("PetHolder").AddComponent<PetSpawner>();
            Engine.Step();
            Assert.Equal("PuppyModel(Clone)", holder.transform.GetChild(0).name);

            Assert.True(card.Use());
            Assert.Equal(0, PlayerPets.CurrentPlayerPetID);
            holder.ActivatePet();
            Assert.False(holder.gameObject.activeSelf);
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
    }
}
