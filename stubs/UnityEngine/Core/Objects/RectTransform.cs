// Stand-in for the Unity engine (UnityEngine.RectTransform): not Unity's code. Keeps anchors,
// pivot, anchored position and size delta; the rectangle and the local position follow from them
// and from the parent's rectangle (a parent that is not a RectTransform counts as a zero-size rect).
using UnityEngine.StandIn;

namespace UnityEngine
{
    public sealed partial class RectTransform : Transform
    {
        public enum Edge
        {
            Left = 0,
            Right = 1,
            Top = 2,
            Bottom = 3
        }

        public enum Axis
        {
            Horizontal = 0,
            Vertical = 1
        }

        private Vector2 m_AnchorMin = CoreMath.V2(0.5f, 0.5f);
        private Vector2 m_AnchorMax = CoreMath.V2(0.5f, 0.5f);
        private Vector2 m_AnchoredPosition;
        private Vector2 m_SizeDelta = CoreMath.V2(100f, 100f);
        private Vector2 m_Pivot = CoreMath.V2(0.5f, 0.5f);

        public RectTransform()
        {
        }

        public Vector2 anchorMin
        {
            get { return m_AnchorMin; }
            set
            {
                Vector2 before = RectSize();
                m_AnchorMin = value;
                Changed(before);
            }
        }

        public Vector2 anchorMax
        {
            get { return m_AnchorMax; }
            set
            {
                Vector2 before = RectSize();
                m_AnchorMax = value;
                Changed(before);
            }
        }

        public Vector2 anchoredPosition
        {
            get { return m_AnchoredPosition; }
            set { m_AnchoredPosition = value; Changed(); }
        }

        public Vector3 anchoredPosition3D
        {
            get { return CoreMath.V3(m_AnchoredPosition.x, m_AnchoredPosition.y, m_LocalPosition.z); }
            set
            {
                m_AnchoredPosition = CoreMath.V2(value.x, value.y);
                m_LocalPosition.z = value.z;
                Changed();
            }
        }

        public Vector2 sizeDelta
        {
            get { return m_SizeDelta; }
            set
            {
                Vector2 before = RectSize();
                m_SizeDelta = value;
                Changed(before);
            }
        }

        public Vector2 pivot
        {
            get { return m_Pivot; }
            set
            {
                // Moving the pivot keeps the rectangle where it is.
                Vector2 size = RectSize();
                // Unity's pivot setter leaves anchoredPosition unchanged, so there the rectangle
                // moves; this stub shifts anchoredPosition instead. Example: the rect is 100 wide
                // and pivot x goes from 0.5 to 0, so anchoredPosition.x changes by (0 - 0.5) * 100
                // = -50.
                m_AnchoredPosition.x += (value.x - m_Pivot.x) * size.x;
                m_AnchoredPosition.y += (value.y - m_Pivot.y) * size.y;
                m_Pivot = value;
                Changed();
            }
        }

        public Rect rect
        {
            get
            {
                Vector2 size = RectSize();
                return new Rect(-m_Pivot.x * size.x, -m_Pivot.y * size.y, size.x, size.y);
            }
        }

        public Vector2 offsetMin
        {
            get
            {
                return CoreMath.V2(
                    m_AnchoredPosition.x - m_SizeDelta.x * m_Pivot.x,
                    m_AnchoredPosition.y - m_SizeDelta.y * m_Pivot.y);
            }
            set
            {
                Vector2 before = RectSize();
                Vector2 min = offsetMin;
                Vector2 delta = CoreMath.V2(value.x - min.x, value.y - min.y);
                m_SizeDelta.x -= delta.x;
                m_SizeDelta.y -= delta.y;
                m_AnchoredPosition.x += delta.x * (1f - m_Pivot.x);
                m_AnchoredPosition.y += delta.y * (1f - m_Pivot.y);
                Changed(before);
            }
        }

