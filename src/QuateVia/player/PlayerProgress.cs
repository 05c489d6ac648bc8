/*
 * Keeps one player's persisted progress: a coin count, the played levels, a last-changed timestamp
 * and a bag of typed values keyed by ProgressID. Serialize packs these into a ProtoPlayerProgress
 * message, encoding each bag entry on its own with GraphoSerializer and tagging it with its data
 * type byte; Deserialize reverses this and drops entries that fail to read. LoadFromFile and
 * SaveToDisk move the bytes to and from a per-player file under one lock shared by all instances.
 * Most setters end in Changed, which also stamps lastPlayedTimeStamp in UTC. SessionPlayTimes
 * separately keeps in-memory session timers and opens or locks extra activities based on time
 * played.
 */
using System;
using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using System.IO;
using QuateVia.Analysis;
using QuateVia.ValtaNix;
using QuateVia.ValtaNix.serialization;
using QuateVia.files;
using QuateVia.game;
using QuateVia.Protobuf.Player;
using QuateVia.adaptation;
using QuateVia.levels;
using UnityEngine.Assertions;

namespace QuateVia.player {
    /// <summary>
    /// Contains the progress of one player.
    /// Progress data is stored in a binary data file per player.
    /// File name is defined by <see cref="PROGRESS_FILE_NAME"/>.
    /// </summary>
    public class PlayerProgress : ChangeablePlayerData, IGraphoSerializable {

        public const string PROGRESS_FILE_NAME = "playerprogress.proto";
        /// <summary>
        /// Static, so reads and writes of every player's progress file are serialized against each
        /// other, not just those of the same player.
        /// </summary>
        private static object fileLockObject = new object();
        public const int VERSION = 3;

        /// <summary>
        /// Values are boxed objects whose runtime type must match what GetSetting&lt;T&gt; later
        /// casts to, and must be writable by GraphoSerializer through their GetDataType result.
        /// </summary>
        private Dictionary<ProgressID, object> progressData = new Dictionary<ProgressID, object>(new ProgressIDComparer());
        private PlayedLevels _playedLevels;
        
        
        /// <summary>
        /// Leaves PlayerID at its default and _playedLevels null until Deserialize fills them;
        /// LoadFromFile relies on this constructor.
        /// </summary>
        public PlayerProgress () {
        }

        /// <summary>
        /// Create "empty" progress
        /// </summary>
        /// <param name="playerID">Belongs to player</param>
        public PlayerProgress (long playerID) {
            PlayerID = playerID;
            _playedLevels = new PlayedLevels(PlayerID);
        }
        
        public delegate void CoinCountChangeDelegate (int change);

        /// <summary>
        /// Receives the delta passed to ChangeCoinCount, not the new total.
        /// </summary>
        public event CoinCountChangeDelegate CoinCountChangeListener;
        
        public int CoinCount { get; private set; }
        public PlayedLevels playedLevels {
            
            get { return _playedLevels; }
        }
        

        /// <summary>
        /// Restored from stored ticks on load and reset to DateTime.UtcNow by every Changed call.
        /// </summary>
        public DateTime lastPlayedTimeStamp { get; private set; }

        public void Deserialize (byte[] bytes) {
            // Null or empty input leaves the object untouched, so an instance from the
            // parameterless constructor keeps a null _playedLevels.
            if (bytes == null || bytes.Length <= 0)
                return;
            
            // Replaces the bag instead of merging, so keys from any earlier state do not survive a
            // reload.
            progressData = new Dictionary<ProgressID, object>(new ProgressIDComparer());

            var protoPlayerProgress = ProtoSerializer.DeserializeProtoObject<ProtoPlayerProgress>(bytes);

            PlayerID = protoPlayerProgress.playerID;
            CoinCount = protoPlayerProgress.coinCount;
            // Built from raw ticks, so the resulting DateTime has Kind Unspecified even though
            // Changed writes UTC values.
            lastPlayedTimeStamp = new DateTime(protoPlayerProgress.timeStamp);

            _playedLevels = new PlayedLevels(PlayerID);
            _playedLevels.Deserialize(protoPlayerProgress.playedLevels);
            // Forwarding played-levels changes through Changed marks the whole progress as changed
            // and refreshes the timestamp.
            _playedLevels.changedListener += () => { Changed();};
            
            // The entry list is absent when the progress was saved with an empty bag.
            if (protoPlayerProgress.progressData != null) {
                foreach (var protoData in protoPlayerProgress.progressData) {
                    LoadData(protoData);
                }
            }
        }
        

        
        /// <summary>
        /// Decodes one entry using the stored data type; a null result or any exception drops only
        /// that entry, so one corrupt value does not stop the rest from loading.
        /// </summary>
        private void LoadData(ProtoPlayerProgressData data) {
            using (var memStream = new MemoryStream(data.bytes, 0, data.bytes.Length)) {
                using (var binaryReader = new BinaryReader(memStream)) {
                    try {
                        var loadedData = GraphoSerializer.Read(binaryReader, (DataType) data.dataType);
                        if (loadedData != null) {
                            progressData[(ProgressID) data.progressID] = loadedData;
                        }
                    } catch (Exception e) {
                        Debug.LogException(e);
                    }
                }
            }
        }

