// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>Holds a light's settings; nothing is lit.</summary>
    public sealed class Light : Behaviour
    {
        public LightType type { get; set; } = LightType.Point;

        public Color color { get; set; } = Color.white;

        public float intensity { get; set; } = 1f;

        public float range { get; set; } = 10f;

        public float spotAngle { get; set; } = 30f;

        public LightShadows shadows { get; set; } = LightShadows.None;

        public float shadowStrength { get; set; } = 1f;

        public int cullingMask { get; set; } = -1;

        public float bounceIntensity { get; set; } = 1f;
    }

    public enum LightType
    {
        Spot = 0,
        Directional = 1,
        Point = 2,
        Area = 3,
    }

    public enum LightShadows
    {
        None = 0,
        Hard = 1,
        Soft = 2,
    }
}
