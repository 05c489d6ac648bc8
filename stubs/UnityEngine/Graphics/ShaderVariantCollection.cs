// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>A set of shader variants to warm up; warming up only marks it done.</summary>
    public sealed class ShaderVariantCollection : Object
    {
        public ShaderVariantCollection()
        {
        }

        public bool isWarmedUp { get; private set; }

        public void WarmUp()
        {
            isWarmedUp = true;
        }
    }
}