        public override byte[] Serialize () {
            var msg = new ProtoPlayerProgress();
            msg.playerID = PlayerID;
            msg.coinCount = CoinCount;

            if (_playedLevels != null) {
                msg.playedLevels = _playedLevels.Serialize();
            }
            
            // The list is created only when there are entries; with an empty bag the loop body
            // never runs, msg.progressData stays null, and Deserialize accepts that.
            if (progressData != null && progressData.Count > 0) {
                msg.progressData = new List<ProtoPlayerProgressData>();
            }

            msg.timeStamp = lastPlayedTimeStamp.Ticks;

            foreach (var kvp in progressData) {
                var progressID = kvp.Key;
                var value = kvp.Value;

                var entryData = new ProtoPlayerProgressData();

                // The key is narrowed to ushort and the data type to byte, matching the casts
                // LoadData applies when reading them back.
                entryData.progressID = (ushort) progressID;

                using (var memStream = new MemoryStream()) {
                    using (var binaryWriter = new BinaryWriter(memStream)) {
                        try {
                            // The data type is recorded with the entry so LoadData can hand the
                            // same type back to GraphoSerializer.Read.
                            var dataType = value.GetDataType();
                            entryData.dataType = (byte) dataType;
                            GraphoSerializer.Write(binaryWriter, dataType, value);
                        }
                        catch (Exception e) {
                            Debug.LogError("Failed to serialize " + progressID);
                            Debug.LogException(e);
                            // Skips the entry entirely; it is never added to the message, and the
                            // using blocks still dispose the streams.
                            continue;
                        }
                    }

                    // Called after the writer's using block has flushed and closed the stream;
                    // MemoryStream.ToArray still returns the buffered bytes after closing.
                    entryData.bytes = memStream.ToArray();
                }

                msg.progressData.Add(entryData);
            }

            return ProtoSerializer.SerializeProtoObject(msg);
        }


        /// <summary>
        /// Are syllable markings turned on?
        /// </summary>
        /// <returns>true if marks turned on, otherwise false</returns>
        internal bool SyllableMarksOn () {
            // Defaults to on when the player has never changed it.
            return GetSetting(ProgressID.syllablesEnabledSetting, true);
        }

        /// <summary>
        /// Falls back to true both when no dimension dictionary is stored and when it has no entry
        /// for this content type.
        /// </summary>
        public bool GetDimensionOn (ContentType contentType) {
            if (progressData.ContainsKey(ProgressID.DimensionOn)) {
                Dictionary <ContentType, bool> dict = (Dictionary<ContentType, bool>) progressData[ProgressID.DimensionOn];
                if (dict.ContainsKey(contentType))
                    return dict[contentType];
            }

            return true;
        }

        ///  <summary>
        ///  Set the value for how the specified dimension is on/off
        ///  </summary>
        ///  <param name="contentType">Dimension</param>
        ///  <param name="value">On/off</param>
        public void SetDimensionOn (ContentType contentType, bool value) {
            Dictionary<ContentType, bool> _dict = null;
            
            if (progressData.ContainsKey(ProgressID.DimensionOn)) {
                _dict = (Dictionary<ContentType, bool>) progressData[ProgressID.DimensionOn];
            }

            if (_dict == null) {
                _dict = new Dictionary<ContentType, bool>();
            }

            // The stored dictionary is changed in place and then passed back through SetSetting so
            // that Changed fires.
            _dict[contentType] = value;

            SetSetting(ProgressID.DimensionOn, _dict);
        }


