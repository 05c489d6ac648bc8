/*
 * Stores a player's alerts by name and saves them into a ProgressOverview as one binary blob.
 * Processors add or clear entries with SetAlert, and readers use GetAlert, GetHighestLevelAlert
 * and GetAlertTooltip. SerializeTo and DeserializeFrom hand the object to GraphoSerializer under
 * the "alerts" key. The blob is a version byte, a 16-bit count, then each entry's key, a type byte
 * and that alert's own fields. Alert, DetailedAlert and LetterMistakesAlert each append to their
 * base class's fields, so write order and read order must stay identical.
 */
using System.Text;
using UnityEngine.Assertions;
using System;
using System.Collections.Generic;
using System.IO;
using ICSharpCode.SharpZipLib.Zip.Compression;
using QuateVia.ValtaNix.serialization;
using QuateVia.ValtaNix;
using UnityEngine.Networking;
using UnityEngine;
using Localization;

namespace QuateVia.player.alerts
{
    public class PlayerAlerts : IGraphoSerializable
    {
        /// <summary>
        /// Written as the first byte of the blob; when an older number is read back,
        /// Alert.Deserialize uses the pre-2 level encoding.
        /// </summary>
        private const int ALERTS_BINARY_VERSION = 2;
        private const string KEY_ALERTS = "alerts";

        public const string ALERT_LOCALIZATION_PREFIX = "playerManager_alert_";

        /// <summary>
        /// Keyed by alert name such as "levelTime". SetAlert never stores null, but the readers
        /// below still skip null values.
        /// </summary>
        private Dictionary<string, Alert> alerts;

        public PlayerAlerts()
        {
            alerts = new Dictionary<string, Alert>();
        }

        public bool HasAlerts
        {
            get { return alerts.Count > 0; }
        }

        public int AlertCount
        {
            get { return alerts.Count; }
        }

        /// <summary>
        /// Looks up a localized tooltip. For HighAlert or above it first tries the severe text,
        /// then the plain tip, and returns null if neither key exists. E.g. "levelTime" tries
        /// "playerManager_alert_levelTime_tip_severe", then "playerManager_alert_levelTime_tip".
        /// </summary>
        public static string GetAlertTooltip(string alertKey, Alert alert)
        {
            string severeKey = ALERT_LOCALIZATION_PREFIX + alertKey + "_tip_severe";
            if (alert.AlertLevel >= PlayerAlertLevel.HighAlert
                && Language.Has(severeKey))
            {
                return Language.Get(severeKey);
            }
            string key = ALERT_LOCALIZATION_PREFIX + alertKey + "_tip";
            if (Language.Has(key))
            {
                return Language.Get(key);
            }
            return null;
        }

        /// <summary>
        /// Picks the alert with the greatest AlertLevel and breaks ties with GetDetailedAlertLevel.
        /// E.g. a HighAlert LetterMistakesAlert with 3 mistakes beats a HighAlert DetailedAlert,
        /// whose detail is 0. Exact ties keep the first entry in dictionary order. With no non-null
        /// alerts it returns null and sets key to null.
        /// </summary>
        public Alert GetHighestLevelAlert(out string key)
        {
            key = null;
            Alert a = null;
            PlayerAlertLevel level = PlayerAlertLevel.NoAlert;
            // Starting at int.MinValue lets even a NoAlert entry win when nothing ranks higher,
            // since the detail levels here (0 or a mistake count) exceed it.
            int detailedLevel = int.MinValue;

            foreach (var i in alerts)
            {
                if (i.Value == null) continue;

                if (i.Value.AlertLevel > level ||
                    (i.Value.AlertLevel == level && i.Value.GetDetailedAlertLevel() > detailedLevel))
                {
                    level = i.Value.AlertLevel;
                    detailedLevel = i.Value.GetDetailedAlertLevel();
                    a = i.Value;
                    key = i.Key;
                }
            }

            return a;
        }

        public List<KeyValuePair<string, Alert>> GetAlertsAsList()
        {
            // Changing the returned list leaves the dictionary untouched, though the Alert objects
            // in it are shared.
            var list = new List<KeyValuePair<string, Alert>>(alerts.Count);
            foreach (var i in alerts)
            {
                list.Add(i);
            }
            return list;
        }

