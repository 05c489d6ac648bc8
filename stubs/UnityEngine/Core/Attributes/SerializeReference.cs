// Stand-in for the Unity engine (UnityEngine.SerializeReference): not Unity's code. Marks a field
// whose object is saved by reference: Instantiate copies each such object once, so links between
// them (and nulls) are kept.
using System;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeReference : Attribute
    {
    }
}
