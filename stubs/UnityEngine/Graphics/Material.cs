// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
namespace UnityEngine
{
    /// <summary>
    /// A material that keeps its properties in dictionaries (by property id), so that a Get
    /// returns what a Set put. color is "_Color", mainTexture "_MainTex".
    /// </summary>
    public class Material : Object
    {
        private static readonly int s_Color = Shader.PropertyToID("_Color");
        private static readonly int s_MainTex = Shader.PropertyToID("_MainTex");

        private readonly PropertyTable<int, Color> m_Colors = new PropertyTable<int, Color>();
        private readonly PropertyTable<int, float> m_Floats = new PropertyTable<int, float>();
        private readonly PropertyTable<int, int> m_Ints = new PropertyTable<int, int>();
        private readonly PropertyTable<int, Vector4> m_Vectors = new PropertyTable<int, Vector4>();
        private readonly PropertyTable<int, Texture> m_Textures = new PropertyTable<int, Texture>();
        private readonly PropertyTable<int, Vector2> m_Offsets = new PropertyTable<int, Vector2>();
        private readonly PropertyTable<int, Vector2> m_Scales = new PropertyTable<int, Vector2>();
        private readonly PropertyTable<string, bool> m_Keywords = new PropertyTable<string, bool>();
        private int m_RenderQueue = -1;

        /// <summary>A blank placeholder material (missing art): white, with the standard shader.</summary>
        internal Material()
            : this(Shader.Find("Standard"))
        {
            name = "Default-Material";
        }

        public Material(Shader shader)
        {
            this.shader = shader;
            name = string.Empty;
            m_Colors[s_Color] = Color.white;
        }

        public Material(Material source)
        {
            if (source == null)
            {
                throw new System.ArgumentNullException("source");
            }
            shader = source.shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get; set; }

        public Color color
        {
            get { return GetColor(s_Color); }
            set { SetColor(s_Color, value); }
        }

        public Texture mainTexture
        {
            get { return GetTexture(s_MainTex); }
            set { SetTexture(s_MainTex, value); }
        }

        public Vector2 mainTextureOffset
        {
            get { return GetTextureOffset(s_MainTex); }
            set { SetTextureOffset(s_MainTex, value); }
        }

        public Vector2 mainTextureScale
        {
            get { return GetTextureScale(s_MainTex); }
            set { SetTextureScale(s_MainTex, value); }
        }

        /// <summary>-1 until set: then the shader's queue.</summary>
        public int renderQueue
        {
            get { return m_RenderQueue >= 0 ? m_RenderQueue : (shader != null ? shader.renderQueue : 2000); }
            set { m_RenderQueue = value; }
        }

        public bool HasProperty(string name)
        {
            return HasProperty(Shader.PropertyToID(name));
        }

        /// <summary>True for a property that was set, and for the colour and main texture.</summary>
        public bool HasProperty(int nameID)
        {
            // Answers from what was set, plus _Color and _MainTex, without consulting the shader;
            // Unity answers from the properties the shader declares, so _Color is true there only
            // when the shader has it.
            return nameID == s_Color || nameID == s_MainTex || m_Colors.ContainsKey(nameID) || m_Floats.ContainsKey(nameID)
                || m_Ints.ContainsKey(nameID) || m_Vectors.ContainsKey(nameID) || m_Textures.ContainsKey(nameID);
        }

        public void SetColor(string name, Color value)
        {
            SetColor(Shader.PropertyToID(name), value);
        }

        public void SetColor(int nameID, Color value)
        {
            m_Colors[nameID] = value;
        }

        public Color GetColor(string name)
        {
            return GetColor(Shader.PropertyToID(name));
        }

        public Color GetColor(int nameID)
        {
            Color value;
            if (m_Colors.TryGetValue(nameID, out value))
            {
                return value;
            }
            Vector4 vector;
            if (m_Vectors.TryGetValue(nameID, out vector))
            {
                return new Color(vector.x, vector.y, vector.z, vector.w);
            }
            // A colour never set gives transparent black here; Unity gives the default value that
            // the shader declares for that property.
            return new Color(0f, 0f, 0f, 0f);
        }