        /// <summary>
        /// Does player have such progress data?
        /// Useful for legacy data; data objects may not exist on older persisted progress.
        /// </summary>
        /// <param name="key">progress id to check</param>
        /// <returns>true if progress data exists, otherwise false</returns>
        public bool Contains (ProgressID key) {
            return progressData.ContainsKey(key);
        }

        /// <summary>
        /// Get any progress data, such as settings, from player's progress object.
        /// Note that at the moment progress data is stored as "key/object" pairs in a Dictionary.
        /// </summary>
        /// <param name="key">Identifies variable whose value this method should get</param>
        /// <param name="defaultValue">Which value to return if the variable is not found on progress?</param>
        /// <typeparam name="T">Type of the data, such as bool or int</typeparam>
        /// <returns>Value of the setting, or if none was found, the default value provided</returns>
        public T GetSetting<T>(ProgressID key, T defaultValue) {
            // The cast is an unboxing when T is a value type, which needs the exact stored type;
            // for example an int stored under the key and read as long throws, is logged, and
            // defaultValue is returned.
            if (progressData.ContainsKey(key)) {
                try {
                    return (T)progressData[key];
                }
                catch (InvalidCastException e) {
                    Debug.LogError(String.Format("Type of {0} changed? Expecting {1}, got {2}", key.ToString(), typeof(T), progressData[key].GetType()));
                    Debug.LogException(e);
                }
            }

            return defaultValue;
        }

        /// <summary>
        /// Set a progress variable, such as a pedagogical setting ("use syllables on/off") or some progress or history
        /// datum.
        /// Any changes made here will not take effect until progress is saved.
        /// If value was null, setting is removed.
        /// </summary>
        /// <param name="key">Identifies variable whose value this method should set</param>
        /// <param name="value">Value to set</param>
        public void SetSetting(ProgressID key, object value, DataChangeImportance importance = DataChangeImportance.Normal) {
            // Passing null is the way to delete a key, so no null value is ever stored here.
            if (value == null) {
                RemoveSetting(key, importance);
                return;
            }

            progressData[key] = value;

            Changed(importance);
        }

        protected override void Changed(DataChangeImportance importance = DataChangeImportance.Normal) {
            base.Changed(importance);
            
            lastPlayedTimeStamp = DateTime.UtcNow;
        }
        
        /// <summary>
        /// Clear a setting with the specified key.
        /// </summary>
        /// <param name="key">Removing a variable with this identifier</param>
        public void RemoveSetting(ProgressID key, DataChangeImportance importance = DataChangeImportance.Normal) {
            // Removing an absent key does nothing to the bag, but Changed still fires.
            progressData.Remove(key);

            Changed(importance);
        }

        public bool IsHelpPlayed(string helpText) {
            // The help dictionary maps help text to a played flag; text never recorded counts as
            // not played.
            Dictionary<string, bool> helpPlayed = GetSetting(ProgressID.helpPlayed, (Dictionary<string, bool>) null);
            
            if (helpPlayed != null && helpPlayed.ContainsKey(helpText)) {
                return helpPlayed[helpText];
            }

            return false;
        }

        #region DataStuffs

        /// <summary>
        /// Increments a field that contains a number.
        /// </summary>
        /// <param name="key">Key to field whose value to increment</param>
        /// <param name="change">How much to increment?</param>
        internal void ChangeCounter(ProgressID key, int change) {
            // Example: with the key absent the start value is 0, and a change of -3 stores -3 as a
            // boxed int, so later GetSetting<int> reads succeed.
            int value = GetSetting(key, 0);

            value += change;

            SetSetting(key, value);
        }

        /// <summary>
        /// Add a value to player's cumulated coin count
        /// </summary>
        /// <param name="deltaCoins">Positive or negative number of coins</param>
        public void ChangeCoinCount (int deltaCoins) {
            // No lower bound is applied, so a large negative delta can leave a negative total;
            // listeners run before Changed.
            CoinCount += deltaCoins;
            
            if (CoinCountChangeListener != null)
                CoinCountChangeListener(deltaCoins);
            
            Changed();
        }

