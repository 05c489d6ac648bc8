// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>An event on a clip, with the parameters it passes to the function it names.</summary>
    public sealed class AnimationEvent
    {
        public string functionName { get; set; }

        public float time { get; set; }

        public float floatParameter { get; set; }

        public int intParameter { get; set; }
    }
}
