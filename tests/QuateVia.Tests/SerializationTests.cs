/*
 * Round-trips save and analysis records through two precompiled protobuf-net TypeModel instances
 * and checks that each loaded copy matches its original. Write turns a value into bytes through a
 * MemoryStream. Read feeds bytes back with no existing instance and the type wanted. AssertSame
 * compares both sides by their JSON text, with public fields included. Besides plain round trips,
 * the tests feed in hand-made byte sequences to check how reading copes with unknown fields,
 * packed lists, empty or null nested messages, and a derived type read through its base type.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using ProtoBuf.Meta;
using QuateVia.Protobuf;
using QuateVia.Protobuf.Analysis;
using QuateVia.Protobuf.GameObject;
using QuateVia.Protobuf.Logging;
using QuateVia.Protobuf.Player;
using QuateVia.Protobuf.User;
using Xunit;
using Page = QuateVia.Protobuf.Player.ProtoStickerBook.ProtoStickerBookPage;
using Sticker = QuateVia.Protobuf.Player.ProtoStickerBook.ProtoSticker;

#pragma warning disable 612, 618

namespace QuateVia.Tests
{
    /// <summary>
    /// The precompiled models, called as ProtoSerializer (004) calls its one SaveDataSerializer:
    /// Serialize(stream, value) and Deserialize(stream, null, type).
    /// </summary>
    public class SerializationTests
    {
        /// <summary>
        /// Static, so each model is built once and reused by every fact and every theory row in the
        /// class.
        /// </summary>
        static readonly TypeModel SaveModel = new SaveDataSerializer.SaveDataSerializer();
        static readonly TypeModel AnalysisModel = new AnalysisToolSerializer();

        /// <summary>
        /// Returns a copy of the stream's contents through ToArray, so the bytes stay usable after
        /// the using block disposes the stream.
        /// </summary>
        static byte[] Write(TypeModel model, object value)
        {
            using (var stream = new MemoryStream())
            {
                // The stream starts empty, so the array holds exactly one serialized message, with
                // no length prefix in front of it.
                model.Serialize(stream, value);
                return stream.ToArray();
            }
        }

        /// <summary>
        /// Null as the existing value makes the model create a fresh object rather than merge into
        /// one. The cast throws if the model returns something that is not a T.
        /// </summary>
        static T Read<T>(TypeModel model, byte[] bytes)
        {
            using (var stream = new MemoryStream(bytes))
                return (T)model.Deserialize(stream, null, typeof(T));
        }

        /// <summary>Equal in every public field, nested objects, lists and maps included.</summary>
        static void AssertSame(object expected, object actual)
        {
            // IncludeFields is needed because the Proto records hold their data in public fields.
            // Without it, System.Text.Json would write only properties, and records that differ in
            // their fields could produce the same text.
            var options = new JsonSerializerOptions { IncludeFields = true };
            // Each side is serialized by its runtime type, not by the declared object type, so the
            // extra fields of a subclass such as ProtoDynamicPrefab are compared too. A null
            // actual value throws from GetType instead of failing as an inequality.
            Assert.Equal(JsonSerializer.Serialize(expected, expected.GetType(), options),
                         JsonSerializer.Serialize(actual, actual.GetType(), options));
        }

        /// <summary>
        /// The id also feeds userName and the group rights, so User(1) and User(2) differ in
        /// several fields, not only in userID.
        /// </summary>
        static ProtoUser User(long id) => new ProtoUser
        {
            userID = id, userName = "teacher" + id, refreshToken = "t", userType = 2, timeStamp = 9, deviceName = "tablet",
            gameIDs = new List<long> { 3, 1 }, currentPlayerGroupID = 4,
            playerGroupRights = new List<ProtoPlayerGroupRights> { new ProtoPlayerGroupRights { userID = id, groupID = 4, rightsType = 1 } }
        };

        /// <summary>The records that a player's save is made of, each filled as far as its class holds.</summary>
        public static IEnumerable<object[]> PlayerSave() => new object[]
        {
            new ProtoPlayer { playerID = 42, playerName = "Aino", gender = 1, excludeFromAnalysis = true, timeStamp = 1700000000,
                additionalText = "class 1B", created = 1600000000, localPlayerID = -3, passCode = "1234", isShared = true },
            new ProtoAvatarSettings { playerID = 42, gender = 1, hairColorPrefabID = 5, equippedItems = new List<int> { 7, 3, 7 },
                eyeColorPrefabID = 6, newAvatarHeadModel = 2, newAvatarEarModel = 1, newAvatarBrowModel = 3, newAvatarSkinColorPrefabID = 9 },
            new ProtoPlayerProgress { playerID = 42, coinCount = 150, timeStamp = 5, graphoPoints = 12,
                progressData = new List<ProtoPlayerProgressData> { new ProtoPlayerProgressData { progressID = 3, dataType = 2, bytes = new byte[] { 1, 0, 255 } } },
                playedLevels = new ProtoPlayedLevels { levels = new Dictionary<string, ProtoPlayedLevel> {
                    ["letters/1"] = new ProtoPlayedLevel { levelName = "letters/1", timesTried = 3, timesPassedOrSkipped = 2,
                        levelResults = { new ProtoPlayedLevelResult(4, 1, 100), new ProtoPlayedLevelResult(5, 0, 200) } } } } },
            new ProtoPlayerProgressSummary { totalPlayTime = 3600 },
            new ProtoProgressOverview { playerPicture = new byte[] { 9, 8 }, totalPlayTime = 3600, totalLevelTime = 1800, timeStamp = 7,
                playerStatsDataVersion = 2, stringsMap = new Dictionary<string, string> { ["readingLevel"] = "3" },
                varyingData = new Dictionary<string, byte[]> { ["trials"] = new byte[] { 1, 2 } } },
            new ProtoStickerBook { availableStickers = new List<int> { 4, 2 }, pages = new List<Page> {
                new Page { pageBackground = "forest", stickers = new List<Sticker> { new Sticker { stickerID = 4, position = new ProtoVector3(1f, -2f, 0f) } } } } },
            new ProtoShopProgress { shopName = "hats", shopProgress = 3, cardPrefabIDs = new List<int> { 11, 12 } },
            new ProtoTimedAvatarScaler { startTimeStamp = 1.5f, durationInMinutes = 10f, targetScaleMul = new ProtoVector3(2f, 2f, 2f), avatarBodyPart = 1 },
            new ProtoWorldState { sceneName = "Island", randomSeed = 17, gameObjectData = new byte[] { 3, 4 }, additionalScenes = new List<string> { "Shop", "Map" } },
            new ProtoAnalysisData { playerID = 42, totalTrialTime = 1000, totalLevelTime = 2000, totalGameTime = 3000, totalTrialSelectableTime = 900,
                moduleTimes = new Dictionary<string, ProtoModuleTime> { ["letters"] = new ProtoModuleTime { moduleName = "letters", totalModuleTime = 5000 } },
                itemKnowledge = new Dictionary<string, ProtoItemKnowledge> {
                    ["a"] = new ProtoItemKnowledge("a") { itemKnowledge = 0.5f, shownCount = 3, distractorsCount = 2, learnedTimeStamp = 99 } },
                itemDistractorKnowledge = new Dictionary<string, ProtoItemDistractorKnowledge> {
                    ["a"] = new ProtoItemDistractorKnowledge("a") { timesAppearedAsTarget = 4, timesCorrectAsTarget = 3, timesAppearedAsDistractorInAllTrials = 2,
                        timesWronglySelectedAsDistractor = 1, timesAppearedAsDistractorInCorrectTrial = 1,
                        distractorData = { ["o"] = new ProtoDistractorData { timesWronglySelected = 1, timesAppearedInAllTrials = 2, timesAppearedInCorrectTrial = 1 } } } },
                dimensionAdaptationStates = new List<ProtoDimensionAdaptationState> { new ProtoDimensionAdaptationState { date = 1, totalPlayTime = 60, dimensions = new short[] { 2, 0, 5 } } },
                miniLogs = new List<ProtoMiniLog> { new ProtoMiniLog { levelName = "letters/1", startDate = 77, levelTime = 12.5f, trials = {
                    new ProtoMiniLogTrial { target = "a", answer = "o", trialTime = 1.5f, trialSelectableTime = 1f },
                    new ProtoMiniLogTrial { target = "a", answer = "a", answerWasCorrect = true, trialTime = 2f, trialSelectableTime = 1.5f, pauseTime = 0.5f } } } } },
            new ProtoMiniLogArchive { playerID = 42, miniLogs = new List<ProtoMiniLog> { new ProtoMiniLog { levelName = "words/2", startDate = 78 } } },
            new ProtoPlayerGroup { groupName = "1B", groupID = 4, playerIDs = new List<long> { 42, 43 }, isShared = true },
            new ProtoUsersSave { users = new List<ProtoUser> { User(1) }, usersOld = new Dictionary<long, ProtoUser> { [2] = User(2) } },
            new ProtoUserAutoLogin { gameID = 3, userID = 1 },
        }.Select(record => new[] { record });

        /// <summary>
        /// Runs once for each row of PlayerSave, and each row wraps a single record.
        /// </summary>
        [Theory]
        [MemberData(nameof(PlayerSave))]
        public void SavedPlayerRecordReadsBackEqual(object record)
        {
            // The record's runtime type is passed to Deserialize, so each class is read back as
            // itself rather than through a base type.
            var bytes = Write(SaveModel, record);
            using (var stream = new MemoryStream(bytes))
                AssertSame(record, SaveModel.Deserialize(stream, null, record.GetType()));
        }

        [Fact]
        public void AnalysisFileReadsBackEqual()
        {
            // The level sits three lists deep inside the player: sessions, then virtual sessions,
            // then levels. Its trial holds one target item and one item left at the default
            // isTarget.
            var level = new ProtoAnalysisLevel
            {
                timeStamp = 9, endTimeStamp = 13, logVersion = 2, levelName = "letters/1", templateName = "pick", moduleName = "letters",
                levelIntention = 1, analysisMethod = 3, analysisType = "reading",
                logEvents = new List<ProtoAnalysisLogEvent> { new ProtoAnalysisLogEvent { timeStamp = 11, eventType = 4, eventParameters = new Dictionary<string, string> { ["answer"] = "ka" } } },
                trials = new List<ProtoAnalysisTrial> { new ProtoAnalysisTrial { timeStamp = 10, endTimeStamp = 12,
                    trialItems = new List<ProtoAnalysisTrialItem> { new ProtoAnalysisTrialItem { name = "ka", isTarget = true }, new ProtoAnalysisTrialItem { name = "ko" } } } }
            };
            var player = new ProtoAnalysisPlayer
            {
                playerID = 42, researchCode = "R1", excludeFromAnalysis = true,
                sessions = new List<ProtoAnalysisSession> { new ProtoAnalysisSession { timeStamp = 8, logVersion = 2, versionCode = 310,
                    virtualSessions = new List<ProtoAnalysisVirtualSession> { new ProtoAnalysisVirtualSession { timeStamp = 8, endTimeStamp = 14,
                        levels = new List<ProtoAnalysisLevel> { level }, levelTimeStamps = new List<long> { 9, 20 } } } } }
            };

            // The same analysis model writes and reads the data. Any difference in a nested list
            // element or map entry changes the JSON and fails the assertion.
            AssertSame(player, Read<ProtoAnalysisPlayer>(AnalysisModel, Write(AnalysisModel, player)));
        }

        [Fact]
        public void UnknownFieldsAreSkipped()
        {
            // What a newer version might add: fields 90 to 93, one of each wire type (varint 1,
            // a 2-byte block, fixed32, fixed64).
            byte[] unknown = { 0xD0, 0x05, 0x01, 0xDA, 0x05, 0x02, 0x08, 0x01, 0xE5, 0x05, 1, 2, 3, 4, 0xE9, 0x05, 1, 2, 3, 4, 5, 6, 7, 8 };
            // Only a few fields are set, so every other field must come back as its default on
            // both sides.
            var player = new ProtoPlayer { playerID = 42, playerName = "Aino" };
            var analysisPlayer = new ProtoAnalysisPlayer { playerID = 42, researchCode = "R1" };

            // The unknown bytes are appended after a complete message. Protobuf reads fields until
            // the stream ends, so they are parsed as trailing fields of the same top-level
            // message. They must be skipped without changing the known fields.
            AssertSame(player, Read<ProtoPlayer>(SaveModel, Write(SaveModel, player).Concat(unknown).ToArray()));
            // The same bytes go through the analysis model as well, since each precompiled model
            // has its own reading code.
            AssertSame(analysisPlayer, Read<ProtoAnalysisPlayer>(AnalysisModel, Write(AnalysisModel, analysisPlayer).Concat(unknown).ToArray()));
        }

        [Fact]
        public void NullNestedMemberStaysNull()
        {
            // An optional message left null is not written as an empty one that loads as an object.
            var progress = new ProtoPlayerProgress { playerID = 42 };

            // Only playerID is set, so playedLevels starts null. The loaded copy must keep it null
            // rather than hold an empty ProtoPlayedLevels.
            Assert.Null(Read<ProtoPlayerProgress>(SaveModel, Write(SaveModel, progress)).playedLevels);
        }

        [Fact]
        public void AllZeroMapValueLoadsAsObject()
        {
            // A distractor seen once has all counts 0, so its message is empty; LetterKnowledge reads
            // the counts of every value without a null check.
            var knowledge = new ProtoItemDistractorKnowledge("a") { distractorData = { ["o"] = new ProtoDistractorData() } };

            // The indexer throws KeyNotFoundException if the entry is missing. The test therefore
            // also fails when the empty value drops the whole map entry, not only when the value
            // loads as null.
            Assert.NotNull(Read<ProtoItemDistractorKnowledge>(SaveModel, Write(SaveModel, knowledge)).distractorData["o"]);
        }

        /// <summary>
        /// The write goes through the prefab's own type, and the read goes through ProtoGameObject.
        /// </summary>
        [Fact]
        public void DynamicPrefabLoadsAsPrefabThroughItsBaseType()
        {
            // The prefab's own field goes in sub-message 100 and its base fields beside it; the
            // game loads it as a ProtoGameObject.
            var prefab = new ProtoDynamicPrefab { name = "crate", objectSceneID = 7, position = new ProtoVector3(1f, 2f, 3f), prefabAssetPath = "Props/Crate" };

            // Reading is asked for the base type. The model must pick the subclass from the bytes
            // themselves.
            var loaded = Read<ProtoGameObject>(SaveModel, Write(SaveModel, prefab));

            // IsType requires this exact class, not a class derived from it.
            Assert.IsType<ProtoDynamicPrefab>(loaded);
            // AssertSame serializes the loaded object by its runtime type, so prefabAssetPath and
            // the base fields are compared together.
            AssertSame(prefab, loaded);
        }

        [Fact]
        public void PackedRepeatedFieldLoads()
        {
            // The models write one header per element, but a packed block (field 2, length 2,
            // values 4 and 2) is read as well.
            byte[] packed = { 0x12, 0x02, 0x04, 0x02 };

            // These bytes were never produced by the model, so this checks the reader on its own.
            // Assert.Equal compares the list elements in order.
            Assert.Equal(new List<int> { 4, 2 }, Read<ProtoStickerBook>(SaveModel, packed).availableStickers);
        }

        /// <summary>
        /// The list holds a duplicate and is out of order, so both duplicates and element order
        /// must survive the round trip.
        /// </summary>
        [Fact]
        public void CardIdListWithoutContractRoundTrips()
        {
            // PlayerInventory saves a bare List<int>: the model has no key for it (GetKeyImpl gives
            // -1), so protobuf-net writes it as repeated values itself.
            var cardIds = new List<int> { 5, 1, 5 };

            // Write and Read go through the same model with a bare List<int> and no wrapping
            // record type. Assert.Equal compares the two lists element by element in order.
            Assert.Equal(cardIds, Read<List<int>>(SaveModel, Write(SaveModel, cardIds)));
        }
    }
}
