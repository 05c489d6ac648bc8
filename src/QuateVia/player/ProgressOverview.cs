/*
 * Holds a player's progress summary in one protobuf message and moves it between memory, byte
 * arrays and a per-player file on disk. Typed properties map directly onto message fields, while a
 * string map and a byte-array map hold keyed values. The int, float and long helpers store their
 * values as little-endian bytes, so stored data reads the same on any host byte order.
 * LoadFromDisk reads the file and passes the bytes to Deserialize, which replaces the whole
 * message. SaveToDisk serializes the message and writes it, or deletes the file when serialization
 * yields nothing.
 */
using System;
using System.IO;
using QuateVia.files;
using QuateVia.ValtaNix.serialization;
using QuateVia.Protobuf.Player;
using UnityEngine;

namespace QuateVia.player
{
    public class ProgressOverview : IGraphoSerializable
    {
        /// <summary>
        /// File name inside the player's game folder, shared by SaveToDisk and LoadFromDisk.
        /// </summary>
        public const string OVERVIEW_FILE_NAME = "overview.proto";

        internal const string KEY_IMMIGRANT_CONTENT_LANGUAGE = "immigrantContentLang";
        /// <summary>
        /// Keys into the varying-data map; the two trial keys hold int counts that
        /// totalCorrectPercentage reads.
        /// </summary>
        public const string KEY_TOTAL_TRIALS                 = "totalTrials";
        public const string KEY_CORRECT_TRIALS               = "correctTrials";

        /// <summary>
        /// The protobuf data
        /// </summary>
        private ProtoProgressOverview protoData = new ProtoProgressOverview();
        /// <summary>
        /// The last time the player played the game
        /// </summary>
        public DateTime lastPlayedTimeStamp {
            // The message keeps only the tick count, so the DateTime Kind is not preserved, and an
            // unset value of zero reads back as DateTime.MinValue.
            get { return new DateTime(protoData.timeStamp); }
            set { protoData.timeStamp = value.Ticks; }
        }
        /// <summary>
        /// The percentage correct overall
        /// </summary>
        public float totalCorrectPercentage {
            get {
                int totalTrials = GetVaryingInt(KEY_TOTAL_TRIALS, 0);
                // A missing or zero total returns 0 instead of dividing by zero. Example: 7
                // correct of 10 trials gives 0.7, a fraction rather than a 0 to 100 value.
                if (totalTrials > 0)
                {
                    int correctTrials = GetVaryingInt(KEY_CORRECT_TRIALS, 0);
                    // Casting to float first keeps the fraction; integer division of 7 by 10 would
                    // give 0.
                    return (float)correctTrials / totalTrials;
                }
                else return 0;
            }
        }
        /// <summary>
        /// Total time spent in the game
        /// </summary>
        public long totalPlayTime {
            get { return protoData.totalPlayTime; }
            set { protoData.totalPlayTime = value; }
        }

        /// <summary>
        /// Passes straight through to the message field with no conversion.
        /// </summary>
        public long totalLevelTime
        {
            get { return protoData.totalLevelTime; }
            set { protoData.totalLevelTime = value; }
        }

        /// <summary>
        /// The version of the player stats data used when the file was written.
        /// </summary>
        public int PlayerStatsVersion
        {
            get { return protoData.playerStatsDataVersion; }
            set { protoData.playerStatsDataVersion = value; }
        }

        /// <summary>
        /// Uses the same non-null, non-empty check that the picture getter makes before decoding.
        /// </summary>
        public bool hasPicture { get { return protoData.playerPicture != null && protoData.playerPicture.Length > 0;} }

        /// <summary>
        /// Raw encoded image bytes as stored in the message, not decoded.
        /// </summary>
        public byte[] pictureData
        {
            get { return protoData.playerPicture; }
            set { protoData.playerPicture = value; }
        }

        public Texture2D picture
        {
            get
            {
                if (protoData.playerPicture != null && protoData.playerPicture.Length > 0)
                {
                    try
                    {
                        // LoadImage resizes the texture to the decoded image, so the starting 2x2
                        // size has no effect on the result.
                        Texture2D texture2D = new Texture2D(2, 2);
                        // When LoadImage returns false, the getter falls through and returns null.
                        if (texture2D.LoadImage(protoData.playerPicture)) {
                            return texture2D;
                        }
                    } catch (Exception e)
                    {
                        Debug.LogException(e);
                    }
                }
                return null;
            }
            // Only null is accepted: a non-null texture throws, and null clears the stored bytes
            // so hasPicture becomes false.
            set {
                if (value != null)
                {
                    throw new Exception("This is deprecated");
                }
                protoData.playerPicture = null;
            }
        }

        public void Deserialize(byte[] bytes)
        {
            // Null input, empty input and decode failures all end with a fresh empty message,
            // which discards the data held before.
            if (bytes != null && bytes.Length > 0)
            {
                try
                {
                    // The lock is taken on the current message object, and then the field is
                    // replaced with the decoded one.
                    lock (protoData) { protoData = ProtoSerializer.DeserializeProtoObject<ProtoProgressOverview>(bytes); }
                    // Returning here skips the reset below, which runs only on empty input or a
                    // decode failure.
                    return;
                } catch (Exception e){
                    Debug.LogException(e);
                }
            }
            protoData = new ProtoProgressOverview();//load error - new data
        }

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.PlayerProgressOverview;
        }

