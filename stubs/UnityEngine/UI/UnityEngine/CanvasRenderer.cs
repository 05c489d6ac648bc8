// Stand-in for the Unity engine: not Unity's code.
namespace UnityEngine
{
    /// <summary>
    /// Draws a UI graphic in Unity. The stand-in draws nothing: the renderer holds the colour, the
    /// alpha, the material and the mesh that it is given.
    /// </summary>
    public sealed class CanvasRenderer : Component
    {
        private Color m_Color = Color.white;
        private Material m_Material;
        private Texture m_Texture;
        private Mesh m_Mesh;

        public void SetColor(Color color)
        {
            m_Color = color;
        }

        public Color GetColor()
        {
            return m_Color;
        }

        public void SetAlpha(float alpha)
        {
            m_Color.a = alpha;
        }

        public float GetAlpha()
        {
            return m_Color.a;
        }

        public void SetMaterial(Material material, Texture texture)
        {
            m_Material = material;
            m_Texture = texture;
        }

        public void SetMesh(Mesh mesh)
        {
            m_Mesh = mesh;
        }
    }
}
