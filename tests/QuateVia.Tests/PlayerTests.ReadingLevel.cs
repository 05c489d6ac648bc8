// The game keeps enum values of a player's settings (PlayerProgress, through GraphoSerializer's
// ENUM type) in BinaryFormatter's form: the System.Runtime.Serialization.Formatters package and the
// EnableUnsafeBinaryFormatterSerialization switch of the tests and the player keep it working.
using QuateVia.game;
using QuateVia.levels;
using QuateVia.player;
using QuateVia.ui.menus;
using QuateVia.ValtaNix.serialization;
using TMPro;
using UnityEngine;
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
            PlayerSettingsMenu settings = UnityEngine.Object.Instantiate(Resources.Load<GameObject>("GUI/MenuPrefabs/PlayerSettingsMenu")).GetComponent<PlayerSettingsMenu>();
            settings.CurrentPlayer = player;
            TMP_Dropdown readingLevel = settings.GetComponentInChildren<TMP_Dropdown>();
            Assert.Equal("Automatic", readingLevel.options[readingLevel.value].text);

            readingLevel.value = readingLevel.options.FindIndex(o => o.text == "Words");
            PlayerDataSaver.Instance.SaveToDisk();

            PlayerHandler.ClearCacheForTesting();
            Player loaded = PlayerHandler.LoadPlayer(player.playerID);
            loaded.LoadLocalData();
            Assert.Equal(ReadingLevelSetting.Words, loaded.progress.GetReadingLevelSetting());
        }

        /// <summary>
        /// A setting in that form makes only the types the game saves: one of another type is
        /// refused when read.
        /// </summary>
        [Fact]
        public void ASavedSettingOfATypeTheGameDoesNotSaveIsRefused()
        {
            Assert.Equal(ReadingLevelSetting.Words, GraphoSerializer.Deserialize<ReadingLevelSetting>(GraphoSerializer.Serialize(ReadingLevelSetting.Words)));
            byte[] saved = GraphoSerializer.Serialize(new System.Text.StringBuilder("kala"));
            Assert.Throws<System.Runtime.Serialization.SerializationException>(() => GraphoSerializer.Deserialize<object>(saved));
        }
    }
}
