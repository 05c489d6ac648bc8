// Waits on the BinaryFormatter compatibility package (it comes in by renaming this file to .cs):
// the game keeps enum values of a player's settings (PlayerProgress, through GraphoSerializer's
// ENUM type) in BinaryFormatter's form, which .NET 9 and later no longer write without the
// System.Runtime.Serialization.Formatters package and the EnableUnsafeBinaryFormatterSerialization
// switch in the application projects (the tests, the player). Without them the chosen reading
// level is dropped on saving ("Failed to serialize readingLevelSetting").
using System.Text.Json;
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.ui.menus;
using TMPro;
using UnityEngine.StandIn;
using Xunit;

namespace QuateVia.Tests
{
    public partial class PlayerTests
    {
        [Fact]
        public void APlayersReadingLevelChosenInTheirSettingsIsKept()
        {
            StartGame(GameID.SPELLO_EKAPELI);
            Player player = CreateLocalPlayer("Aino", Gender.girl);
            PlayerHandler.CurrentPlayer = player;
            using (JsonDocument menu = JsonDocument.Parse(@"{ ""name"": ""PlayerSettingsMenu"",
                ""components"": [ { ""type"": ""QuateVia.ui.menus.PlayerSettingsMenu"", ""fields"": { ""readingLevelDropdown"": { ""ref"": ""ReadingLevel"", ""type"": ""TMP_Dropdown"" } } } ],
                ""children"": [ { ""name"": ""ReadingLevel"", ""components"": [ { ""type"": ""TMP_Dropdown"" } ] } ] }"))
            {
                PlayerSettingsMenu settings = UnityEngine.Object.Instantiate(PrefabLoader.Build(menu.RootElement, "PlayerSettingsMenu")).GetComponent<PlayerSettingsMenu>();
                settings.CurrentPlayer = player;
                TMP_Dropdown readingLevel = settings.GetComponentInChildren<TMP_Dropdown>();
                Assert.Equal("Automatic", readingLevel.options[readingLevel.value].text);

                readingLevel.value = readingLevel.options.FindIndex(o => o.text == "Words");
            }
            PlayerDataSaver.Instance.SaveToDisk();

            PlayerHandler.ClearCacheForTesting();
            Player loaded = PlayerHandler.LoadPlayer(player.playerID);
            loaded.LoadLocalData();
            Assert.Equal(ReadingLevelSetting.Words, loaded.progress.GetReadingLevelSetting());
        }
    }
}
