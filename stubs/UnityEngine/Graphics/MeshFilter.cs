// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>
    /// Holds the mesh of an object. mesh gives the filter's own copy of the shared mesh, made on
    /// first use (a new empty mesh when there is none), as Unity does; a mesh set through mesh is
    /// the filter's own.
    /// </summary>
    public sealed class MeshFilter : Component
    {
        private Mesh m_SharedMesh;
        private bool m_OwnsMesh;

        public Mesh sharedMesh
        {
            get { return m_SharedMesh; }
            set
            {
                m_SharedMesh = value;
                m_OwnsMesh = false;
            }
        }

        public Mesh mesh
        {
            get
            {
                if (!m_OwnsMesh || m_SharedMesh == null)
                {
                    Mesh copy = new Mesh();
                    if (m_SharedMesh != null)
                    {
                        copy.CombineMeshes(new[] { new CombineInstance { mesh = m_SharedMesh, transform = Matrix4x4.identity } }, true, false);
                        copy.tangents = m_SharedMesh.tangents;
                        copy.bounds = m_SharedMesh.bounds;
                        copy.name = m_SharedMesh.name + " Instance";
                    }
                    m_SharedMesh = copy;
                    m_OwnsMesh = true;
                }
                return m_SharedMesh;
            }
            set
            {
                m_SharedMesh = value;
                m_OwnsMesh = true;
            }
        }
    }
}
