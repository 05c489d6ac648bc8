// Stand-in for the Unity engine: not Unity's code. The stand-in's own API for the player program
// (stubs/UnityPlayer) and the tests; it is not a Unity type.
//
// Frames
//   Engine.Step()                  one frame: Time advances by FrameDeltaTime * Time.timeScale; then
//                                  posted actions, scene loads and async operations, Start (for what
//                                  was enabled since), FixedUpdate (as many 0.02 s steps as fit, each
//                                  followed by WaitForFixedUpdate), Update, Invoke/InvokeRepeating,
//                                  coroutines (null, WaitForSeconds/Realtime, WaitUntil/While,
//                                  AsyncOperation, nested), LateUpdate, Destroy, WaitForEndOfFrame,
//                                  Destroy again, and Application.Quit if it was asked for.
//   Engine.Step(n)                 n frames.
//   Engine.RunFor(seconds)         frames until Time.unscaledTime has moved on that much.
//   Engine.RunUntil(cond, max)     frames until cond() is true (true) or max frames / quit (false).
//   Engine.Run(maxFrames)          frames until Application.Quit (or max); the player's loop.
//   Engine.Post(action)            runs an action on the main thread at the start of the next frame
//                                  (thread-safe).
//   Engine.FrameDeltaTime          the simulated frame length (default 1/60 s).
//   Engine.RealTime                if true, Run/RunUntil sleep to keep to FrameDeltaTime per frame.
//   Engine.QuitRequested, ExitCode set by Application.Quit.
// Scenes
//   Engine.OpenScene(name)         loads a scene now (Single), as the player does with the first scene.
//   Engine.BuildScenes             scene names in build order (buildIndex); empty = any name loads.
//   Engine.SceneBuilders[name]     an action that fills a scene when it loads; without one, the
//                                  scene's held form (Resources/Scenes/<name>.prefab.json) is
//                                  instantiated, else the scene loads empty.
// Test support
//   Engine.Reset()                 destroys every object (OnDisable/OnDestroy are sent), clears
//                                  coroutines, invokes, posted actions, pending scene loads, scenes
//                                  (one empty scene "Main"), Time, input, the PlayerPrefs cache (read
//                                  again from the file), the Resources cache, the handlers of
//                                  Application.logMessageReceived(Threaded)/quitting and of the
//                                  SceneManager events, QuitRequested.
//   Engine.LogToConsole            false silences the console (logMessageReceived still fires).
//   Engine.SendApplicationPause(b) / SendApplicationFocus(b): OnApplicationPause/OnApplicationFocus.
// Data and files
//   Engine.DataRoot                root of persistentDataPath (<root>/persistent), temporaryCachePath
//                                  (<root>/cache), dataPath (<root>/Data), streamingAssetsPath
//                                  (<root>/Data/StreamingAssets) and PlayerPrefs (<root>/PlayerPrefs.json).
//                                  Default: the environment variable UNITY_STANDIN_DATA, else
//                                  <program folder>/PlayerData.
//   Engine.ResourcesRoot           the Resources folder: the environment variable
//                                  UNITY_STANDIN_RESOURCES, else <program folder>/Resources.
// Platform values: Platform (LinuxPlayer), ProductName, CompanyName, Version, Identifier,
//   SystemLanguage, InternetReachability, IsDebugBuild.
// Input is set through UnityEngine.StandIn.InputDriver; assets that Resources.Load makes are
// registered through UnityEngine.StandIn.Assets; prefab files are read by
// UnityEngine.StandIn.PrefabLoader (PrefabLoader.Build makes a template from JSON in a test).
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    public static class Engine
    {
        private static readonly ConcurrentQueue<Action> s_Posted = new ConcurrentQueue<Action>();
        private static string s_DataRoot;
        private static string s_ResourcesRoot;
        private static int s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
        private static bool s_InFrame;

        public static float FrameDeltaTime { get; set; } = 1f / 60f;

        public static bool RealTime { get; set; }

        public static bool LogToConsole { get; set; } = true;

        public static bool QuitRequested { get; private set; }

        public static int ExitCode { get; private set; }

        public static RuntimePlatform Platform { get; set; } = RuntimePlatform.LinuxPlayer;

        public static string ProductName { get; set; } = "QuateVia";

        public static string CompanyName { get; set; } = "QuateVia";

        public static string Version { get; set; } = "1.0";

        public static string Identifier { get; set; } = "org.quatevia.game";

        public static SystemLanguage SystemLanguage { get; set; } = SystemLanguage.English;

        public static NetworkReachability InternetReachability { get; set; } = NetworkReachability.ReachableViaLocalAreaNetwork;

        public static bool IsDebugBuild { get; set; }

        public static readonly List<string> BuildScenes = new List<string>();

        public static readonly Dictionary<string, Action<Scene>> SceneBuilders = new Dictionary<string, Action<Scene>>();

        public static string DataRoot
        {
            get
            {
                if (s_DataRoot != null)
                {
                    return s_DataRoot;
                }
                string fromEnvironment = Environment.GetEnvironmentVariable("UNITY_STANDIN_DATA");
                if (!string.IsNullOrEmpty(fromEnvironment))
                {
                    return Path.GetFullPath(fromEnvironment);
                }
                return Path.Combine(AppContext.BaseDirectory, "PlayerData");
            }
            set
            {
                s_DataRoot = value;
                PlayerPrefs.Forget();
            }
        }

        public static string ResourcesRoot
        {
            get
            {
                if (s_ResourcesRoot != null)
                {
                    return s_ResourcesRoot;
                }
                string fromEnvironment = Environment.GetEnvironmentVariable("UNITY_STANDIN_RESOURCES");
                if (!string.IsNullOrEmpty(fromEnvironment))
                {
                    return Path.GetFullPath(fromEnvironment);
                }
                return Path.Combine(AppContext.BaseDirectory, "Resources");
            }
            set
            {
                s_ResourcesRoot = value;
                Resources.ForgetCache();
            }
        }

        internal static string DataFolder(string relative)
        {
            string path = Path.Combine(DataRoot, relative).Replace('\\', '/');
            Directory.CreateDirectory(path);
            return path.TrimEnd('/');
        }

        internal static bool IsMainThread
        {
            get { return Thread.CurrentThread.ManagedThreadId == s_MainThreadId; }
        }

        // ---- frames ----

        public static void Post(Action action)
        {
            if (action != null)
            {
                s_Posted.Enqueue(action);
            }
        }

        public static void Step()
        {
            if (s_InFrame)
            {
                throw new InvalidOperationException("Engine.Step called from inside a frame.");
            }
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            s_InFrame = true;
            try
            {
                RunFrame();
            }
            finally
            {
                s_InFrame = false;
            }
        }

        public static void Step(int frames)
        {
            for (int i = 0; i < frames && !QuitRequested; i++)
            {
                Step();
            }
        }

        public static void RunFor(float seconds)
        {
            float end = Time.unscaledTime + seconds - FrameDeltaTime * 0.001f;
            while (Time.unscaledTime < end && !QuitRequested)
            {
                Step();
                Pace();
            }
        }

        public static bool RunUntil(Func<bool> condition, int maxFrames = 100000)
        {
            for (int i = 0; i < maxFrames; i++)
            {
                if (condition())
                {
                    return true;
                }
                if (QuitRequested)
                {
                    return false;
                }
                Step();
                Pace();
            }
            return condition();
        }

        public static void Run(int maxFrames = int.MaxValue)
        {
            for (int i = 0; i < maxFrames && !QuitRequested; i++)
            {
                Step();
                Pace();
            }
        }

        private static System.Diagnostics.Stopwatch s_PaceClock;

        private static void Pace()
        {
            if (!RealTime)
            {
                return;
            }
            if (s_PaceClock == null)
            {
                s_PaceClock = System.Diagnostics.Stopwatch.StartNew();
            }
            double wait = FrameDeltaTime - s_PaceClock.Elapsed.TotalSeconds;
            if (wait > 0)
            {
                Thread.Sleep(TimeSpan.FromSeconds(wait));
            }
            s_PaceClock.Restart();
        }

        private static void RunFrame()
        {
            Time.BeginFrame(FrameDeltaTime);
            InputDriver.BeginFrame();
            Action action;
            while (s_Posted.TryDequeue(out action))
            {
                try
                {
                    action();
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            Scheduler.TickOperations();
            SendStarts();
            RunFixedSteps();
            SendToAll("Update");
            Scheduler.RunInvokes();
            Scheduler.ResumeCoroutines();
            SendToAll("LateUpdate");
            Lifecycle.ProcessDestroys();
            Scheduler.ResumeEndOfFrame();
            Lifecycle.ProcessDestroys();
            if (s_QuitPending)
            {
                s_QuitPending = false;
                DoQuit();
            }
        }

        private static void SendStarts()
        {
            foreach (Component c in Lifecycle.s_Components.ToArray())
            {
                if (!c.m_Started && !c.m_Destroyed && c.m_Awoken && c.m_EnabledSent)
                {
                    c.m_Started = true;
                    MessageMethods.Send(c, "Start");
                }
            }
        }

        private static void RunFixedSteps()
        {
            float step = Time.fixedDeltaTime;
            if (step <= 0f)
            {
                return;
            }
            int guard = 0;
            while (Time.s_FixedTime + step <= Time.s_Time + step * 0.001f && guard++ < 50)
            {
                Time.s_FixedTime += step;
                Time.s_FixedUnscaledTime += step;
                Time.s_InFixedStep = true;
                try
                {
                    SendToAll("FixedUpdate");
                }
                finally
                {
                    Time.s_InFixedStep = false;
                }
                Scheduler.ResumeFixedUpdate();
            }
        }

        /// <summary>A per-frame message to every started, enabled component of an active object.</summary>
        private static void SendToAll(string message)
        {
            foreach (Component c in Lifecycle.s_Components.ToArray())
            {
                if (c.m_Started && !c.m_Destroyed && c.m_EnabledSent)
                {
                    MessageMethods.Send(c, message);
                }
            }
        }

        // ---- scenes ----

        public static void OpenScene(string name)
        {
            SceneLoader.LoadNow(name, SceneManager.BuildIndexOf(name) < 0 ? -1 : SceneManager.BuildIndexOf(name), LoadSceneMode.Single);
        }

        // ---- application events ----

        public static void SendApplicationPause(bool paused)
        {
            SendToEveryComponent("OnApplicationPause", paused);
        }

        public static void SendApplicationFocus(bool focused)
        {
            SendToEveryComponent("OnApplicationFocus", focused);
        }

        private static void SendToEveryComponent(string message, object argument)
        {
            foreach (Component c in Lifecycle.s_Components.ToArray())
            {
                if (!c.m_Destroyed && c.m_GameObject.activeInHierarchy)
                {
                    MessageMethods.Send(c, message, argument, true);
                }
            }
        }

        private static bool s_QuitPending;

        internal static void RequestQuit(int exitCode)
        {
            ExitCode = exitCode;
            if (s_InFrame)
            {
                s_QuitPending = true;
            }
            else
            {
                DoQuit();
            }
        }

        private static void DoQuit()
        {
            if (QuitRequested)
            {
                return;
            }
            QuitRequested = true;
            Application.RaiseQuitting();
            SendToEveryComponent("OnApplicationQuit", null);
            PlayerPrefs.Save();
        }

        // ---- tests ----

        public static void Reset()
        {
            s_MainThreadId = Thread.CurrentThread.ManagedThreadId;
            bool log = LogToConsole;
            foreach (SceneData scene in new List<SceneData>(Lifecycle.AllScenesWithDontDestroy()))
            {
                try
                {
                    Lifecycle.DestroyScene(scene);
                }
                catch (Exception)
                {
                }
            }
            Action ignored;
            while (s_Posted.TryDequeue(out ignored))
            {
            }
            Scheduler.Reset();
            SceneLoader.Reset();
            Lifecycle.ResetScenes("Main", 0);
            Time.Reset();
            InputDriver.Reset();
            PlayerPrefs.Forget();
            Resources.ForgetCache();
            Application.ClearEvents();
            SceneManager.ClearEvents();
            QuitRequested = false;
            s_QuitPending = false;
            ExitCode = 0;
            LogToConsole = log;
        }
    }
}
