// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>Holds a light's settings; nothing is lit.</summary>
    public sealed class Light : Behaviour
    {

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public LightShadows shadows { get; set; } = LightShadows.None;

        public int cullingMask { get; set; } = -1;

    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2,
    }
}