        public byte[] Serialize()
        {
            if (protoData != null)
            {
                // Encodes under a lock on the message; the method returns null only when the field
                // itself is null.
                lock (protoData) { return ProtoSerializer.SerializeProtoObject(protoData); }
            }
            else return null;
        }

        public void SaveToDisk(long playerID)
        {
            FileInfo file = DataStorage.Instance.GetPlayerGameFile(playerID, OVERVIEW_FILE_NAME);
            byte[] data = Serialize();
            if (data != null && data.Length > 0)
            {
                // A null or empty result removes any existing file instead of writing a
                // zero-length one.
                FileOperations.WriteBinaryFileAuto(data, file);
            } else if (file.Exists)
            {
                file.Delete();
            }
        }

        public void LoadFromDisk(long playerID)
        {
            FileInfo file = DataStorage.Instance.GetPlayerGameFile(playerID, OVERVIEW_FILE_NAME);
            // A missing or empty file leaves the current data unchanged; unlike Deserialize, this
            // does not reset to a new message.
            if (file != null && file.Exists && file.Length > 0)
            {
                byte[] data = FileOperations.ReadBinaryFileBytesAuto(file);
                if (data != null && data.Length > 0)
                {
                    Deserialize(data);
                }
            }
        }

        /// <summary>
        /// Returns defaultValue when the map is absent or lacks the key.
        /// </summary>
        public string GetString(string key, string defaultValue = null)
        {
            if (protoData.stringsMap != null && protoData.stringsMap.ContainsKey(key))
            {
                return protoData.stringsMap[key];
            }
            return defaultValue;
        }

        public void SetString(string key, string value)
        {
            if (protoData.stringsMap == null)
            {
                // The map is created on first write; an existing key is overwritten.
                protoData.stringsMap = new System.Collections.Generic.Dictionary<string, string>();
            }
            protoData.stringsMap[key] = value;
        }

        public byte[] GetVaryingData(string key)
        {
            // Returns the stored array itself, so the typed getters below work on that same array.
            if (protoData.varyingData != null && protoData.varyingData.ContainsKey(key))
            {
                return protoData.varyingData[key];
            }
            return null;
        }

        public void SetVaryingData(string key, byte[] data)
        {
            if (protoData.varyingData == null)
            {
                protoData.varyingData = new System.Collections.Generic.Dictionary<string, byte[]>();
            }
            protoData.varyingData[key] = data;
        }

        public int GetVaryingInt(string key, int defaultValue=0)
        {
            byte[] data = GetVaryingData(key);
            if (data != null && data.Length > 0)
            {
                // Stored bytes are little-endian; on a big-endian host they are reversed before
                // BitConverter reads them.
                if (!BitConverter.IsLittleEndian) Array.Reverse(data); //force little endian
                // Reads the first four bytes, so the array needs at least four.
                return BitConverter.ToInt32(data, 0);
            }
            return defaultValue;
        }

        public float GetVaryingFloat(string key, float defaultValue=0)
        {
            byte[] data = GetVaryingData(key);
            if (data != null && data.Length > 0)
            {
                if (!BitConverter.IsLittleEndian) Array.Reverse(data); //force little endian
                // Reads the first four bytes as a float.
                return BitConverter.ToSingle(data, 0);
            }
            return defaultValue;
        }

        public long GetVaryingLong(string key, long defaultValue=0)
        {
            byte[] data = GetVaryingData(key);
            if (data != null && data.Length > 0)
            {
                if (!BitConverter.IsLittleEndian) Array.Reverse(data); //force little endian
                // Reads the first eight bytes, so the array needs at least eight.
                return BitConverter.ToInt64(data, 0);
            }
            return defaultValue;
        }

        public bool GetVaryingBool(string key, bool defaultValue = false)
        {
            byte[] data = GetVaryingData(key);
            if (data != null && data.Length > 0)
            {
                // Any non-zero first byte reads as true.
                return data[0] != 0;
            }
            return defaultValue;
        }

        public void SetVaryingInt(string key, int value)
        {
            // Example: 5 is stored as bytes 05 00 00 00 on every host.
            byte[] bytes = BitConverter.GetBytes(value);
            SetLittleEndianBytes(key, bytes);
        }

        public void SetVaryingFloat(string key, float value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            SetLittleEndianBytes(key, bytes);
        }

        public void SetVaryingLong(string key, long value)
        {
            byte[] bytes = BitConverter.GetBytes(value);
            SetLittleEndianBytes(key, bytes);
        }

        public void SetVaryingBool(string key, bool value)
        {
            // A single byte of 1 or 0 has no byte order, so this goes straight to SetVaryingData
            // without SetLittleEndianBytes.
            byte[] bytes = new byte[] { (byte)(value ? 1 : 0) };
            SetVaryingData(key, bytes);
        }

        /// <summary>
        /// Turns BitConverter's host-order bytes into little-endian before storing, which matches
        /// the reversal done in the getters.
        /// </summary>
        private void SetLittleEndianBytes(string key, byte[] bytes)
        {
            if (!BitConverter.IsLittleEndian) Array.Reverse(bytes); //force little endian
            SetVaryingData(key, bytes);
        }

    }
}
