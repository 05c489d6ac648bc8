// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine.Rendering
{
    public enum AmbientMode
    {
        Skybox = 0,
        Trilight = 1,
        Flat = 3,
        Custom = 4,
    }
}
