// Stand-in for the Unity engine (UnityEngine.CollisionFlags): not Unity's code.
using System;

namespace UnityEngine
{
    [Flags]
    public enum CollisionFlags
    {
        None = 0,
        Sides = 1,
        Above = 2,
        Below = 4,
    }
}
