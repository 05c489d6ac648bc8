// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>The renderer of a particle system: holds the renderer settings, draws nothing.</summary>
    public sealed class ParticleSystemRenderer : Renderer
    {
    }
}
