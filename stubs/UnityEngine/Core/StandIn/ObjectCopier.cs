// Stand-in for the Unity engine: not Unity's code. Instantiate: copies a GameObject with its
// children and components, or another Object. The copy is built outside the scenes, its fields
// are copied, then it goes live (Awake/OnEnable) at once. Which fields are copied follows the
// engine's serialization: for the game's classes, public or [SerializeField] fields that are not
// [NonSerialized], readonly or static, of serializable types ([Serializable] classes and structs
// are copied deeply, arrays and List<T> element by element, null ones come back empty); for the
// stand-in's own components (this assembly) every field but delegates (so a UnityEvent keeps its
// persistent listeners, not its runtime ones). References to objects inside the copied hierarchy
// (persistent listeners' targets too) point at the copies. A [SerializeReference] field's object is
// copied once per Instantiate, so shared and circular links stay links and null stays null.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace UnityEngine.StandIn
{
    internal static class ObjectCopier
    {
        private const int MaxDepth = 10;
        private const BindingFlags FieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        private static readonly Dictionary<Type, FieldInfo[]> s_Fields = new Dictionary<Type, FieldInfo[]>();
        private static readonly Assembly s_EngineAssembly = typeof(Object).Assembly;
        [ThreadStatic] private static Dictionary<object, object> s_References;

        internal static Object Instantiate(Object original, Transform parent, bool worldSpace, Vector3? position, Quaternion? rotation)
        {
            GameObject go = original as GameObject;
            Component component = original as Component;
            if (go == null && component != null)
            {
                go = component.gameObject;
            }
            // A null original reaches CopyPlain and fails there on original.GetType() with a
            // NullReferenceException in this stub, unlike Unity, which throws an ArgumentException
            // saying the object to instantiate is null.
            if (go == null)
            {
                return CopyPlain(original);
            }
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            // This reference table spans the whole Instantiate call. So if two components of the
            // copied hierarchy hold one [SerializeReference] object, this stub gives both the same
            // single copy. Unity keeps such shared references only within one host object, so each
            // component there would get its own copy.
            s_References = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject copy = CopyHierarchy(go, map);
            copy.name = go.name + "(Clone)";
            foreach (KeyValuePair<Object, Object> pair in new List<KeyValuePair<Object, Object>>(map))
            {
                Component source = pair.Key as Component;
                if (source != null && !(source is Transform))
                {
                    CopyFields(source, pair.Value, map);
                }
            }
            Transform src = go.transform;
            Transform dst = copy.transform;
            if ((object)parent != null && parent.m_Destroyed)
            {
                parent = null;
            }
            Vector3 srcPosition = src.position;
            Quaternion srcRotation = src.rotation;
            Vector3 srcScale = src.lossyScale;
            if (parent != null)
            {
                dst.m_Parent = parent;
                parent.m_Children.Add(dst);
            }
            if (position.HasValue)
            {
                dst.position = position.Value;
                dst.rotation = rotation.Value;
            }
            else if (parent == null || worldSpace)
            {
                dst.position = srcPosition;
                dst.rotation = srcRotation;
                dst.localScale = parent == null ? srcScale : CoreMath.InverseScale(srcScale, parent.lossyScale);
            }
            Lifecycle.GoLive(copy, parent);
            Object result;
            if (component != null)
            {
                map.TryGetValue(component, out result);
                return result;
            }
            return copy;
        }

        /// <summary>Copies the object tree as a template (outside the scenes, no messages yet).</summary>
        private static GameObject CopyHierarchy(GameObject source, Dictionary<Object, Object> map)
        {
            GameObject copy = new GameObject(source.name, source.transform is RectTransform ? new[] { typeof(RectTransform) } : null, true);
            copy.m_ActiveSelf = source.m_ActiveSelf;
            copy.tag = source.tag;
            copy.layer = source.layer;
            copy.hideFlags = source.hideFlags;
            map[source] = copy;
            CopyTransform(source.transform, copy.transform);
            map[source.transform] = copy.transform;
            foreach (Component c in source.m_Components)
            {
                if (c is Transform || c.m_Destroyed)
                {
                    continue;
                }
                Component cc = Lifecycle.CreateComponent(copy, c.GetType());
                Behaviour b = c as Behaviour;
                if (b != null)
                {
                    ((Behaviour)cc).SetEnabledSilently(b.enabled);
                }
                map[c] = cc;
            }
            foreach (Transform child in source.transform.m_Children)
            {
                if (child.m_GameObject.m_Destroyed)
                {
                    continue;
                }
                GameObject childCopy = CopyHierarchy(child.m_GameObject, map);
                childCopy.transform.m_Parent = copy.transform;
                copy.transform.m_Children.Add(childCopy.transform);
            }
            return copy;
        }

        private static void CopyTransform(Transform source, Transform copy)
        {
            copy.m_LocalRotation = source.m_LocalRotation;
            copy.m_LocalScale = source.m_LocalScale;
            RectTransform rs = source as RectTransform;
            RectTransform rc = copy as RectTransform;
            if (rs != null && rc != null)
            {
                rc.CopyRectFrom(rs);
            }
            else
            {
                copy.m_LocalPosition = source.m_LocalPosition;
            }
        }

        private static Object CopyPlain(Object original)
        {
            Type type = original.GetType();
            Object copy;
            ConstructorInfo ctor = type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            copy = ctor != null ? (Object)ctor.Invoke(null) : (Object)RuntimeHelpers.GetUninitializedObject(type);
            s_References = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            CopyFields(original, copy, new Dictionary<Object, Object>());
            copy.name = original.name + "(Clone)";
            if (copy is ScriptableObject)
            {
                MessageMethods.Send(copy, "Awake");
                MessageMethods.Send(copy, "OnEnable");
            }
            return copy;
        }

        // ---- fields ----

        private static FieldInfo[] FieldsOf(Type type)
        {
            lock (s_Fields)
            {
                FieldInfo[] fields;
                if (s_Fields.TryGetValue(type, out fields))
                {
                    return fields;
                }
                List<FieldInfo> list = new List<FieldInfo>();
                for (Type t = type; t != null && t != typeof(object) && t != typeof(Object) && t != typeof(Component)
                    && t != typeof(Behaviour) && t != typeof(MonoBehaviour) && t != typeof(ScriptableObject); t = t.BaseType)
                {
                    bool engine = t.Assembly == s_EngineAssembly;
                    foreach (FieldInfo f in t.GetFields(FieldFlags))
                    {
                        if (f.IsStatic || f.IsLiteral || IsDelegate(f.FieldType))
                        {
                            continue;
                        }
                        if (engine || IsSerialized(f))
                        {
                            list.Add(f);
                        }
                    }
                }
                fields = list.ToArray();
                s_Fields[type] = fields;
                return fields;
            }
        }

        internal static bool IsSerialized(FieldInfo f)
        {
            if (f.IsStatic || f.IsInitOnly || f.IsLiteral || (f.Attributes & FieldAttributes.NotSerialized) != 0)
            {
                return false;
            }
            if (f.IsDefined(typeof(SerializeReference), false))
            {
                return true;
            }
            if (!f.IsPublic && !f.IsDefined(typeof(SerializeField), false))
            {
                return false;
            }
            return IsSerializableType(f.FieldType);
        }

        internal static bool IsSerializableType(Type t)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
            {
                return true;
            }
            if (t.IsArray)
            {
                return t.GetArrayRank() == 1 && IsSerializableElement(t.GetElementType());
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                return IsSerializableElement(t.GetGenericArguments()[0]);
            }
            if (t.Assembly == s_EngineAssembly && !IsDelegate(t))
            {
                return true;
            }
            return !t.IsAbstract && !t.IsInterface && IsSerializableAttributed(t) && !IsDelegate(t)
                && !(t.IsGenericType && typeof(IDictionary).IsAssignableFrom(t));
        }

        private static bool IsSerializableElement(Type t)
        {
            if (t.IsArray || (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>)))
            {
                return false;
            }
            return IsSerializableType(t);
        }

        private static bool IsSerializableAttributed(Type t)
        {
            return (t.Attributes & TypeAttributes.Serializable) != 0;
        }

        private static bool IsDelegate(Type t)
        {
            if (typeof(Delegate).IsAssignableFrom(t))
            {
                return true;
            }
            Type element = t.IsArray ? t.GetElementType() : (t.IsGenericType && t.GetGenericArguments().Length == 1 ? t.GetGenericArguments()[0] : null);
            return element != null && typeof(Delegate).IsAssignableFrom(element);
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map)
        {
            CopyFields(source, target, map, 0);
        }

        private static void CopyFields(object source, object target, Dictionary<Object, Object> map, int depth)
        {
            foreach (FieldInfo f in FieldsOf(source.GetType()))
            {
                object value = f.GetValue(source);
                bool gameField = f.DeclaringType.Assembly != s_EngineAssembly;
                f.SetValue(target, f.IsDefined(typeof(SerializeReference), false) ? CopyReference(value, map) : CopyValue(value, f.FieldType, map, depth, gameField));
            }
        }

        private static object CopyReference(object value, Dictionary<Object, Object> map)
        {
            object copy;
            if (value == null)
            {
                return null;
            }
            if (s_References.TryGetValue(value, out copy))
            {
                return copy;
            }
            copy = NewInstance(value.GetType());
            s_References[value] = copy;
            CopyFields(value, copy, map, 0);
            return copy;
        }

        private static object CopyValue(object value, Type declared, Dictionary<Object, Object> map, int depth, bool fillNulls)
        {
            if (value == null)
            {
                return fillNulls && depth < MaxDepth ? EmptyValue(declared) : null;
            }
            Type t = value.GetType();
            if (t.IsPrimitive || t.IsEnum || value is string)
            {
                return value;
            }
            Object unityObject = value as Object;
            if (unityObject != null || value is Object)
            {
                Object mapped;
                return map.TryGetValue((Object)value, out mapped) ? mapped : value;
            }
            if (depth >= MaxDepth)
            {
                return t.IsValueType ? value : null;
            }
            Array array = value as Array;
            if (array != null)
            {
                Type element = t.GetElementType();
                Array copy = Array.CreateInstance(element, array.Length);
                for (int i = 0; i < array.Length; i++)
                {
                    copy.SetValue(CopyValue(array.GetValue(i), element, map, depth + 1, fillNulls), i);
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>))
            {
                Type element = t.GetGenericArguments()[0];
                IList list = (IList)Activator.CreateInstance(t);
                foreach (object item in (IList)value)
                {
                    list.Add(CopyValue(item, element, map, depth + 1, fillNulls));
                }
                return list;
            }
            IDictionary dictionary = value as IDictionary;
            if (dictionary != null && t.IsGenericType && t.GetGenericTypeDefinition() == typeof(Dictionary<,>))
            {
                Type[] args = t.GetGenericArguments();
                IDictionary copy = (IDictionary)Activator.CreateInstance(t);
                foreach (DictionaryEntry entry in dictionary)
                {
                    object key = CopyValue(entry.Key, args[0], map, depth + 1, false);
                    if (key != null)
                    {
                        copy[key] = CopyValue(entry.Value, args[1], map, depth + 1, false);
                    }
                }
                return copy;
            }
            if (t.IsGenericType && t.GetGenericTypeDefinition() == typeof(HashSet<>))
            {
                Type element = t.GetGenericArguments()[0];
                object copy = Activator.CreateInstance(t);
                MethodInfo add = t.GetMethod("Add");
                foreach (object item in (IEnumerable)value)
                {
                    add.Invoke(copy, new[] { CopyValue(item, element, map, depth + 1, false) });
                }
                return copy;
            }
            if (t.Assembly == s_EngineAssembly)
            {
                if (t.IsValueType && t.IsPrimitive == false && !HasObjectReferences(t))
                {
                    return value;
                }
                object copy = NewInstance(t);
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            if (IsSerializableAttributed(t) && !t.IsAbstract)
            {
                object copy = NewInstance(t);
                if (copy == null)
                {
                    return value;
                }
                CopyFields(value, copy, map, depth + 1);
                return copy;
            }
            return value;
        }

        private static bool HasObjectReferences(Type t)
        {
            foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
            {
                if (!f.FieldType.IsPrimitive && !f.FieldType.IsEnum)
                {
                    return true;
                }
            }
            return false;
        }

        internal static object NewInstance(Type t)
        {
            if (t.IsValueType)
            {
                return Activator.CreateInstance(t);
            }
            ConstructorInfo ctor = t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            if (ctor != null)
            {
                try
                {
                    return ctor.Invoke(null);
                }
                catch (TargetInvocationException)
                {
                }
            }
            return RuntimeHelpers.GetUninitializedObject(t);
        }

        /// <summary>What the engine's serialization makes of a null field: "" / empty array / empty list / new object.</summary>
        internal static object EmptyValue(Type declared)
        {
            if (declared == typeof(string))
            {
                return string.Empty;
            }
            if (declared.IsArray)
            {
                return Array.CreateInstance(declared.GetElementType(), 0);
            }
            if (declared.IsGenericType && declared.GetGenericTypeDefinition() == typeof(List<>))
            {
                return Activator.CreateInstance(declared);
            }
            if (!declared.IsValueType && !typeof(Object).IsAssignableFrom(declared) && !declared.IsAbstract
                && !declared.IsInterface && IsSerializableAttributed(declared) && declared.Assembly != s_EngineAssembly && !IsDelegate(declared))
            {
                return NewInstance(declared);
            }
            if (typeof(UnityEngine.Events.UnityEventBase).IsAssignableFrom(declared) && !declared.IsAbstract && !declared.ContainsGenericParameters)
            {
                // The engine's own events are never left null either.
                return Activator.CreateInstance(declared);
            }
            return null;
        }
    }
}
