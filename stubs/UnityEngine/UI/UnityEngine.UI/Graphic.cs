// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The base of the UI's drawn elements. The stand-in draws nothing: a graphic holds its colour,
    /// material and raycast setting, and GraphicRaycaster hits it where its RectTransform stands.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    [RequireComponent(typeof(CanvasRenderer))]
    public abstract class Graphic : UIBehaviour
    {
        [SerializeField] protected Material m_Material;
        [SerializeField] private Color m_Color = Color.white;
        [SerializeField] private bool m_RaycastTarget = true;

        [System.NonSerialized] private CanvasRenderer m_CanvasRenderer;

        protected Graphic()
        {
        }

        public virtual Color color
        {
            get { return m_Color; }
            set
            {
                if (m_Color == value)
                {
                    return;
                }
                m_Color = value;
                SetVerticesDirty();
            }
        }

        public virtual bool raycastTarget
        {
            get { return m_RaycastTarget; }
            set { m_RaycastTarget = value; }
        }

        /// <summary>The material set on the graphic (null: the default UI material).</summary>
        public virtual Material material
        {
            get { return m_Material; }
            set
            {
                if (m_Material == value)
                {
                    return;
                }
                m_Material = value;
                SetMaterialDirty();
            }
        }

        public virtual Texture mainTexture
        {
            get { return null; }
        }

        public RectTransform rectTransform
        {
            get { return transform as RectTransform; }
        }

        /// <summary>The nearest canvas at or above the graphic.</summary>
        public Canvas canvas
        {
            get { return GetComponentInParent<Canvas>(); }
        }

        /// <summary>The CanvasRenderer of the object; one is added when missing.</summary>
        public CanvasRenderer canvasRenderer
        {
            get
            {
                if (m_CanvasRenderer == null)
                {
                    m_CanvasRenderer = GetComponent<CanvasRenderer>();
                    if (m_CanvasRenderer == null)
                    {
                        m_CanvasRenderer = gameObject.AddComponent<CanvasRenderer>();
                    }
                }
                return m_CanvasRenderer;
            }
        }

        /// <summary>
        /// The graphic's place in the drawing order of its canvas (later draws on top), or -1 when it
        /// is not drawn.
        /// </summary>
        public int depth
        {
            get { return UIHierarchy.GetDepth(this); }
        }

        public virtual void SetAllDirty()
        {
            SetLayoutDirty();
            SetVerticesDirty();
            SetMaterialDirty();
        }

        public virtual void SetLayoutDirty()
        {
        }

        public virtual void SetVerticesDirty()
        {
        }

        public virtual void SetMaterialDirty()
        {
        }

        /// <summary>Sizes the RectTransform to the graphic's own size (a no-op where there is none).</summary>
        public virtual void SetNativeSize()
        {
        }

        /// <summary>Fills the graphic's mesh: the stand-in only clears it.</summary>
        protected virtual void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }

        /// <summary>
        /// Whether a raycast at the screen point may hit this graphic: every ICanvasRaycastFilter on
        /// the object and above it must accept the point (a CanvasGroup accepts while it blocks
        /// raycasts), up to a canvas that overrides sorting or a group that ignores its parents.
        /// </summary>
        public virtual bool Raycast(Vector2 sp, Camera eventCamera)
        {
            if (!isActiveAndEnabled)
            {
                return false;
            }

            Transform t = transform;
            bool ignoreParentGroups = false;
            bool continueTraversal = true;
            var components = new System.Collections.Generic.List<Component>();
            while (t != null)
            {
                components.Clear();
                t.GetComponents(components);
                foreach (Component component in components)
                {
                    Canvas c = component as Canvas;
                    if (c != null && c.overrideSorting)
                    {
                        continueTraversal = false;
                    }

                    ICanvasRaycastFilter filter = component as ICanvasRaycastFilter;
                    if (filter == null)
                    {
                        continue;
                    }

                    bool raycastValid = true;
                    CanvasGroup group = component as CanvasGroup;
                    if (group != null)
                    {
                        if (!group.enabled)
                        {
                            continue;
                        }
                        if (!ignoreParentGroups && group.ignoreParentGroups)
                        {
                            ignoreParentGroups = true;
                            raycastValid = filter.IsRaycastLocationValid(sp, eventCamera);
                        }
                        else if (!ignoreParentGroups)
                        {
                            raycastValid = filter.IsRaycastLocationValid(sp, eventCamera);
                        }
                    }
                    else
                    {
                        Behaviour behaviour = component as Behaviour;
                        if (behaviour != null && !behaviour.enabled)
                        {
                            continue;
                        }
                        raycastValid = filter.IsRaycastLocationValid(sp, eventCamera);
                    }

                    if (!raycastValid)
                    {
                        return false;
                    }
                }
                t = continueTraversal ? t.parent : null;
            }
            return true;
        }

        /// <summary>Sets the renderer's colour. The stand-in does not tween: the colour is set at once.</summary>
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha)
        {
            CrossFadeColor(targetColor, duration, ignoreTimeScale, useAlpha, true);
        }

        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha, bool useRGB)
        {
            if (!useRGB && !useAlpha)
            {
                return;
            }
            Color current = canvasRenderer.GetColor();
            Color next = targetColor;
            if (!useRGB)
            {
                next = new Color(current.r, current.g, current.b, targetColor.a);
            }
            else if (!useAlpha)
            {
                next = new Color(targetColor.r, targetColor.g, targetColor.b, current.a);
            }
            canvasRenderer.SetColor(next);
        }

        /// <summary>Sets the renderer's alpha. The stand-in does not tween: the alpha is set at once.</summary>
        public virtual void CrossFadeAlpha(float alpha, float duration, bool ignoreTimeScale)
        {
            canvasRenderer.SetAlpha(alpha);
        }
    }
}
