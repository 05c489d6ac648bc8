/*
 * Keeps the per-level ProtoMiniLog records of one player, each stored as its own file named by its
 * startDate in either an unsynched or a synched folder. Construction first splits any archive
 * files in the unsynched folder into single minilog files. The log list is then loaded lazily from
 * both folders on the first read of miniLogs, dropping duplicate start dates, and is kept sorted
 * by start date. SaveMiniLog adds a log to the list and writes it to the unsynched folder, while
 * NewLogsLoaded merges in given files. GetLastDate and GetAverageCorrectAnswers rely on the sorted
 * order, taking the newest logs from the end.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QuateVia.files;
using QuateVia.player;
using QuateVia.Protobuf.Logging;
using QuateVia.ValtaNix.serialization;
using UnityEngine;

namespace QuateVia.Analysis
{
    /// <summary>
    /// Two logs are equal when their startDate values match. A null on either side is never equal,
    /// not even to another null.
    /// </summary>
    public struct MiniLogEqualityComparer : IEqualityComparer<ProtoMiniLog>
    {
        public bool Equals(ProtoMiniLog x, ProtoMiniLog y)
        {
            if (x == null || y == null)
            {
                return false;
            }
            return x.startDate == y.startDate;
        }

        /// <summary>
        /// Hashes the same field that Equals compares, so equal logs share a hash.
        /// </summary>
        public int GetHashCode(ProtoMiniLog obj)
        {
            return obj.startDate.GetHashCode();
        }
    }

    public struct MiniLogComparer : IComparer<ProtoMiniLog>
    {
        /// <summary>
        /// Nulls sort after all logs. Otherwise both start dates are converted to DateTime first,
        /// so the order follows the converted dates rather than the raw numbers.
        /// </summary>
        public int Compare(ProtoMiniLog x, ProtoMiniLog y)
        {
            if (y == null)
            {
                return -1;
            }
            if (x == null)
            {
                return 1;
            }
            DateTime xDate = DateTimeExtensions.CreateDateTimeFromUnixTimeStampMilliSecondsOrCSTimestamp(x.startDate);
            DateTime yDate = DateTimeExtensions.CreateDateTimeFromUnixTimeStampMilliSecondsOrCSTimestamp(y.startDate);
            return xDate.CompareTo(yDate);
        }
    }

    public class MiniLogs
    {

        public const string MINILOGS_CURSOR_FILE = "minilogscursor";

        public const string UNSYNCHED_MINILOGS_DIR = "minilogs";
        public const string SYNCHED_MINILOGS_DIR = "minilogs_synched";

        private const string MINILOG_EXTENSION = ".minilog";
        private const string MINILOG_ARCHIVE_EXTENSION = ".mla";

		/// <summary>
		/// Every folder and file path is built from this ID, so changing PlayerID redirects later
		/// reads and writes without reloading the list.
		/// </summary>
		private long playerID;
        private List<ProtoMiniLog> _miniLogs = new List<ProtoMiniLog>();
        /// <summary>
        /// False until the first read of miniLogs. Methods that use _miniLogs directly see an empty
        /// list before that read.
        /// </summary>
        bool initialLoadComplete;

        public MiniLogs(long playerID)
        {
			this.playerID = playerID;
            // Archives are only looked for in the unsynched folder.
            var dir = DataStorage.Instance.GetPlayerGameDir(playerID, UNSYNCHED_MINILOGS_DIR);
            ConvertLogArchives(dir);
        }

		public long PlayerID{
			get { 
				return this.playerID;
			}
			set {
				if (value != this.playerID) {
					this.playerID = value;
				}
			}
		}

        /// <summary>
        /// The first read loads both folders and sorts the list; later reads return the same list
        /// without touching disk.
        /// </summary>
        public List<ProtoMiniLog> miniLogs
        {
            get
            {
                if (!initialLoadComplete)
                {
                    LoadMiniLogs();
                    initialLoadComplete = true;
                }
                return _miniLogs;
            }
        }

        private void LoadMiniLogs()
        {
            var unsynchedDir = DataStorage.Instance.GetPlayerGameDir(playerID, UNSYNCHED_MINILOGS_DIR);
            var synchedDir = DataStorage.Instance.GetPlayerGameDir(playerID, SYNCHED_MINILOGS_DIR);
            // Unsynched files are read first, so when a start date is in both folders the
            // unsynched copy is kept and the synched one is skipped.
            LoadMiniLogs(unsynchedDir);
            LoadMiniLogs(synchedDir);
            SortMiniLogs();
        }

        private void SortMiniLogs()
        {
            _miniLogs.Sort(new MiniLogComparer());
        }

        /// <summary>
        /// An archive is deleted only when a player is selected and every log it contains now has
        /// its own file; otherwise it stays for a later run. Errors are logged per file and the
        /// loop goes on.
        /// </summary>
        private void ConvertLogArchives(DirectoryInfo dir)
        {
            if (dir.Exists)
            {
                FileInfo[] files = dir.GetFiles("*" + MINILOG_ARCHIVE_EXTENSION);
                for (int i = 0; i < files.Length; i++)
                {
                    try
                    {
                        FileInfo file = files[i];
                        List<ProtoMiniLog> logs = LoadMiniLogArchive(file);
                        // SaveMiniLog writes nothing when no player is selected, so the archive
                        // has to be kept in that case.
                        bool allSaved = logs != null && PlayerHandler.IsPlayerSelected;
                        if (logs != null)
                        {
                            for (int j = 0; j < logs.Count; j++)
                            {
                                ProtoMiniLog miniLog = logs[j];
                                // Passing false keeps these logs out of the in-memory list; the
                                // lazy load picks them up later from their new files.
                                this.SaveMiniLog(miniLog, false);
                                string fileName = string.Format("{0}/{1}{2}", UNSYNCHED_MINILOGS_DIR, miniLog.startDate, MINILOG_EXTENSION);
                                if (!DataStorage.Instance.GetPlayerGameFile(playerID, fileName).Exists)
                                {
                                    allSaved = false;
                                }
                            }
                        }
                        if (allSaved)
                        {
                            file.Delete();
                        }
                    }
                    catch (Exception ex)
                    {
                        Debug.LogException(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the timestamp of the latest minilog available
        /// </summary>
        /// <returns>The date of the last minilog, or a zero-tick date if there are none</returns>
        internal DateTime GetLastDate()
        {
            List<ProtoMiniLog> miniLogs = this.miniLogs;
            if (miniLogs == null || miniLogs.Count <= 0)
            {
                // An empty list gives the zero-tick DateTime.
                return new DateTime(0);
            }
            // The list is sorted ascending, so the last entry holds the newest start date.
            return DateTimeExtensions.CreateDateTimeFromUnixTimeStampMilliSecondsOrCSTimestamp(miniLogs[miniLogs.Count - 1].startDate);
        }

        /// <summary>
        /// Sums level time from all minilogs.
        /// </summary>
        /// <returns></returns>
        public long GetTotalPlayTimeMS()
        {
            List<ProtoMiniLog> miniLogs = this.miniLogs;
            if (miniLogs == null || miniLogs.Count <= 0)
            {
                return 0;
            }
            long total = 0;
            for (int i = 0; i < miniLogs.Count; i++)
            {
                // Each GetLevelTime value is multiplied by 1000 and truncated, so 12.3456 becomes
                // 12345.
                total += (long)(miniLogs[i].GetLevelTime() * 1000);
            }
            return total;
        }

        private void LoadMiniLogs(DirectoryInfo dir)
        {
            if (!dir.Exists)
            {
                return;
            }

            FileInfo[] files = dir.GetFiles("*" + MINILOG_EXTENSION);
            foreach (FileInfo miniLogFile in files)
            {
                LoadMiniLog(miniLogFile);
            }
        }

        /// <summary>
        /// Unreadable files are skipped, with IOException ignored silently and other errors logged.
        /// A log is added only when no loaded log has the same startDate, and the list is not
        /// sorted here.
        /// </summary>
        private void LoadMiniLog(FileInfo miniLogFile)
        {
            try
            {
                IEqualityComparer<ProtoMiniLog> comparer = new MiniLogEqualityComparer();
                byte[] data = FileOperations.ReadBinaryFileBytesAuto(miniLogFile);
                ProtoMiniLog miniLog = ProtoSerializer.DeserializeProtoObject<ProtoMiniLog>(data);
                if (!_miniLogs.Contains(miniLog, comparer))
                {
                    _miniLogs.Add(miniLog);
                }
            }
            catch (IOException)
            {
                // Somebody probably has the file open, do nothing...
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
        }

        public void SaveMiniLog(ProtoMiniLog miniLog, bool addToLogsList = true)
        {
            if (addToLogsList)
            {
                // This check uses the list's default equality rather than MiniLogEqualityComparer,
                // and a match throws InvalidOperationException.
                if (_miniLogs.Contains(miniLog))
                {
                    throw new InvalidOperationException("MiniLog with date " + miniLog.startDate + " already exists!");
                }

                _miniLogs.Add(miniLog);
                SortMiniLogs();
            }
            // Without a selected player the log stays in memory only.
            if (!PlayerHandler.IsPlayerSelected)
            {
                return;
            }
            try
            {
                byte[] data = ProtoSerializer.SerializeProtoObject(miniLog);

                // Only logs diagnostics; the data is written either way.
                CheckForNULLData(data, miniLog);

                // Example: a startDate of 1500 goes to "minilogs/1500.minilog", and saving the
                // same startDate again replaces that file.
                string fileName = string.Format("{0}/{1}{2}", UNSYNCHED_MINILOGS_DIR, miniLog.startDate, MINILOG_EXTENSION);
                FileInfo file = DataStorage.Instance.GetPlayerGameFile(playerID, fileName);
                FileOperations.WriteBinaryFileAuto(data, file);
            }
            catch (DiskFullException ex)
            {
                if (ex.handled)
                {
                    Debug.LogWarning("Disk full - failed to save minilog");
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

        private void CheckForNULLData(byte[] data, ProtoMiniLog log)
        {
            // Returns at the first nonzero byte. An empty array has none, so it is reported too.
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != 0)
                {
                    return;
                }
            }
            Debug.LogError("All log data was zeroes! Data length " + data.Length);
            Debug.Log("log name: " + log.levelName);
            Debug.Log("log trial count: " + log.trials.Count);
            Debug.Log("log level time: " + log.levelTime);
        }

        private List<ProtoMiniLog> LoadMiniLogArchive(FileInfo file)
        {
            try
            {
                if (file.Exists && file.Length > 0)
                {
                    byte[] bytes = FileOperations.ReadBinaryFileBytesAuto(file);
                    ProtoMiniLogArchive miniLogStructure = ProtoSerializer.DeserializeProtoObject<ProtoMiniLogArchive>(bytes);
                    // A stored negative ID is replaced when the current ID is positive. Any other
                    // mismatch logs an error and returns null, which leaves the archive in place.
                    if (miniLogStructure.playerID != playerID)
                    {
                        if (miniLogStructure.playerID < 0 && playerID > 0)
                        { // fix bug when saving guest player
                            miniLogStructure.playerID = playerID;
                        }
                        else
                        {
                            Debug.LogError(string.Format("Invalid player ID in minilog archive, expecting {0}, was {1}", playerID, miniLogStructure.playerID));
                            return null;
                        }
                    }
                    return miniLogStructure.miniLogs;
                }
                // A missing or empty archive is deleted and yields null.
                file.Delete();
                // no file or file was empty - this is ok
                return null;
            }
            catch (IOException)
            {
                // file is probably in use - we do nothing
            }
            catch (Exception ex)
            {
                Debug.LogException(ex);
            }
            return null;
        }

        /// <summary>
        /// Linear search for an exact startDate over the logs loaded so far; this does not trigger
        /// the lazy load.
        /// </summary>
        public ProtoMiniLog FindMiniLog(long timeStamp)
        {
            if (_miniLogs == null)
            {
                return null;
            }
            for (int i = 0; i < _miniLogs.Count; i++)
            {
                ProtoMiniLog log = _miniLogs[i];
                if (log.startDate == timeStamp)
                {
                    return log;
                }
            }
            return null;
        }

        public void FindLogsForLevel(string levelName, ref List<ProtoMiniLog> logList)
        {
            if (_miniLogs == null)
            {
                return;
            }
            // Results are appended, so any entries already in the caller's list are kept; a null
            // list is created first.
            if (logList == null)
            {
                logList = new List<ProtoMiniLog>();
            }

            for (int i = 0; i < _miniLogs.Count; i++)
            {
                ProtoMiniLog log = _miniLogs[i];
                if (log.levelName == levelName)
                {
                    logList.Add(log);
                }
            }
        }

        /// <summary>
        /// Adds both single minilog files and archive files from the folder to the caller's set.
        /// </summary>
        public void GetUnsynchedMiniLogFiles(HashSet<FileInfo> localMiniLogs)
        {
            GetMiniLogFiles(localMiniLogs, UNSYNCHED_MINILOGS_DIR);
        }

        public void GetSynchedMiniLogFiles(HashSet<FileInfo> localMiniLogs)
        {
            GetMiniLogFiles(localMiniLogs, SYNCHED_MINILOGS_DIR);
        }

        private void GetMiniLogFiles(HashSet<FileInfo> localMiniLogs, string subdir)
        {
            DirectoryInfo miniLogDir = DataStorage.Instance.GetPlayerGameDir(playerID, subdir);
            if (!miniLogDir.Exists)
            {
                return;
            }
            FileInfo[] files = miniLogDir.GetFiles();
            foreach (FileInfo file in files)
            {
                if (file.Name.EndsWith(MINILOG_EXTENSION) || file.Name.EndsWith(MINILOG_ARCHIVE_EXTENSION))
                {
                    localMiniLogs.Add(file);
                }
            }
        }

        public void NewLogsLoaded(List<FileInfo> newLogs)
        {
            // Each file goes through the duplicate check in LoadMiniLog, and the list is sorted
            // once after all files are added.
            foreach (FileInfo log in newLogs)
            {
                LoadMiniLog(log);
            }
            SortMiniLogs();
        }

        /// <summary>
        /// If the player has completed only a couple levels, we should use just rather new levels
        /// when averaging
        /// </summary>
        /// <param name="lastLevels"></param>
        /// <returns></returns>
        internal float GetAverageCorrectAnswers(int lastLevels)
        {
            // Averages the count from GetCorrectTrialCount over the newest lastLevels logs; it is
            // a count per log, not a ratio of trials. Example: lastLevels 3 with only two logs,
            // counting 5 and 7, gives 12 / 2 = 6. No logs, or lastLevels of 0 or less, gives 0.
            int correct = 0;
            int total = 0;
            for (int i = 0; i < lastLevels; i++)
            {
                int index = miniLogs.Count - 1 - i;
                if (index < 0)
                {
                    break;
                }
                ProtoMiniLog log = miniLogs[index];
                correct += log.GetCorrectTrialCount();
                total++;
            }
            if (total == 0)
            {
                return 0;
            }
            return (float)correct / total;
        }
    }
}