        private static FileInfo GetPlayerProgressFile (long playerID) {
            var file = DataStorage.Instance.GetPlayerGameFile(playerID, PROGRESS_FILE_NAME);
            
            return file;
        }

        /// <summary>
        /// Never returns null: a missing, empty or unreadable file yields fresh empty progress for
        /// this player.
        /// </summary>
        public static PlayerProgress LoadFromFile (long playerID) {
            var file = GetPlayerProgressFile(playerID);
            ErrorLog.LogWithoutConsole($"Loading local player progress ({playerID})");
            
            var progress = LoadFromFile(file);

            if (progress == null) {
                progress = new PlayerProgress(playerID);
            }
            
            return progress;
        }

        /// <summary>
        /// Returns null when the file is missing or empty, or when reading or decoding fails; a
        /// failing file is renamed to its backup name so the next load starts from nothing instead
        /// of failing again.
        /// </summary>
        public static PlayerProgress LoadFromFile (FileInfo file) {
            try {
                
                
                // Only the file read is under the lock; decoding happens afterwards outside it.
                if (file.Exists && file.Length > 0) {
                    byte[] bytes = null;
                    lock (fileLockObject) {
                        bytes = FileOperations.ReadBinaryFileBytesAuto(file);
                    }
                    
                    PlayerProgress progress = new PlayerProgress();
                    progress.Deserialize(bytes);
                    
                    return progress;
                }
            }
            
            catch (Exception e) {
                Debug.LogException(e);

                if (file != null && file.Exists) {
                    var bak = FileOperations.GetBakFileName(file.FullName);
                    Debug.LogError($"Could not load player progress, renaming {file.FullName} to {bak}");
                    file.MoveTo(bak);
                }
            }

            return null;

        }

        /// <summary>
        /// Writes the given bytes to this player's progress file; every error is logged and
        /// swallowed, so callers never see a failed save as an exception.
        /// </summary>
        public override void SaveToDisk (byte[] data) {
            try {
                ErrorLog.LogWithoutConsole($"Saving player progress locally ({PlayerID})");
                
                var file = GetPlayerProgressFile(PlayerID);
                lock (fileLockObject) {
                    FileOperations.WriteBinaryFileAuto(data, file, FileOperations.DefaultFileFlags);
                }
            }
            catch (DiskFullException e) {
                // An already handled disk-full case is only logged as a warning; otherwise the
                // exception is logged and the game's disk space warning is shown.
                if (e.handled) {
                    Debug.LogWarning("Disk full - failed to save player progress");
                }
                else {
                    Debug.LogException(e);
                    Ekapeli.EkapeliInstance.DiskSpaceWarning();
                }
            }
            catch (Exception e) {
                Debug.LogException(e);
            }
        }

        /// <summary>
        /// Stores each trigger name at most once, changing the stored list in place, and marks the
        /// change as Critical importance.
        /// </summary>
        public void AddAdaptationTrigger(string triggerName) {
            List<string> adaptationTriggers = null;
            if (progressData.ContainsKey(ProgressID.Triggers)) {
                adaptationTriggers = (List<string>) progressData[ProgressID.Triggers];
            }
            
            if (adaptationTriggers == null) {
                adaptationTriggers = new List<string>();
            }
            
            if (adaptationTriggers.Contains(triggerName))
                return;
            
            adaptationTriggers.Add(triggerName);
            
            progressData[ProgressID.Triggers] = adaptationTriggers;
            
            Changed(DataChangeImportance.Critical);
        }

        /// <summary>
        /// True only when every given name is stored; with a non-empty stored list and no names
        /// passed it returns true, but with no stored list it returns false even for no names.
        /// </summary>
        public bool CheckAdaptationTriggers(params string[] triggerNames) {
            if (!progressData.ContainsKey(ProgressID.Triggers))
                return false;
            
            var adaptationTriggers = (List<string>) progressData[ProgressID.Triggers];

            if (adaptationTriggers == null || adaptationTriggers.Count <= 0)
                return false;

            foreach (var triggerName in triggerNames) {
                if (!adaptationTriggers.Contains(triggerName)) {
                    return false;
                }
            }

            return true;
        }

        public GraphoSerializableID GetSerializableID() {
            return GraphoSerializableID.PlayerProgress;
        }

