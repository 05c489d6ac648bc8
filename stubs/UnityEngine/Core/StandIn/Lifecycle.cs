// Stand-in for the Unity engine: not Unity's code. The object model's bookkeeping: the loaded
// scenes and their roots, every live component, activation (Awake/OnEnable/OnDisable down the
// hierarchy), AddComponent, destruction (at the end of the frame, or at once) and the Find queries.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine.SceneManagement;

namespace UnityEngine.StandIn
{
    internal static class Lifecycle
    {
        private struct DelayedDestroy
        {
            public Object Target;
            public double Time;
        }

        internal static readonly List<SceneData> s_Scenes = new List<SceneData>();
        internal static SceneData s_ActiveScene;
        private static SceneData s_DontDestroyScene;

        /// <summary>Where new objects go while a scene is being built; otherwise the active scene.</summary>
        internal static SceneData s_CreationScene;

        /// <summary>Every live component of a live (non-template) object, in the order they were added.</summary>
        internal static readonly List<Component> s_Components = new List<Component>();

        private static readonly List<Object> s_PendingDestroy = new List<Object>();
        private static readonly List<DelayedDestroy> s_DelayedDestroy = new List<DelayedDestroy>();

        [ThreadStatic]
        internal static GameObject s_ConstructingOwner;

        static Lifecycle()
        {
            ResetScenes("Main", 0);
        }

        internal static void ResetScenes(string firstScene, int buildIndex)
        {
            s_Scenes.Clear();
            s_DontDestroyScene = null;
            s_ActiveScene = new SceneData(firstScene, buildIndex);
            s_Scenes.Add(s_ActiveScene);
            s_CreationScene = null;
            s_Components.Clear();
            s_PendingDestroy.Clear();
            s_DelayedDestroy.Clear();
        }

        internal static SceneData DontDestroyScene
        {
            get
            {
                if (s_DontDestroyScene == null)
                {
                    s_DontDestroyScene = new SceneData("DontDestroyOnLoad", -1);
                }
                return s_DontDestroyScene;
            }
        }

        internal static IEnumerable<SceneData> AllScenesWithDontDestroy()
        {
            foreach (SceneData s in s_Scenes.ToArray())
            {
                yield return s;
            }
            if (s_DontDestroyScene != null)
            {
                yield return s_DontDestroyScene;
            }
        }

        internal static SceneData DontDestroySceneIfAny
        {
            get { return s_DontDestroyScene; }
        }

        /// <summary>A scene by handle, loaded or not (a Scene value keeps its name after it unloads).</summary>
        internal static SceneData FindSceneAnyState(int handle)
        {
            SceneData found;
            return SceneData.s_All.TryGetValue(handle, out found) ? found : null;
        }

        internal static SceneData FindScene(int handle)
        {
            foreach (SceneData s in AllScenesWithDontDestroy())
            {
                if (s.HandleId == handle)
                {
                    return s;
                }
            }
            return null;
        }

        // ---- creation ----

        internal static void Register(GameObject go)
        {
            if (go.m_IsAsset)
            {
                return;
            }
            SceneData scene = s_CreationScene ?? s_ActiveScene;
            go.m_Scene = scene;
            scene.Roots.Add(go.m_Transform);
        }

        internal static Component CreateComponent(GameObject go, Type type)
        {
            GameObject previous = s_ConstructingOwner;
            s_ConstructingOwner = go;
            Component c;
            try
            {
                c = (Component)Activator.CreateInstance(type, true);
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException ?? e;
            }
            finally
            {
                s_ConstructingOwner = previous;
            }
            c.m_GameObject = go;
            go.m_Components.Add(c);
            if (!go.m_IsAsset)
            {
                s_Components.Add(c);
            }
            return c;
        }

