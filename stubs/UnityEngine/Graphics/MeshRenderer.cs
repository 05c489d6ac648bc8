// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>Shows the mesh of the MeshFilter beside it: its bounds are that mesh's.</summary>
    public class MeshRenderer : Renderer
    {
        internal override Bounds LocalBounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                if (filter != null && filter.sharedMesh != null)
                {
                    return filter.sharedMesh.bounds;
                }
                return base.LocalBounds;
            }
        }
    }
}