        public Alert GetAlert(string name)
        {
            Alert a = null;
            if (alerts.TryGetValue(name, out a))
            {
                return a;
            }
            return null;
        }

        public bool HasAlert(string name)
        {
            return alerts.ContainsKey(name);
        }

        /// <summary>
        /// Passing null removes the entry instead of storing it; a non-null alert replaces any
        /// alert of the same name.
        /// </summary>
        public void SetAlert(string name, Alert alert)
        {
            if (alert == null)
            {
                alerts.Remove(name);
            }
            else
            {
                alerts[name] = alert;
            }
        }

        public void RemoveAlert(string name)
        {
            alerts.Remove(name);
        }

        public void SerializeTo(ProgressOverview progress)
        {
            // The whole object is stored under the "alerts" key of the progress's varying data.
            var bytes = GraphoSerializer.Serialize(this);
            progress.SetVaryingData(KEY_ALERTS, bytes);
        }

        /// <summary>
        /// Returns an empty PlayerAlerts when progress is null, when nothing is stored, or when
        /// reading throws; the exception is only logged as a warning.
        /// </summary>
        public static PlayerAlerts DeserializeFrom(ProgressOverview progress)
        {
            try
            {
                if (progress != null)
                {
                    var bytes = progress.GetVaryingData(KEY_ALERTS);
                    if (bytes != null)
                    {
                        return GraphoSerializer.Deserialize<PlayerAlerts>(bytes);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.LogWarning(e);
            }
            return new PlayerAlerts();
        }

        public GraphoSerializableID GetSerializableID()
        {
            return GraphoSerializableID.PlayerAlerts;
        }

        public byte[] Serialize()
        {
            using (MemoryStream stream = new MemoryStream())
            {
                using (BinaryWriter writer = new BinaryWriter(stream, System.Text.Encoding.UTF8))
                {
                    // Write version number first
                    writer.Write((byte)ALERTS_BINARY_VERSION);

                    // Nulls are counted out first because the count is written before the entries
                    // and must match the number read back.
                    int countNonNullAlerts = 0;
                    foreach (var i in alerts)
                    {
                        if (i.Value != null)
                        {
                            ++countNonNullAlerts;
                        }
                    }

                    // Stored as 16 bits, so the format holds up to 65535 entries.
                    writer.Write((ushort)countNonNullAlerts);
                    foreach (var i in alerts)
                    {
                        if (i.Value == null)
                        {
                            // Skip nulls
                            continue;
                        }
                        // BinaryWriter writes the key as a length-prefixed UTF-8 string, which
                        // ReadString in Deserialize expects.
                        writer.Write(i.Key);
                        // The type byte lets Deserialize build the right subclass before it reads
                        // that subclass's fields.
                        writer.Write((byte)i.Value.GetAlertType());
                        i.Value.Serialize(writer);
                    }
                }
                return stream.ToArray();
            }
        }

        public void Deserialize(byte[] bytes)
        {
            // Existing entries are dropped first, so the result holds only what the bytes contain.
            alerts.Clear();

            using (MemoryStream stream = new MemoryStream(bytes))
            using (BinaryReader reader = new BinaryReader(stream, System.Text.Encoding.UTF8))
            {
                int version = reader.ReadByte();
                // A newer version only produces a warning; reading then continues with this code's
                // layout.
                if (ALERTS_BINARY_VERSION < version)
                {
                    Debug.LogWarning("PlayerAlert data version " + version
                        + " is newer than code version " + ALERTS_BINARY_VERSION);
                }

                int count = reader.ReadUInt16();
                for (int i = 0; i < count; ++i)
                {
                    string key = reader.ReadString();
                    PlayerAlertType type = (PlayerAlertType)reader.ReadByte();
                    Alert newAlert = ConstructAlertForType(type);
                    newAlert.Deserialize(reader, version);

                    // Because this uses the indexer, a repeated key keeps the last entry read.
                    alerts[key] = newAlert;
                }
            }
        }

        /// <summary>
        /// Maps a stored type byte to a new, empty alert of the matching class; unknown values are
        /// logged as errors and give null.
        /// </summary>
        private Alert ConstructAlertForType(PlayerAlertType type)
        {
            switch (type)
            {
                case PlayerAlertType.SimpleAlert:
                    return new Alert();
                case PlayerAlertType.DetailedAlert:
                    return new DetailedAlert();
                case PlayerAlertType.CustomAlert_LetterMistakes:
                    return new LetterMistakesAlert();
            }
            Debug.LogError("Unsupported player alert type: " + type);
            return null;
        }

        public void Clear()
        {
            if (alerts != null)
            {
                alerts.Clear();
            }
        }
    }

    public class Alert
    {
        public Alert()
        {
            // New alerts start at MediumAlert, the same value as AlertThreshold.Beginner below.
            AlertLevel = PlayerAlertLevel.MediumAlert; // Default level
            // Local time of creation; writing it through ToBinary keeps the DateTimeKind.
            Timestamp = DateTime.Now;
        }

        public PlayerAlertLevel AlertLevel { get; set; }

        /// <summary>
        /// Alert levels that feedback compares against: an alert above Beginner is more than the
        /// default level that a new alert gets.
        /// </summary>
        public static class AlertThreshold
        {
            public const PlayerAlertLevel Beginner = PlayerAlertLevel.MediumAlert;
        }

        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Among the classes here, only LetterMistakesAlert returns true.
        /// </summary>
        public virtual bool IsCustomAlert { get { return false; } }

        public virtual PlayerAlertType GetAlertType()
        {
            return PlayerAlertType.SimpleAlert;
        }

        /// <summary>
        /// Secondary rank that GetHighestLevelAlert uses when levels are equal; plain alerts rank
        /// 0.
        /// </summary>
        public virtual int GetDetailedAlertLevel()
        {
            return 0;
        }

        /// <summary>
        /// Receives text that is already localized; the base class returns it unchanged.
        /// </summary>
        public virtual string GetAlertText(string localizedAlert)
        {
            return localizedAlert;
        }

        /// <summary>
        /// Base layout is one level byte, then the timestamp as an Int64; subclasses write their
        /// own fields after calling this.
        /// </summary>
        internal virtual void Serialize(BinaryWriter writer)
        {
            writer.Write((byte)AlertLevel);
            writer.Write(Timestamp.ToBinary());
        }

        internal virtual void Deserialize(BinaryReader reader, int version)
        {
            if (version < 2)
            {
                // In older versions these values were different
                byte oldvalue = reader.ReadByte();
                switch (oldvalue)
                {
                    // Any old value other than 1 or 2, including 0, becomes NoAlert; e.g. an old 2
                    // is read as HighAlert.
                    case 0: default: AlertLevel = PlayerAlertLevel.NoAlert; break;
                    case 1: AlertLevel = PlayerAlertLevel.MediumAlert; break;
                    case 2: AlertLevel = PlayerAlertLevel.HighAlert; break;
                }
                Debug.Log(" - Alert level migrated from " + oldvalue + " to " + AlertLevel);
            }
            else
            {
                // From version 2 on, the byte is the PlayerAlertLevel value itself.
                AlertLevel = (PlayerAlertLevel)reader.ReadByte();
            }
            Timestamp = DateTime.FromBinary(reader.ReadInt64());
        }
    }

    public class DetailedAlert : Alert
    {
        string additionalInfo = string.Empty;

        public DetailedAlert()
        {
        }

        public string AdditionalInfo
        {
            get { return additionalInfo; }
            set { additionalInfo = value; }
        }

        public override PlayerAlertType GetAlertType()
        {
            return PlayerAlertType.DetailedAlert;
        }

        /// <summary>
        /// localizedAlert is used as a format string whose {0} receives AdditionalInfo; e.g. "{0}%"
        /// with "60.0" gives "60.0%".
        /// </summary>
        public override string GetAlertText(string localizedAlert)
        {
            return string.Format(localizedAlert, AdditionalInfo);
        }

        internal override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            // Appended after the base fields, matching the read order in Deserialize.
            writer.Write(AdditionalInfo);
        }

        internal override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);

