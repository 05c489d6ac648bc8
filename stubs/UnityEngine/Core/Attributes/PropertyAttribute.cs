// Stand-in for the Unity engine (UnityEngine.PropertyAttribute): not Unity's code. Read by the editor in Unity;
// kept here for the declarations that carry it.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field, Inherited = true, AllowMultiple = false)]
    public abstract class PropertyAttribute : Attribute
    {
        public int order { get; set; }
    }
}