        /// <summary>
        /// Old data: achievement picture in png data
        /// </summary>
        /// <returns>PNG data if exists, otherwise null</returns>
        public byte[] GetOldPictureData() {
            // Yields null when the key is absent; a stored value of another type makes the cast
            // throw.
            var data = progressData.TryGetValue(ProgressID.pictureData, out object b) ? (byte[]) b : null;
            return data;
        }

        /// <summary>
        /// On first use copies the game-wide letter case into this player's progress, so later
        /// changes to GameSettings no longer affect this player.
        /// </summary>
        public ItemCase GetLetterCase() {
            ItemCase itemCase = GetSetting(ProgressID.letterCase, ItemCase.Undefined);

            if (itemCase != ItemCase.Undefined)
                return itemCase;

            itemCase = GameSettings.textSettings.letterCase;
            
            SetSetting(ProgressID.letterCase, itemCase);
            
            return itemCase;
        }

        public ReadingLevelSetting GetReadingLevelSetting() {
            ReadingLevelSetting setting = GetSetting(ProgressID.readingLevelSetting, ReadingLevelSetting.Undefined);

            if (setting != ReadingLevelSetting.Undefined)
                return setting;

            // Takes the first available reading level and stores it; when no list is configured,
            // Undefined is returned and nothing is stored.
            if (GameSettings.generalSettings.ReadingLevelSettingsAvailable != null) {
                setting = GameSettings.generalSettings.ReadingLevelSettingsAvailable[0];
                SetSetting(ProgressID.readingLevelSetting, setting);
            }

            return setting;
        }

        public bool ListContains<T>(ProgressID progressID, T value) {
            List<T> list = null;
            // A null default lets the caller tell an absent list apart from an empty one.
            list = GetSetting(progressID, list);
            if (list == null)
                return false;
            
            return list.Contains(value);
        }
        
        public void AddToList<T>(ProgressID progressID, T value, bool unique) {
            List<T> list = null;
            list = GetSetting(progressID, list);
            if (list == null) {
                list = new List<T>();
                // The new list is stored directly and later additions go into that same instance;
                // unlike AddRangeToList, this method does not call Changed.
                progressData[progressID] = list;
            }
            else if (unique && list.Contains(value)) {
                return;
            }

            // A newly created list is empty, so the uniqueness check is only needed on the else
            // branch.
            list.Add(value);
        }

        public void AddRangeToList<T>(ProgressID progressID, IList<T> values) {
            List<T> list = null;
            list = GetSetting(progressID, list);
            if (list == null) {
                list = new List<T>();
            }

            // Duplicates are not filtered; SetSetting then re-stores the same list and fires
            // Changed.
            list.AddRange(values);
            
            SetSetting(progressID, list);
        }
        
        /// <summary>
        /// Returns defaultValue both when no dictionary is stored under the id and when the key is
        /// missing from it.
        /// </summary>
        public VALUE GetFromDictionary<KEY, VALUE>(ProgressID progressID, KEY key, VALUE defaultValue) {
            Dictionary<KEY, VALUE> dict = null;
            dict = GetSetting(progressID, dict);
            if (dict == null)
                return defaultValue;
            if (dict.TryGetValue(key, out VALUE value)) {
                return value;
            }

            return defaultValue;
        }

        public void PutToDictionary<KEY, VALUE>(ProgressID progressID, KEY key, VALUE value, DataChangeImportance importance = DataChangeImportance.Normal) {
            Dictionary<KEY, VALUE> dict = null;
            
            dict = GetSetting(progressID, dict);
            if (dict == null) {
                dict = new Dictionary<KEY, VALUE>();
            }

            // A null value removes the key instead of storing null; for value types this branch
            // never runs.
            if (value != null) {
                dict[key] = value;
            }
            else {
                if (dict.ContainsKey(key)) {
                    dict.Remove(key);
                }
            }
            
            // Called even when nothing changed, so Changed always fires and an empty dictionary
            // may end up stored.
            SetSetting(progressID, dict, importance);
        }

        public void RemoveFromDictionary<KEY, VALUE>(ProgressID progressID, KEY key, DataChangeImportance importance = DataChangeImportance.Normal) {
            Dictionary<KEY, VALUE> dict = null;
            dict = GetSetting(progressID, dict);
            // Changed fires only when a key was actually removed.
            if (dict != null && dict.ContainsKey(key)) {
                dict.Remove(key);
                SetSetting(progressID, dict, importance);
            }
        }