        public void SetFloat(string name, float value)
        {
            SetFloat(Shader.PropertyToID(name), value);
        }

        public void SetFloat(int nameID, float value)
        {
            m_Floats[nameID] = value;
            m_Ints.Remove(nameID);
        }

        public float GetFloat(string name)
        {
            return GetFloat(Shader.PropertyToID(name));
        }

        public float GetFloat(int nameID)
        {
            float value;
            if (m_Floats.TryGetValue(nameID, out value))
            {
                return value;
            }
            int integer;
            // An unset float or int gives 0 here, not the shader's declared default as in Unity.
            return m_Ints.TryGetValue(nameID, out integer) ? integer : 0f;
        }

        public void SetInt(string name, int value)
        {
            SetInt(Shader.PropertyToID(name), value);
        }

        public void SetInt(int nameID, int value)
        {
            m_Ints[nameID] = value;
            m_Floats.Remove(nameID);
        }

        public int GetInt(string name)
        {
            return GetInt(Shader.PropertyToID(name));
        }

        public int GetInt(int nameID)
        {
            int value;
            if (m_Ints.TryGetValue(nameID, out value))
            {
                return value;
            }
            float single;
            return m_Floats.TryGetValue(nameID, out single) ? (int)single : 0;
        }

        public void SetVector(string name, Vector4 value)
        {
            SetVector(Shader.PropertyToID(name), value);
        }

        public void SetVector(int nameID, Vector4 value)
        {
            m_Vectors[nameID] = value;
        }

        public Vector4 GetVector(string name)
        {
            return GetVector(Shader.PropertyToID(name));
        }

        public Vector4 GetVector(int nameID)
        {
            Vector4 value;
            if (m_Vectors.TryGetValue(nameID, out value))
            {
                return value;
            }
            Color color;
            if (m_Colors.TryGetValue(nameID, out color))
            {
                return new Vector4(color.r, color.g, color.b, color.a);
            }
            return Vector4.zero;
        }

        public void SetTexture(string name, Texture value)
        {
            SetTexture(Shader.PropertyToID(name), value);
        }

        public void SetTexture(int nameID, Texture value)
        {
            m_Textures[nameID] = value;
        }

        public Texture GetTexture(string name)
        {
            return GetTexture(Shader.PropertyToID(name));
        }

        public Texture GetTexture(int nameID)
        {
            Texture value;
            return m_Textures.TryGetValue(nameID, out value) ? value : null;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            SetTextureOffset(Shader.PropertyToID(name), value);
        }

        public void SetTextureOffset(int nameID, Vector2 value)
        {
            m_Offsets[nameID] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            return GetTextureOffset(Shader.PropertyToID(name));
        }

        public Vector2 GetTextureOffset(int nameID)
        {
            Vector2 value;
            return m_Offsets.TryGetValue(nameID, out value) ? value : Vector2.zero;
        }

        private void SetTextureScale(int nameID, Vector2 value)
        {
            m_Scales[nameID] = value;
        }

        private Vector2 GetTextureScale(int nameID)
        {
            Vector2 value;
            return m_Scales.TryGetValue(nameID, out value) ? value : Vector2.one;
        }

        public void EnableKeyword(string keyword)
        {
            m_Keywords[keyword] = true;
        }

        public void DisableKeyword(string keyword)
        {
            m_Keywords.Remove(keyword);
        }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            if (mat == null)
            {
                throw new System.ArgumentNullException("mat");
            }
            Copy(mat.m_Colors, m_Colors);
            Copy(mat.m_Floats, m_Floats);
            Copy(mat.m_Ints, m_Ints);
            Copy(mat.m_Vectors, m_Vectors);
            Copy(mat.m_Textures, m_Textures);
            Copy(mat.m_Offsets, m_Offsets);
            Copy(mat.m_Scales, m_Scales);
            m_Keywords.CopyFrom(mat.m_Keywords);
            m_RenderQueue = mat.m_RenderQueue;
        }

        private static void Copy<T>(PropertyTable<int, T> from, PropertyTable<int, T> to)
        {
            to.CopyFrom(from);
        }

        /// <summary>Draws nothing; true, as a pass that is ready.</summary>
        public bool SetPass(int pass)
        {
            return true;
        }
    }
}
