// Stand-in for the Unity engine (UnityEngine.SerializeField): not Unity's code. Marks a non-public
// field as saved with its object: Instantiate and the prefab files copy such fields. Like the
// engine's, it has no AttributeUsage, so it is accepted on any declaration.
using System;

namespace UnityEngine
{
    public sealed class SerializeField : Attribute
    {
    }
}
