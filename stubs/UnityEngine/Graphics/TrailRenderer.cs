// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>Holds its settings; there is no trail to clear.</summary>
    public sealed class TrailRenderer : Renderer
    {

        public void Clear()
        {
        }
    }
}
