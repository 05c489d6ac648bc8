/*
 * Sets up the game's global services, at most once while Game.Instance is null: Awake calls
 * Initialize unless the active scene is the sponsor screen. Platform flags and settings are set
 * first, because the later branches on GameSettings.isGame and logging.fullLogs read what
 * LoadSettings filled in. Server connections, catalogs, the optional logger, levels, audio,
 * auto-pause and save services are created only when isGame is true. The mouse cursor manager is
 * set up in every case.
 */
using QuateVia.connection;
using QuateVia.files;
using QuateVia.game.Logging;
using QuateVia.levels;
using QuateVia.sound;
using QuateVia.player;
using QuateVia.utils;
using UnityEngine;

namespace QuateVia {

    [DisallowMultipleComponent]
    public class EkapeliInitializer : MonoBehaviour {
        void Awake () {
            // The comparison uses the enum member's name, so the scene must be named exactly like
            // SceneName.SponsorScreen.
            if (UnityEngine.SceneManagement.SceneManager.GetActiveScene ().name == SceneName.SponsorScreen.ToString())
            {
                UnityEngine.Debug.Log("Ignoring EkapeliInitializer in SponsorScreen");
                return;
            }
            Initialize ();
        }
        
        /// <summary>
        /// This is static, so it can be called without the component. Once Game.Instance is
        /// non-null, later calls skip all setup.
        /// </summary>
        public static void Initialize() {
            if (Game.Instance == null) {
                // Loom is initialized first because the logout listener below queues work through
                // Loom.QueueOnMainThread.
                Loom.Initialize();
                // Prevents client from reloading assets upon regaining focus.
                Application.runInBackground = false;
                RuntimePlatform platform = Application.platform;
                Game.IsMobile = platform == RuntimePlatform.IPhonePlayer || platform == RuntimePlatform.Android;
                Game.IsDebugBuild = Debug.isDebugBuild;
                game.GameSettings.LoadSettings(GameID.SPELLO_EKAPELI);
                ResourceList.ForceInit ();
                Ekapeli.CreateInstance();

                // Set vsync
                QualitySettings.vSyncCount = LocalSettingsManager.Instance.VSyncEnabled ? 1 : 0;

                GameModule module = GameModule.FindModule();
                // Modules that require a current player get a test player when none is set, so
                // module code that reads CurrentPlayer finds one.
                if (module != null && module.mustHaveCurrentPlayer && PlayerHandler.CurrentPlayer == null) {
                    PlayerHandler.SetTestPlayer();
                }

                if (game.GameSettings.isGame) {
                    GraphoServerConnection.InitServers(LaunchConfig.Instance.gameID);
                    if(AuthServer.hasInstance)
                        AuthServer.Instance.logoutListener = delegate {
                            if(!Game.Exited)
                                Loom.QueueOnMainThread(() => {
                                    Debug.LogWarning("Forcing user exit to LoginScreen");
                                    Game.Instance.ActivateModule(SceneName.LoginScreen);
                                });
                        };
                    ModuleTime.CreateInstance();
                    game.CardsMap.ForceInit();
                    game.WearableItems.ForceInit();
                    pets.PlayerPets.ForceInit();
                    if (game.GameSettings.logging.fullLogs) {
                        GameLogger.CreateInstance();
                        GameLogger.instance.SubscribeEvents();
                    }

                    GameLevels.CreateInstance();
                    SoundEngine.CreateInstance();
                    MusicEngine.CreateInstance();
                    AutoPauseHandler.CreateInstance();
                    PlayerDataSaver.CreateInstance();
                }

                MouseCursorManager.Init();
            }
        }
    }
}