            AdditionalInfo = reader.ReadString();
        }
    }

    public class LetterMistakesAlert : Alert
    {
        public LetterMistakesAlert()
        {
            Mistakes = new List<LetterMistakeAlertProcessor.LetterMistake>();
        }

        public List<LetterMistakeAlertProcessor.LetterMistake> Mistakes { get; private set; }

        public override bool IsCustomAlert { get { return true; } }

        /// <summary>
        /// Among alerts of equal level, more mistake pairs rank this alert higher.
        /// </summary>
        public override int GetDetailedAlertLevel()
        {
            return Mistakes.Count;
        }

        public override PlayerAlertType GetAlertType()
        {
            return PlayerAlertType.CustomAlert_LetterMistakes;
        }

        internal override void Serialize(BinaryWriter writer)
        {
            base.Serialize(writer);

            int count = Mistakes.Count;
            // number of mistake entries
            writer.Write((short)count);
            // Each entry is the letter, the letter it was confused with, and the wrong share as a
            // float; Deserialize reads them back in this order.
            for (int i = 0; i < count; ++i)
            {
                var m = Mistakes[i];
                writer.Write(m.letter);
                writer.Write(m.mistake);
                writer.Write(m.wrongPercentage);
            }
        }

        internal override void Deserialize(BinaryReader reader, int version)
        {
            base.Deserialize(reader, version);

            // Cleared so that reading into a reused object does not append to old pairs.
            Mistakes.Clear();
            int count = reader.ReadUInt16();
            for (int i = 0; i < count; ++i)
            {
                string letter = reader.ReadString();
                string mistake = reader.ReadString();
                float wrongPercentage = reader.ReadSingle();

                Mistakes.Add(new LetterMistakeAlertProcessor.LetterMistake(letter, mistake, wrongPercentage));
            }
        }

        /// <summary>
        /// True when the letter is on either side of a pair whose wrongPercentage is at least
        /// minimumError; the bound is inclusive.
        /// </summary>
        public bool ContainsLetter(string letter, float minimumError)
        {
            for (int i = 0; i < Mistakes.Count; ++i)
            {
                if (Mistakes[i].letter == letter || Mistakes[i].mistake == letter)
                {
                    if (Mistakes[i].wrongPercentage >= minimumError)
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the other side of the first pair that contains the letter, e.g. the pair
        /// ("b","d") asked for "d" gives "b". Returns null when no pair has it. No error threshold
        /// applies here.
        /// </summary>
        public string FindMistakePair(string letter)
        {
            for (int i = 0; i < Mistakes.Count; ++i)
            {
                if (Mistakes[i].letter == letter)
                {
                    return Mistakes[i].mistake;
                }
                else if (Mistakes[i].mistake == letter)
                {
                    return Mistakes[i].letter;
                }
            }
            return null;
        }

        /// <summary>
        /// Highest wrongPercentage among pairs that have the letter on either side and are at or
        /// above minimumError; 0 when none qualify. E.g. pairs at 0.2 and 0.4 with a minimum of 0.3
        /// give 0.4.
        /// </summary>
        internal float GetHighestMistake(string letter, float minimumError)
        {
            float highest = 0;
            for (int i = 0; i < Mistakes.Count; ++i)
            {
                if (Mistakes[i].letter == letter || Mistakes[i].mistake == letter)
                {
                    if (Mistakes[i].wrongPercentage >= minimumError)
                    {
                        highest = Mathf.Max(highest, Mistakes[i].wrongPercentage);
                    }
                }
            }
            return highest;
        }

        /// <summary>
        /// Like ContainsLetter, but matches only the letter side of each pair, not the mistake
        /// side.
        /// </summary>
        internal bool ContainsLetterAsTarget(string letter, float minimumError)
        {
            for (int i = 0; i < Mistakes.Count; ++i)
            {
                if (Mistakes[i].letter == letter)
                {
                    if (Mistakes[i].wrongPercentage >= minimumError)
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }
}