        internal static Component AddComponent(GameObject go, Type type)
        {
            if (type == null)
            {
                Debug.LogError("AddComponent asking for invalid type");
                return null;
            }
            if (!typeof(Component).IsAssignableFrom(type) || type.IsAbstract || type.ContainsGenericParameters)
            {
                Debug.LogError("AddComponent asking for \"" + type.Name + "\" which is not a concrete Component type");
                return null;
            }
            if (typeof(Transform).IsAssignableFrom(type))
            {
                if (type == typeof(RectTransform) && !(go.m_Transform is RectTransform))
                {
                    return ReplaceTransform(go);
                }
                return type.IsInstanceOfType(go.m_Transform) ? go.m_Transform : null;
            }
            if (IsDisallowedDuplicate(go, type))
            {
                Debug.LogWarning("The component " + type.Name + " can't be added because " + go.name + " already contains the same component.");
                return null;
            }
            foreach (RequireComponent require in type.GetCustomAttributes(typeof(RequireComponent), true))
            {
                AddRequired(go, require.m_Type0);
                AddRequired(go, require.m_Type1);
                AddRequired(go, require.m_Type2);
            }
            Component c = CreateComponent(go, type);
            if (go.activeInHierarchy)
            {
                Wake(c);
            }
            return c;
        }

        private static void AddRequired(GameObject go, Type type)
        {
            if (type != null && go.GetComponent(type) == null)
            {
                if (type.IsAbstract)
                {
                    return;
                }
                AddComponent(go, type);
            }
        }

        private static bool IsDisallowedDuplicate(GameObject go, Type type)
        {
            for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
            {
                if (t.IsDefined(typeof(DisallowMultipleComponent), false) && go.GetComponent(t) != null)
                {
                    return true;
                }
            }
            return false;
        }

        private static Transform ReplaceTransform(GameObject go)
        {
            Transform old = go.m_Transform;
            RectTransform rt = new RectTransform();
            rt.m_GameObject = go;
            rt.m_Parent = old.m_Parent;
            rt.m_LocalRotation = old.m_LocalRotation;
            rt.m_LocalScale = old.m_LocalScale;
            foreach (Transform child in old.m_Children)
            {
                child.m_Parent = rt;
                rt.m_Children.Add(child);
            }
            old.m_Children.Clear();
            List<Transform> siblings = SiblingList(old);
            int index = siblings.IndexOf(old);
            if (index >= 0)
            {
                siblings[index] = rt;
            }
            go.m_Components[go.m_Components.IndexOf(old)] = rt;
            go.m_Transform = rt;
            rt.localPosition = old.m_LocalPosition;
            old.m_Destroyed = true;
            if (!go.m_IsAsset)
            {
                int at = s_Components.IndexOf(old);
                if (at >= 0)
                {
                    s_Components[at] = rt;
                }
            }
            rt.m_Awoken = old.m_Awoken;
            return rt;
        }

        // ---- activation ----

        /// <summary>Awake (once), then OnEnable when enabled, on a component whose object is active.</summary>
        internal static void Wake(Component c)
        {
            if (!c.m_Awoken)
            {
                c.m_Awoken = true;
                MessageMethods.Send(c, "Awake");
            }
            if (c.m_Destroyed || !c.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (c.IsEnabledForMessages && !c.m_EnabledSent)
            {
                c.m_EnabledSent = true;
                MessageMethods.Send(c, "OnEnable");
            }
        }

        private static void Sleep(Component c)
        {
            if (c.m_EnabledSent)
            {
                c.m_EnabledSent = false;
                MessageMethods.Send(c, "OnDisable");
            }
        }

        internal static void SetActive(GameObject go, bool value)
        {
            if (go.m_ActiveSelf == value || go.m_Destroyed)
            {
                go.m_ActiveSelf = value;
                return;
            }
            bool was = go.activeInHierarchy;
            go.m_ActiveSelf = value;
            bool now = go.activeInHierarchy;
            if (!was && now)
            {
                Activate(go);
            }
            else if (was && !now)
            {
                Deactivate(go);
            }
        }

        /// <summary>The object became active in the hierarchy: wake its components and its active children's.</summary>
        internal static void Activate(GameObject go)
        {
            foreach (GameObject child in new List<GameObject>(go.Walk(false)))
            {
                foreach (Component c in child.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && child.activeInHierarchy)
                    {
                        Wake(c);
                    }
                }
            }
        }

