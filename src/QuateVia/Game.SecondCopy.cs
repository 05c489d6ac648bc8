/*
 * Holds the one running Game component as a static instance, along with process-wide state: a
 * lifecycle state, the pause flag and its cause, a base time scale, and a lazily made persistent
 * GameObject that survives scene loads. Pausing goes through SetPaused, which records the cause,
 * raises PauseEvent and then sets Unity's Time.timeScale to 0 or back to TimeScale;
 * OnApplicationPause feeds OS pauses into it with the system cause. Setting Exited raises
 * QuitEvent and then clears the instance and persistent object, after which Paused reads true and
 * SetPaused and PersistentObject do nothing. The current scene is found by matching loaded scene
 * names against SceneName and is then cached. Subclasses supply ActivateModule.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;
using QuateVia.sound;
using Core.Boosters;
/// <summary>
/// CurrentSceneName turns Unity scene names into these members with Enum.Parse, which is
/// case-sensitive, so a member must spell its scene's name exactly; none stands for "no match".
/// </summary>
public enum SceneName
{
    none,
    Start,
    SplashScreenScene,
    MainScreenScene,
    RowStaircaseScene,
    SplashScreenTestScene,
    sound_exercise_3type,
}

namespace QuateVia
{
    [DisallowMultipleComponent]
    public abstract class Game : MonoBehaviour
    {
        protected enum GameState
        {
            NONE,
            INITIALIZED,
            RUNNING,
            LOADING_MODULE,
            EXITED
        };

        public delegate void PauseDelegate(bool pauseValue, PauseCause cause);
        public delegate void SceneStartedDelegate(string moduleName);

        /// <summary>
        /// Static, so it is shared by every Game and outlives _instance; nothing in this class
        /// moves it out of EXITED again.
        /// </summary>
        protected static GameState gameState = GameState.NONE;

        protected static Game _instance;
        protected ErrorLog errorLogger;

        public static bool IsDebugBuild { get; set; }

        public static bool IsMobile { get; set; }

        public static int processorCount
        {
            get { return _processorCount; }
        }

        /// <summary>
        /// The rate that SetPaused restores on unpause. The setter leaves Time.timeScale alone, so
        /// a new value only takes effect at the next unpause.
        /// </summary>
        public static float TimeScale
        {
            get { return _timeScale; }
            protected set { _timeScale = value; }
        }

        public bool IsLoadingNextModule
        {
            get { return gameState == GameState.LOADING_MODULE; }
        }

        private bool _paused;

        public PauseCause pauseCause
        {
            get;
            private set;
        }

        protected SceneName _currentSceneName;

        public abstract void ActivateModule(SceneName moduleType, bool force = false);

        /// <summary>
        /// Read once when the class is first initialised, not on each get.
        /// </summary>
        private static int _processorCount = SystemInfo.processorCount;

        private static float _timeScale = 1.0f;

        protected static GameObject _persistent;

        public static Game Instance
        {
            get { return _instance; }
        }

        private event SceneStartedDelegate _sceneStartedEvent;

        /// <summary>
        /// Adding goes through DelegateHelper.RegisterEvent, and its result replaces the whole
        /// list; removal is plain delegate removal.
        /// </summary>
        public event SceneStartedDelegate SceneStartedEvent
        {
            add
            {
                _sceneStartedEvent = DelegateHelper.RegisterEvent(_sceneStartedEvent, value);
            }
            remove
            {
                _sceneStartedEvent -= value;
            }
        }

        protected void InvokeSceneStarted(string scene)
        {
            if (_sceneStartedEvent != null)
            {
                _sceneStartedEvent(scene);
            }
        }

        private event DefaultDelegate _sceneEndedEvent;

        public event DefaultDelegate SceneEndedEvent
        {
            add
            {
                _sceneEndedEvent = DelegateHelper.RegisterEvent(_sceneEndedEvent, value);
            }
            remove
            {
                _sceneEndedEvent -= value;
            }
        }

        protected void InvokeSceneEnded()
        {
            if (_sceneEndedEvent != null)
            {
                _sceneEndedEvent();
            }
        }

        private event DefaultDelegate _quitEvent;

        public event DefaultDelegate QuitEvent
        {
            add
            {
                _quitEvent = DelegateHelper.RegisterEvent(_quitEvent, value);
            }
            remove
            {
                _quitEvent -= value;
            }
        }

        /// <summary>
        /// A handler's exception is logged instead of thrown, so quitting goes on. Within one
        /// multicast call, though, the handlers after the one that threw do not run.
        /// </summary>
        protected void InvokeQuitEvent()
        {
            if (_quitEvent != null)
            {
                try
                {
                    _quitEvent();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        private event PauseDelegate _pauseEvent;

        public event PauseDelegate PauseEvent
        {
            add
            {
                _pauseEvent = DelegateHelper.RegisterEvent(_pauseEvent, value);
            }
            remove
            {
                _pauseEvent -= value;
            }
        }

        /// <summary>
        /// Sends the current flag and pauseCause. After an unpause this is still the cause of the
        /// last pause, because SetPaused only writes the cause when pausing.
        /// </summary>
        protected void InvokePauseEvent()
        {
            if (_pauseEvent != null)
            {
                _pauseEvent(_paused, this.pauseCause);
            }
        }

        /// <summary>
        /// Reads true after exit and before any instance exists, so callers treat a missing game as
        /// paused.
        /// </summary>
        public static bool Paused
        {
            get
            {
                if (Exited || _instance == null)
                {
                    return true;
                }
                return _instance._paused;
            }
        }

        /// <summary>
        /// Only a real change does anything. Calling with the current value writes the log line but
        /// raises no event and keeps the old cause and time scale.
        /// </summary>
        public static void SetPaused(bool value, PauseCause cause)
        {
            if (Exited)
            {
                return;
            }

            ErrorLog.LogWithoutConsole(string.Format("Pause {0}, cause: {1}, was {2}", value, cause, _instance._paused));
            
            if (_instance._paused != value)
            {
                _instance._paused = value;
                // On unpause the old cause is kept on purpose: OnApplicationPause reads it to
                // decide whether a resume may unpause.
                if (value)
                    _instance.pauseCause = cause;

                // Handlers run before Time.timeScale changes, so during the event they still see
                // the previous scale.
                _instance.InvokePauseEvent();

                if (_instance._paused)
                {
                    Time.timeScale = 0.0f;
                }
                else
                {
                    Time.timeScale = TimeScale;
                }
            }
        }

        /// <summary>
        /// Only a pause that the OS caused is undone when the app resumes. If a menu paused the
        /// game first, going to the background returns early (already paused), and on resume
        /// pauseCause is not system, so the game stays paused. If the game was running, the
        /// background call pauses with system and the resume unpauses it.
        /// </summary>
        protected virtual void OnApplicationPause(bool pauseStatus)
        {
            if (pauseStatus == _paused) return;

            if (pauseStatus)
            {
                Game.SetPaused(true, PauseCause.system);
            }
            else if (this.pauseCause == PauseCause.system)
            {
                Game.SetPaused(false, PauseCause.system);
            }
        }

        public SceneName CurrentSceneName
        {
            get
            {
                // A found name is cached. A failed lookup leaves none, so every read after it
                // scans again and logs the error again.
                if (_currentSceneName != SceneName.none) return _currentSceneName;

                string inputName = null;
                // Scenes are tried by load index, and the first name that parses wins, even if
                // that scene is not the active one.
                for (int i=0; i<SceneManager.sceneCount; i++)
                {
                    inputName = SceneManager.GetSceneAt(i).name;

                    try
                    {
                        // Enum.Parse also accepts digits, so a scene named "3" would parse to
                        // MainScreenScene (none=0, Start=1, SplashScreenScene=2,
                        // MainScreenScene=3).
                        var parsedValue = (SceneName)Enum.Parse(typeof(SceneName), inputName);
                        // if we ended up here, the trick worked and we found the sanme name
                        _currentSceneName = parsedValue;
                        return _currentSceneName;
                    }
                    catch
                    {
                        // scene name not found, try next one
                    }
                }

                if (SceneManager.sceneCount == 1)
                {
                    Debug.LogError(SceneManager.GetActiveScene().name + " does not have a SceneName value");
                }
                else
                {
                    Debug.LogError("None of the active scenes have a SceneName value - active scene is " + SceneManager.GetActiveScene().name);
                }
                return SceneName.none;
            }
            // Setting none clears the cache, so the next read scans the loaded scenes again.
            protected set
            {
                _currentSceneName = value;
            }
        }

        public SceneName PreviousModule { get; protected set; }

        /// <summary>
        /// Falls back to a case-insensitive match against the active scene's name. This catches an
        /// active scene that differs from the cached or first-matching one. Reading
        /// CurrentSceneName here can still log an error when nothing matches.
        /// </summary>
        public bool CurrentModuleIs(SceneName moduleType)
        {
            if (CurrentSceneName == moduleType)
            {
                return true;
            }

            // not sure if the CurrentSceneName returns this properly, so let's test this in case
            if (moduleType.ToString().Equals(SceneManager.GetActiveScene().name, StringComparison.CurrentCultureIgnoreCase))
            {
                return true;
            }

            return false;
        }

        public static bool Exited
        {
            get { return gameState == GameState.EXITED; }
            // Only a change from false to true acts; setting false is ignored. QuitEvent fires
            // before the state changes, so handlers still see Instance set and Exited false.
            protected set
            {
                if (value && !Exited)
                {
                    if (_instance != null)
                        _instance.InvokeQuitEvent();
                    gameState = GameState.EXITED;
                    _persistent = null;
                    _instance = null;
                }
            }
        }

        public ErrorLog GetErrorLogger()
        {
            return errorLogger;
        }

        public string GetErrorLog(int limit)
        {
            return errorLogger.GetErrorLog(limit);
        }

        /// <summary>
        /// Reuses an object already named RuntimePersistent before making one, and marks whichever
        /// it gets with DontDestroyOnLoad so it survives scene loads. Gives null after exit.
        /// </summary>
        public static GameObject PersistentObject
        {
            get
            {
                if (Exited)
                    return null;
                if (_persistent == null)
                {
                    _persistent = GameObject.Find("RuntimePersistent");
                    if (_persistent == null)
                        _persistent = new GameObject("RuntimePersistent");
                    DontDestroyOnLoad(_persistent);
                }
                return _persistent;
            }
        }

        //This is for synchronizing some precreation to GO-level that must also run straight in the beginning, without waiting for a frame to end.
        //Hopefully this will not be necessary in the final product.
        public static bool PersistentObjectExists()
        {
            // Does not search the scene: it is true only once PersistentObject has been read, or
            // _persistent was set otherwise. A destroyed object compares equal to null under
            // Unity's == and counts as absent.
            return _persistent != null;
        }

        /// <summary>
        /// Finds a GUI camera by its tag. This might be used for switching the camera when splash screen is displayed.
        /// </summary>
        /// <returns>The GUI camera.</returns>
        public static Camera GetGUICamera()
        {
            // Returns the first object with the tag, or null. Unity throws if the GUICamera tag is
            // not defined in the project.
            GameObject go = GameObject.FindGameObjectWithTag("GUICamera");
            if (go != null)
            {
                return go.GetComponent<Camera>();
            }
            return null;
        }
    }
}
