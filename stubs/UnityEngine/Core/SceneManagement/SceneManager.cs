// Stand-in for the Unity engine (UnityEngine.SceneManagement.SceneManager): not Unity's code.
// Scenes are not written: a scene is filled by UnityEngine.StandIn.Engine.SceneBuilders, else from
// its held form (Resources/Scenes/<name>.prefab.json), else it loads empty. A load asked for during a frame happens at the start of the next frame (LoadScene) or a
// frame later (LoadSceneAsync); a single load destroys the objects not kept by DontDestroyOnLoad.
using System;
using UnityEngine.Events;
using UnityEngine.StandIn;

namespace UnityEngine.SceneManagement
{
    public class SceneManager
    {
        public static event UnityAction<Scene, LoadSceneMode> sceneLoaded;

        public static event UnityAction<Scene> sceneUnloaded;

        public static event UnityAction<Scene, Scene> activeSceneChanged;

        public static int sceneCount
        {
            get { return Lifecycle.s_Scenes.Count; }
        }

        public static Scene GetActiveScene()
        {
            return Lifecycle.s_ActiveScene.Handle;
        }

        public static bool SetActiveScene(Scene scene)
        {
            SceneData data = Lifecycle.FindScene(scene.handle);
            if (data == null || !data.IsLoaded || data == Lifecycle.DontDestroySceneIfAny)
            {
                throw new ArgumentException("SceneManager.SetActiveScene failed; scene '" + scene.name + "' is not loaded and therefore cannot be set active");
            }
            SceneData previous = Lifecycle.s_ActiveScene;
            if (previous == data)
            {
                return true;
            }
            Lifecycle.s_ActiveScene = data;
            RaiseActiveSceneChanged(previous.Handle, data.Handle);
            return true;
        }

        public static Scene GetSceneAt(int index)
        {
            if (index < 0 || index >= Lifecycle.s_Scenes.Count)
            {
                throw new ArgumentException("The scene index is out of range");
            }
            return Lifecycle.s_Scenes[index].Handle;
        }

        public static Scene GetSceneByName(string name)
        {
            foreach (SceneData s in Lifecycle.s_Scenes)
            {
                // Only an exact name matches in this stub, unlike Unity, which also accepts the
                // scene's path or the last part of its build-settings name.
                if (s.Name == name)
                {
                    return s.Handle;
                }
            }
            return default(Scene);
        }

        public static void LoadScene(string sceneName)
        {
            LoadScene(sceneName, LoadSceneMode.Single);
        }

        public static void LoadScene(string sceneName, LoadSceneMode mode)
        {
            SceneLoader.Queue(sceneName, BuildIndexOf(sceneName), mode, false);
        }

        public static void LoadScene(int sceneBuildIndex)
        {
            LoadScene(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static void LoadScene(int sceneBuildIndex, LoadSceneMode mode)
        {
            SceneLoader.Queue(NameOf(sceneBuildIndex), sceneBuildIndex, mode, false);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            return LoadSceneAsync(sceneName, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode)
        {
            return SceneLoader.Queue(sceneName, BuildIndexOf(sceneName), mode, true);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex)
        {
            return LoadSceneAsync(sceneBuildIndex, LoadSceneMode.Single);
        }

        public static AsyncOperation LoadSceneAsync(int sceneBuildIndex, LoadSceneMode mode)
        {
            return SceneLoader.Queue(NameOf(sceneBuildIndex), sceneBuildIndex, mode, true);
        }

        public static AsyncOperation UnloadSceneAsync(string sceneName)
        {
            return SceneLoader.QueueUnload(GetSceneByName(sceneName));
        }

        public static AsyncOperation UnloadSceneAsync(Scene scene)
        {
            return SceneLoader.QueueUnload(scene);
        }

        // ---- for the stand-in ----

        internal static int BuildIndexOf(string sceneName)
        {
            for (int i = 0; i < Engine.BuildScenes.Count; i++)
            {
                string candidate = Engine.BuildScenes[i];
                if (candidate == sceneName || candidate.EndsWith("/" + sceneName, StringComparison.Ordinal))
                {
                    return i;
                }
            }
            return Engine.BuildScenes.Count == 0 ? -1 : -2;
        }

        internal static string NameOf(int buildIndex)
        {
            if (buildIndex >= 0 && buildIndex < Engine.BuildScenes.Count)
            {
                string name = Engine.BuildScenes[buildIndex];
                int slash = name.LastIndexOf('/');
                return slash >= 0 ? name.Substring(slash + 1) : name;
            }
            return null;
        }

        internal static void RaiseSceneLoaded(Scene scene, LoadSceneMode mode)
        {
            UnityAction<Scene, LoadSceneMode> handler = sceneLoaded;
            if (handler != null)
            {
                handler(scene, mode);
            }
        }

        internal static void RaiseSceneUnloaded(Scene scene)
        {
            UnityAction<Scene> handler = sceneUnloaded;
            if (handler != null)
            {
                handler(scene);
            }
        }

        internal static void RaiseActiveSceneChanged(Scene previous, Scene next)
        {
            UnityAction<Scene, Scene> handler = activeSceneChanged;
            if (handler != null)
            {
                handler(previous, next);
            }
        }

        internal static void ClearEvents()
        {
            sceneLoaded = null;
            sceneUnloaded = null;
            activeSceneChanged = null;
        }
    }
}