        /// <summary>The object stops being active in the hierarchy: OnDisable down the tree, coroutines stop.</summary>
        internal static void Deactivate(GameObject go)
        {
            foreach (GameObject child in new List<GameObject>(go.Walk(true)))
            {
                if (child != go && !child.m_ActiveSelf)
                {
                    continue;
                }
                foreach (Component c in child.m_Components.ToArray())
                {
                    if (c.m_Destroyed)
                    {
                        continue;
                    }
                    Sleep(c);
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        Scheduler.StopAllCoroutines(mb);
                    }
                }
            }
        }

        internal static void OnBehaviourEnabledChanged(Behaviour b)
        {
            if (b.m_Destroyed || b.m_GameObject == null || !b.m_GameObject.activeInHierarchy)
            {
                return;
            }
            if (b.enabled)
            {
                Wake(b);
            }
            else
            {
                Sleep(b);
            }
        }

        // ---- hierarchy ----

        internal static List<Transform> SiblingList(Transform t)
        {
            if (t.m_Parent != null)
            {
                return t.m_Parent.m_Children;
            }
            SceneData scene = t.m_GameObject.m_Scene;
            return scene != null ? scene.Roots : new List<Transform>();
        }

        internal static void SiblingsChanged(Transform t)
        {
        }

        internal static void Reparent(Transform t, Transform parent)
        {
            GameObject go = t.m_GameObject;
            bool was = go.activeInHierarchy;
            SceneData scene = t.root.m_GameObject.m_Scene;
            RectTransform rect = t as RectTransform;
            Vector2 sizeBefore = rect != null ? rect.RectSize() : default(Vector2);
            if (t.m_Parent != null)
            {
                t.m_Parent.m_Children.Remove(t);
            }
            else if (go.m_Scene != null)
            {
                go.m_Scene.Roots.Remove(t);
            }
            t.m_Parent = parent;
            if (parent != null)
            {
                parent.m_Children.Add(t);
                go.m_Scene = null;
                if (parent.m_GameObject.m_IsAsset != go.m_IsAsset)
                {
                    SetAssetFlag(t, parent.m_GameObject.m_IsAsset);
                }
            }
            else if (!go.m_IsAsset)
            {
                go.m_Scene = scene ?? s_CreationScene ?? s_ActiveScene;
                go.m_Scene.Roots.Add(t);
            }
            bool now = go.activeInHierarchy;
            if (!was && now)
            {
                Activate(go);
            }
            else if (was && !now)
            {
                Deactivate(go);
            }
            if (rect != null)
            {
                Vector2 sizeAfter = rect.RectSize();
                if (sizeAfter.x != sizeBefore.x || sizeAfter.y != sizeBefore.y)
                {
                    rect.DimensionsChanged(sizeAfter.x != sizeBefore.x, sizeAfter.y != sizeBefore.y);
                }
            }
        }

        private static void SetAssetFlag(Transform t, bool asset)
        {
            foreach (GameObject go in t.m_GameObject.Walk(true))
            {
                if (go.m_IsAsset == asset)
                {
                    continue;
                }
                go.m_IsAsset = asset;
                foreach (Component c in go.m_Components)
                {
                    if (asset)
                    {
                        s_Components.Remove(c);
                    }
                    else
                    {
                        s_Components.Add(c);
                    }
                }
            }
        }

