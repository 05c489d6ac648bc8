// Stand-in for the Unity engine (UnityEngine.AI.NavMeshData): not Unity's code. Holds nothing:
// the stand-in's navigation mesh covers the whole world.
namespace UnityEngine.AI
{
    public sealed class NavMeshData : Object
    {
    }
}
