// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds the mesh data (vertices, triangles, uv, colours, normals, tangents) that the game
    /// sets and reads; bounds and normals are computed from it.
    /// </summary>
    public sealed class Mesh : Object
    {
        private Vector3[] m_Vertices = new Vector3[0];
        private int[] m_Triangles = new int[0];
        private Vector2[] m_Uv = new Vector2[0];
        private Vector3[] m_Normals = new Vector3[0];
        private Vector4[] m_Tangents = new Vector4[0];
        private Color32[] m_Colors = new Color32[0];
        private Bounds m_Bounds;

        public Mesh()
        {
            name = string.Empty;
        }

        private static T[] Copy<T>(T[] values)
        {
            return values != null ? (T[])values.Clone() : new T[0];
        }

        /// <summary>Setting the vertices also sets the bounds, as Unity does.</summary>
        public Vector3[] vertices
        {
            get { return Copy(m_Vertices); }
            set
            {
                m_Vertices = Copy(value);
                RecalculateBounds();
            }
        }

        public int vertexCount
        {
            get { return m_Vertices.Length; }
        }

        public int[] triangles
        {
            get { return Copy(m_Triangles); }
            set
            {
                int[] triangles = Copy(value);
                foreach (int index in triangles)
                {
                    if (index < 0 || index >= m_Vertices.Length)
                    {
                        Debug.LogError("Failed setting triangles. Some indices are referencing out of bounds vertices.");
                        return;
                    }
                }
                m_Triangles = triangles;
            }
        }

        public Vector2[] uv
        {
            get { return Copy(m_Uv); }
            set { m_Uv = Copy(value); }
        }

        public Vector3[] normals
        {
            get { return Copy(m_Normals); }
            set { m_Normals = Copy(value); }
        }

        public Vector4[] tangents
        {
            get { return Copy(m_Tangents); }
            set { m_Tangents = Copy(value); }
        }

        public Color[] colors
        {
            get
            {
                Color[] result = new Color[m_Colors.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = m_Colors[i];
                }
                return result;
            }
            set
            {
                Color[] values = value ?? new Color[0];
                // Colours are stored as Color32, so a value read back is clamped to 0..1 and
                // rounded to steps of 1/255; Unity keeps float colours set through this property.
                m_Colors = new Color32[values.Length];
                for (int i = 0; i < values.Length; i++)
                {
                    m_Colors[i] = values[i];
                }
            }
        }

        public Color32[] colors32
        {
            get { return Copy(m_Colors); }
            set { m_Colors = Copy(value); }
        }

        public Bounds bounds
        {
            get { return m_Bounds; }
            set { m_Bounds = value; }
        }

        public int blendShapeCount
        {
            // Always 0, since this mesh holds no blend shapes; Unity counts those that are
            // imported or added.
            get { return 0; }
        }

        public void Clear()
        {
            Clear(true);
        }

        public void Clear(bool keepVertexLayout)
        {
            // keepVertexLayout is ignored; in Unity it only decides whether the vertex layout
            // survives, and the data is cleared either way.
            m_Vertices = new Vector3[0];
            m_Triangles = new int[0];
            m_Uv = new Vector2[0];
            m_Normals = new Vector3[0];
            m_Tangents = new Vector4[0];
            m_Colors = new Color32[0];
            m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
        }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0)
            {
                m_Bounds = new Bounds(Vector3.zero, Vector3.zero);
                return;
            }
            Bounds bounds = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 vertex in m_Vertices)
            {
                bounds.Encapsulate(vertex);
            }
            m_Bounds = bounds;
        }

        /// <summary>Each vertex takes the normalized sum of the face normals of its triangles.</summary>
        public void RecalculateNormals()
        {
            Vector3[] normals = new Vector3[m_Vertices.Length];
            for (int i = 0; i + 2 < m_Triangles.Length; i += 3)
            {
                int a = m_Triangles[i];
                int b = m_Triangles[i + 1];
                int c = m_Triangles[i + 2];
                Vector3 face = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]).normalized;
                normals[a] += face;
                normals[b] += face;
                normals[c] += face;
            }
            for (int i = 0; i < normals.Length; i++)
            {
                normals[i] = normals[i].normalized;
            }
            m_Normals = normals;
        }

        public void SetVertices(List<Vector3> inVertices)
        {
            vertices = inVertices.ToArray();
        }

        public void CombineMeshes(CombineInstance[] combine)
        {
            CombineMeshes(combine, true, true);
        }

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes)
        {
            CombineMeshes(combine, mergeSubMeshes, true);
        }

        /// <summary>Joins the meshes into this one, each moved by its matrix when useMatrices.</summary>
        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            // mergeSubMeshes is ignored, and all triangles go into one list; in Unity, false gives
            // each instance its own submesh.
            List<Vector3> vertices = new List<Vector3>();
            List<int> triangles = new List<int>();
            List<Vector2> uvs = new List<Vector2>();
            List<Vector3> normals = new List<Vector3>();
            List<Color32> colors = new List<Color32>();
            bool allUv = true;
            bool allNormals = true;
            bool allColors = true;
            foreach (CombineInstance instance in combine)
            {
                Mesh source = instance.mesh;
                if (source == null)
                {
                    continue;
                }
                int offset = vertices.Count;
                Matrix4x4 matrix = useMatrices ? instance.transform : Matrix4x4.identity;
                foreach (Vector3 vertex in source.m_Vertices)
                {
                    vertices.Add(matrix.MultiplyPoint3x4(vertex));
                }
                foreach (int index in source.m_Triangles)
                {
                    triangles.Add(index + offset);
                }
                allUv &= source.m_Uv.Length == source.m_Vertices.Length;
                allNormals &= source.m_Normals.Length == source.m_Vertices.Length;
                allColors &= source.m_Colors.Length == source.m_Vertices.Length;
                uvs.AddRange(source.m_Uv);
                foreach (Vector3 normal in source.m_Normals)
                {
                    normals.Add(matrix.MultiplyVector(normal).normalized);
                }
                colors.AddRange(source.m_Colors);
            }
            // Tangents are not carried over, so the result has none; Unity combines them.
            Clear();
            m_Vertices = vertices.ToArray();
            m_Triangles = triangles.ToArray();
            m_Uv = allUv ? uvs.ToArray() : new Vector2[0];
            m_Normals = allNormals ? normals.ToArray() : new Vector3[0];
            m_Colors = allColors ? colors.ToArray() : new Color32[0];
            RecalculateBounds();
        }
    }
}