        /// <summary>Turns a built template (m_IsAsset) into live objects under parent or in the current scene, then wakes them.</summary>
        internal static void GoLive(GameObject root, Transform parent)
        {
            SetAssetFlag(root.m_Transform, parent != null && parent.m_GameObject.m_IsAsset);
            if (parent != null)
            {
                if (root.m_Transform.m_Parent != parent)
                {
                    root.m_Transform.m_Parent = parent;
                    parent.m_Children.Add(root.m_Transform);
                }
            }
            else
            {
                root.m_Scene = s_CreationScene ?? s_ActiveScene;
                root.m_Scene.Roots.Add(root.m_Transform);
            }
            if (root.activeInHierarchy)
            {
                Activate(root);
            }
        }

        internal static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            if (go == null && target is Component)
            {
                go = ((Component)target).m_GameObject;
            }
            if (go == null || go.m_IsAsset)
            {
                return;
            }
            if (go.m_Transform.m_Parent != null)
            {
                Debug.LogWarning("DontDestroyOnLoad only works for root GameObjects or components on root GameObjects.");
                return;
            }
            if (go.m_Scene != null)
            {
                go.m_Scene.Roots.Remove(go.m_Transform);
            }
            go.m_Scene = DontDestroyScene;
            DontDestroyScene.Roots.Add(go.m_Transform);
        }

        // ---- destruction ----

        internal static void ScheduleDestroy(Object obj, float delay)
        {
            if (delay > 0f)
            {
                s_DelayedDestroy.Add(new DelayedDestroy { Target = obj, Time = Time.TimeDouble + delay });
            }
            else if (!s_PendingDestroy.Contains(obj))
            {
                s_PendingDestroy.Add(obj);
            }
        }

        /// <summary>End of the frame: the destroys asked for (and the delayed ones whose time came).</summary>
        internal static void ProcessDestroys()
        {
            for (int i = s_DelayedDestroy.Count - 1; i >= 0; i--)
            {
                if (s_DelayedDestroy[i].Time <= Time.TimeDouble + 1e-6)
                {
                    Object target = s_DelayedDestroy[i].Target;
                    s_DelayedDestroy.RemoveAt(i);
                    if (!s_PendingDestroy.Contains(target))
                    {
                        s_PendingDestroy.Add(target);
                    }
                }
            }
            int guard = 0;
            while (s_PendingDestroy.Count > 0 && guard++ < 100)
            {
                Object[] batch = s_PendingDestroy.ToArray();
                s_PendingDestroy.Clear();
                foreach (Object o in batch)
                {
                    if (Object.IsNativeObjectAlive(o))
                    {
                        DestroyNow(o);
                    }
                }
            }
        }

        internal static void DestroyNow(Object obj)
        {
            GameObject go = obj as GameObject;
            if (go != null)
            {
                DestroyGameObject(go);
                return;
            }
            Component c = obj as Component;
            if (c != null)
            {
                if (c is Transform)
                {
                    if (c.m_GameObject != null && !c.m_GameObject.m_Destroyed && c.m_GameObject.m_Transform == c)
                    {
                        Debug.LogError("Destroying the transform component is not permitted.");
                        return;
                    }
                }
                Sleep(c);
                if (c.m_Awoken)
                {
                    MessageMethods.Send(c, "OnDestroy");
                }
                Forget(c);
                return;
            }
            ScriptableObject so = obj as ScriptableObject;
            if (so != null)
            {
                MessageMethods.Send(so, "OnDisable");
                MessageMethods.Send(so, "OnDestroy");
            }
            obj.m_Destroyed = true;
        }

        private static void Forget(Component c)
        {
            c.m_Destroyed = true;
            c.m_EnabledSent = false;
            if (c.m_GameObject != null)
            {
                c.m_GameObject.m_Components.Remove(c);
            }
            s_Components.Remove(c);
            MonoBehaviour mb = c as MonoBehaviour;
            if (mb != null)
            {
                Scheduler.Forget(mb);
            }
        }

        private static void DestroyGameObject(GameObject go)
        {
            if (go.m_Destroyed)
            {
                return;
            }
            if (go.activeInHierarchy)
            {
                Deactivate(go);
            }
            List<GameObject> all = new List<GameObject>(go.Walk(true));
            foreach (GameObject each in all)
            {
                foreach (Component c in each.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && c.m_Awoken)
                    {
                        MessageMethods.Send(c, "OnDestroy");
                    }
                }
            }
            Transform t = go.m_Transform;
            if (t.m_Parent != null)
            {
                t.m_Parent.m_Children.Remove(t);
                t.m_Parent = null;
            }
            else if (go.m_Scene != null)
            {
                go.m_Scene.Roots.Remove(t);
            }
            foreach (GameObject each in all)
            {
                foreach (Component c in each.m_Components.ToArray())
                {
                    c.m_Destroyed = true;
                    c.m_EnabledSent = false;
                    s_Components.Remove(c);
                    MonoBehaviour mb = c as MonoBehaviour;
                    if (mb != null)
                    {
                        Scheduler.Forget(mb);
                    }
                }
                each.m_Destroyed = true;
            }
        }

        /// <summary>Destroys every root of the scene at once (a scene unloading).</summary>
        internal static void DestroyScene(SceneData scene)
        {
            foreach (Transform root in scene.Roots.ToArray())
            {
                if (!root.m_GameObject.m_Destroyed)
                {
                    DestroyGameObject(root.m_GameObject);
                }
            }
            scene.Roots.Clear();
            scene.IsLoaded = false;
        }

        // ---- queries ----

        internal static IEnumerable<GameObject> ActiveGameObjects()
        {
            foreach (SceneData scene in AllScenesWithDontDestroy())
            {
                foreach (Transform root in scene.Roots.ToArray())
                {
                    foreach (GameObject go in root.m_GameObject.Walk(false))
                    {
                        yield return go;
                    }
                }
            }
        }

        internal static IEnumerable<GameObject> AllGameObjects()
        {
            foreach (SceneData scene in AllScenesWithDontDestroy())
            {
                foreach (Transform root in scene.Roots.ToArray())
                {
                    foreach (GameObject go in root.m_GameObject.Walk(true))
                    {
                        yield return go;
                    }
                }
            }
        }

        internal static IEnumerable<Object> FindObjects(Type type, bool includeInactive)
        {
            if (type == null)
            {
                yield break;
            }
            bool wantsObjects = type.IsAssignableFrom(typeof(GameObject));
            bool wantsComponents = typeof(Component).IsAssignableFrom(type) || type.IsInterface || type == typeof(Object);
            foreach (GameObject go in includeInactive ? AllGameObjects() : ActiveGameObjects())
            {
                if (wantsObjects)
                {
                    yield return go;
                }
                if (wantsComponents)
                {
                    foreach (Component c in go.m_Components.ToArray())
                    {
                        if (!c.m_Destroyed && type.IsInstanceOfType(c))
                        {
                            yield return c;
                        }
                    }
                }
            }
        }

        internal static GameObject FindGameObject(string name)
        {
            if (name == null)
            {
                return null;
            }
            if (name.IndexOf('/') < 0)
            {
                foreach (GameObject go in ActiveGameObjects())
                {
                    if (go.name == name)
                    {
                        return go;
                    }
                }
                return null;
            }
            bool fromRoot = name.StartsWith("/", StringComparison.Ordinal);
            string[] parts = name.Trim('/').Split('/');
            foreach (GameObject go in ActiveGameObjects())
            {
                if (go.name != parts[0] || (fromRoot && go.m_Transform.m_Parent != null))
                {
                    continue;
                }
                Transform current = go.m_Transform;
                for (int i = 1; i < parts.Length && current != null; i++)
                {
                    Transform next = null;
                    foreach (Transform child in current.m_Children)
                    {
                        if (child.m_GameObject.name == parts[i] && child.m_GameObject.m_ActiveSelf)
                        {
                            next = child;
                            break;
                        }
                    }
                    current = next;
                }
                if (current != null)
                {
                    return current.m_GameObject;
                }
            }
            return null;
        }
    }
}
