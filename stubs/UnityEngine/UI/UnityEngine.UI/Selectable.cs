// Stand-in for the Unity engine (UnityEngine.UI): not Unity's code.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    /// <summary>
    /// The base of the interactive UI elements: whether it is interactable (its own flag and the
    /// CanvasGroups above it), selection through the EventSystem, the pointer state, the colour
    /// tint of the target graphic, and automatic up/down navigation between selectables.
    /// </summary>
    [DisallowMultipleComponent]
    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler,
        ISelectHandler, IDeselectHandler
    {
        public enum Transition
        {
            None,
            ColorTint,
            SpriteSwap,
            Animation
        }

        protected enum SelectionState
        {
            Normal,
            Highlighted,
            Pressed,
            Selected,
            Disabled
        }

        private static readonly List<Selectable> s_Selectables = new List<Selectable>();

        [SerializeField] private Transition m_Transition = Transition.ColorTint;
        [SerializeField] private ColorBlock m_Colors = ColorBlock.defaultColorBlock;
        [SerializeField] private bool m_Interactable = true;
        [SerializeField] private Graphic m_TargetGraphic;

        private bool isPointerInside;
        private bool isPointerDown;
        private bool hasSelection;

        protected Selectable()
        {
        }

        /// <summary>The enabled selectables, in the order they were enabled.</summary>
        public static List<Selectable> allSelectables
        {
            get { return s_Selectables; }
        }

        public Transition transition
        {
            get { return m_Transition; }
            set
            {
                m_Transition = value;
                OnSetProperty();
            }
        }

        public ColorBlock colors
        {
            get { return m_Colors; }
            set
            {
                m_Colors = value;
                OnSetProperty();
            }
        }

        public Graphic targetGraphic
        {
            get { return m_TargetGraphic; }
            set
            {
                m_TargetGraphic = value;
                OnSetProperty();
            }
        }

        /// <summary>Turning it off drops the selection when this element holds it.</summary>
        public bool interactable
        {
            get { return m_Interactable; }
            set
            {
                if (m_Interactable == value)
                {
                    return;
                }
                m_Interactable = value;
                if (!m_Interactable && EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
                {
                    EventSystem.current.SetSelectedGameObject(null);
                }
                OnSetProperty();
            }
        }

        /// <summary>The target graphic as an Image.</summary>
        public Image image
        {
            get { return m_TargetGraphic as Image; }
            set { targetGraphic = value; }
        }

        protected override void Awake()
        {
            if (m_TargetGraphic == null)
            {
                m_TargetGraphic = GetComponent<Graphic>();
            }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!s_Selectables.Contains(this))
            {
                s_Selectables.Add(this);
            }
            if (EventSystem.current != null && EventSystem.current.currentSelectedGameObject == gameObject)
            {
                hasSelection = true;
            }
            isPointerDown = false;
            DoStateTransition(currentSelectionState, true);
        }

        protected override void OnDisable()
        {
            s_Selectables.Remove(this);
            isPointerInside = false;
            isPointerDown = false;
            hasSelection = false;
            DoStateTransition(currentSelectionState, true);
            base.OnDisable();
        }

        /// <summary>Interactable itself and not turned off by a CanvasGroup above it.</summary>
        public virtual bool IsInteractable()
        {
            // The CanvasGroup result is looked up on each call here; Unity caches it and refreshes
            // it on OnCanvasGroupChanged.
            return m_Interactable && UIHierarchy.GroupsAllowInteraction(this);
        }

        protected SelectionState currentSelectionState
        {
            get
            {
                if (!IsInteractable())
                {
                    return SelectionState.Disabled;
                }
                if (isPointerDown)
                {
                    return SelectionState.Pressed;
                }
                if (hasSelection)
                {
                    return SelectionState.Selected;
                }
                if (isPointerInside)
                {
                    return SelectionState.Highlighted;
                }
                return SelectionState.Normal;
            }
        }

        private void OnSetProperty()
        {
            DoStateTransition(currentSelectionState, true);
        }

        /// <summary>Tints the target graphic for the state (ColorTint); other transitions do nothing here.</summary>
        protected virtual void DoStateTransition(SelectionState state, bool instant)
        {
            // Unity also returns early when the object is inactive in the hierarchy, and it swaps
            // sprites or sets Animator triggers for the other transitions.
            if (m_Transition != Transition.ColorTint || m_TargetGraphic == null)
            {
                return;
            }
            Color tint;
            switch (state)
            {
                case SelectionState.Highlighted:
                    tint = m_Colors.highlightedColor;
                    break;
                case SelectionState.Pressed:
                    tint = m_Colors.pressedColor;
                    break;
                case SelectionState.Selected:
                    tint = m_Colors.selectedColor;
                    break;
                case SelectionState.Disabled:
                    tint = m_Colors.disabledColor;
                    break;
                default:
                    tint = m_Colors.normalColor;
                    break;
            }
            m_TargetGraphic.CrossFadeColor(tint * m_Colors.colorMultiplier, instant ? 0f : m_Colors.fadeDuration, true, true);
        }

        /// <summary>Makes this element the EventSystem's selection.</summary>
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting)
            {
                return;
            }
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        public Selectable FindSelectableOnUp()
        {
            // Navigation here is always automatic and unrotated; Unity first honours the
            // Navigation mode (explicit targets, or none when vertical navigation is off) and
            // turns the direction by the element's rotation.
            return FindSelectable(Vector3.up);
        }

        public Selectable FindSelectableOnDown()
        {
            return FindSelectable(Vector3.down);
        }

        /// <summary>
        /// The nearest interactable selectable in the direction: the one whose centre lies ahead of
        /// this element's edge with the best ratio of distance ahead to distance squared.
        /// </summary>
        private Selectable FindSelectable(Vector3 dir)
        {
            Vector3 pos = EdgePoint(dir);
            float maxScore = float.NegativeInfinity;
            Selectable bestPick = null;
            foreach (Selectable sel in s_Selectables)
            {
                // Unity also skips selectables whose navigation mode is None; there is no
                // navigation setting here.
                if (sel == this || sel == null || !sel.IsInteractable() || !sel.isActiveAndEnabled)
                {
                    continue;
                }
                Vector3 selCenter = sel.CenterPoint();
                Vector3 myVector = selCenter - pos;
                float dot = Vector3.Dot(dir, myVector);
                if (dot <= 0)
                {
                    continue;
                }
                float score = dot / myVector.sqrMagnitude;
                if (score > maxScore)
                {
                    maxScore = score;
                    bestPick = sel;
                }
            }
            return bestPick;
        }

        private Vector3 CenterPoint()
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null)
            {
                return transform.position;
            }
            return transform.TransformPoint(rt.rect.center);
        }

        private Vector3 EdgePoint(Vector3 dir)
        {
            RectTransform rt = transform as RectTransform;
            if (rt == null)
            {
                return transform.position;
            }
            Rect r = rt.rect;
            Vector2 local = new Vector2(r.center.x + dir.x * r.width * 0.5f, r.center.y + dir.y * r.height * 0.5f);
            return transform.TransformPoint(local);
        }

        public virtual void OnPointerDown(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            // Unity selects only when the navigation mode is not None; with no navigation setting
            // here, any interactable element takes the selection.
            if (IsInteractable() && EventSystem.current != null)
            {
                EventSystem.current.SetSelectedGameObject(gameObject, eventData);
            }
            isPointerDown = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerUp(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left)
            {
                return;
            }
            isPointerDown = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerEnter(PointerEventData eventData)
        {
            isPointerInside = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnPointerExit(PointerEventData eventData)
        {
            isPointerInside = false;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnSelect(BaseEventData eventData)
        {
            hasSelection = true;
            DoStateTransition(currentSelectionState, false);
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
            hasSelection = false;
            DoStateTransition(currentSelectionState, false);
        }
    }
}
