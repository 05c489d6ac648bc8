// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
namespace UnityEngine.UI
{
    /// <summary>The mesh that a Graphic fills in OnPopulateMesh. The stand-in builds no mesh.</summary>
    public class VertexHelper
    {
        private int m_VertCount;

        public void Clear()
        {
            m_VertCount = 0;
        }
    }
}
