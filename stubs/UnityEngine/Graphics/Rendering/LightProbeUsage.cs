// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine.Rendering
{
    public enum LightProbeUsage
    {
        Off = 0,
        BlendProbes = 1,
        UseProxyVolume = 2,
        CustomProvided = 4,
    }
}
