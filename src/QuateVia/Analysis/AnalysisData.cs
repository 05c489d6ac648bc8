/*
 * Holds one player's analysis statistics in a single ProtoAnalysisData record: per-item knowledge,
 * per-item distractor knowledge, per-module play time, running totals of game, level, trial and
 * selectable time, and a list of dimension adaptation snapshots. Most mutators update the record
 * and then call Changed with DoesNotTriggerSaveToServer. Serialize turns the record into bytes,
 * and SaveToDisk writes those bytes to the player's file or deletes the file. LoadFromFile reads
 * the file back through Deserialize, which replaces the record and fills any collection left null.
 * Every disk read and write takes a static lock shared by all instances.
 */
using System;
using System.Collections.Generic;
using System.IO;
using QuateVia.ValtaNix;
using QuateVia.ValtaNix.serialization;
using QuateVia.files;
using QuateVia.player;
using QuateVia.Protobuf.Analysis;
using UnityEngine;

namespace QuateVia.Analysis
{
    public class AnalysisData : ChangeablePlayerData, IGraphoSerializable
    {
        public event DefaultDelegate ChangeEvent
        {
            add
            {
                _changeEvent = (DefaultDelegate)DelegateHelper.RegisterEvent(_changeEvent, value);
            }
            remove
            {
                _changeEvent -= value;
            }
        }

        public const string FILE_NAME = "analysisdata";

        /// <summary>
        /// Upper bound for a single IncreaseModuleTime step: 3600000 ms is one hour, and larger
        /// steps are logged and clamped to it.
        /// </summary>
        private const long MAX_MODULE_TIME_MS = 3600000L;

        private ProtoAnalysisData protoData;
        private DefaultDelegate _changeEvent;

        /// <summary>
        /// LoadFromFile(FileInfo) uses this and calls Deserialize right after, so playerID stays 0
        /// here and the real value comes from the stored bytes.
        /// </summary>
        private AnalysisData()
        {
            protoData = new ProtoAnalysisData();
            protoData.itemKnowledge = new Dictionary<string, ProtoItemKnowledge>();
            protoData.itemDistractorKnowledge = new Dictionary<string, ProtoItemDistractorKnowledge>();
            protoData.moduleTimes = new Dictionary<string, ProtoModuleTime>();
        }

        /// <summary>
        /// Creates a fresh record for a player with no stored data. The dimensionAdaptationStates
        /// list is not created here, so DimensionAdaptationStates can return null until
        /// AddDimensionAdaptationState or Deserialize fills it.
        /// </summary>
        private AnalysisData(long id)
        {
            protoData = new ProtoAnalysisData();
            protoData.playerID = id;
            protoData.itemKnowledge = new Dictionary<string, ProtoItemKnowledge>();
            protoData.itemDistractorKnowledge = new Dictionary<string, ProtoItemDistractorKnowledge>();
            protoData.moduleTimes = new Dictionary<string, ProtoModuleTime>();
        }

        #region PlayerData

