// Stand-in for the Unity engine (UnityEngine.ScriptableObject): not Unity's code. CreateInstance
// makes the object and sends Awake and OnEnable, as the engine does.
using System;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public partial class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(string className)
        {
            Type type = TypeFinder.Find(className);
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type))
            {
                Debug.LogError("Instance of " + className + " couldn't be created because there is no script with that name.");
                return null;
            }
            return CreateInstance(type);
        }

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject instance = (ScriptableObject)Activator.CreateInstance(type, true);
            instance.name = string.Empty;
            MessageMethods.Send(instance, "Awake");
            MessageMethods.Send(instance, "OnEnable");
            return instance;
        }

        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }
    }
}
