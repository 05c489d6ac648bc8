/*
 * Tests the login and registration forms' input checks and the saving of a player's progress
 * overview. Each test first calls StartEngine, which resets the engine and points both its data
 * root and XDG_CONFIG_HOME at a new temporary folder, so files and prefs saved by one test are not
 * found by the next. The validator tests build one wired field through MakeValidatedField, put
 * text in it, call Validate, then read isValid and whether the invalid mark is active. The
 * overview test stores a serialized graph inside an overview for one player ID. It reads the graph
 * back through ProgressOverview, and again straight from the saved file with the save serializer.
 */
using System;
using System.IO;
using QuateVia.files;
using QuateVia.login;
using QuateVia.player;
using QuateVia.player.stats;
using QuateVia.Protobuf.Player;
using UnityEngine;
using UnityEngine.StandIn;
using UnityEngine.UI;
using Xunit;

namespace QuateVia.Tests
{
    /// <summary>
    /// Players: the login and registration forms' checks of what is typed, and a player's stats
    /// saved with the player's progress overview.
    /// </summary>
    public partial class PlayerTests
    {
        private static void StartEngine()
        {
            Engine.Reset();
            Engine.LogToConsole = false;
            // The GUID in "N" form (32 hex digits, no hyphens) makes the folder name new on every
            // call, so nothing an earlier test saved can be loaded.
            Engine.DataRoot = Path.Combine(Path.GetTempPath(), "quatevia-players-" + Guid.NewGuid().ToString("N"));
            // DataStorage keeps the game's folder under the user's application data on Linux (a
            // folder that exists): here, one in the data folder.
            string configHome = Path.Combine(Engine.DataRoot, "config");
            Directory.CreateDirectory(configHome);
            // Environment variables are process-wide: the value stays set for later tests until
            // another call replaces it.
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", configHome);
        }

        /// <summary>
        /// A field of a form with its validator and the mark it shows on bad text, wired as the
        /// registration and password forms wire theirs.
        /// </summary>
        private static InputFieldValidator MakeValidatedField(InputFieldValidator.TextValidator check, out Image invalidMark)
        {
            GameObject fieldObject = new GameObject("PasswordField");
            InputField field = fieldObject.AddComponent<InputField>();
            field.image = fieldObject.AddComponent<Image>();
            // The mark is handed back through out because the tests check its activeSelf, which
            // Validate switches on when the text is refused.
            invalidMark = new GameObject("Invalid").AddComponent<Image>();
            InputFieldValidator validator = fieldObject.AddComponent<InputFieldValidator>();
            validator.inputField = field;
            validator.invalidImage = invalidMark;
            validator.validImage = new GameObject("Valid").AddComponent<Image>();
            validator.textValidator = check;
            return validator;
        }

        /// <summary>
        /// Each row pairs a password with whether it passes when ValidatePassword is given the
        /// registered email: eight lower-case letters with digits, and eight letters with a
        /// capital, pass. Five letters, eight lower-case letters alone, the email itself and a
        /// 74-character string are refused.
        /// </summary>
        [Theory]
        [InlineData("kissa123", true)]
        [InlineData("Abcdefgh", true)]
        [InlineData("kissa", false)]
        [InlineData("abcdefgh", false)]
        [InlineData("reader@school.example", false)]
        [InlineData("abcdefghijklmnopqrstuvwxyzabcdefghijklmnopqrstuvwxyzabcdefghijklmnopqrstu1", false)]
        public void ANewPasswordIsRefusedUnlessStrongEnoughAndNotTheEmail(string password, bool accepted)
        {
            StartEngine();
            Image invalidMark;
            InputFieldValidator validator = MakeValidatedField(text => PasswordValidator.ValidatePassword(text, "reader@school.example"), out invalidMark);

            validator.inputField.text = password;
            validator.Validate();

            // The assert pair shows the result and the mark agree: the mark is shown exactly when
            // isValid is false.
            Assert.Equal(accepted, validator.isValid);
            Assert.Equal(!accepted, invalidMark.gameObject.activeSelf);
        }

