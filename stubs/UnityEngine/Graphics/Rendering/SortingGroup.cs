// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine.Rendering
{
    /// <summary>Holds the sorting of a group of renderers; nothing is sorted.</summary>
    public sealed class SortingGroup : Behaviour
    {
        public int sortingOrder { get; set; }

        public int sortingLayerID { get; set; }

        public string sortingLayerName { get; set; } = "Default";
    }
}
