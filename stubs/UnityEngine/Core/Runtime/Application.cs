// Stand-in for the Unity engine (UnityEngine.Application): not Unity's code. The paths lie under
// one data folder (UnityEngine.StandIn.Engine.DataRoot, moved by the environment variable
// UNITY_STANDIN_DATA); the platform and product values are the stand-in's (settable through
// Engine); Quit ends the player's loop; OpenURL does nothing.
using System;
using UnityEngine.SceneManagement;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Application
    {
        public delegate void LogCallback(string condition, string stackTrace, LogType type);

        public static event LogCallback logMessageReceived;

        public static event LogCallback logMessageReceivedThreaded;

        public static event Action quitting;

        public static string persistentDataPath
        {
            get { return Engine.DataFolder("persistent"); }
        }

        public static string temporaryCachePath
        {
            get { return Engine.DataFolder("cache"); }
        }

        public static string dataPath
        {
            get { return Engine.DataFolder("Data"); }
        }

        public static string streamingAssetsPath
        {
            get { return Engine.DataFolder("Data/StreamingAssets"); }
        }

        public static RuntimePlatform platform
        {
            get { return Engine.Platform; }
        }

        public static bool isEditor
        {
            get
            {
                RuntimePlatform p = Engine.Platform;
                return p == RuntimePlatform.WindowsEditor || p == RuntimePlatform.OSXEditor || p == RuntimePlatform.LinuxEditor;
            }
        }

        public static bool isMobilePlatform
        {
            get { return Engine.Platform == RuntimePlatform.Android || Engine.Platform == RuntimePlatform.IPhonePlayer; }
        }

        public static bool isPlaying
        {
            // Gives true even when Platform reports an editor; Unity gives false in the editor
            // outside Play mode.
            get { return true; }
        }

        public static string version
        {
            get { return Engine.Version; }
        }

        public static string productName
        {
            get { return Engine.ProductName; }
        }

        public static string companyName
        {
            get { return Engine.CompanyName; }
        }

        public static string identifier
        {
            get { return Engine.Identifier; }
        }

        public static SystemLanguage systemLanguage
        {
            get { return Engine.SystemLanguage; }
        }

        public static NetworkReachability internetReachability
        {
            get { return Engine.InternetReachability; }
        }

        public static bool runInBackground { get; set; }

        public static int targetFrameRate { get; set; } = -1;

        public static void Quit()
        {
            Engine.RequestQuit(0);
        }

        public static void Quit(int exitCode)
        {
            Engine.RequestQuit(exitCode);
        }

        public static void OpenURL(string url)
        {
        }

        public static bool CanStreamedLevelBeLoaded(string levelName)
        {
            // With no build scenes registered, every name counts as loadable here; Unity gives
            // true only for a scene that is in the build.
            return Engine.BuildScenes.Count == 0 || SceneManager.BuildIndexOf(levelName) >= 0;
        }

        public static bool CanStreamedLevelBeLoaded(int levelIndex)
        {
            // Likewise any index of zero or more passes when no build scenes are registered, where
            // Unity needs a build index that exists.
            return levelIndex >= 0 && (Engine.BuildScenes.Count == 0 || levelIndex < Engine.BuildScenes.Count);
        }

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(string name)
        {
            SceneManager.LoadScene(name, LoadSceneMode.Single);
        }

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevel(int index)
        {
            SceneManager.LoadScene(index, LoadSceneMode.Single);
        }

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevelAdditive(string name)
        {
            SceneManager.LoadScene(name, LoadSceneMode.Additive);
        }

        [Obsolete("Use SceneManager.LoadScene")]
        public static void LoadLevelAdditive(int index)
        {
            SceneManager.LoadScene(index, LoadSceneMode.Additive);
        }

        // ---- for the stand-in ----

        internal static void RaiseLog(string message, LogType type, Exception exception)
        {
            LogCallback threaded = logMessageReceivedThreaded;
            LogCallback main = Engine.IsMainThread ? logMessageReceived : null;
            if (threaded == null && main == null)
            {
                return;
            }
            string stackTrace = LogOutput.StackTraceText(exception);
            if (threaded != null)
            {
                threaded(message, stackTrace, type);
            }
            if (main != null)
            {
                main(message, stackTrace, type);
            }
        }

        internal static void RaiseQuitting()
        {
            Action handler = quitting;
            if (handler != null)
            {
                handler();
            }
        }

        internal static void ClearEvents()
        {
            logMessageReceived = null;
            logMessageReceivedThreaded = null;
            quitting = null;
        }
    }
}