        /// <summary>
        /// An empty field is never valid; invalidIfEmpty decides only whether the invalid mark is
        /// shown for it.
        /// </summary>
        [Theory]
        [InlineData(false, false)]
        [InlineData(true, true)]
        public void AnEmptyFieldIsInvalidButMarkedOnlyWhenTheFormAsks(bool invalidIfEmpty, bool marked)
        {
            StartEngine();
            Image invalidMark;
            InputFieldValidator validator = MakeValidatedField(text => PasswordValidator.ValidatePassword(text, "reader@school.example"), out invalidMark);
            validator.invalidIfEmpty = invalidIfEmpty;

            validator.inputField.text = "";
            validator.Validate();

            Assert.False(validator.isValid);
            Assert.Equal(marked, invalidMark.gameObject.activeSelf);
        }

        /// <summary>
        /// Only the full address passes. An empty string, a one-letter name and domain, a domain
        /// with no dot, a space in the name and nothing before the @ are all refused.
        /// </summary>
        [Theory]
        [InlineData("reader@school.example", true)]
        [InlineData("", false)]
        [InlineData("a@b.fi", false)]
        [InlineData("reader@schoolexample", false)]
        [InlineData("reader school@school.example", false)]
        [InlineData("@school.example", false)]
        public void TheRegistrationFormRefusesABadEmail(string email, bool accepted)
        {
            StartEngine();
            Image invalidMark;
            InputFieldValidator validator = MakeValidatedField(EmailValidator.ValidateEmail, out invalidMark);

            validator.inputField.text = email;
            validator.Validate();

            // Only isValid is checked here, not the mark.
            Assert.Equal(accepted, validator.isValid);
        }

        [Fact]
        public void APlayersGraphIsSavedWithTheOverviewAndReadsBackEqual()
        {
            StartEngine();
            // DataStorage is built from a LaunchConfig, so the config is made and set as the
            // instance before CreateInstance.
            LaunchConfig config = new LaunchConfig(GameID.Ekapeli_Alku);
            LaunchConfig.Instance = config;
            DataStorage.CreateInstance(config);

            GraphData graph = new GraphData();
            graph.yMax = 100;
            // Two points, on the first and third day of one month. The asserts show that feeding
            // dates makes the first one startDate and the last one endDate.
            foreach (int day in new[] { 1, 3 })
            {
                DateTime date = new DateTime(2026, 12, day);
                graph.feedDate(date);
                graph.graphPoints.Add(new GraphData.GraphPoint { date = date, y = 40 + day, z = 90, extraInfo = day + "/5" });
            }
            ProgressOverview overview = new ProgressOverview();
            // The graph is stored as the overview's varying data under the key "wordgraph", in
            // GraphData's own serialized form.
            overview.SetVaryingData("wordgraph", graph.Serialize());
            overview.totalPlayTime = 3600;
            // Saved for player ID 42; a new ProgressOverview given the same ID in LoadFromDisk
            // reads it back.
            overview.SaveToDisk(42);

            ProgressOverview loaded = new ProgressOverview();
            loaded.LoadFromDisk(42);
            GraphData read = GraphData.Deserialize(loaded.GetVaryingData("wordgraph"));
            Assert.Equal(3600, loaded.totalPlayTime);
            Assert.Equal(new DateTime(2026, 12, 1), read.startDate);
            Assert.Equal(new DateTime(2026, 12, 3), read.endDate);
            // y was 40 + day: 41 for day 1 and 43 for day 3, in the order they were added.
            Assert.Equal(new[] { 41f, 43f }, read.graphPoints.ConvertAll(p => p.y).ToArray());
            Assert.Equal("3/5", read.graphPoints[1].extraInfo);

            // The file is the overview record of the save format, as the save serializer reads it.
            byte[] bytes = FileOperations.ReadBinaryFileBytesAuto(DataStorage.Instance.GetPlayerGameFile(42, ProgressOverview.OVERVIEW_FILE_NAME));
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                // The bytes are read as ProtoProgressOverview. Its varying data must equal a fresh
                // Serialize of the same graph, which relies on GraphData serializing the same way
                // each time.
                var record = (ProtoProgressOverview)new SaveDataSerializer.SaveDataSerializer().Deserialize(stream, null, typeof(ProtoProgressOverview));
                Assert.Equal(3600, record.totalPlayTime);
                Assert.Equal(graph.Serialize(), record.varyingData["wordgraph"]);
            }
        }
    }
}
