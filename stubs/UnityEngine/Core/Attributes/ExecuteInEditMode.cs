// Stand-in for the Unity engine (UnityEngine.ExecuteInEditMode): not Unity's code. Read by the editor in Unity;
// kept here for the declarations that carry it.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ExecuteInEditMode : Attribute
    {
    }
}
