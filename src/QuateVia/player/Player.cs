/*
 * Keeps one player's profile record in a protobuf object and loads that player's per-game data
 * from local files: progress, analysis data, avatar settings, minilogs and a progress overview. A
 * small comma-separated text file holds a local and a server change counter plus several sync
 * timestamps. It is read on first access and rewritten on every change. The child data objects
 * raise change events, and these raise the local counter by 1 or 10. Comparing that counter with
 * the server counter tells whether game data is still unsynced. ChangePlayerID moves the player's
 * directory and rewrites the IDs stored in files and groups.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Text;
using System.Text.RegularExpressions;
using static QuateVia.Ekapeli;
using QuateVia.Analysis;
using QuateVia.avatar;
using QuateVia.files;
using QuateVia.game;
using QuateVia.ValtaNix.core;
using QuateVia.ValtaNix.serialization;
using QuateVia.player.alerts;
using static QuateVia.player.stats.CurrentPlayerKnowledge;
using QuateVia.Protobuf.Player;
using QuateVia.user;
using ProtoBuf;
using UnityEngine;

namespace QuateVia.player
{
	/// <summary>
	/// The profile fields (ID, name, gender, pass code, timestamps, research code) live in
	/// protoData and travel through Serialize. The counters and sync timestamps live only in the
	/// graphopoints file.
	/// </summary>
	public class Player : IGraphoSerializable, IEquatable<Player>
	{
		/// <summary>
		/// Besides naming the per-player file, this const string is used as the lock object for
		/// reading and writing it. String literals are interned, so every Player instance shares
		/// this single lock.
		/// </summary>
		private const string GRAPHOPOINTS_FILE = "graphopoints";
		private const string AVATAR_THUMBNAIL_FILE = "thumbnail.png";
		public const int VERSION = 1;
		public const int MIN_NAME_LENGTH = 3;
		public const int MAX_NAME_LENGTH = 64;
		/// <summary>
		/// When true, SaveGraphoPointsFile writes nothing. Changes to the counters and timestamps
		/// then stay in memory only.
		/// </summary>
		public bool readOnly;
		private PlayerKnowledge currentPlayerKnowledge;
		/// <summary>
		/// Setters take a lock on this object before writing. Deserialize swaps in a new instance.
		/// </summary>
		private ProtoPlayer protoData = new ProtoPlayer();
		private bool localPointsLoaded;
		/// <summary>
		/// Both counters start at -1 and get real values on the first property access, through
		/// EnsureGraphoPointsFileLoaded.
		/// </summary>
		private long _localGraphoPoints = -1;
		private long _serverGraphoPoints = -1;
		/// <summary>
		/// These six fields sit at fixed positions in the graphopoints file and are persisted
		/// together with the two counters.
		/// </summary>
		private DateTime _CurrentKnownServerDataTimeStamp;
		private int _CurrentKnownServerDataVersion;
		private DateTime _LoadedServerDataTimeStamp;
		private DateTime _LatestMinilogOnServer;
		private DateTime _LatestDownloadedMinilog;
		private DateTime _LatestLogOnServer;
		private DateTime _LatestDownloadedLog;
		private PlayerProgress _progressData;
		private AnalysisData _analysisData;
		private MiniLogs miniLogs;
		private PlayerAvatarSettings _avatarSettings;
		private AvatarColors _avatarColors;
		private ProgressOverview _progressOverview;
		private static Dictionary<string, int> ark;

		public Player() {}

		/// <summary>
		/// Creates a new player with fresh, empty child objects rather than loading them from disk.
		/// The creation time is recorded in UTC ticks.
		/// </summary>
		public Player(long playerID)
		{
			this.playerID = playerID;
			createdTimeStamp = DateTime.UtcNow;
			Init();
		}

		public long localPlayerID
		{
			get
			{
				// An unset local ID (0) on a player whose own ID is negative falls back to that
				// ID. For example, playerID -5 with localPlayerID 0 gives -5. After
				// ChangePlayerID(-5, 123), localPlayerID is stored as -5, so the old local ID is
				// still reachable.
				if (protoData.localPlayerID == 0 && protoData.playerID < 0)
				{
					return protoData.playerID;
				}
				return protoData.localPlayerID;
			}
			set
			{
				if (value != protoData.localPlayerID)
				{
					lock (protoData)
					{
						protoData.localPlayerID = value;
					}
				}
			}
		}

		public long playerID
		{
			get { return protoData.playerID; }
			private set
			{
				if (value != protoData.playerID)
				{
					lock (protoData)
					{
						protoData.playerID = value;
					}

					// The new ID is pushed into every loaded child object so that their later
					// saves and syncs use it. Children that are null are skipped.
					if (avatarSettings != null)
						avatarSettings.PlayerID = value;
					if (analysisData != null)
						analysisData.PlayerID = value;
					if (_progressData != null)
					{
						_progressData.PlayerID = value;
						if (playedLevels != null)
							playedLevels.PlayerID = value;
					}
				}
			}
		}

		public void UpdateProgressOverviewTimes()
		{
			// A test player never writes an overview.
			if (IsTestPlayer)
				return;
			// Any missing piece is loaded from disk first, because the lines below read progress,
			// analysisData and miniLogs.
			if (_progressOverview == null)
				LoadLocalProgressOverview();
			if (_progressData == null)
				LoadLocalPlayerProgress();
			if (_analysisData == null)
				LoadLocalAnalysisData();
			if (!string.IsNullOrEmpty(ImmigrantContentLanguage))
				progressOverview.SetString("immigrantContentLang", ImmigrantContentLanguage);
			// The last-played time is the later of the progress timestamp and the newest minilog
			// date. If neither is after the Unix epoch, the server-load time is used instead.
			progressOverview.lastPlayedTimeStamp = progress.lastPlayedTimeStamp;
			DateTime lastDate = miniLogs.GetLastDate();
			if (progressOverview.lastPlayedTimeStamp < lastDate)
				progressOverview.lastPlayedTimeStamp = lastDate;
			if (progressOverview.lastPlayedTimeStamp.IsUnixZeroOrLess())
				progressOverview.lastPlayedTimeStamp = LoadedServerDataTimeStamp;
			// Takes the largest of three values, so the stored level time never goes down. For
			// example, analysis 1000, stored 1500 and minilogs 1200 keep 1500.
			progressOverview.totalLevelTime = Math.Max(analysisData.TotalLevelTimeMS,
				Math.Max(progressOverview.totalLevelTime, miniLogs.GetTotalPlayTimeMS()));
			progressOverview.totalPlayTime = analysisData.TotalGameTimeMS;
			progressOverview.SaveToDisk(playerID);
		}

		public void ResetPlayer()
		{
			// Replaces all in-memory child objects with new empty ones. The protoData profile and
			// the graphopoints file are left untouched.
			Init();
		}

		public string playerName
		{
			get { return protoData.playerName; }
			set
			{
				lock (protoData)
				{
					protoData.playerName = value;
				}
			}
		}

		public Gender gender
		{
			get { return (Gender) protoData.gender; }
			set
			{
				lock (protoData)
				{
					protoData.gender = (byte) value;
				}
			}
		}

		public string passCode
		{
			get { return protoData.passCode; }
			set
			{
				lock (protoData)
				{
					protoData.passCode = value;
				}
			}
		}

		public bool isShared
		{
			get { return protoData.isShared; }
			set
			{
				lock (protoData)
				{
					protoData.isShared = value;
				}
			}
		}

		internal PlayerKnowledge GetCurrentPlayerKnowledge()
		{
			// Fills the field lazily. The processor is expected to call SetCurrentPlayerKnowledge
			// on this player. If it does not, an error is logged and null is returned.
			if (currentPlayerKnowledge == null)
			{
				GameSettings.PlayerDataProcessor.ProcessPlayerData(this);
				if (currentPlayerKnowledge == null)
				{
					Debug.LogError(
						"Game didn't have a processor for CurrentPlayerKnowledge.PlayerKnowledge, yet it requires it.");
				}
			}

			return currentPlayerKnowledge;
		}

		internal void SetCurrentPlayerKnowledge(PlayerKnowledge value)
		{
			currentPlayerKnowledge = value;
		}

		public bool IsTestPlayer
		{
			get { return playerID == PlayerHandler.TEST_PLAYER_ID; }
		}

		/// <summary>
		/// Stored as a progress setting, so progress must be loaded. Setting the value raises a
		/// Normal change, which adds one to LocalGraphoPoints.
		/// </summary>
		public string ImmigrantContentLanguage
		{
			get { return progress.GetSetting(ProgressID.EkapeliMaahanmuuttajaContentLanguage, string.Empty); }
			set
			{
				progress.SetSetting(ProgressID.EkapeliMaahanmuuttajaContentLanguage, value,
					DataChangeImportance.Normal);
			}
		}

		public bool excludedFromAnalysis
		{
			get { return protoData.excludeFromAnalysis; }
			set
			{
				lock (protoData)
				{
					protoData.excludeFromAnalysis = value;
				}
			}
		}

		public PlayerAlerts Alerts { get; private set; }

		public bool HasUnSynchedLogs(bool includeSessionLogs)
		{
			// Reports false when no log server is configured or when full logging or log sending
			// is off, even if files are waiting.
			if (LaunchConfig.Instance.LogServerSettings == null)
				return false;
			if (!GameSettings.logging.fullLogs || !GameSettings.logging.sendLogs)
				return false;
			FileInfo[] localLogFiles = GetLocalLogFiles(includeSessionLogs);
			if (localLogFiles != null && localLogFiles.Length > 0) return true;
			return false;
		}

		internal bool IsArchived()
		{
			return PlayerManager.IsArchived(playerID);
		}

		public FileInfo[] GetLocalLogFiles(bool includeSessionLogs)
		{
			DirectoryInfo unsynchedLogsDir = DataStorage.Instance.GetUnsynchedLogsDir(playerID);
			return GetLogFiles(includeSessionLogs, unsynchedLogsDir);
		}

		public FileInfo[] GetSynchedLogFiles(bool includeSessionLogs)
		{
			DirectoryInfo synchedLogsDir = DataStorage.Instance.GetSynchedLogsDir(playerID);
			return GetLogFiles(includeSessionLogs, synchedLogsDir);
		}

		private FileInfo[] GetLogFiles(bool includeSessionLogs, DirectoryInfo logDir)
		{
			// Returns null when the directory is missing, and an empty array when it exists but
			// holds no matching files. Without session logs, only files whose names start with the
			// Level enum name ("Level") are kept.
			if (logDir != null && logDir.Exists)
			{
				var files = logDir.GetFiles();
				if (includeSessionLogs) return files;
				
				var levelFilePrefix = game.Logging.GameLogType.Level.ToString();
				var levelFiles = new List<FileInfo>();
				if (files != null && files.Length > 0)
				{
					foreach (var fileInfo in files)
					{
						if (fileInfo.Name.StartsWith(levelFilePrefix))
							levelFiles.Add(fileInfo);
					}
				}

				return levelFiles.ToArray();
			}

			return null;
		}

		/// <summary>
		/// Like the other file-backed properties, setting this value rewrites the whole
		/// graphopoints file with all nine fields.
		/// </summary>
		public long ServerGraphoPoints
		{
			get
			{
				EnsureGraphoPointsFileLoaded();
				return _serverGraphoPoints;
			}
			set
			{
				if (value != _serverGraphoPoints)
				{
					EnsureGraphoPointsFileLoaded();
					_serverGraphoPoints = value;
					SaveGraphoPointsFile();
				}
			}
		}

		public long LocalGraphoPoints
		{
			get
			{
				EnsureGraphoPointsFileLoaded();
				return _localGraphoPoints;
			}
			set
			{
				if (value != _localGraphoPoints)
				{
					EnsureGraphoPointsFileLoaded();
					_localGraphoPoints = value;
					SaveGraphoPointsFile();
				}
			}
		}

		private void EnsureGraphoPointsFileLoaded()
		{
			// This fast-path check happens outside the lock. The flag is set only after a load or
			// a reset has finished.
			if (localPointsLoaded)
				return;
			lock (GRAPHOPOINTS_FILE)
			{
				var file = DataStorage.Instance.GetPlayerGameFile(playerID, GRAPHOPOINTS_FILE);
				if (file.Exists && file.Length > 0)
				{
					string content = null;
					try
					{
						content = FileOperations.ReadTextFile(file);
						// The file format is
						// local,server,currentKnownTicks,loadedTicks,downloadedMinilogTicks,minilogOnServerTicks,downloadedLogTicks,logOnServerTicks,version.
						// Shorter files still load: "12,10" sets only the two counters and leaves
						// the other fields at their current values. The optional fields are read
						// in pairs, so the field count must match a pair boundary.
						var splitted = content.Split(',');
						_localGraphoPoints = long.Parse(splitted[0]);
						_serverGraphoPoints = long.Parse(splitted[1]);
						if (splitted.Length > 2)
						{
							_CurrentKnownServerDataTimeStamp = new DateTime(long.Parse(splitted[2]));
							_LoadedServerDataTimeStamp = new DateTime(long.Parse(splitted[3]));
						}

						if (splitted.Length > 4)
						{
							_LatestDownloadedMinilog = new DateTime(long.Parse(splitted[4]));
							_LatestMinilogOnServer = new DateTime(long.Parse(splitted[5]));
						}

						if (splitted.Length > 6)
						{
							_LatestDownloadedLog = new DateTime(long.Parse(splitted[6]));
							_LatestLogOnServer = new DateTime(long.Parse(splitted[7]));
						}

						if (splitted.Length > 8)
						{
							_CurrentKnownServerDataVersion = int.Parse(splitted[8]);
						}
					}
					catch (Exception e)
					{
						Debug.LogError(e);
						Debug.Log("File contents: " + content);
						// Unparsable content resets everything to zero, and the file is deleted.
						// The next save then recreates it in the full format.
						InitGameSpecificPlayerData();
						file.Delete();
					}
				}
				else
				{
					// A missing or empty file means a brand-new player, so all values start at
					// zero.
					InitGameSpecificPlayerData();
				}

				localPointsLoaded = true;
			}
		}

		/// <summary>
		/// Zero ticks is the smallest DateTime. UpdateProgressOverviewTimes treats such values as
		/// unset, because they are at or before the Unix epoch.
		/// </summary>
		private void InitGameSpecificPlayerData()
		{
			_localGraphoPoints = 0;
			_serverGraphoPoints = 0;
			_CurrentKnownServerDataVersion = 0;
			_CurrentKnownServerDataTimeStamp = new DateTime(0);
			_LoadedServerDataTimeStamp = new DateTime(0);
			_LatestDownloadedMinilog = new DateTime(0);
			_LatestMinilogOnServer = new DateTime(0);
			_LatestDownloadedLog = new DateTime(0);
			_LatestLogOnServer = new DateTime(0);
		}

		private void SaveGraphoPointsFile()
		{
			// Test players and read-only players never persist. Their values change in memory
			// only.
			if (IsTestPlayer || readOnly)
				return;
			lock (GRAPHOPOINTS_FILE)
			{
				var file = DataStorage.Instance.GetPlayerGameFile(playerID, GRAPHOPOINTS_FILE);
				try
				{
					// Writes the nine fields in exactly the order EnsureGraphoPointsFileLoaded
					// reads them. Write failures are logged and otherwise ignored.
					FileOperations.WriteTextFile(file,
						$"{_localGraphoPoints},{_serverGraphoPoints},{_CurrentKnownServerDataTimeStamp.Ticks},{_LoadedServerDataTimeStamp.Ticks},{_LatestDownloadedMinilog.Ticks},{_LatestMinilogOnServer.Ticks},{_LatestDownloadedLog.Ticks},{_LatestLogOnServer.Ticks},{_CurrentKnownServerDataVersion}");
				}
				catch (Exception e)
				{
					Debug.LogError(e);
				}
			}
		}

		public DateTime CurrentKnownServerDataTimeStamp
		{
			get
			{
				EnsureGraphoPointsFileLoaded();
				return _CurrentKnownServerDataTimeStamp;
			}
			set
			{
				if (value != _CurrentKnownServerDataTimeStamp)
				{
					EnsureGraphoPointsFileLoaded();
					_CurrentKnownServerDataTimeStamp = value;
					SaveGraphoPointsFile();
				}
			}
		}

		public int CurrentKnownServerDataVersion
		{
			get
			{
				EnsureGraphoPointsFileLoaded();
				return _CurrentKnownServerDataVersion;
			}
			set
			{
				if (value != _CurrentKnownServerDataVersion)
				{
					EnsureGraphoPointsFileLoaded();
					_CurrentKnownServerDataVersion = value;
					SaveGraphoPointsFile();
				}
			}
		}

		public DateTime LoadedServerDataTimeStamp
		{
			get
			{
				EnsureGraphoPointsFileLoaded();
				return _LoadedServerDataTimeStamp;
			}
			set
			{
				if (value != _LoadedServerDataTimeStamp)
				{
					EnsureGraphoPointsFileLoaded();
					_LoadedServerDataTimeStamp = value;
					SaveGraphoPointsFile();
				}
			}
		}

		/// <summary>
		/// Unlike the sync timestamps backed by the graphopoints file, this one is stored in
		/// protoData as ticks and goes out with Serialize.
		/// </summary>
		public DateTime ProfileLoadedFromServerTimeStamp
		{
			get { return new DateTime(protoData.timeStamp); }
			set
			{
				lock (protoData)
				{
					protoData.timeStamp = value.Ticks;
				}
			}
		}

		public DateTime createdTimeStamp
		{
			get { return new DateTime(protoData.created); }
			set
			{
				lock (protoData)
				{
					protoData.created = value.Ticks;
				}
			}
		}

		public DateTime LatestMinilogOnServer
		{
			get
			{
				EnsureGraphoPointsFileLoaded();
				return _LatestMinilogOnServer;
			}
			set
			{
				if (value != _LatestMinilogOnServer)
				{
					EnsureGraphoPointsFileLoaded();
					_LatestMinilogOnServer = value;
					SaveGraphoPointsFile();
				}
			}
		}

		public DateTime LatestDownloadedMinilog
		{
			get
			{
				EnsureGraphoPointsFileLoaded();
				return _LatestDownloadedMinilog;
			}
			set
			{
				if (value != _LatestDownloadedMinilog)
				{
					EnsureGraphoPointsFileLoaded();
					_LatestDownloadedMinilog = value;
					SaveGraphoPointsFile();
				}
			}
		}

		public DateTime LatestLogOnServer
		{
			get
			{
				EnsureGraphoPointsFileLoaded();
				return _LatestLogOnServer;
			}
			set
			{
				if (value != _LatestLogOnServer)
				{
					EnsureGraphoPointsFileLoaded();
					_LatestLogOnServer = value;
					SaveGraphoPointsFile();
				}
			}
		}

		public DateTime LatestDownloadedLog
		{
			get
			{
				EnsureGraphoPointsFileLoaded();
				return _LatestDownloadedLog;
			}
			set
			{
				if (value != _LatestDownloadedLog)
				{
					EnsureGraphoPointsFileLoaded();
					_LatestDownloadedLog = value;
					SaveGraphoPointsFile();
				}
			}
		}

		public string ResearchCode
		{
			get { return protoData.additionalText; }
			set
			{
				lock (protoData)
				{
					protoData.additionalText = value;
				}
			}
		}

		public PlayerProgress progress
		{
			get { return _progressData; }
			// Unsubscribes the old object before subscribing the new one. Only the current
			// progress object can then raise LocalGraphoPoints.
			private set
			{
				if (_progressData != null)
					_progressData.ProgressChangeEvent -= ProgressChanged;

				_progressData = value;

				if (_progressData != null)
				{
					_progressData.PlayerID = playerID;
					_progressData.ProgressChangeEvent += ProgressChanged;
				}
			}
		}

		public AnalysisData analysisData
		{
			get { return _analysisData; }
			private set
			{
				if (_analysisData != null)
					_analysisData.ProgressChangeEvent -= ProgressChanged;

				_analysisData = value;

				if (_analysisData != null)
				{
					_analysisData.PlayerID = playerID;
					_analysisData.ProgressChangeEvent += ProgressChanged;
				}
			}
		}

		/// <summary>
		/// Created on demand with the current player ID if nothing has set it yet.
		/// </summary>
		public MiniLogs MiniLogs
		{
			get
			{
				if (miniLogs == null)
					miniLogs = new MiniLogs(playerID);
				return miniLogs;
			}
			private set { miniLogs = value; }
		}

		public PlayedLevels playedLevels
		{
			// Needs progress to be loaded, because it reads straight from it.
			get { return progress.playedLevels; }
		}

		public PlayerAvatarSettings avatarSettings
		{
			get { return _avatarSettings; }
			// Follows the same unsubscribe-then-subscribe pattern as progress. This keeps a single
			// ProgressChanged handler attached to the current settings object.
			set
			{
				if (_avatarSettings != null)
					_avatarSettings.ProgressChangeEvent -= ProgressChanged;

				_avatarSettings = value;
				_avatarSettings.PlayerID = playerID;

				if (_avatarSettings != null)
					_avatarSettings.ProgressChangeEvent += ProgressChanged;
			}
		}

		public AvatarColors avatarColors => _avatarColors;

		public ProgressOverview progressOverview
		{
			get
			{
				if (_progressOverview == null)
					LoadLocalProgressOverview();
				return _progressOverview;
			}
		}

		public bool ThumbnailNeedsUpdating
		{
			get
			{
				// PlayerPrefs holds the LocalGraphoPoints value from the last SaveThumbnail. A
				// different value means the player changed since then. For example, stored "40"
				// against 41 points gives true. A missing key reads as "-1", and text that does
				// not parse reads as 0.
				var plPrefsKey = GetThumbnailKey();
				var plStr = PlayerPrefs.GetString(plPrefsKey, "-1");
				long.TryParse(plStr, out var prefsPoints);
				var updateNeeded = prefsPoints != LocalGraphoPoints;
				if (!updateNeeded)
				{
					var thumbFile = GetThumbnailFile();
					// The counts match but the image is gone, so the stale key is dropped and an
					// update is requested.
					if (!thumbFile.Exists)
					{
						PlayerPrefs.DeleteKey(plPrefsKey);
						updateNeeded = true;
					}
				}

				return updateNeeded;
			}
		}

		private string GetThumbnailKey()
		{
			return $"thumbpoints_{playerID}";
		}

		public Texture2D LoadThumbnail()
		{
			// Tries three sources in turn: the PNG file, the overview picture, and the old picture
			// bytes in progress. The first source that yields an image wins.
			Texture2D value = null;
			try
			{
				var file = GetThumbnailFile();
				var imageData = File.ReadAllBytes(file.FullName);
				// The 2x2 size is only a placeholder. LoadImage resizes the texture to the decoded
				// image.
				Texture2D v = new Texture2D(2, 2);

				if (v.LoadImage(imageData))
					value = v;
			}
			catch (IsolatedStorageException)
			{
			}
			catch (FileNotFoundException)
			{
			}
			catch (System.IO.DirectoryNotFoundException)
			{
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}

			if (value == null)
			{
				// Reloads the overview from disk, alerts included, before reading its picture.
				LoadLocalProgressOverview();
				if (progressOverview.picture != null)
					value = progressOverview.picture;
			}

			if (value == null)
			{
				LoadLocalPlayerProgress();
				byte[] pixels = progress.GetOldPictureData();
				if (pixels != null)
				{
					Texture2D v2 = new Texture2D(2, 2);
					if (v2.LoadImage(pixels))
						value = v2;
				}
			}

			return value;
		}

		/// <summary>
		/// Passing null deletes the thumbnail file instead of writing one.
		/// </summary>
		public void SaveThumbnail(Texture2D thumbnail)
		{
			var file = GetThumbnailFile();
			if (thumbnail != null)
			{
				FileOperations.WriteBinaryFileRaw(file, thumbnail.EncodeToPNG());

				// Once the PNG exists, the older picture copies in progress and in the overview
				// are cleared. Removing the progress setting does not trigger a save to the
				// server.
				if (progress != null)
					progress.RemoveSetting(ProgressID.playerPicture, DataChangeImportance.DoesNotTriggerSaveToServer);
				if (progressOverview != null)
					progressOverview.picture = null;
				// Records the current point count, so ThumbnailNeedsUpdating stays false until the
				// player's data changes again.
				PlayerPrefs.SetString(GetThumbnailKey(), LocalGraphoPoints.ToString());
			}
			else
				file.Delete();
		}

		public bool IsRegistered
		{
			// IDs that are zero or negative count as unregistered. The localPlayerID getter treats
			// negative IDs as local ones.
			get { return playerID > 0; }
		}

		private void Init()
		{
			// progress must be created first, because AvatarColors is built from it two lines
			// below.
			progress = new PlayerProgress(playerID);
			analysisData = AnalysisData.LoadFromFile(playerID);
			avatarSettings = new PlayerAvatarSettings(playerID, gender);
			MiniLogs = new MiniLogs(playerID);
			_avatarColors = new AvatarColors(progress);
			Alerts = new PlayerAlerts();
		}
		
		public void ProgressChanged(DataChangeImportance importance)
		{
			// Normal changes add 1 and Critical changes add 10. Any other importance adds nothing.
			// Each addition is written to the graphopoints file at once.
			if (importance == DataChangeImportance.Normal)
				ChangeGraphoPointsCount(1);
			else if (importance == DataChangeImportance.Critical)
				ChangeGraphoPointsCount(10);
		}

		private FileInfo GetThumbnailFile()
		{
			return DataStorage.Instance.GetPlayerGameFile(playerID, AVATAR_THUMBNAIL_FILE);
		}

		public void LoadLocalData()
		{
			// Runs in this order so that UpdateProgressOverviewTimes finds progress, analysis data
			// and the overview already loaded. That method then saves the overview.
			LoadLocalPlayerProgress();
			LoadLocalAnalysisData();
			LoadLocalAvatarSettings();
			LoadLocalProgressOverview();
			UpdateProgressOverviewTimes();
		}

		public void LoadLocalProgressOverview(bool loadAlerts = true)
		{
			try
			{
				// The empty overview is assigned before loading. A test player, or a load that
				// throws, is left with an empty overview, and the exception is only logged as a
				// warning.
				_progressOverview = new ProgressOverview();
				if (!IsTestPlayer)
					_progressOverview.LoadFromDisk(playerID);
				if (loadAlerts)
					LoadAlerts();
			}
			catch (Exception e)
			{
				Debug.LogWarning(e);
			}
		}

		public void LoadAlerts()
		{
			// Replaces Alerts with those stored in the current overview.
			Alerts = PlayerAlerts.DeserializeFrom(_progressOverview);
		}

		public void LoadLocalAnalysisData()
		{
			// MiniLogs is recreated alongside the analysis data, so both reflect the files on disk
			// for the current ID.
			analysisData = AnalysisData.LoadFromFile(playerID);
			MiniLogs = new MiniLogs(playerID);
		}

		public void LoadLocalPlayerProgress()
		{
			progress = PlayerProgress.LoadFromFile(playerID);
			// Avatar colors are derived from progress, so they are rebuilt after every progress
			// reload.
			LoadAvatarColors();
		}

		public void LoadAvatarColors()
		{
			_avatarColors = new AvatarColors(progress);
		}

		public void ChangeGraphoPointsCount(int deltaPoints)
		{
			// A read-modify-write through the property. The getter loads the file if needed, and
			// the setter saves it again.
			LocalGraphoPoints += deltaPoints;
		}

		public void LoadLocalAvatarSettings()
		{
			try
			{
				// Three outcomes: loaded settings replace the current ones; with no file and no
				// current settings, defaults are created and saved; otherwise the existing
				// settings are kept.
				PlayerAvatarSettings newSettings = PlayerAvatarSettings.LoadFromFile(playerID);
				if (newSettings != null)
					avatarSettings = newSettings;
				else if (avatarSettings == null)
				{
					Debug.LogWarning("Unable to load player (" + playerName + " - " + playerID +
					                 ") avatar settings from server/file (usually a player created in another game). Using default values.");
					avatarSettings = new PlayerAvatarSettings(playerID, gender);
					avatarSettings.SaveToDisk(avatarSettings.Serialize());
				}
				else
					Debug.LogWarning("Unable to reload player (" + playerName + " - " + playerID +
					                 ") avatar settings from server/file. Using existing values.");
			}
			catch (Exception e)
			{
				// Any exception also falls back to default settings, which are written to disk.
				// This overwrites whatever file failed to load.
				Debug.LogException(e);
				Debug.LogError("Failed to load avatar settings, using default values");
				avatarSettings = new PlayerAvatarSettings(playerID, gender);
				avatarSettings.SaveToDisk(avatarSettings.Serialize());
			}
		}

		/// <summary>
		/// Only the protoData profile is serialized. The counters and sync timestamps in the
		/// graphopoints file are not included.
		/// </summary>
		public byte[] Serialize()
		{
			lock (protoData)
			{
				return ProtoSerializer.SerializeProtoObject(protoData);
			}
		}

		public void Deserialize(byte[] bytes)
		{
			// Null or zero-length input throws before anything is replaced.
			if(bytes == null || bytes.Length <= 0)
				throw new Exception("Trying to deserialize empty data");
			ProtoPlayer pd = ProtoSerializer.DeserializeProtoObject<ProtoPlayer>(bytes);
			lock (pd)
			{
				// protoData is replaced before the log below runs. The graphopoints values in the
				// log are therefore read for the deserialized player's ID.
				protoData = pd;
				if (String.IsNullOrEmpty(pd.playerName))
				{
					Debug.LogError("Player name is " + pd.playerName + " for player " + playerID + 
						            " local points " + LocalGraphoPoints + " server points " + ServerGraphoPoints);
					// A null or empty name is stored as an empty string, so later code can rely on
					// a non-null name.
					pd.playerName = string.Empty;
				}
			}
		}

		internal static string CleanPlayerName(string name)
		{
			// Removes the listed special characters first, then anything matched by
			// AvailableCharsRegex, then every whitespace run. For example, the first step turns
			// "a*b" into "ab" and the last turns "Ann Marie" into "AnnMarie".
			var pn = Regex.Replace(name, @"([<>\[\]/{}\\^~´*:;\|$€£#½+?])", string.Empty, RegexOptions.Singleline);
			pn = Regex.Replace(pn, AvailableChars.AvailableCharsRegex, string.Empty, RegexOptions.Singleline);
			pn = Regex.Replace(pn, @"\s+", string.Empty, RegexOptions.Singleline | RegexOptions.IgnorePatternWhitespace);
			return pn.Trim();
		}

		public GraphoSerializableID GetSerializableID()
		{
			return GraphoSerializableID.Player;
		}

		public bool Equals(Player other)
		{
			// Counters are not compared. Reading CurrentKnownServerDataTimeStamp loads the
			// graphopoints file of both players.
			return playerID == other.playerID && playerName == other.playerName && gender == other.gender && createdTimeStamp.CompareTo(other.createdTimeStamp) == 0 && 
			       CurrentKnownServerDataTimeStamp.CompareTo(other.CurrentKnownServerDataTimeStamp) == 0 && ResearchCode == other.ResearchCode;
		}

		public bool HasUnsynchedGameData()
		{
			// Counts a counter gap as unsynced only when a game server is configured. Local points
			// above server points mean changes that the server has not acknowledged.
			if (LaunchConfig.Instance.GameServerSettings != null && LocalGraphoPoints > ServerGraphoPoints)
				return true;
			if (HasUnSynchedMiniLogs())
				return true;
			return false;
		}

		private bool HasUnSynchedMiniLogs()
		{
			if (!GameSettings.logging.miniLogs || !GameSettings.logging.sendLogs)
				return false;
			// MiniLogs adds every unsynced minilog file to this set. Any entry at all means
			// unsynced data.
			HashSet<FileInfo> logFiles = new HashSet<FileInfo>();
			MiniLogs.GetUnsynchedMiniLogFiles(logFiles);
			return logFiles.Count > 0;
		}

		public void ChangePlayerID(long oldPlayerID, long newPlayerID, string oldResearchCode = null,
			string newResearchCode = null)
		{
			// Files are migrated on disk first, and the in-memory ID is switched at the end. When
			// the old directory does not exist, only the in-memory and group updates run.
			DirectoryInfo oldDir = DataStorage.Instance.GetPlayerDir(oldPlayerID);
			DirectoryInfo newDir = DataStorage.Instance.GetPlayerDir(newPlayerID);
			if (oldDir.Exists)
			{
				try
				{
					// The directory is moved only when the target does not exist yet. If the
					// target already exists, nothing is moved, and the loop below works on the
					// target's contents.
					if (!newDir.Exists)
					{
						// Rename the whole thing
						oldDir.MoveTo(newDir.FullName);
						// DirectoryInfo caches its state, so both objects are refreshed so that
						// later Exists checks and listings see the move.
						oldDir.Refresh();
						newDir.Refresh();
					}
				}
				catch (Exception e)
				{
					Debug.LogError("Exception when moving player dir: " + e);
				}

				DirectoryInfo[] gameDirs = newDir.GetDirectories();
				foreach (DirectoryInfo gameDir in gameDirs)
				{
					int gameID;
					// Only numeric folder names count as game folders. Anything else is logged and
					// skipped.
					if (!int.TryParse(gameDir.Name, out gameID))
					{
						Debug.Log(gameDir.FullName + " is not a proper player game folder");
					}
					else
					{
						DirectoryInfo[] subDirs = gameDir.GetDirectories();
						foreach (DirectoryInfo subDir in subDirs)
						{
							try
							{
								switch (subDir.Name)
								{
									// Synced logs and minilogs are left alone. Unsynced log files
									// are rewritten with the new ID (and research code) before
									// they are sent.
									case "logs_synched":
									case "minilogs_synched":
										break;
									case "logs_unsynched":
										FileInfo[] logFiles = subDir.GetFiles();
										if (logFiles != null && logFiles.Length > 0)
										{
											foreach (FileInfo file in logFiles)
											{
												game.Logging.GameLog.ChangePlayerID(file, oldPlayerID, newPlayerID, oldResearchCode,
													newResearchCode);
											}
										}

										break;
									case "minilogs":
										break;
									default:
										Debug.LogError("Unhandled player game directory " + subDir.FullName);
										break;
								}
							}
							catch (Exception e)
							{
								Debug.LogError("Error processing player game dir " + subDir.FullName);
								Debug.LogException(e);
							}
						}

						FileInfo[] baseFiles = gameDir.GetFiles();
						foreach (FileInfo baseFile in baseFiles)
						{
							try
							{
								switch (baseFile.Name)
								{
									// These three stored objects carry the player ID inside them,
									// so each is loaded, restamped and written back in place. The
									// overview, graphopoints, thumbnail and minilog cursor files
									// need no change.
									case "analysisdata":
										AnalysisData currentAnalysisData = AnalysisData.LoadFromFile(baseFile);
										currentAnalysisData.PlayerID = newPlayerID;
										FileOperations.WriteBinaryFileAuto(currentAnalysisData.Serialize(), baseFile,
											FileOperations.DefaultFileFlags);
										break;
									case "avatarsettings.proto":
										PlayerAvatarSettings avatarSettings = PlayerAvatarSettings.LoadFromFile(baseFile);
										avatarSettings.PlayerID = newPlayerID;
										FileOperations.WriteBinaryFileAuto(avatarSettings.Serialize(), baseFile,
											FileOperations.DefaultFileFlags);
										break;
									case "playerprogress.proto":
										PlayerProgress loadedProgress = PlayerProgress.LoadFromFile(baseFile);
										loadedProgress.PlayerID = newPlayerID;
										if (loadedProgress.playedLevels != null)
											loadedProgress.playedLevels.PlayerID = newPlayerID;
										FileOperations.WriteBinaryFileAuto(loadedProgress.Serialize(), baseFile,
											FileOperations.DefaultFileFlags);
										break;
									case "overview.proto":
									case GRAPHOPOINTS_FILE:
									case AVATAR_THUMBNAIL_FILE:
									case "minilogscursor":
										break;
									default:
										Debug.LogError("Unhandled player game file " + baseFile.FullName);
										break;
								}
							}
							catch (DiskFullException e)
							{
								// A disk-full error whose warning was already handled is only
								// logged. Otherwise the exception is logged and the disk-space
								// warning is shown.
								if (e.handled)
								{
									Debug.LogError("Disk full - player ID change failed");
								}
								else
								{
									Debug.LogException(e);
									EkapeliInstance.DiskSpaceWarning();
								}
							}
							catch (Exception e)
							{
								Debug.LogError("Error processing player game file " + baseFile.FullName);
								Debug.LogException(e);
							}
						}
					}
				}
			}

			MiniLogs.PlayerID = newPlayerID;
			// Moving from a negative local ID keeps that ID as localPlayerID. Moving between
			// registered IDs clears it to 0.
			localPlayerID = oldPlayerID < 0 ? oldPlayerID : 0;
			// Setting playerID also pushes the new ID into the loaded child objects.
			playerID = newPlayerID;
			// The player is saved under the new ID first. Only then is the file named after the
			// old ID deleted from the new directory, so a saved copy always exists.
			PlayerHandler.SavePlayerToDisk(this);
			PlayerHandler.CachePlayer(this);
			FileInfo oldPlayerFile =
				new FileInfo(Path.Combine(newDir.FullName, PlayerHandler.GetPlayerFileName(oldPlayerID)));
			if (oldPlayerFile.Exists)
			{
				oldPlayerFile.Delete();
				oldPlayerFile.Refresh();
			}

			UpdatePlayerIDInGroups(oldPlayerID, newPlayerID);
		}

		/// <summary>
		/// Rewrites the ID in every *.proto file in the groups directory. The current user's group
		/// is then reset, so it does not keep using the old ID.
		/// </summary>
		private static void UpdatePlayerIDInGroups(long oldID, long newID)
		{
			// Update the ID in player groups
			var playerGroupsDir = DataStorage.Instance.GetPlayerGroupsDir();
			if (playerGroupsDir.Exists)
			{
				var playerGroups = playerGroupsDir.GetFiles("*.proto");
				foreach (var playerGroupFile in playerGroups)
					PlayerGroup.FixPlayerID(playerGroupFile, oldID, newID);
			}
			// update playergroup
			UserHandler.Instance.CurrentUser.ResetCurrentPlayerGroup();
		}

		public void SaveLocalData()
		{
			// Only progress, analysis data and avatar settings are saved here. The graphopoints
			// file is saved on every change, and the overview is saved by
			// UpdateProgressOverviewTimes.
			if (progress != null)
				progress.SaveToDisk(progress.Serialize());
			if (analysisData != null)
				analysisData.SaveToDisk(analysisData.Serialize());
			if (avatarSettings != null)
				avatarSettings.SaveToDisk(avatarSettings.Serialize());
		}

		internal void UnloadProgressData()
		{
			// Going through the setters detaches the ProgressChanged handlers from the released
			// objects. playedLevels and ImmigrantContentLanguage need progress loaded again before
			// they work.
			progress = null;
			analysisData = null;
		}
	}
}
