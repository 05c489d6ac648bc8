// Stand-in for the Unity engine: not Unity's code. Scene loads and unloads asked for through
// SceneManager: queued, then done by the frame loop (or at once by Engine.OpenScene). A scene is
// filled by the builder that a test registers (Engine.SceneBuilders), else from its held form,
// Resources/Scenes/<name>.prefab.json, else it loads empty.
using System.Collections.Generic;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    internal static class SceneLoader
    {
        /// <summary>An asynchronous scene load or unload: progress 0.9 after a frame, done when it has happened.</summary>
        internal sealed class SceneOperation : AsyncOperation
        {
            internal string Name;
            internal int BuildIndex;
            internal LoadSceneMode Mode;
            internal bool Unload;
            internal Scene Target;
            internal int StartFrame;
            internal bool Sync;

            internal override void Tick()
            {
                if (m_IsDone)
                {
                    return;
                }
                if (!Sync && Time.frameCount <= StartFrame)
                {
                    return;
                }
                m_Progress = 0.9f;
                if (!Sync && !allowSceneActivation && !Unload)
                {
                    return;
                }
                if (!s_Queue.Contains(this) || s_Queue[0] == this)
                {
                    s_Queue.Remove(this);
                    if (Unload)
                    {
                        UnloadNow(Target);
                    }
                    else
                    {
                        LoadNow(Name, BuildIndex, Mode);
                    }
                    m_IsDone = true;
                }
            }
        }

        /// <summary>The folder of Resources that holds the scenes' forms.</summary>
        internal const string HeldForms = "Scenes/";

        private static readonly List<SceneOperation> s_Queue = new List<SceneOperation>();

        internal static void Reset()
        {
            s_Queue.Clear();
        }

        internal static AsyncOperation Queue(string name, int buildIndex, LoadSceneMode mode, bool async)
        {
            if (name == null || buildIndex == -2)
            {
                Debug.LogError("Scene '" + (name ?? buildIndex.ToString()) + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
                return null;
            }
            SceneOperation op = new SceneOperation
            {
                Name = name,
                BuildIndex = buildIndex,
                Mode = mode,
                StartFrame = Time.frameCount,
                Sync = !async
            };
            s_Queue.Add(op);
            op.Track();
            return op;
        }

        internal static AsyncOperation QueueUnload(Scene scene)
        {
            SceneData data = Lifecycle.FindScene(scene.handle);
            if (data == null || !data.IsLoaded)
            {
                Debug.LogError("Scene to unload is invalid");
                return null;
            }
            SceneOperation op = new SceneOperation
            {
                Unload = true,
                Target = scene,
                StartFrame = Time.frameCount
            };
            s_Queue.Add(op);
            op.Track();
            return op;
        }

        internal static Scene CreateEmpty(string name)
        {
            SceneData data = new SceneData(name, -1);
            Lifecycle.s_Scenes.Add(data);
            return data.Handle;
        }

        internal static void MoveToScene(GameObject go, Scene scene)
        {
            SceneData target = Lifecycle.FindScene(scene.handle);
            if (go == null || target == null || go.transform.parent != null)
            {
                Debug.LogError("Gameobject and scene must be valid, and the object must be a root object.");
                return;
            }
            if (go.m_Scene != null)
            {
                go.m_Scene.Roots.Remove(go.transform);
            }
            go.m_Scene = target;
            target.Roots.Add(go.transform);
        }

        /// <summary>Loads a scene now: a single load first unloads the other scenes.</summary>
        internal static void LoadNow(string name, int buildIndex, LoadSceneMode mode)
        {
            SceneData previousActive = Lifecycle.s_ActiveScene;
            if (mode == LoadSceneMode.Single)
            {
                SceneData[] olds = Lifecycle.s_Scenes.ToArray();
                foreach (SceneData old in olds)
                {
                    Lifecycle.DestroyScene(old);
                    Lifecycle.s_Scenes.Remove(old);
                }
                foreach (SceneData old in olds)
                {
                    SceneManager.RaiseSceneUnloaded(old.Handle);
                }
            }
            SceneData scene = new SceneData(name, buildIndex);
            Lifecycle.s_Scenes.Add(scene);
            if (mode == LoadSceneMode.Single)
            {
                Lifecycle.s_ActiveScene = scene;
                Time.s_LevelLoadTime = Time.s_Time;
            }
            System.Action<Scene> builder;
            if (!Engine.SceneBuilders.TryGetValue(name, out builder) && ResourceFiles.FindExact(HeldForms + name + ".prefab.json") != null)
            {
                builder = BuildHeldForm;
            }
            if (builder != null)
            {
                SceneData previousCreation = Lifecycle.s_CreationScene;
                Lifecycle.s_CreationScene = scene;
                try
                {
                    builder(scene.Handle);
                }
                catch (System.Exception e)
                {
                    Debug.LogException(e);
                }
                finally
                {
                    Lifecycle.s_CreationScene = previousCreation;
                }
            }
            if (mode == LoadSceneMode.Single)
            {
                SceneManager.RaiseActiveSceneChanged(previousActive.Handle, scene.Handle);
            }
            SceneManager.RaiseSceneLoaded(scene.Handle, mode);
        }

        /// <summary>A scene held in the prefab form (Resources/Scenes/&lt;name&gt;.prefab.json): its root object, as the scene's objects load.</summary>
        private static void BuildHeldForm(Scene scene)
        {
            GameObject form = Resources.Load<GameObject>(HeldForms + scene.name);
            if (form != null)
            {
                Object.Instantiate(form).name = form.name;
            }
        }

        internal static void UnloadNow(Scene target)
        {
            SceneData data = Lifecycle.FindScene(target.handle);
            if (data == null || !data.IsLoaded)
            {
                return;
            }
            Lifecycle.DestroyScene(data);
            Lifecycle.s_Scenes.Remove(data);
            if (Lifecycle.s_ActiveScene == data)
            {
                // When the last loaded scene is unloaded, an empty scene named Untitled takes its
                // place and becomes active; Unity instead refuses to unload the last loaded scene,
                // logs an error and returns null from the unload call.
                if (Lifecycle.s_Scenes.Count == 0)
                {
                    Lifecycle.s_Scenes.Add(new SceneData("Untitled", -1));
                }
                Lifecycle.s_ActiveScene = Lifecycle.s_Scenes[0];
                SceneManager.RaiseActiveSceneChanged(data.Handle, Lifecycle.s_ActiveScene.Handle);
            }
            SceneManager.RaiseSceneUnloaded(data.Handle);
        }
    }
}
