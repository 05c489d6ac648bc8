// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>Holds its mesh, bones and blend-shape weights; nothing is skinned.</summary>
    public class SkinnedMeshRenderer : Renderer
    {
        private readonly PropertyTable<int, float> m_BlendShapeWeights = new PropertyTable<int, float>();

        public Mesh sharedMesh { get; set; }

        public Transform[] bones { get; set; } = new Transform[0];

        public Transform rootBone { get; set; }

        public void SetBlendShapeWeight(int index, float value)
        {
            m_BlendShapeWeights[index] = value;
        }

        public float GetBlendShapeWeight(int index)
        {
            float value;
            return m_BlendShapeWeights.TryGetValue(index, out value) ? value : 0f;
        }

        internal override Bounds LocalBounds
        {
            get { return sharedMesh != null ? sharedMesh.bounds : base.LocalBounds; }
        }
    }
}
