/*
 * Builds a semicolon-separated table in memory with one row per local player who loads and is not
 * a test player. It then creates the export folder under the common game directory if needed and
 * writes the whole text in one call. CsvField keeps free text from breaking the columns. Any
 * exception along the way is logged and turned into a null return.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using QuateVia.files;
using QuateVia.player;
using UnityEngine;

namespace QuateVia.playerselector
{
    /// <summary>
    /// Writes one line a local player (ID, name, gender, research code, created, last played, play
    /// times and correct answers) to profiles_[time].csv in the game's profile_export folder, for
    /// research. Anonymized, the name column stays empty.
    /// </summary>
    public static class ProfileExporter
    {
        public const string EXPORT_DIR = "profile_export";

        /// <summary>
        /// Returns the written file, or null when writing failed.
        /// </summary>
        public static FileInfo ExportProfiles(bool doAnonymize = true)
        {
            try
            {
                var csv = new StringBuilder();
                // The column order here must match the order of the values joined for each row
                // below.
                csv.AppendLine("playerID;name;gender;researchCode;created;lastPlayed;playTimeMS;levelTimeMS;correctPercentage");
                foreach (long playerID in PlayerHandler.GetAllLocalPlayerIDs())
                {
                    Player player = PlayerHandler.LoadPlayer(playerID);
                    // A player that cannot be loaded is skipped like a test player, so it gets no
                    // row.
                    if (player == null || player.IsTestPlayer)
                        continue;
                    ProgressOverview overview = player.progressOverview;
                    // Numbers use the invariant culture so a decimal such as 0.5 is never written
                    // as 0,5, which would clash with the separators. Timestamps use the round-trip
                    // "o" format.
                    csv.AppendLine(string.Join(";", new string[] {
                        player.playerID.ToString(CultureInfo.InvariantCulture),
                        doAnonymize ? string.Empty : CsvField(player.playerName),
                        player.gender.ToString(),
                        CsvField(player.ResearchCode),
                        player.createdTimeStamp.ToString("o", CultureInfo.InvariantCulture),
                        overview.lastPlayedTimeStamp.ToString("o", CultureInfo.InvariantCulture),
                        overview.totalPlayTime.ToString(CultureInfo.InvariantCulture),
                        overview.totalLevelTime.ToString(CultureInfo.InvariantCulture),
                        overview.totalCorrectPercentage.ToString(CultureInfo.InvariantCulture)
                    }));
                }

                var dir = new DirectoryInfo(Path.Combine(DataStorage.Instance.GetCommonGameDir().FullName, EXPORT_DIR));
                if (!dir.Exists)
                    dir.Create();
                // The UTC time down to the second names the file, so two exports in the same
                // second share one name.
                var file = new FileInfo(Path.Combine(dir.FullName, "profiles_" + DateTime.UtcNow.ToString("yyyyMMdd_HHmmss", CultureInfo.InvariantCulture) + ".csv"));
                FileOperations.WriteTextFile(file, csv.ToString());
                Debug.Log("Exported profiles to " + file.FullName);
                return file;
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        private static string CsvField(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;
            // A semicolon would open a new column and a line break a new row, so both are replaced
            // to keep each player on one line with a fixed column count.
            return value.Replace(";", ",").Replace("\n", " ").Replace("\r", " ");
        }
    }
}
