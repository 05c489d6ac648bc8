/*
 * Chooses and exposes per-platform storage folders for settings, player, user and game data and
 * for exported results. CreateInstance replaces the static Instance and calls Initialize.
 * Initialize records the game ID, picks a cache path and dispatches on the platform to an Init
 * method that sets commonPath and publicPath, often probing candidate folders by creating a
 * directory and writing and deleting a test file. The Get methods build paths under these two
 * folders, so Initialize must finish before any of them is called. They throw IOException when the
 * folder they need was never set, and they only compose DirectoryInfo and FileInfo objects without
 * creating anything on disk.
 */
using QuateVia;
using QuateVia.files;
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace QuateVia.files
{
    public partial class DataStorage
    {
        /// <summary>
        /// Because this is true, the Windows, OSX and Linux initializers take the common-storage
        /// route whatever LaunchConfig.UseCommonStorage says.
        /// </summary>
        private static readonly bool alwaysCommonOnPC = true;

        public const string LOGS_DIR_SYNCHED = "logs_synched";

        public const string LOGS_DIR_UNSYNCHED = "logs_unsynched";

        private const string GG_PRIVATE_FOLDER_NAME = ".GraphoGame";

        private const string GG_PUBLIC_FOLDER_NAME = "GraphoGame";

        /// <summary>
        /// Per-launch folder name from LaunchConfig; SETTINGS_FOLDER_PATH places it under the
        /// hidden private folder name, so DataFolderName abc gives the private folder name plus
        /// /abc.
        /// </summary>
        private string SETTINGS_FOLDER_NAME;

        private string SETTINGS_FOLDER_PATH;

        private string RESULTS_FOLDER_NAME;

        /// <summary>
        /// Held as a long converted from the game ID enum; its decimal text names the per-game
        /// subfolders.
        /// </summary>
        private long gameID;

        /// <summary>
        /// Root for exported results. On Windows and Android it is separate from commonPath; on
        /// OSX, iOS and Linux it is commonPath's results subfolder.
        /// </summary>
        private DirectoryInfo publicPath;

        /// <summary>
        /// Root for settings, players, users and games; it stays null until an Init method
        /// succeeds.
        /// </summary>
        private DirectoryInfo commonPath;

        public string TemporaryCachePath { get; private set; }

        public static DataStorage Instance { get; private set; }

        public DataStorage()
        {
        }

        /// <summary>
        /// Always builds a fresh instance, even when the game ID is unchanged; only the log message
        /// differs. If Initialize throws, Instance still holds the new, partly set up object.
        /// </summary>
        public static void CreateInstance(LaunchConfig launchConfig)
        {
            if (DataStorage.Instance != null)
            {
                if ((int)launchConfig.gameID != DataStorage.Instance.gameID)
                {
                    Debug.Log(string.Concat(new object[]
                    {
                        "Reinitializing Datastorage, gameID changed from ",
                        (GameID)(int)DataStorage.Instance.gameID,
                        " to ",
                        launchConfig.gameID
                    }));
                }
                else
                {
                    Debug.Log("Reinitializing DataStorage");
                }
            }
            DataStorage.Instance = new DataStorage();
            DataStorage.Instance.Initialize(launchConfig);
        }

        public void Initialize(LaunchConfig launchConfig)
        {
            this.gameID = (int)launchConfig.gameID;
            // A zero game ID stops initialization before any folder is chosen, though the field is
            // already assigned.
            if ((int)launchConfig.gameID == 0)
            {
                throw new Exception("Must set gameID before initializing DataStorage");
            }
            this.TemporaryCachePath = Application.temporaryCachePath;
            // Falls back to the persistent data path when the cache path is missing or shorter
            // than four characters.
            if (this.TemporaryCachePath == null || this.TemporaryCachePath.Length < 4)
            {
                this.TemporaryCachePath = Application.persistentDataPath;
            }
            this.SETTINGS_FOLDER_NAME = launchConfig.DataFolderName;
            // These literals repeat the values of GG_PRIVATE_FOLDER_NAME and
            // GG_PUBLIC_FOLDER_NAME, and FindExistingPath compares against the same private
            // literal, so a rename must change every one of them.
            this.SETTINGS_FOLDER_PATH = ".GraphoGame" + "/" + this.SETTINGS_FOLDER_NAME;
            this.RESULTS_FOLDER_NAME = "GraphoGame" + "/results/";
            // Platforms not matched here reach NotImplementedException and get no storage folders.
            switch (Application.platform)
            {
                case RuntimePlatform.OSXPlayer:
                case RuntimePlatform.OSXEditor:
                    this.InitOSX(launchConfig);
                    return;
                case RuntimePlatform.WindowsPlayer:
                case RuntimePlatform.WindowsEditor:
                    this.InitWindows(launchConfig);
                    return;
                default:
                    switch (Application.platform)
                    {
                        case RuntimePlatform.IPhonePlayer:
                            this.InitIOS(launchConfig);
                            return;
                        case RuntimePlatform.Android:
                            this.InitAndroid(launchConfig);
                            return;
                        default:
                            if (Application.platform == RuntimePlatform.LinuxPlayer)
                            {
                                this.InitLinux(launchConfig);
                                return;
                            }
                            throw new NotImplementedException();
                    }
            }
        }

        /// <summary>
        /// Calls to this method are compiled in only when UNITY_EDITOR or UNITY_STANDALONE_WIN is
        /// defined; otherwise the Windows case in Initialize returns with both folders unset.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("UNITY_STANDALONE_WIN")]
        private void InitWindows(LaunchConfig launchConfig)
        {
            if (DataStorage.alwaysCommonOnPC || launchConfig.UseCommonStorage)
            {
                // Candidate roots in preference order; a folder listed twice only repeats a probe.
                Environment.SpecialFolder[] array = new Environment.SpecialFolder[]
                {
                    Environment.SpecialFolder.ApplicationData,
                    Environment.SpecialFolder.MyDocuments,
                    Environment.SpecialFolder.LocalApplicationData,
                    Environment.SpecialFolder.CommonApplicationData,
                    Environment.SpecialFolder.MyDocuments
                };
                List<string> list = new List<string>();
                for (int i = 0; i < array.Length; i++)
                {
                    Environment.SpecialFolder folder = array[i];
                    // A folder that cannot be resolved is dropped rather than aborting
                    // initialization.
                    try
                    {
                        string folderPath = Environment.GetFolderPath(folder);
                        list.Add(folderPath);
                    }
                    catch (Exception)
                    {
                    }
                }
                // Existing data takes precedence; InitPath runs only when no settings folder and
                // no private parent folder was found.
                this.commonPath = this.FindExistingPath(list);
                if (this.commonPath == null)
                {
                    this.commonPath = this.InitPath(list);
                }
                // publicPath becomes the results subfolder under the path in the public
                // environment variable, or under Documents when that variable is unset.
                string text = Environment.GetEnvironmentVariable("public");
                if (text == null)
                {
                    text = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
                    Debug.LogWarning("Could not find public path, using " + text);
                }
                this.publicPath = new DirectoryInfo(Path.Combine(text, this.RESULTS_FOLDER_NAME));
                return;
            }
            this.commonPath = new DirectoryInfo(Application.persistentDataPath);
            if (!this.commonPath.Exists)
            {
                this.commonPath.Create();
            }
            this.publicPath = new DirectoryInfo(Path.Combine(Environment.GetEnvironmentVariable("public"), this.RESULTS_FOLDER_NAME));
        }

        /// <summary>
        /// Returns the first candidate where the settings folder can be created and a test file
        /// written and deleted; any failure moves on to the next candidate. When all candidates
        /// fail, it returns a path under the persistent data path that is neither created nor
        /// tested.
        /// </summary>
        private DirectoryInfo InitPath(List<string> preferredPaths)
        {
            foreach (string text in preferredPaths)
            {
                try
                {
                    string path = Path.Combine(text, this.SETTINGS_FOLDER_PATH);
                    DirectoryInfo directoryInfo = Directory.CreateDirectory(path);
                    string path2 = Path.Combine(directoryInfo.FullName, "test.txt");
                    File.WriteAllText(path2, "Testing write access");
                    File.Delete(path2);
                    return new DirectoryInfo(path);
                }
                catch
                {
                }
            }
            return new DirectoryInfo(Path.Combine(Application.persistentDataPath, this.SETTINGS_FOLDER_PATH));
        }
        /// <summary>
        /// Returns the first candidate whose settings folder already exists. Failing that, it
        /// creates the settings subfolder inside the first existing private parent folder. It
        /// returns null when neither is found. An exception from creating that subfolder is not
        /// caught here and reaches the caller.
        /// </summary>
        private DirectoryInfo FindExistingPath(List<string> preferredPaths)
        {
            DirectoryInfo directoryInfo = null;
            foreach (string text in preferredPaths)
            {
                try
                {
                    DirectoryInfo directoryInfo2 = new DirectoryInfo(Path.Combine(text, this.SETTINGS_FOLDER_PATH));
                    if (directoryInfo2.Exists)
                    {
                        return directoryInfo2;
                    }
                    // Only the first qualifying parent is kept, so earlier candidates keep their
                    // priority.
                    if (directoryInfo == null && directoryInfo2.Parent.Exists && ".GraphoGame".Equals(directoryInfo2.Parent.Name))
                    {
                        directoryInfo = directoryInfo2.Parent;
                    }
                }
                catch
                {
                }
            }
            if (directoryInfo != null)
            {
                DirectoryInfo directoryInfo3 = directoryInfo.CreateSubdirectory(this.SETTINGS_FOLDER_NAME);
                if (directoryInfo3 != null)
                {
                    Debug.Log("Created folder " + directoryInfo3.FullName);
                    return directoryInfo3;
                }
            }
            return null;
        }

        /// <summary>
        /// Tries candidate roots in order. TryPath does nothing once commonPath is set, so the
        /// first writable root wins. The persistent data path is tried first only when common
        /// storage is off. If every attempt fails, both folders stay null.
        /// </summary>
        private void InitLinux(LaunchConfig launchConfig)
        {
            if (!DataStorage.alwaysCommonOnPC && !launchConfig.UseCommonStorage)
            {
                this.TryPath(Application.persistentDataPath);
            }
            this.TryPath(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
            this.TryPath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
            this.TryPath(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
            this.TryPath(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
            this.TryPath(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
        }

        private void TryPath(string path)
        {
            if (this.commonPath != null)
            {
                return;
            }
            try
            {
                DirectoryInfo directoryInfo = Directory.CreateDirectory(Path.Combine(path, this.SETTINGS_FOLDER_PATH));
                string path2 = Path.Combine(directoryInfo.FullName, "test.txt");
                File.WriteAllText(path2, "Testing write access");
                File.Delete(path2);
                // Both fields are assigned only after the write test and the results subfolder
                // succeed, with publicPath set first.
                this.publicPath = directoryInfo.CreateSubdirectory("results");
                this.commonPath = directoryInfo;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Calls to this method are compiled in only when UNITY_EDITOR or UNITY_STANDALONE_OSX is
        /// defined.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_EDITOR"), System.Diagnostics.Conditional("UNITY_STANDALONE_OSX")]
        private void InitOSX(LaunchConfig launchConfig)
        {
            if (DataStorage.alwaysCommonOnPC || launchConfig.UseCommonStorage)
            {
                List<string> list = new List<string>();
                list.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                list.Add(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData));
                list.Add(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData));
                list.Add(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData));
                list.Add(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments));
                // The persistent data path is the last resort among the candidates.
                list.Add(Application.persistentDataPath);
                // Migration runs before the search so that copied data is found as an existing
                // settings folder.
                this.MigrateTemporaryOSXData(list);
                this.commonPath = this.FindExistingPath(list);
                if (this.commonPath == null)
                {
                    this.commonPath = this.InitPath(list);
                }
                // Here publicPath is the results subfolder of the chosen common folder, and it is
                // created if absent.
                this.publicPath = this.commonPath.CreateSubdirectory("results");
                return;
            }
            string path = Path.Combine(Application.persistentDataPath, this.SETTINGS_FOLDER_PATH);
            DirectoryInfo directoryInfo = Directory.CreateDirectory(path);
            this.publicPath = directoryInfo.CreateSubdirectory("results");
            this.commonPath = directoryInfo;
        }

        /// <summary>
        /// Copies the settings folder at the persistent data path into the first writable candidate
        /// chosen by InitPath. This happens only when that folder lies under Library/Caches, exists
        /// and has no migrated.txt marker. The marker is written into the source folder after the
        /// copy, so if the copy throws, no marker is written and the next launch tries again.
        /// Errors are logged and never rethrown.
        /// </summary>
        private void MigrateTemporaryOSXData(List<string> possiblePaths)
        {
            try
            {
                DirectoryInfo directoryInfo = new DirectoryInfo(Path.Combine(Application.persistentDataPath, this.SETTINGS_FOLDER_PATH));
                if (directoryInfo.FullName.Contains("Library/Caches") && directoryInfo.Exists)
                {
                    FileInfo oldMigrationFile = new FileInfo(directoryInfo + "/migrated.txt");
                    if (!oldMigrationFile.Exists)
                    {
                        DirectoryInfo directoryInfo2 = this.InitPath(possiblePaths);
                        Debug.Log("data migration from previous bundle");
                        FileOperations.DirectoryCopy(directoryInfo.FullName, directoryInfo2.FullName, true);
                        FileOperations.WriteTextFile(oldMigrationFile, "true");
                        Debug.Log("migration finished");
                    }
                }
            }
            catch (Exception ex)
            {
                Debug.LogError(ex);
            }
        }

        /// <summary>
        /// Calls to this method are compiled in only when UNITY_IPHONE is defined. Both branches
        /// give the same folders; requesting common storage only adds a warning.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_IPHONE")]
        private void InitIOS(LaunchConfig launchConfig)
        {
            if (launchConfig.UseCommonStorage)
            {
                Debug.LogWarning("Common storage folder not implemented for iOS, using Application.persistentDataPath");
                string path = Path.Combine(Application.persistentDataPath, this.SETTINGS_FOLDER_PATH);
                DirectoryInfo directoryInfo = Directory.CreateDirectory(path);
                this.publicPath = directoryInfo.CreateSubdirectory("results");
                this.commonPath = directoryInfo;
                return;
            }
            string path2 = Path.Combine(Application.persistentDataPath, this.SETTINGS_FOLDER_PATH);
            DirectoryInfo directoryInfo2 = Directory.CreateDirectory(path2);
            this.publicPath = directoryInfo2.CreateSubdirectory("results");
            this.commonPath = directoryInfo2;
        }

        /// <summary>
        /// Calls to this method are compiled in only when UNITY_ANDROID is defined.
        /// </summary>
        [System.Diagnostics.Conditional("UNITY_ANDROID")]
        private void InitAndroid(LaunchConfig launchConfig)
        {
            string text = null;
            // Common storage roots data at the external storage root; otherwise data goes under
            // the persistent data path.
            if (launchConfig.UseCommonStorage)
            {
                text = this.GetAndroidExternalStorageRoot();
            }
            else
            {
                text = Application.persistentDataPath;
                try
                {
                    // Runs a one-time copy into the persistent data path when that path contains a
                    // specific package name. The source is another package's files folder two
                    // levels above it. The marker is written only after a copy, so while the
                    // source is missing the check repeats on every launch; any error is ignored.
                    if (text.Contains("EkapeliAlku"))
                    {
                        FileInfo oldMigrationFile = new FileInfo(Application.persistentDataPath + "/migrated.txt");
                        if (!oldMigrationFile.Exists)
                        {
                            DirectoryInfo directoryInfo = new DirectoryInfo(text);
                            string oldDataPath = directoryInfo.Parent.Parent + "/com.GameAnalytics.AndroidTest/files";
                            if (Directory.Exists(oldDataPath))
                            {
                                Debug.Log("data migration from previous bundle");
                                FileOperations.DirectoryCopy(oldDataPath, Application.persistentDataPath, true);
                                FileOperations.WriteTextFile(oldMigrationFile, "true");
                                Debug.Log("migration finished");
                            }
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            try
            {
                string path = Path.Combine(text, this.SETTINGS_FOLDER_PATH);
                DirectoryInfo directoryInfo2 = Directory.CreateDirectory(path);
                if (directoryInfo2 == null || !directoryInfo2.Exists)
                {
                    throw new IOException("Could not access data directory " + path);
                }
                // publicPath always sits under the external storage root, even when data stays in
                // the persistent data path, and it is not created here.
                this.publicPath = new DirectoryInfo(Path.Combine(this.GetAndroidExternalStorageRoot(), this.RESULTS_FOLDER_NAME));
                this.commonPath = directoryInfo2;
            }
            catch (UnauthorizedAccessException ex)
            {
                Debug.LogError("Unauthorized path, storage permission denied? " + ex);
            }
            catch (Exception ex2)
            {
                Debug.LogError("Exception while initializing DataStorage: " + ex2);
            }
        }

        /// <summary>
        /// Every common-folder accessor goes through this method, so using an uninitialized
        /// instance fails with IOException rather than a null reference.
        /// </summary>
        public DirectoryInfo GetCommonDir()
        {
            if (this.commonPath == null)
            {
                throw new IOException("DataStorage common directory not initialized");
            }
            return this.commonPath;
        }

        public FileInfo GetCommonFile(string fileName)
        {
            string path = Path.Combine(this.GetCommonDir().FullName, fileName);
            return new FileInfo(path);
        }

        /// <summary>
        /// Example: with common folder C and game ID 7, this gives C/games/7.
        /// </summary>
        public DirectoryInfo GetCommonGameDir()
        {
            string path = Path.Combine(this.GetGamesDir().FullName, this.gameID.ToString());
            return new DirectoryInfo(path);
        }

        public DirectoryInfo GetGamesDir()
        {
            string path = Path.Combine(this.GetCommonDir().FullName, "games");
            return new DirectoryInfo(path);
        }

        public FileInfo GetCommonGameFile(string fileName)
        {
            string path = Path.Combine(this.GetCommonGameDir().FullName, fileName);
            return new FileInfo(path);
        }

        public DirectoryInfo GetPlayersDir()
        {
            string path = Path.Combine(this.GetCommonDir().FullName, "players");
            return new DirectoryInfo(path);
        }

        public DirectoryInfo GetPlayerDir(long playerID)
        {
            string path = Path.Combine(this.GetPlayersDir().FullName, playerID.ToString());
            return new DirectoryInfo(path);
        }

        public FileInfo GetPlayerFile(long playerID, string fileName)
        {
            string path = Path.Combine(this.GetPlayerDir(playerID).FullName, fileName);
            return new FileInfo(path);
        }

        /// <summary>
        /// Example: player 42, game 7 and subDirPath x give C/players/42/7/x; a null subDirPath
        /// stops at C/players/42/7.
        /// </summary>
        public DirectoryInfo GetPlayerGameDir(long playerID, string subDirPath = null)
        {
            string text = Path.Combine(this.GetPlayerDir(playerID).FullName, this.gameID.ToString());
            if (subDirPath != null)
            {
                text = Path.Combine(text, subDirPath);
            }
            return new DirectoryInfo(text);
        }

        public FileInfo GetPlayerGameFile(long playerID, string fileName)
        {
            string path = Path.Combine(this.GetPlayerGameDir(playerID, null).FullName, fileName);
            return new FileInfo(path);
        }

        public DirectoryInfo GetUserDir(long userID)
        {
            string path = Path.Combine(this.GetUsersDir().FullName, userID.ToString());
            return new DirectoryInfo(path);
        }

        public DirectoryInfo GetUsersDir()
        {
            string path = Path.Combine(this.GetCommonDir().FullName, "users");
            return new DirectoryInfo(path);
        }
        public DirectoryInfo GetPlayerGroupsDir()
        {
            string path = Path.Combine(this.GetCommonDir().FullName, "playergroups");
            return new DirectoryInfo(path);
        }

        public FileInfo GetUserFile(long userID, string fileName)
        {
            string path = Path.Combine(this.GetUserDir(userID).FullName, fileName);
            return new FileInfo(path);
        }

        /// <summary>
        /// User folders mirror the player layout: C/users/&lt;userID&gt;/&lt;gameID&gt;.
        /// </summary>
        public DirectoryInfo GetUserGameDir(long userID)
        {
            string path = Path.Combine(this.GetUserDir(userID).FullName, this.gameID.ToString());
            return new DirectoryInfo(path);
        }

        public FileInfo GetUserGameFile(long userID, string fileName)
        {
            string path = Path.Combine(this.GetUserGameDir(userID).FullName, fileName);
            return new FileInfo(path);
        }

        /// <summary>
        /// Throws IOException when platform setup never assigned publicPath.
        /// </summary>
        public FileInfo GetPublicFile(string fileName)
        {
            if (this.publicPath == null)
            {
                throw new IOException("DataStorage public directory not initialized");
            }
            string path = Path.Combine(this.publicPath.FullName, fileName);
            return new FileInfo(path);
        }

        public DirectoryInfo GetPublicDir(string dirPath)
        {
            if (this.publicPath == null)
            {
                throw new IOException("DataStorage public directory not initialized");
            }
            string path = Path.Combine(this.publicPath.FullName, dirPath);
            return new DirectoryInfo(path);
        }

        /// <summary>
        /// Unsynched and synched logs sit side by side in the player's game folder; the literal
        /// names match LOGS_DIR_UNSYNCHED and LOGS_DIR_SYNCHED.
        /// </summary>
        public DirectoryInfo GetUnsynchedLogsDir(long playerID)
        {
            DirectoryInfo playerGameDir = this.GetPlayerGameDir(playerID, null);
            return new DirectoryInfo(Path.Combine(playerGameDir.FullName, "logs_unsynched"));
        }

        public DirectoryInfo GetSynchedLogsDir(long playerID)
        {
            DirectoryInfo playerGameDir = this.GetPlayerGameDir(playerID, null);
            return new DirectoryInfo(Path.Combine(playerGameDir.FullName, "logs_synched"));
        }
    }
}