        public Vector2 offsetMax
        {
            get
            {
                return CoreMath.V2(
                    m_AnchoredPosition.x + m_SizeDelta.x * (1f - m_Pivot.x),
                    m_AnchoredPosition.y + m_SizeDelta.y * (1f - m_Pivot.y));
            }
            set
            {
                Vector2 before = RectSize();
                Vector2 max = offsetMax;
                Vector2 delta = CoreMath.V2(value.x - max.x, value.y - max.y);
                m_SizeDelta.x += delta.x;
                m_SizeDelta.y += delta.y;
                m_AnchoredPosition.x += delta.x * m_Pivot.x;
                m_AnchoredPosition.y += delta.y * m_Pivot.y;
                Changed(before);
            }
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements.");
                return;
            }
            Vector2 size = RectSize();
            float x0 = -m_Pivot.x * size.x;
            float y0 = -m_Pivot.y * size.y;
            float x1 = x0 + size.x;
            float y1 = y0 + size.y;
            fourCornersArray[0] = CoreMath.V3(x0, y0, 0f);
            fourCornersArray[1] = CoreMath.V3(x0, y1, 0f);
            fourCornersArray[2] = CoreMath.V3(x1, y1, 0f);
            fourCornersArray[3] = CoreMath.V3(x1, y0, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4)
            {
                Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements.");
                return;
            }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++)
            {
                fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
            }
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            Vector2 before = RectSize();
            int i = (int)axis;
            Vector2 parentSize = ParentSize();
            float fromAnchors = (Get(m_AnchorMax, i) - Get(m_AnchorMin, i)) * Get(parentSize, i);
            Set(ref m_SizeDelta, i, size - fromAnchors);
            Changed(before);
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            Vector2 before = RectSize();
            int axis = (edge == Edge.Top || edge == Edge.Bottom) ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            float anchor = end ? 1f : 0f;
            Set(ref m_AnchorMin, axis, anchor);
            Set(ref m_AnchorMax, axis, anchor);
            Set(ref m_SizeDelta, axis, size);
            float p = Get(m_Pivot, axis);
            Set(ref m_AnchoredPosition, axis, end ? -inset - size * (1f - p) : inset + size * p);
            Changed(before);
        }

        internal void CopyRectFrom(RectTransform source)
        {
            m_AnchorMin = source.m_AnchorMin;
            m_AnchorMax = source.m_AnchorMax;
            m_AnchoredPosition = source.m_AnchoredPosition;
            m_SizeDelta = source.m_SizeDelta;
            m_Pivot = source.m_Pivot;
            m_LocalPosition = source.m_LocalPosition;
        }

        // ---- the local position follows the anchors ----

        internal override Vector3 GetLocalPosition()
        {
            Vector2 reference = AnchorReference();
            return CoreMath.V3(reference.x + m_AnchoredPosition.x, reference.y + m_AnchoredPosition.y, m_LocalPosition.z);
        }

        internal override void SetLocalPosition(Vector3 value)
        {
            Vector2 reference = AnchorReference();
            m_AnchoredPosition = CoreMath.V2(value.x - reference.x, value.y - reference.y);
            m_LocalPosition.z = value.z;
        }

        /// <summary>Where anchoredPosition (0,0) puts the pivot, in the parent's local space.</summary>
        private Vector2 AnchorReference()
        {
            RectTransform p = m_Parent as RectTransform;
            if (p == null)
            {
                return CoreMath.V2(0f, 0f);
            }
            Vector2 size = p.RectSize();
            float minX = -p.m_Pivot.x * size.x;
            float minY = -p.m_Pivot.y * size.y;
            float ax = m_AnchorMin.x + (m_AnchorMax.x - m_AnchorMin.x) * m_Pivot.x;
            float ay = m_AnchorMin.y + (m_AnchorMax.y - m_AnchorMin.y) * m_Pivot.y;
            return CoreMath.V2(minX + size.x * ax, minY + size.y * ay);
        }

        internal Vector2 RectSize()
        {
            Vector2 parentSize = ParentSize();
            return CoreMath.V2(
                (m_AnchorMax.x - m_AnchorMin.x) * parentSize.x + m_SizeDelta.x,
                (m_AnchorMax.y - m_AnchorMin.y) * parentSize.y + m_SizeDelta.y);
        }

        private Vector2 ParentSize()
        {
            RectTransform p = m_Parent as RectTransform;
            return p == null ? CoreMath.V2(0f, 0f) : p.RectSize();
        }

        private void Changed()
        {
            hasChanged = true;
        }

        private void Changed(Vector2 sizeBefore)
        {
            hasChanged = true;
            Vector2 now = RectSize();
            if (now.x != sizeBefore.x || now.y != sizeBefore.y)
            {
                DimensionsChanged(now.x != sizeBefore.x, now.y != sizeBefore.y);
            }
        }

        /// <summary>OnRectTransformDimensionsChange to this object, and to the children whose size follows it.</summary>
        internal void DimensionsChanged(bool width, bool height)
        {
            GameObject go = gameObject;
            if (go != null && go.activeInHierarchy)
            {
                foreach (Component c in go.m_Components.ToArray())
                {
                    if (!c.m_Destroyed && c.m_Awoken && c.m_EnabledSent)
                    {
                        MessageMethods.Send(c, "OnRectTransformDimensionsChange");
                    }
                }
            }
            foreach (Transform child in m_Children.ToArray())
            {
                RectTransform rt = child as RectTransform;
                if (rt == null)
                {
                    continue;
                }
                bool w = width && rt.m_AnchorMin.x != rt.m_AnchorMax.x;
                bool h = height && rt.m_AnchorMin.y != rt.m_AnchorMax.y;
                if (w || h)
                {
                    rt.DimensionsChanged(w, h);
                }
            }
        }

        private static float Get(Vector2 v, int i)
        {
            return i == 0 ? v.x : v.y;
        }

        private static void Set(ref Vector2 v, int i, float value)
        {
            if (i == 0)
            {
                v.x = value;
            }
            else
            {
                v.y = value;
            }
        }
    }
}