        #endregion
    }

    /// <summary>
    /// Tracks per-session times in milliseconds; each completed block of session level time reopens
    /// extra activities, and extra activity time beyond the configured limit locks them again and
    /// raises extrasLockEvent.
    /// </summary>
    public class SessionPlayTimes {
      
        
        
        public long sessionLevelPlayTimeMS { get; private set; }
        public float sessionLevelPlayTimeSeconds { get { return TimeUnits.MSToSec(sessionLevelPlayTimeMS); } }
        public long sessionTotalPlayTimeMS { get; private set; }
        public float sessionTotalPlayTimeSeconds { get { return TimeUnits.MSToSec(sessionTotalPlayTimeMS); } }
        

        public long extraActivityTimeMS { get; private set; }
        public float extraActivityTimeSeconds { get { return TimeUnits.MSToSec(extraActivityTimeMS); } }

        /// <summary>
        /// Set once from the general settings' maximum session time; nothing in this class
        /// decreases it.
        /// </summary>
        public float SessionTimeRemaining;

        private bool _extrasAvailable = false;
        public bool extrasAvailable {
            get {
                // A limit of zero or less keeps extras available whatever the stored flag says.
                return game.GameSettings.researchSettings.limitExtraActivitySeconds <= 0 || _extrasAvailable;
            }
            set {
                _extrasAvailable = value;
            }
        }

        private event DefaultDelegate _extrasLockEvent;

        public event DefaultDelegate extrasLockEvent {
            // Adding goes through DelegateHelper.RegisterEvent, while removing uses a plain
            // delegate removal.
            add => _extrasLockEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(_extrasLockEvent, value);
            remove => _extrasLockEvent -= value;
        }

        public SessionPlayTimes () {
            SessionTimeRemaining = game.GameSettings.generalSettings.maxSessionTime;
        }

        public int timesFinished {
            // Counts whole completed blocks; for example with a block of 600 seconds and 1300
            // seconds played, 1300 / 600 truncates to 2.
            get { return (int) (sessionLevelPlayTimeSeconds / game.GameSettings.generalSettings.SessionLevelTimeSeconds); }
        }

        public float latestSessionPlayTimePercentage {
            // Progress through the current block; with the same numbers, 1300 % 600 = 100 and 100
            // / 600 ≈ 0.17, clamped to the range 0 to 1.
            get { return ((sessionLevelPlayTimeSeconds % game.GameSettings.generalSettings.SessionLevelTimeSeconds) / game.GameSettings.generalSettings.SessionLevelTimeSeconds).Clamp(0f, 1f); }
        }
             
        public void IncreaseSessionPlayTime(long timeMS) {
            sessionTotalPlayTimeMS += timeMS;
        }

        /// <summary>
        /// Remembers how many blocks had been completed when extras were last reopened, so each new
        /// block reopens them once.
        /// </summary>
        private int previousFinishedSessions = 0;
        public void IncreaseSessionLevelPlayTime(long timeMS) {
            sessionLevelPlayTimeMS += timeMS;

            int timesSessionFinished = this.timesFinished;
            // When one increment crosses several block boundaries, the reset still happens once
            // and the counter jumps straight to the new count.
            if (timesSessionFinished > previousFinishedSessions) {
                previousFinishedSessions = timesSessionFinished;
                extraActivityTimeMS = 0;
                extrasAvailable = true;
            }
        }

        public void IncreaseExtraActivityTime(long timeMS) {
            extraActivityTimeMS += timeMS;
            // Converts milliseconds to seconds and compares strictly, so reaching exactly the
            // limit does not lock; with a limit of zero or less any positive time triggers it.
            float extraActivitySec = extraActivityTimeMS * 0.001f;
            if (extraActivitySec > game.GameSettings.researchSettings.limitExtraActivitySeconds) {
                RestrictExtraActivies();
                _extrasLockEvent?.Invoke();
            }
        }

        /// <summary>
        /// Toggle the availability of extra activities off until the next session level time has been completed
        /// </summary>
        public void RestrictExtraActivies() {
            // Resetting the counter makes the next block start its extra-time allowance from zero.
            this.extraActivityTimeMS = 0;
            extrasAvailable = false;
        }
    }
}
