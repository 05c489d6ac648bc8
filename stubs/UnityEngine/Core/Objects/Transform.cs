// Stand-in for the Unity engine (UnityEngine.Transform): not Unity's code. Keeps the local
// position, rotation and scale and the ordered children; world values are worked out through the
// parents (position = parent's TransformPoint of the local position, and so on).
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public partial class Transform : Component, IEnumerable
    {
        internal Transform m_Parent;
        internal readonly List<Transform> m_Children = new List<Transform>();
        internal Vector3 m_LocalPosition;
        internal Quaternion m_LocalRotation = CoreMath.Identity;
        internal Vector3 m_LocalScale = CoreMath.One;

        protected internal Transform()
        {
        }

        public bool hasChanged { get; set; } = true;

        // ---- local values ----

        public Vector3 localPosition
        {
            get { return GetLocalPosition(); }
            set
            {
                SetLocalPosition(value);
                hasChanged = true;
            }
        }

        internal virtual Vector3 GetLocalPosition()
        {
            return m_LocalPosition;
        }

        internal virtual void SetLocalPosition(Vector3 value)
        {
            m_LocalPosition = value;
        }

        public Quaternion localRotation
        {
            get { return m_LocalRotation; }
            set
            {
                m_LocalRotation = CoreMath.Normalize(value);
                hasChanged = true;
            }
        }

        public Vector3 localScale
        {
            get { return m_LocalScale; }
            set
            {
                m_LocalScale = value;
                hasChanged = true;
            }
        }

        public Vector3 localEulerAngles
        {
            get { return CoreMath.ToEuler(m_LocalRotation); }
            set { localRotation = CoreMath.Euler(value); }
        }

        // ---- world values ----

        public Vector3 position
        {
            get { return m_Parent == null ? localPosition : m_Parent.TransformPoint(localPosition); }
            set { localPosition = m_Parent == null ? value : m_Parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return m_Parent == null ? m_LocalRotation : CoreMath.Mul(m_Parent.rotation, m_LocalRotation); }
            set { localRotation = m_Parent == null ? value : CoreMath.Mul(CoreMath.Inverse(m_Parent.rotation), value); }
        }

        public Vector3 eulerAngles
        {
            get { return CoreMath.ToEuler(rotation); }
            set { rotation = CoreMath.Euler(value); }
        }

        public Vector3 lossyScale
        {
            get { return m_Parent == null ? m_LocalScale : CoreMath.Scale(m_Parent.lossyScale, m_LocalScale); }
        }

        public Vector3 forward
        {
            get { return CoreMath.Rotate(rotation, CoreMath.Forward); }
            set { rotation = CoreMath.LookRotation(value, CoreMath.Up); }
        }

        public Vector3 right
        {
            get { return CoreMath.Rotate(rotation, CoreMath.Right); }
            set { rotation = CoreMath.FromToRotation(CoreMath.Right, value); }
        }

        public Vector3 up
        {
            get { return CoreMath.Rotate(rotation, CoreMath.Up); }
            set { rotation = CoreMath.FromToRotation(CoreMath.Up, value); }
        }

        public void SetPositionAndRotation(Vector3 position, Quaternion rotation)
        {
            this.position = position;
            this.rotation = rotation;
        }

        // ---- conversions ----

        private Vector3 LocalToParent(Vector3 p)
        {
            return CoreMath.Add(localPosition, CoreMath.Rotate(m_LocalRotation, CoreMath.Scale(m_LocalScale, p)));
        }

        private Vector3 ParentToLocal(Vector3 p)
        {
            return CoreMath.InverseScale(CoreMath.Rotate(CoreMath.Inverse(m_LocalRotation), CoreMath.Sub(p, localPosition)), m_LocalScale);
        }

        public Vector3 TransformPoint(Vector3 position)
        {
            Vector3 p = LocalToParent(position);
            return m_Parent == null ? p : m_Parent.TransformPoint(p);
        }

        public Vector3 TransformPoint(float x, float y, float z)
        {
            return TransformPoint(CoreMath.V3(x, y, z));
        }

        public Vector3 InverseTransformPoint(Vector3 position)
        {
            Vector3 p = m_Parent == null ? position : m_Parent.InverseTransformPoint(position);
            return ParentToLocal(p);
        }

        public Vector3 TransformDirection(Vector3 direction)
        {
            return CoreMath.Rotate(rotation, direction);
        }

        public Vector3 InverseTransformDirection(Vector3 direction)
        {
            return CoreMath.Rotate(CoreMath.Inverse(rotation), direction);
        }

        public Vector3 InverseTransformVector(Vector3 vector)
        {
            Vector3 v = m_Parent == null ? vector : m_Parent.InverseTransformVector(vector);
            return CoreMath.InverseScale(CoreMath.Rotate(CoreMath.Inverse(m_LocalRotation), v), m_LocalScale);
        }

        public Matrix4x4 localToWorldMatrix
        {
            get
            {
                Matrix4x4 local = Matrix4x4.TRS(localPosition, m_LocalRotation, m_LocalScale);
                return m_Parent == null ? local : m_Parent.localToWorldMatrix * local;
            }
        }

        public Matrix4x4 worldToLocalMatrix
        {
            get { return localToWorldMatrix.inverse; }
        }

        // ---- moving ----

        public void Translate(Vector3 translation)
        {
            Translate(translation, Space.Self);
        }

        public void Translate(Vector3 translation, Space relativeTo)
        {
            if (relativeTo == Space.World)
            {
                position = CoreMath.Add(position, translation);
            }
            else
            {
                position = CoreMath.Add(position, TransformDirection(translation));
            }
        }

        public void Translate(float x, float y, float z)
        {
            Translate(CoreMath.V3(x, y, z), Space.Self);
        }

        public void Translate(float x, float y, float z, Space relativeTo)
        {
            Translate(CoreMath.V3(x, y, z), relativeTo);
        }

        public void Translate(Vector3 translation, Transform relativeTo)
        {
            position = CoreMath.Add(position, relativeTo != null ? relativeTo.TransformDirection(translation) : translation);
        }

        public void Rotate(Vector3 eulers)
        {
            Rotate(eulers, Space.Self);
        }

        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion r = CoreMath.Euler(eulers);
            if (relativeTo == Space.Self)
            {
                localRotation = CoreMath.Mul(m_LocalRotation, r);
            }
            else
            {
                Quaternion world = rotation;
                rotation = CoreMath.Mul(world, CoreMath.Mul(CoreMath.Mul(CoreMath.Inverse(world), r), world));
            }
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            Rotate(CoreMath.V3(xAngle, yAngle, zAngle), Space.Self);
        }

        public void Rotate(float xAngle, float yAngle, float zAngle, Space relativeTo)
        {
            Rotate(CoreMath.V3(xAngle, yAngle, zAngle), relativeTo);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            Rotate(axis, angle, Space.Self);
        }

        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self)
            {
                localRotation = CoreMath.Mul(m_LocalRotation, CoreMath.AngleAxis(angle, axis));
            }
            else
            {
                rotation = CoreMath.Mul(CoreMath.AngleAxis(angle, axis), rotation);
            }
        }

        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = CoreMath.AngleAxis(angle, axis);
            Vector3 offset = CoreMath.Sub(position, point);
            position = CoreMath.Add(point, CoreMath.Rotate(q, offset));
            rotation = CoreMath.Mul(q, rotation);
        }

        public void LookAt(Transform target)
        {
            // Unity does nothing when target is null, but this stub reads target.position and
            // throws; the overload below does the same.
            LookAt(target.position, CoreMath.Up);
        }

        public void LookAt(Transform target, Vector3 worldUp)
        {
            LookAt(target.position, worldUp);
        }

        public void LookAt(Vector3 worldPosition)
        {
            LookAt(worldPosition, CoreMath.Up);
        }

        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = CoreMath.Sub(worldPosition, position);
            if (CoreMath.Length(dir) > 1e-5f)
            {
                rotation = CoreMath.LookRotation(dir, worldUp);
            }
        }

        // ---- hierarchy ----

        public Transform parent
        {
            get { return m_Parent; }
            // Unity logs a warning when a RectTransform's parent is set through this property and
            // suggests SetParent with worldPositionStays false; this stub sets the parent without
            // a warning.
            set { SetParent(value, true); }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t.m_Parent != null)
                {
                    t = t.m_Parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return m_Children.Count; }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform parent, bool worldPositionStays)
        {
            if (parent == this)
            {
                Debug.LogError("Cannot make a GameObject a child of itself.");
                return;
            }
            if (parent != null && parent.IsChildOf(this))
            {
                Debug.LogError("Cannot make a GameObject a child of one of its children.");
                return;
            }
            if ((object)parent != null && parent.m_Destroyed)
            {
                parent = null;
            }
            if (parent == m_Parent)
            {
                return;
            }
            Vector3 worldPosition = position;
            Quaternion worldRotation = rotation;
            Vector3 worldScale = lossyScale;
            Lifecycle.Reparent(this, parent);
            if (worldPositionStays)
            {
                rotation = worldRotation;
                m_LocalScale = m_Parent == null ? worldScale : CoreMath.InverseScale(worldScale, m_Parent.lossyScale);
                position = worldPosition;
            }
            hasChanged = true;
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= m_Children.Count)
            {
                throw new UnityException("Transform child out of bounds");
            }
            return m_Children[index];
        }

        public Transform Find(string n)
        {
            if (n == null)
            {
                throw new ArgumentNullException("name");
            }
            Transform current = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in current.m_Children)
                {
                    if (child.m_GameObject.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                current = next;
            }
            return current;
        }

        [Obsolete("FindChild has been deprecated. Use Find instead (UnityUpgradable) -> Find([mscorlib] System.String)", false)]
        public Transform FindChild(string n)
        {
            return Find(n);
        }

        public bool IsChildOf(Transform parent)
        {
            for (Transform t = this; t != null; t = t.m_Parent)
            {
                if (t == parent)
                {
                    return true;
                }
            }
            return false;
        }

        public void DetachChildren()
        {
            foreach (Transform child in m_Children.ToArray())
            {
                child.SetParent(null, true);
            }
        }

        public int GetSiblingIndex()
        {
            return Lifecycle.SiblingList(this).IndexOf(this);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> list = Lifecycle.SiblingList(this);
            list.Remove(this);
            if (index < 0)
            {
                index = 0;
            }
            if (index > list.Count)
            {
                index = list.Count;
            }
            list.Insert(index, this);
            Lifecycle.SiblingsChanged(this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }

        public IEnumerator GetEnumerator()
        {
            return new Enumerator(this);
        }

        /// <summary>Walks the children by index, as the engine does: a child moved away during the walk shifts the rest.</summary>
        private sealed class Enumerator : IEnumerator
        {
            private readonly Transform m_Outer;
            private int m_CurrentIndex = -1;

            internal Enumerator(Transform outer)
            {
                m_Outer = outer;
            }

            public object Current
            {
                get { return m_Outer.GetChild(m_CurrentIndex); }
            }

            public bool MoveNext()
            {
                return ++m_CurrentIndex < m_Outer.childCount;
            }

            public void Reset()
            {
                m_CurrentIndex = -1;
            }
        }
    }
}
