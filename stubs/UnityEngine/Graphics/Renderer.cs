// Stand-in for the Unity engine: not Unity's code. Written from the calls that the game makes.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    /// <summary>
    /// The base of the renderers: it draws nothing but holds what the game sets (materials,
    /// sorting, shadows) and gives world bounds from what the renderer shows. A renderer without
    /// a material gets a blank one, as missing art does.
    /// </summary>
    public class Renderer : Component
    {
        private static readonly Dictionary<string, int> s_LayerIds = new Dictionary<string, int> { { "Default", 0 } };
        private static readonly Dictionary<int, string> s_LayerNames = new Dictionary<int, string> { { 0, "Default" } };

        private Material[] m_Materials;
        /// <summary>
        /// Per material slot, the instance id of the renderer that made its own copy there (0 for
        /// none): a clone made by Instantiate shares the material and copies it again on first use.
        /// </summary>
        private int[] m_InstanceOwner;
        private int m_SortingLayerID;

        public bool enabled { get; set; } = true;

        public int sortingOrder { get; set; }

        public int sortingLayerID
        {
            get { return m_SortingLayerID; }
            set { m_SortingLayerID = value; }
        }

        public string sortingLayerName
        {
            get
            {
                lock (s_LayerIds)
                {
                    string name;
                    return s_LayerNames.TryGetValue(m_SortingLayerID, out name) ? name : string.Empty;
                }
            }
            set
            {
                string name = value ?? string.Empty;
                lock (s_LayerIds)
                {
                    int id;
                    if (!s_LayerIds.TryGetValue(name, out id))
                    {
                        id = s_LayerIds.Count;
                        while (s_LayerNames.ContainsKey(id))
                        {
                            id++;
                        }
                        s_LayerIds[name] = id;
                        s_LayerNames[id] = name;
                    }
                    m_SortingLayerID = id;
                }
            }
        }

        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;

        public bool receiveShadows { get; set; } = true;

        public LightProbeUsage lightProbeUsage { get; set; } = LightProbeUsage.BlendProbes;

        public ReflectionProbeUsage reflectionProbeUsage { get; set; } = ReflectionProbeUsage.BlendProbes;

        /// <summary>
        /// True while the renderer is enabled on an active object and its bounds reach into the
        /// view of an enabled camera.
        /// </summary>
        public bool isVisible
        {
            get
            {
                if (!enabled || !gameObject.activeInHierarchy)
                {
                    return false;
                }
                Bounds world = bounds;
                foreach (Camera camera in Camera.allCameras)
                {
                    if (InView(camera, world))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        private static bool InView(Camera camera, Bounds world)
        {
            Vector3 min = world.min;
            Vector3 max = world.max;
            float left = float.PositiveInfinity;
            float right = float.NegativeInfinity;
            float bottom = float.PositiveInfinity;
            float top = float.NegativeInfinity;
            float near = float.PositiveInfinity;
            float far = float.NegativeInfinity;
            for (int i = 0; i < 8; i++)
            {
                Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                Vector3 v = camera.WorldToViewportPoint(corner);
                near = Mathf.Min(near, v.z);
                far = Mathf.Max(far, v.z);
                if (v.z <= 0f && !camera.orthographic)
                {
                    continue;
                }
                left = Mathf.Min(left, v.x);
                right = Mathf.Max(right, v.x);
                bottom = Mathf.Min(bottom, v.y);
                top = Mathf.Max(top, v.y);
            }
            if (far < camera.nearClipPlane || near > camera.farClipPlane)
            {
                return false;
            }
            if (float.IsPositiveInfinity(left))
            {
                // Every corner is behind a perspective camera, though the box reaches its near plane.
                return true;
            }
            return right >= 0f && left <= 1f && top >= 0f && bottom <= 1f;
        }

        private void EnsureMaterials()
        {
            if (m_Materials == null)
            {
                m_Materials = new Material[] { new Material() };
                m_InstanceOwner = new int[1];
            }
        }

        public Material sharedMaterial
        {
            get
            {
                EnsureMaterials();
                return m_Materials.Length > 0 ? m_Materials[0] : null;
            }
            set
            {
                EnsureMaterials();
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                    m_InstanceOwner = new int[1];
                }
                m_Materials[0] = value;
                m_InstanceOwner[0] = 0;
            }
        }

        public Material[] sharedMaterials
        {
            get
            {
                EnsureMaterials();
                return (Material[])m_Materials.Clone();
            }
            set
            {
                m_Materials = value != null ? (Material[])value.Clone() : new Material[0];
                m_InstanceOwner = new int[m_Materials.Length];
            }
        }

        /// <summary>The renderer's own copy of its first material, made on first use.</summary>
        public Material material
        {
            get
            {
                EnsureMaterials();
                if (m_Materials.Length == 0)
                {
                    m_Materials = new Material[1];
                    m_InstanceOwner = new int[1];
                }
                return Instance(0);
            }
            set { sharedMaterial = value; }
        }

        public Material[] materials
        {
            get
            {
                EnsureMaterials();
                Material[] result = new Material[m_Materials.Length];
                for (int i = 0; i < result.Length; i++)
                {
                    result[i] = Instance(i);
                }
                return result;
            }
            set { sharedMaterials = value; }
        }

        private Material Instance(int index)
        {
            if (m_InstanceOwner[index] != GetInstanceID())
            {
                Material source = m_Materials[index];
                Material copy = source != null ? new Material(source) : new Material();
                if (source != null && !source.name.EndsWith(" (Instance)"))
                {
                    copy.name = source.name + " (Instance)";
                }
                m_Materials[index] = copy;
                m_InstanceOwner[index] = GetInstanceID();
            }
            return m_Materials[index];
        }

        /// <summary>The bounds in the renderer's local space; a point unless a renderer knows better.</summary>
        internal virtual Bounds LocalBounds
        {
            get { return new Bounds(Vector3.zero, Vector3.zero); }
        }

        /// <summary>The world axis-aligned box around the local bounds, through the transform.</summary>
        public Bounds bounds
        {
            get
            {
                Bounds local = LocalBounds;
                Transform t = transform;
                Vector3 min = local.min;
                Vector3 max = local.max;
                Bounds world = new Bounds(t.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 corner = new Vector3((i & 1) == 0 ? min.x : max.x, (i & 2) == 0 ? min.y : max.y, (i & 4) == 0 ? min.z : max.z);
                    world.Encapsulate(t.TransformPoint(corner));
                }
                return world;
            }
        }
    }
}
