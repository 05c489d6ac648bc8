// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
using System;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// A scroll view. The stand-in keeps the scroll position as normalized fields (0..1 on each
    /// axis; x 0 is the left end, y 0 the bottom end) rather than moving the content: setting them
    /// raises onValueChanged and moves the scrollbars. Dragging and velocity (with inertia and
    /// deceleration, in LateUpdate) move the position by the content's size beyond the view.
    /// </summary>
    [DisallowMultipleComponent]
    [RequireComponent(typeof(RectTransform))]
    public class ScrollRect : UIBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
    {
        public enum MovementType
        {
            Unrestricted,
            Elastic,
            Clamped
        }

        [Serializable]
        public class ScrollRectEvent : UnityEvent<Vector2>
        {
        }

        [SerializeField] private RectTransform m_Content;
        [SerializeField] private bool m_Horizontal = true;
        [SerializeField] private bool m_Vertical = true;
        [SerializeField] private MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] private bool m_Inertia = true;
        [SerializeField] private float m_DecelerationRate = 0.135f;
        [SerializeField] private float m_ScrollSensitivity = 1.0f;
        [SerializeField] private RectTransform m_Viewport;
        [SerializeField] private Scrollbar m_HorizontalScrollbar;
        [SerializeField] private Scrollbar m_VerticalScrollbar;
        [SerializeField] private ScrollRectEvent m_OnValueChanged = new ScrollRectEvent();

        private Vector2 m_NormalizedPosition = new Vector2(0f, 1f);
        private Vector2 m_Velocity;
        private bool m_Dragging;

        protected ScrollRect()
        {
        }

        public RectTransform content
        {
            get { return m_Content; }
            set { m_Content = value; }
        }

        public bool horizontal
        {
            get { return m_Horizontal; }
            set { m_Horizontal = value; }
        }

        public bool vertical
        {
            get { return m_Vertical; }
            set { m_Vertical = value; }
        }

        public MovementType movementType
        {
            get { return m_MovementType; }
            set { m_MovementType = value; }
        }

        public float decelerationRate
        {
            get { return m_DecelerationRate; }
            set { m_DecelerationRate = value; }
        }

        public RectTransform viewport
        {
            get { return m_Viewport; }
            set { m_Viewport = value; }
        }

        public Scrollbar horizontalScrollbar
        {
            get { return m_HorizontalScrollbar; }
            set
            {
                // Only the bar's value follows the view here, for either bar; Unity also
                // subscribes to the bar's onValueChanged, so moving the bar scrolls the view.
                m_HorizontalScrollbar = value;
                UpdateScrollbars();
            }
        }

        public Scrollbar verticalScrollbar
        {
            get { return m_VerticalScrollbar; }
            set
            {
                m_VerticalScrollbar = value;
                UpdateScrollbars();
            }
        }

        public ScrollRectEvent onValueChanged
        {
            get { return m_OnValueChanged; }
            set { m_OnValueChanged = value; }
        }

        /// <summary>The speed of the content in UI units a second.</summary>
        public Vector2 velocity
        {
            get { return m_Velocity; }
            set { m_Velocity = value; }
        }

        public Vector2 normalizedPosition
        {
            get { return m_NormalizedPosition; }
            set { SetNormalizedPosition(value); }
        }

        public float horizontalNormalizedPosition
        {
            get { return m_NormalizedPosition.x; }
            set { SetNormalizedPosition(new Vector2(value, m_NormalizedPosition.y)); }
        }

        public float verticalNormalizedPosition
        {
            get { return m_NormalizedPosition.y; }
            set { SetNormalizedPosition(new Vector2(m_NormalizedPosition.x, value)); }
        }

        public void StopMovement()
        {
            m_Velocity = Vector2.zero;
        }

        private void SetNormalizedPosition(Vector2 position)
        {
            if (m_NormalizedPosition == position)
            {
                return;
            }
            m_NormalizedPosition = position;
            UpdateScrollbars();
            // The event fires at once here; Unity raises onValueChanged from LateUpdate, after the
            // content has actually moved.
            m_OnValueChanged.Invoke(m_NormalizedPosition);
        }

        private void UpdateScrollbars()
        {
            if (m_HorizontalScrollbar != null)
            {
                // Unity also sets each bar's size to the visible fraction of the content; here
                // only the value is set.
                m_HorizontalScrollbar.SetValueWithoutNotify(m_NormalizedPosition.x);
            }
            if (m_VerticalScrollbar != null)
            {
                m_VerticalScrollbar.SetValueWithoutNotify(m_NormalizedPosition.y);
            }
        }

        /// <summary>How far the content reaches beyond the view on each axis (0 when it fits).</summary>
        private Vector2 HiddenSize()
        {
            RectTransform view = m_Viewport != null ? m_Viewport : transform as RectTransform;
            if (m_Content == null || view == null)
            {
                return Vector2.zero;
            }
            Rect c = m_Content.rect;
            Rect v = view.rect;
            return new Vector2(Mathf.Max(0f, c.width - v.width), Mathf.Max(0f, c.height - v.height));
        }

        /// <summary>Moves the content by a distance in UI units (positive moves it right or up).</summary>
        private void MoveContent(Vector2 distance)
        {
            Vector2 hidden = HiddenSize();
            Vector2 next = m_NormalizedPosition;
            if (m_Horizontal && hidden.x > 0f)
            {
                next.x -= distance.x / hidden.x;
            }
            if (m_Vertical && hidden.y > 0f)
            {
                next.y -= distance.y / hidden.y;
            }
            // Elastic behaves like Clamped here: the position is clamped to 0..1 and that axis's
            // velocity is zeroed. Unity lets Elastic content overshoot and spring back.
            if (m_MovementType != MovementType.Unrestricted)
            {
                if (next.x < 0f || next.x > 1f)
                {
                    m_Velocity.x = 0f;
                }
                if (next.y < 0f || next.y > 1f)
                {
                    m_Velocity.y = 0f;
                }
                next = new Vector2(Mathf.Clamp01(next.x), Mathf.Clamp01(next.y));
            }
            SetNormalizedPosition(next);
        }

        protected virtual void LateUpdate()
        {
            float deltaTime = Time.unscaledDeltaTime;
            if (m_Dragging || deltaTime <= 0f || m_Velocity == Vector2.zero)
            {
                return;
            }
            if (!m_Inertia)
            {
                m_Velocity = Vector2.zero;
                return;
            }
            MoveContent(m_Velocity * deltaTime);
            m_Velocity *= Mathf.Pow(m_DecelerationRate, deltaTime);
            if (Mathf.Abs(m_Velocity.x) < 1f)
            {
                m_Velocity.x = 0f;
            }
            if (Mathf.Abs(m_Velocity.y) < 1f)
            {
                m_Velocity.y = 0f;
            }
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            m_Velocity = Vector2.zero;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive())
            {
                return;
            }
            Vector2 delta = eventData.delta;
            MoveContent(delta);
            float deltaTime = Time.unscaledDeltaTime;
            if (deltaTime > 0f)
            {
                // Velocity becomes the last drag delta per second; Unity instead eases velocity
                // toward the content's measured movement in each LateUpdate while dragging.
                m_Velocity = delta / deltaTime;
            }
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            m_Dragging = false;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive())
            {
                return;
            }
            Vector2 delta = data.scrollDelta;
            delta.y *= -1;
            if (m_Vertical && !m_Horizontal && Mathf.Abs(delta.x) > Mathf.Abs(delta.y))
            {
                delta.y = delta.x;
            }
            if (m_Horizontal && !m_Vertical && Mathf.Abs(delta.y) > Mathf.Abs(delta.x))
            {
                delta.x = delta.y;
            }
            MoveContent(delta * m_ScrollSensitivity);
        }
    }
}