        public override long PlayerID
        {
            get
            {
                return protoData.playerID;
            }
            set
            {
                // Writes only when the value differs, and this setter does not call Changed.
                if (value != protoData.playerID)
                {
                    lock (protoData)
                    {
                        protoData.playerID = value;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the live dictionary, so changes made by callers bypass Changed and are not added
        /// to totalGameTime.
        /// </summary>
        public Dictionary<string, ProtoModuleTime> ModuleTimes
        {
            get
            {
                return protoData.moduleTimes;
            }
        }
        public long TotalGameTimeMS
        {
            get
            {
                return protoData.totalGameTime;
            }
        }
        public float TotalGameTimeSeconds
        {
            get
            {
                // Converted from the millisecond total through TimeUnits.MSToSec on every read.
                return TimeUnits.MSToSec(TotalGameTimeMS);
            }
        }
        public long TotalLevelTimeMS
        {
            get
            {
                return protoData.totalLevelTime;
            }
        }
        public List<ProtoDimensionAdaptationState> DimensionAdaptationStates
        {
            get
            {
                return protoData.dimensionAdaptationStates;
            }
            // Replaces the list without calling Changed.
            set
            {
                protoData.dimensionAdaptationStates = value;
            }
        }

        internal void SetItemKnowledge(string content, ProtoItemKnowledge k)
        {
            // Overwrites any earlier entry for the same content key.
            protoData.itemKnowledge[content] = k;
            Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
        }
        /// <summary>
        /// Returns the stored object when one exists, so callers may change it in place. For an
        /// unknown key it returns a new ProtoItemKnowledge, which is not kept until it is passed to
        /// SetItemKnowledge.
        /// </summary>
        internal ProtoItemKnowledge GetItemKnowledge(string content)
        {
            ProtoItemKnowledge k;
            protoData.itemKnowledge.TryGetValue(content, out k);
            if (k == null)
            {
                k = new ProtoItemKnowledge(content);
            }
            return k;
        }



        internal void IncreaseTrialTime(int trialTimeMS)
        {
            // Negative values are ignored without a log, and zero still calls Changed.
            if (trialTimeMS >= 0)
            {
                protoData.totalTrialTime += trialTimeMS;
                Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
            }
        }

        internal void IncreaseTrialSelectableTime(int trialSelectableTimeMS)
        {
            if (trialSelectableTimeMS >= 0)
            {
                protoData.totalTrialSelectableTime += trialSelectableTimeMS;
                Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
            }
        }

        /// <summary>
        /// Increases the accumulated time for giving module
        /// </summary>
        /// <param name="moduleName"></param>
        /// <param name="timeInMS"></param>
        public void IncreaseModuleTime(string moduleName, long timeInMS)
        {
            // Zero returns before Changed is called, and a negative value is logged as an error
            // and dropped.
            if (timeInMS == 0)
                return;

            if (timeInMS < 0)
            {
                Debug.LogError("Negative module time for module " + moduleName);
                return;
            }
            // Example: a stored 1000 ms plus a step of 5000000 ms is clamped to 3600000, giving
            // 3601000 for the module and adding 3600000 to totalGameTime.
            if (timeInMS > MAX_MODULE_TIME_MS)
            {
                Debug.LogWarning(string.Format("Module time for {0} is {1}", moduleName, timeInMS));
                timeInMS = MAX_MODULE_TIME_MS;
            }

            // A module with no entry starts from 0. The stored ProtoModuleTime is converted to
            // long, summed, and converted back.
            long currentTime = 0;
            if (protoData.moduleTimes.ContainsKey(moduleName))
            {
                currentTime = (long)protoData.moduleTimes[moduleName];
            }
            currentTime += timeInMS;
            // totalGameTime grows by the same clamped step as the module entry.
            protoData.totalGameTime += timeInMS;
            protoData.moduleTimes[moduleName] = (ProtoModuleTime)currentTime;
            Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
        }

        /// <summary>
        /// Increase time spent in the current level
        /// </summary>
        /// <param name="levelTImeMS"></param>
        internal void IncreaseLevelTime(int levelTImeMS)
        {
            // Same rule as the trial counters: negative values are dropped silently, and zero
            // still calls Changed.
            if (levelTImeMS >= 0)
            {
                protoData.totalLevelTime += levelTImeMS;
                Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
            }
        }


        /// <summary>
        /// Follows the same lookup rule as GetItemKnowledge. A stored object is returned for
        /// in-place editing, while an unknown item gets a new object that is kept only once it is
        /// passed to SetItemDistractorKnowledge.
        /// </summary>
        internal ProtoItemDistractorKnowledge GetItemDistractorKnowledge(string itemName)
        {
            ProtoItemDistractorKnowledge k;
            protoData.itemDistractorKnowledge.TryGetValue(itemName, out k);
            if (k == null)
            {
                k = new ProtoItemDistractorKnowledge(itemName);
            }
            return k;
        }

        /// <summary>
        /// Store info about all the letters that have appeared as potential distractors
        /// </summary>
        /// <param name="itemData"></param>
        internal void SetItemDistractorKnowledge(ProtoItemDistractorKnowledge itemData)
        {
            // Keyed by the object's own itemName, replacing any earlier entry with that name.
            protoData.itemDistractorKnowledge[itemData.itemName] = itemData;
            Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
        }
        #endregion

        #region serialization
        /// <summary>
        /// Static, so saves and loads for every player and every instance take turns on this one
        /// lock.
        /// </summary>
        static object fileLockObject = new object();

        public override void SaveToDisk(byte[] bytes)
        {
            try
            {
                // The path is taken from the record's playerID, so PlayerID must be set before
                // saving.
                FileInfo file = GetFile(protoData.playerID);
                lock (fileLockObject)
                {
                    // Null or empty bytes mean there is no data, so any existing file is deleted
                    // instead of being overwritten with nothing. Refresh then updates the cached
                    // Exists state of the FileInfo.
                    if (bytes == null || bytes.Length <= 0)
                    {
                        if (file.Exists)
                        {
                            file.Delete();
                            file.Refresh();
                        }
                    }
                    else
                    {
                        FileOperations.WriteBinaryFileAuto(bytes, file);
                    }
                }
            }
            catch (DiskFullException ex)
            {
                // A DiskFullException already marked handled only logs a warning; otherwise it is
                // logged and DiskSpaceWarning is called. Other exceptions are logged and
                // swallowed, so a failed save never throws to the caller.
                if (ex.handled)
                {
                    Debug.LogWarning("Disk full - failed to save analysis data");
                }
                else
                {
                    Debug.LogException(ex);
                    Ekapeli.EkapeliInstance.DiskSpaceWarning();
                }
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public override byte[] Serialize()
        {
            return ProtoSerializer.SerializeProtoObject(protoData);
        }

        public static AnalysisData LoadFromFile(long playerID)
        {
            // Player ID 0 never touches disk and always gets an empty record with that ID.
            if (playerID == 0)
            {
                return new AnalysisData(playerID);
            }
            FileInfo file = GetFile(playerID);
            AnalysisData data = LoadFromFile(file);
            // A missing or empty file yields null, which is replaced here by a fresh record
            // carrying the requested ID. A record loaded from disk keeps whatever playerID was
            // stored in the file.
            if (data == null)
            {
                data = new AnalysisData(playerID);
            }
            return data;
        }

        public static AnalysisData LoadFromFile(FileInfo file)
        {
            // Returns null for a missing or zero-length file. Only the read itself is done under
            // the shared lock; deserializing happens outside it.
            if (file.Exists && file.Length > 0)
            {
                byte[] bytes = null;
                lock (fileLockObject)
                {
                    bytes = FileOperations.ReadBinaryFileBytesAuto(file);
                }
                AnalysisData data = new AnalysisData();
                data.Deserialize(bytes);
                return data;
            }
            return null;
        }

        public void Deserialize(byte[] bytes)
        {
            // Null or empty bytes keep the current record. After deserializing, every collection
            // that came back null is created empty, so later dictionary and list calls need no
            // null checks.
            if (bytes != null && bytes.Length > 0)
            {
                protoData = ProtoSerializer.DeserializeProtoObject<ProtoAnalysisData>(bytes);
            }
            if (protoData == null)
            {
                protoData = new ProtoAnalysisData();
            }
            if (protoData.moduleTimes == null)
            {
                protoData.moduleTimes = new Dictionary<string, ProtoModuleTime>();
            }
            if (protoData.itemKnowledge == null)
            {
                protoData.itemKnowledge = new Dictionary<string, ProtoItemKnowledge>();
            }
            if (protoData.itemDistractorKnowledge == null)
            {
                protoData.itemDistractorKnowledge = new Dictionary<string, ProtoItemDistractorKnowledge>();
            }
			if (protoData.dimensionAdaptationStates == null)
			{
				protoData.dimensionAdaptationStates = new List<ProtoDimensionAdaptationState>();
			}
        }

        public void AddDimensionAdaptationState(DateTime date, long totalPlayTime, short[] adaptationStages)
        {
            ProtoDimensionAdaptationState state = new ProtoDimensionAdaptationState();
            // The date is kept as DateTime ticks. The stages array is stored by reference, so
            // later changes to the caller's array show up in the record.
            state.date = date.Ticks;
            state.dimensions = adaptationStages;
            state.totalPlayTime = totalPlayTime;
            // Needed because the ID constructor leaves this list null.
            if (protoData.dimensionAdaptationStates == null)
            {
				protoData.dimensionAdaptationStates = new List<ProtoDimensionAdaptationState>();
            }
            protoData.dimensionAdaptationStates.Add(state);
            Changed(DataChangeImportance.DoesNotTriggerSaveToServer);
        }


        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.AnalysisData;
        }
        /// <summary>
        /// Resolved through DataStorage.GetPlayerGameFile with FILE_NAME, so each player ID has its
        /// own file.
        /// </summary>
        public static FileInfo GetFile(long playerID)
        {
            return DataStorage.Instance.GetPlayerGameFile(playerID, FILE_NAME);
        }
        #endregion
    }
}
