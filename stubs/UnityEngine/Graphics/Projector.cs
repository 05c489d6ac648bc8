// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>Holds a projector's material and frustum; nothing is projected.</summary>
    public sealed class Projector : Behaviour
    {
        public Material material { get; set; }

    }
}
