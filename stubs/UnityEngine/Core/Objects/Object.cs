// Stand-in for the Unity engine (UnityEngine.Object): not Unity's code. Written from the game's
// calls: names, instance ids, Destroy at the end of the frame, Instantiate as a copy of the
// hierarchy, the Find functions over live objects, and Unity's `== null` for destroyed objects.
using System;
using System.Collections.Generic;
using System.Threading;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public partial class Object
    {
        private static int s_NextInstanceId;

        private readonly int m_InstanceId;
        private string m_Name;

        /// <summary>Set once the object is destroyed: it then compares equal to null.</summary>
        internal bool m_Destroyed;

        public Object()
        {
            m_InstanceId = Interlocked.Decrement(ref s_NextInstanceId);
        }

        public virtual string name
        {
            // The name is read and written even after the object is destroyed; Unity throws a
            // MissingReferenceException when the name of a destroyed object is used.
            get { return m_Name; }
            set { m_Name = value; }
        }

        public HideFlags hideFlags { get; set; }

        public int GetInstanceID()
        {
            return m_InstanceId;
        }

        public override int GetHashCode()
        {
            return m_InstanceId;
        }

        public override bool Equals(object other)
        {
            Object otherObject = other as Object;
            if (otherObject == null && other != null && !(other is Object))
            {
                return false;
            }
            return CompareBaseObjects(this, otherObject);
        }

        public override string ToString()
        {
            if (IsNativeObjectAlive(this))
            {
                return name + " (" + GetType().FullName + ")";
            }
            return "null";
        }

        internal static bool IsNativeObjectAlive(Object o)
        {
            return (object)o != null && !o.m_Destroyed;
        }

        private static bool CompareBaseObjects(Object lhs, Object rhs)
        {
            bool lhsNull = !IsNativeObjectAlive(lhs);
            bool rhsNull = !IsNativeObjectAlive(rhs);
            if (lhsNull && rhsNull)
            {
                return true;
            }
            if (lhsNull || rhsNull)
            {
                return false;
            }
            return ReferenceEquals(lhs, rhs);
        }

        public static bool operator ==(Object x, Object y)
        {
            return CompareBaseObjects(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !CompareBaseObjects(x, y);
        }

        public static implicit operator bool(Object exists)
        {
            return !CompareBaseObjects(exists, null);
        }

        // ---- destruction ----

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            if (!IsNativeObjectAlive(obj))
            {
                return;
            }
            Lifecycle.ScheduleDestroy(obj, t);
        }

        public static void DestroyImmediate(Object obj)
        {
            DestroyImmediate(obj, false);
        }

        public static void DestroyImmediate(Object obj, bool allowDestroyingAssets)
        {
            if (!IsNativeObjectAlive(obj))
            {
                return;
            }
            // The allowDestroyingAssets argument is ignored, so any live object is destroyed at
            // once; Unity refuses to destroy an asset unless that argument is true.
            Lifecycle.DestroyNow(obj);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            Lifecycle.DontDestroyOnLoad(target);
        }

        // ---- copies ----

        public static Object Instantiate(Object original)
        {
            CheckOriginal(original);
            return ObjectCopier.Instantiate(original, null, false, null, null);
        }

        public static Object Instantiate(Object original, Transform parent)
        {
            return Instantiate(original, parent, false);
        }

        public static Object Instantiate(Object original, Transform parent, bool instantiateInWorldSpace)
        {
            CheckOriginal(original);
            return ObjectCopier.Instantiate(original, parent, instantiateInWorldSpace, null, null);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            CheckOriginal(original);
            // Here and in the overload below, nothing stops a ScriptableObject from being copied;
            // Unity throws an ArgumentException when a ScriptableObject is instantiated with a
            // position and rotation.
            return ObjectCopier.Instantiate(original, null, true, position, rotation);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation, Transform parent)
        {
            CheckOriginal(original);
            return ObjectCopier.Instantiate(original, parent, true, position, rotation);
        }

        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)Instantiate((Object)original);
        }

        public static T Instantiate<T>(T original, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, parent, false);
        }

        public static T Instantiate<T>(T original, Transform parent, bool worldPositionStays) where T : Object
        {
            return (T)Instantiate((Object)original, parent, worldPositionStays);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation);
        }

        public static T Instantiate<T>(T original, Vector3 position, Quaternion rotation, Transform parent) where T : Object
        {
            return (T)Instantiate((Object)original, position, rotation, parent);
        }

        private static void CheckOriginal(Object original)
        {
            if (!IsNativeObjectAlive(original))
            {
                throw new ArgumentException("The Object you want to instantiate is null.");
            }
        }

        // ---- finding ----

        public static T FindObjectOfType<T>() where T : Object
        {
            return (T)FindObjectOfType(typeof(T));
        }

        public static Object FindObjectOfType(Type type)
        {
            foreach (Object o in Lifecycle.FindObjects(type, false))
            {
                return o;
            }
            return null;
        }

        public static T[] FindObjectsOfType<T>() where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in Lifecycle.FindObjects(typeof(T), false))
            {
                found.Add((T)o);
            }
            return found.ToArray();
        }

        public static Object[] FindObjectsOfType(Type type)
        {
            return new List<Object>(Lifecycle.FindObjects(type, false)).ToArray();
        }

        public static T[] FindObjectsOfType<T>(bool includeInactive) where T : Object
        {
            List<T> found = new List<T>();
            foreach (Object o in Lifecycle.FindObjects(typeof(T), includeInactive))
            {
                found.Add((T)o);
            }
            return found.ToArray();
        }
    }
}
