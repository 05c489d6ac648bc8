/*
 * Ekapeli is the single app-wide game component, added to a persistent object through
 * CreateInstance and kept across scene loads. Awake wires up error logging, the disk-full
 * listener, the connection check, frame rate, screen orientation and an optional resolution drop.
 * ActivateModule swaps scenes in a coroutine that blocks input and nearly stops time behind a
 * loading overlay, saves player data, loads the scene, then restores everything. Update counts
 * down session time, applies deferred work (resolution drop, load-time report, disk-space warning)
 * and ticks escape handlers. Quit and pause paths push player data to the server synchronously,
 * and test-robot mode overrides and later restores several runtime settings.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;
using Prime31.GoKitLite;

using QuateVia.connection;
using QuateVia.debug;
using QuateVia.files;
using QuateVia.ingame;
using QuateVia.levels;
using QuateVia.levelselector;
using QuateVia.player;
using QuateVia.playerselector;
using QuateVia.ui;
using QuateVia.user;
using QuateVia.sound;
using Localization;

namespace QuateVia {
    /// <summary>
    /// This is the main game class for Grapho game, 'Ekapeli'. There can be only one instance of this class during gameplay.
    /// Contains cross-module, non-generic functionality.
    /// </summary>
    public class Ekapeli : Game {
        /// <summary>
        /// Set by DiskSpaceWarning and consumed once in Update, so the warning dialog and the
        /// shutdown it triggers happen from Update rather than inside the disk-full callback.
        /// </summary>
        private bool shouldWarnAboutDiskSpace;
        
        /// <summary>
        /// Filled in together with _loadingDialogObj by GetLoadingDialog and null until that runs,
        /// which is why ActivateModuleAsync calls GetLoadingDialog before using it.
        /// </summary>
        private FullScreenLoadAnim loadingDialogAnim;


        private GameObject _loadingDialogObj;
        /// <summary>
        /// Speed multiplier while the test robot runs; it sets both TimeScale and Time.timeScale,
        /// and above 1 also sets the mixer's masterPitch to the same value, e.g. 4 gives
        /// masterPitch 4.
        /// </summary>
        public float robotTimeScale = 4f;
        /// <summary>
        /// Called by the CheatsEnabled setter on every assignment, even when the value does not
        /// change.
        /// </summary>
        public static BoolDelegate cheatsToggledListener;

        private static bool _cheatsEnabled;
        /// <summary>
        /// Snapshots of runInBackground, sleepTimeout and notifyDevelopersOfErrors, taken only
        /// while the robot is off and written back when it is switched off.
        /// </summary>
        private bool runInBackground;
        private int sleepTimeout;
        /// <summary>
        /// Level that HandleRobotSceneChange restarts after each scene load while nothing is
        /// running; cleared when the robot is turned off.
        /// </summary>
        private GameLevel robotLoopLevel;
        private bool alreadyInitialized;
        private bool notifyDevelopersOfErrorsWas;
        /// <summary>
        /// Set at the end of ActivateModuleAsync and read by the next Update; OnApplicationPause
        /// clears it so time spent in the background is not reported as load time.
        /// </summary>
        private bool ReportLoadTimeOnNextUpdate = false;
        private float sceneLoadStartTime = 0f;

        /// <summary> 
        ///  This method is called only once when the first Ekapeli instance is being created.
        ///  Anything that needs to be inited at one-time game init should go here.
        /// </summary>
        static Ekapeli() {
            gameState = GameState.Starting;
        }

        public bool testRobotActive { get; private set; }

        /// <summary>
        /// Get the full screen loading animation wich covers the game world and is shown a 
        /// couple of worms to keep the player occupied while loading a new level (takes no time on
        /// iphone etc, but during the development phase there are several seconds of loading 
        /// involved in entering a level).
        /// 
        /// NOTE: The loading dialog object must have the FullScreenLoadAnim attached.
        /// </summary>
        /// <returns>The "loading dialog" animation</returns>
        private GameObject GetLoadingDialog() {
            // Uses Unity's overloaded null check, so a destroyed overlay is created again;
            // DontDestroyOnLoad keeps it alive through LoadSceneAsync so it can cover the switch
            // and be shut down afterwards.
            if (_loadingDialogObj == null) {
                _loadingDialogObj =
                    Instantiate(Resources.Load("GUI/uGUI/WaitAnimationCanvas")) as GameObject;
                DontDestroyOnLoad(_loadingDialogObj);
                // GetComponentInChildren gives null if the prefab lacks FullScreenLoadAnim, and
                // the later InitializeShowTimer and ShutDown calls would then throw.
                loadingDialogAnim = _loadingDialogObj.GetComponentInChildren<FullScreenLoadAnim>();
            }
            return _loadingDialogObj;
        }

        public static bool CheatsEnabled {
            get { return _cheatsEnabled; }
            set {
                _cheatsEnabled = value;

                if (value) {
                    Debug.Log("Cheats <color=green>enabled</color>");
                }
                else {
                    Debug.Log("Cheats <color=red>disabled</color>");
                }

                if (cheatsToggledListener != null) {
                    cheatsToggledListener(_cheatsEnabled);
                }
            }
        }

        public static bool Lukimat {
            // Constant with no setter, so every caller gets true.
            get { return true; }
        }

        /// <summary>
        /// This build is not the Elsano edition; BackgroundSelector picks its background by it.
        /// </summary>
        public static bool Elsano {
            get { return false; }
        }

        /// <summary>
        /// Filled from SystemInfo.deviceName in Awake.
        /// </summary>
        public static string deviceName { get; set; }

        public static void CreateInstance() {
            // Checking here as well keeps the debug-build warning in Initialize from firing on
            // ordinary repeated calls.
            if (_instance == null) {
                Initialize();
            }
        }

        /// <summary>
        /// Create the game instance (with persistent properties, e.g. to save the 
        /// active player between game restarts etc). 
        ///  If the game has already been initialized, this method fails silently.
        /// </summary>
        /// <seealso cref="PersistentObject" />
        private static void Initialize() {
            if (_instance != null) {
                if (IsDebugBuild) {
                    Debug.Log("<color=red>Trying to reinit Ekapeli</color>");
                }
                return;
            }
            // If PersistentObject is active, Unity runs Awake during AddComponent, so Awake's
            // setup happens before gameState becomes Initializing.
            _instance = PersistentObject.AddComponent<Ekapeli>();
            gameState = GameState.Initializing;
        }

        public static Ekapeli EkapeliInstance {
            // Null before CreateInstance; the cast throws if _instance holds some other Game
            // subclass.
            get { return (Ekapeli)_instance; }
        }

        /// <summary>
        /// Called by Unity before the first frame.
        /// Logs the build and device information.
        /// </summary>
        void Start () {
            // Placeholder indexes are out of argument order: {5} (platform) is printed second and
            // {6} (version code) last.
            ErrorLog.LogWithoutConsole(string.Format("Build date: {0}\nPlatform: {5}\nDevice type: {1}\nOS: {2}\nDevice model: {3}\nDevice name: {4}\nVersion code: {6}\n",
                VersionInfo.Instance.BuildDateString(), SystemInfo.deviceType, SystemInfo.operatingSystem, SystemInfo.deviceModel, SystemInfo.deviceName, 
                VersionInfo.Instance.platform, VersionInfo.Instance.versionCode));
        }


        void Awake ()
        {
            deviceName = SystemInfo.deviceName;
            // The error logger is registered before the rest of the setup so messages from the
            // following steps are captured.
            errorLogger = gameObject.AddComponent<ErrorLog>();
            LogCallbackHandler.RegisterLogCallback(errorLogger.LogHandler);

            QuateVia.ingame.GameHandler.CreateInstance();

            // DiskSpaceWarning only sets a flag; the dialog is shown later from Update.
            FileOperations.DiskFullListener += DiskSpaceWarning;
            DiskSpaceChecker.PerformDiskSpaceCheck();
            CheckConnection.Init();

            int refreshRate = Screen.currentResolution.refreshRate;
            // Low or odd refresh rates are replaced with 60: 30 → 60, 59 → 60, 0 → 60, while 50
            // stays 50 and 144 stays 144.
            if (refreshRate <= 30 || refreshRate == 59) {
                refreshRate = 60;
            }
            Application.targetFrameRate = refreshRate;

            Input.multiTouchEnabled = false;
            Screen.autorotateToLandscapeLeft = true;
            Screen.autorotateToLandscapeRight = true;
            Screen.autorotateToPortrait = false;
            Screen.autorotateToPortraitUpsideDown = false;

            if (IsMobile) {
                Debug.Log("Screen res: " + Screen.width + " x " + Screen.height);
                // Both conditions must hold together with quality level 0 or 1: 2560x1600
                // qualifies (2560 > 1920, 1600 > 1080) but 1920x1200 does not, since 1920 is not
                // above 1920; the resize itself waits for the first Update.
                if (QualitySettings.GetQualityLevel() <= 1 && Mathf.Max(Screen.width, Screen.height) > 1920 && Mathf.Min(Screen.width, Screen.height) > 1080) {
                    lowerScreenResolution = true;
                }
            }

            // An empty name asks for the common data location itself; the result is only checked
            // and logged in debug builds.
            System.IO.FileInfo commonDataPath = DataStorage.Instance.GetCommonFile(string.Empty);
            if (IsDebugBuild) {
                if (commonDataPath == null) {
                    Debug.LogError("Could not initialize common data path");
                }
                else {
                    Debug.Log("Common data path is " + commonDataPath.FullName);
                }
            }

            gameObject.AddComponent<DebugCommands>();
            // Runs on every pause change; only a resume can log the player out.
            PauseEvent += HandleAutoPlayerExit;
        }

        // Added because OnApplicationQuit is called when you press stop game, but not when the script is recompiled while game is running.
        // In the later case both OnEnable and OnDisable are called too.
        void OnEnable()
        {
            // Flags a second OnEnable on the same instance; the flag is never reset.
            if (alreadyInitialized) {
                Debug.LogError("You're probably seeing this because the code has been recompiled and Unity re-enabled all scripts. If you're seeing errors in the logs, this is the likely cause. Normally Ekapeli OnEnable should only ever be called once during the gameplay.");
            }
            alreadyInitialized = true;
        }

        /// <summary>
        /// Unloads the current game module and starts a new module.
        /// Will wipe out the stack of menus and dialog boxes.
        /// </summary>
        public override void ActivateModule(SceneName moduleType) {
            _currentSceneName = moduleType;
            CurrentSceneName = moduleType; // this is just for making CurrentSceneName visible in Unity Editor component inspector.
            string sceneName = moduleType.ToString();
            ErrorLog.LogWithoutConsole("Starting module " + sceneName);
            // The enum value's name is passed to LoadSceneAsync, so each SceneName member has to
            // match a scene name in the build.
            StartCoroutine(ActivateModuleAsync(sceneName));
        }

        private IEnumerator ActivateModuleAsync(string sceneName) {
            sceneLoadStartTime = Time.realtimeSinceStartup;
            // Menus close, input and GUI buttons are disabled and the scene-ended event fires
            // before the overlay appears.
            MenuManager.Instance.CloseAllMenus();
            GInput.inputEnabled = false;
            GUIHandler.SetGUIButtonsDisabled(true);
            InvokeSceneEnded();
            GetLoadingDialog().SetActive(true);
            loadingDialogAnim.InitializeShowTimer(0f);
            // Near-zero rather than zero, so scaled time still creeps forward: one real second is
            // one millisecond of game time.
            Time.timeScale = 0.001f;
            gameState = GameState.LOADING_MODULE;
            // One frame passes so the closed menus and the shown overlay take effect before the
            // stacks are reset and the blocking save runs.
            yield return null;
            GUIHandler.ResetStacks();
            GInput.ClearEscapeHandlers();
            // Player data is written to disk before the current scene is replaced.
            PlayerDataSaver.Instance.SaveToDisk();
            AsyncOperation async = UnityEngine.SceneManagement.SceneManager.LoadSceneAsync(sceneName);
            // Yielding an AsyncOperation resumes this coroutine once the new scene has loaded.
            yield return async;
            loadingDialogAnim.ShutDown();
            // Restores TimeScale, which is robotTimeScale while the robot runs, not a fixed 1.
            Time.timeScale = TimeScale;          
            InvokeSceneStarted(sceneName);
            GInput.inputEnabled = true;
            gameState = GameState.RUNNING;
            if (testRobotActive) {
                // A new scene brings a new GameModule, so robot mode is applied again and a looped
                // level may be restarted.
                HandleRobotSceneChange();
            }
            // The next Update logs the time since sceneLoadStartTime, which covers the whole
            // switch including the save.
            ReportLoadTimeOnNextUpdate = true;
            SetPaused(false);
        }

        private void HandleRobotSceneChange() {
            SetTestRobotActive(true);
            // Only starts when no level is running; generic-module levels are deep-copied so the
            // chooser's change lands on the copy, and each loop chooses afresh from the unchanged
            // robotLoopLevel.
            if (GameHandler.Instance.CurrentLevel == null && robotLoopLevel != null) {
                Debug.Log("Robot is looping level " + robotLoopLevel.FullName);
                if (robotLoopLevel.moduleSettings.gameModule == IngameModule.Generic) {
                    GameLevel clone = robotLoopLevel.DeepCopy();
                    new DefaultGenericModuleChooser().ChooseGenericModule(clone);
                    GameHandler.Instance.StartLevel(clone);
                }
                else {
                    GameHandler.Instance.StartLevel(robotLoopLevel);
                }
            }
        }

        public bool InternetReachable() {
            // Reports only the device's network state; it does not check that any server answers.
            return Application.internetReachability != NetworkReachability.NotReachable;
        }

        public static void ExitGame() {
            // Exited is set first so Update stops offering the disk-space warning during shutdown.
            Exited = true;
            ApplicationExit.Exit();
            HandleQuit();
        }

        private void OnApplicationQuit() {
            Exited = true;
            HandleQuit();
        }

        protected override void OnApplicationPause(bool pauseStatus) {
            // The base pause handling runs first; on going to the background with servers enabled,
            // player data is sent before the app is suspended.
            base.OnApplicationPause(pauseStatus);
            ReportLoadTimeOnNextUpdate = false;
            if (pauseStatus && game.GameSettings.onlineSettings.useServers) {
                SendPlayerDataToServerInMainThread();
            }
        }

        private void HandleAutoPlayerExit(bool pauseValue, PauseCause cause) {
            // pauseValue false means resuming, so the timeout is checked against the pause that
            // just ended.
            if (!pauseValue && ShouldExitAfterCurrentPause()) {
                Debug.Log("Game was paused for " + ModuleTime.instance.latestPauseTime.TotalMinutes + " minutes and we're logging the player out.");
                ExitPlayer();
            }
        }

        public void ExitPlayer() {
            // Deferred to end of frame, so the level abort and return to player selection happen
            // after the current frame's work.
            StartCoroutine(ExitPlayerAtEndOfFrame());
        }

        private IEnumerator ExitPlayerAtEndOfFrame() {
            yield return new WaitForEndOfFrame();
            // Any running trial level is aborted before control goes back to the player selector.
            BaseTrialGame game = GameModule.FindModule<BaseTrialGame>();
            if (game != null) {
                game.AbortLevel();
            }
            PlayerSelector.StartPlayerSelector();
        }

        public bool ShouldExitAfterCurrentPause() {
            // A timeout of 0 or less turns this off; with a 10-minute timeout, a selected player
            // and a 12.5-minute pause it returns true.
            return game.GameSettings.generalSettings.gamePauseTimeoutMins > 0 && PlayerHandler.IsPlayerSelected && ModuleTime.instance.latestPauseTime.TotalMinutes > game.GameSettings.generalSettings.gamePauseTimeoutMins;
        }

        /// <summary>
        /// This method is called both when the user quits the app 
        /// and when the device is locked while the game is running.
        /// </summary>
        private static void HandleQuit() {
            // Removes only the ConnectionShutDown component, not its GameObject, and only when one
            // exists.
            SendPlayerDataToServerInMainThread();
            ConnectionShutDown shutDown = FindObjectOfType<ConnectionShutDown>();
            if (shutDown) {
                Destroy(shutDown);
            }
        }

        private static void SendPlayerDataToServerInMainThread() {
            if (game.GameSettings.onlineSettings.useServers && GameServer.hasInstance) {
                // Sends only for a logged-in, non-local user with an auth token while the server
                // is reachable.
                if (UserHandler.Instance.CurrentUser != null && !UserHandler.Instance.CurrentUser.isLocal && !string.IsNullOrEmpty(UserHandler.Instance.CurrentUser.AuthToken) && !GameServer.Instance.ServerUnReachable()) {
                    // Both server connections are forced single-threaded for these sends and
                    // switched back afterwards.
                    GameServer.Instance.ForceSingleThreaded = true;
                    LogServer.Instance.ForceSingleThreaded = true;
                    GraphoServerConnection.WaitForImportantSendsToComplete();
                    PlayerHandler.SendPlayerDataToServer(PlayerHandler.CurrentPlayer);
                    // The current user is checked again before sending its settings.
                    if (UserHandler.Instance.CurrentUser != null) {
                        UserHandler.Instance.CurrentUser.settings.SendToServer();
                    }
                    GameServer.Instance.ForceSingleThreaded = false;
                    LogServer.Instance.ForceSingleThreaded = false;
                }
                else if (GameServer.Instance.ServerUnReachable()) {
                    Debug.Log("Didn't send data on pause because we're probably offline.");
                }
            }
        }

        public static void ExitGameDelayed(Func<bool> waitPredicate, bool pauseDuringWait = true) {
            EkapeliInstance.StartCoroutine(EkapeliInstance.DelayedExitGameRoutine(waitPredicate, pauseDuringWait));
        }

        public static void ExitGameDelayed(float delay, bool pauseDuringWait = true) {
            // An absolute real-time deadline, unaffected by Time.timeScale: delay 2 at realtime
            // 100 waits until 102.
            float waitTime = Time.realtimeSinceStartup + delay;
            Func<bool> waitFor = () => {
                return Time.realtimeSinceStartup < waitTime;
            };
            ExitGameDelayed(waitFor, pauseDuringWait);
        }

        private IEnumerator DelayedExitGameRoutine(Func<bool> waitPredicate, bool pauseDuringWait = true) {
            // A null predicate exits at once without pausing or disabling anything.
            if (waitPredicate != null) {
                if (pauseDuringWait) {
                    SetPaused(true);
                    GInput.inputEnabled = false;
                    // Only Selectables found at this moment are disabled; ones created during the
                    // wait stay interactive.
                    Selectable[] selectables = FindObjectsOfType<Selectable>();
                    foreach (Selectable selectable in selectables) {
                        selectable.interactable = false;
                    }
                }
                // The predicate is polled once per frame until it returns false.
                while (waitPredicate()) {
                    yield return null;
                }
            }
            ExitGame();
        }

        /// <summary>
        /// Set in Awake and used by the first Update, which applies it once and clears it.
        /// </summary>
        private bool lowerScreenResolution;

        /// <summary>
        /// Updates the session timer.
        /// </summary>
        public void Update () {
            
            if (PlayerHandler.IsPlayerSelected && game.GameSettings.generalSettings.maxSessionTime > 0) {
                // Counts down in unscaled time, so robot speed-up and the loading slowdown do not
                // affect it; a value of 0.01 minus a 0.016 frame ends at -0.006 and then stops.
                if (PlayerHandler.CurrentPlayerSessionTimes.SessionTimeRemaining >= 0) {
                    PlayerHandler.CurrentPlayerSessionTimes.SessionTimeRemaining -= Time.unscaledDeltaTime;
                }
            }

            if (lowerScreenResolution) {
                // Scales to 75% in fullscreen, e.g. 2560x1600 becomes 1920x1200.
                int w = Mathf.RoundToInt(Screen.width * 0.75f), h = Mathf.RoundToInt(Screen.height * 0.75f);
                Debug.Log(" - Using reduced screen resolution, lowering to " + w + " x " + h + "..");
                Screen.SetResolution(w, h, true);
                lowerScreenResolution = false;
            }
            if (ReportLoadTimeOnNextUpdate) {
                ReportLoadTimeOnNextUpdate = false;
                ErrorLog.LogWithoutConsole("Loading scene " + UnityEngine.SceneManagement.SceneManager.GetActiveScene().name + " took " + (Time.realtimeSinceStartup - sceneLoadStartTime));
            }
            // The warning waits while a module is loading and is skipped once the game is exiting.
            if (!Exited && shouldWarnAboutDiskSpace && !IsLoadingNextModule) {

                Debug.Log("Showing disk space warning");
                shouldWarnAboutDiskSpace = false;
                SetPaused(true);
                // Stops this component's coroutines, the current module's coroutines and all
                // tweens, freezing the game until the dialog's callback calls ExitGame.
                StopAllCoroutines();
                GameModule gameModule = GameModule.FindModule();
                if (gameModule != null) {
                    gameModule.StopAllCoroutines();
                }
                if (GoKitLite.HasInstance) {
                    GoKitLite.instance.stopAllTweens(false);
                }
                MenuManager.Instance.ShowErrorDialog(Language.Get("diskSpaceCheck_WarningTitle"), Language.Get("diskSpaceCheck_WarningMessage"), delegate() {
                    Debug.Log("Exiting due to low disk space.");
                    ExitGame();
                });
            }


            // Escape handlers are updated every frame, after the work above.
            GInput.UpdateEscapeHandlers();
        }

        /// <summary>
        /// Get the full screen loading animation wich covers the game world and is shown a 
        /// couple of worms to keep the player occupied while loading a new level (takes no time on 
        /// iphone etc, but during the development phase there are several seconds of loading 
        /// involved in entering a level).
        ///
        /// This function creates the dialog if it does not exist yet.
        /// </summary>
        /// <returns>The loading animation</returns>
        internal FullScreenLoadAnim GetLoadingAnimation() {
            // Called only for its side effect of creating the overlay and caching
            // loadingDialogAnim.
            GetLoadingDialog();
            return loadingDialogAnim;
        }

        public void TakeScreenShots() {
            StartCoroutine(TakeScreenShotsRoutine());
        }

        /// <summary>
        /// The window is set to half of each listed size, three frames are allowed for the resize,
        /// and the capture uses a supersize of 2, so 2732x2048 runs at 1366x1024 and saves a
        /// 2732x2048 file; every file shares one timestamp in a fixed directory.
        /// </summary>
        private IEnumerator TakeScreenShotsRoutine() {
            yield return null;
            Vector2[] resolutions = new Vector2[] {
                new Vector2(2732, 2048),
                new Vector2(2048, 1536),
                new Vector2(960, 640),
                new Vector2(1920, 1440),
                new Vector2(2208, 1242),
                new Vector2(1334, 750),
                new Vector2(1136, 640),
            };
            DateTime time = DateTime.Now;
            foreach (Vector2 resolution in resolutions) {
                yield return null;
                Screen.SetResolution((int)resolution.x / 2, (int)resolution.y / 2, false);
                yield return null;
                yield return null;
                yield return null;
                string screenShotPath = string.Format("C:/temp/screenshots/{0}_{1}x{2}.png", time.ToString("yyyy-MM-dd HH-mm-ss"), (int)resolution.x, (int)resolution.y);
                System.IO.Directory.CreateDirectory("C:/temp/screenshots/");
                ScreenCapture.CaptureScreenshot(screenShotPath, 2);
                Debug.Log("ScreenShot saved to " + screenShotPath);
            }
        }

        public void SetTestRobotActive(bool value) {
            if (testRobotActive != value) {
                // Logs only on a real change, but the rest of the method runs either way.
                Debug.Log(string.Format("Set test robot active <color={0}>{1}</color>", value ? "green" : "red", value));
            }
            // If paused, open menus are closed; with no menus open it simply unpauses.
            if (Paused) {
                if (MenuManager.Instance.InMenus()) {
                    MenuManager.Instance.CloseAllMenus();
                }
                else {
                    SetPaused(false);
                }
            }
            // Snapshots are taken only while the robot is off, so the repeated
            // SetTestRobotActive(true) from HandleRobotSceneChange does not overwrite the saved
            // values with robot ones.
            if (testRobotActive == false) {
                runInBackground = Application.runInBackground;
                sleepTimeout = Screen.sleepTimeout;
                notifyDevelopersOfErrorsWas = ErrorLog.notifyDevelopersOfErrors;
            }
            testRobotActive = value;
            if (testRobotActive) {
                Application.runInBackground = testRobotActive;
                ErrorLog.notifyDevelopersOfErrors = true;
                Screen.sleepTimeout = SleepTimeout.NeverSleep;
                TimeScale = robotTimeScale;
                Time.timeScale = TimeScale;
                // Pitch is raised only for speed-ups, matching the speed so audio keeps pace.
                if (robotTimeScale > 1f) {
                    SoundEngine.Instance.defaultAudioMixerGroup.audioMixer.SetFloat("masterPitch", robotTimeScale);
                }

            }
            else {
                Application.runInBackground = runInBackground;
                Screen.sleepTimeout = sleepTimeout;
                // Turning the robot off also ends any level loop.
                robotLoopLevel = null;
                ErrorLog.notifyDevelopersOfErrors = notifyDevelopersOfErrorsWas;
                TimeScale = 1f;
                Time.timeScale = TimeScale;
                
                if (robotTimeScale > 1f) {
                    SoundEngine.Instance.defaultAudioMixerGroup.audioMixer.SetFloat("masterPitch", 1f);
                }
            }
            // The new state is passed on to the current game module, if any.
            GameModule gameModule = GameModule.FindModule();
            if (gameModule != null) {
                gameModule.SetTestRobotActive(testRobotActive);
            }
        }

        public bool ToggleTestRobot() {
            SetTestRobotActive(!testRobotActive);
            return testRobotActive;
        }

        internal void SetRobotLevelLoop(GameLevel level) {
            robotLoopLevel = level;
            // Passing null clears the loop without switching the robot off.
            if (level != null) {
                SetTestRobotActive(true);
            }
        }

        public void DiskSpaceWarning() {
            Debug.LogWarning("Running low on disk space!");
            shouldWarnAboutDiskSpace = true;
        }

        internal static bool CheckExpiration(TimeSpan limit) {
            TimeSpan buildDifference = DateTime.Now - VersionInfo.Instance.buildDate;
            // Compares days since the build date with the limit: a 30-day limit with a build 31.5
            // days old shows the dialog and returns true.
            if (buildDifference.TotalDays > limit.TotalDays) {
                Debug.LogError("Game expired");
                // Returns right away; GUI buttons are disabled and the game exits only when the
                // dialog's callback runs.
                MenuManager.Instance.ShowErrorDialog("Game expired", "This editable version has expired and can no longer be used.",
                    delegate() {
                        GameModule.DisableGUIButtons();
                        ExitGame();
                    });
                return true;
            }
            return false;
        }
    }
}
