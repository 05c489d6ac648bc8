// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>Holds its sprite and range; nothing is masked.</summary>
    public sealed class SpriteMask : Renderer
    {
        public Sprite sprite { get; set; }

        internal override Bounds LocalBounds
        {
            get { return sprite != null ? sprite.bounds : base.LocalBounds; }
        }
    }
}
