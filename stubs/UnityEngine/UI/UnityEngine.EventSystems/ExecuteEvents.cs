// Stand-in for the Unity engine (UnityEngine.EventSystems): not Unity's code.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    /// <summary>
    /// Sends an event to the components of an object that implement a handler interface.
    /// Execute calls every active and enabled handler on the object itself; ExecuteHierarchy sends it
    /// to the first object, from the given one up its parents, that has a handler.
    /// </summary>
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        public static T ValidateEventData<T>(BaseEventData data) where T : class
        {
            if ((data as T) == null)
            {
                throw new ArgumentException(string.Format("Invalid type: {0} passed to event expecting {1}", data.GetType(), typeof(T)));
            }
            return data as T;
        }

        /// <summary>
        /// The stub has only these twelve event functions; Unity's ExecuteEvents also provides
        /// initializePotentialDrag, updateSelected, move, submit and cancel functions, which have
        /// no counterpart here.
        /// </summary>
        private static readonly EventFunction<IPointerEnterHandler> s_PointerEnterHandler = Execute;
        private static readonly EventFunction<IPointerExitHandler> s_PointerExitHandler = Execute;
        private static readonly EventFunction<IPointerDownHandler> s_PointerDownHandler = Execute;
        private static readonly EventFunction<IPointerUpHandler> s_PointerUpHandler = Execute;
        private static readonly EventFunction<IPointerClickHandler> s_PointerClickHandler = Execute;
        private static readonly EventFunction<IBeginDragHandler> s_BeginDragHandler = Execute;
        private static readonly EventFunction<IDragHandler> s_DragHandler = Execute;
        private static readonly EventFunction<IEndDragHandler> s_EndDragHandler = Execute;
        private static readonly EventFunction<IDropHandler> s_DropHandler = Execute;
        private static readonly EventFunction<IScrollHandler> s_ScrollHandler = Execute;
        private static readonly EventFunction<ISelectHandler> s_SelectHandler = Execute;
        private static readonly EventFunction<IDeselectHandler> s_DeselectHandler = Execute;

        private static void Execute(IPointerEnterHandler handler, BaseEventData eventData)
        {
            handler.OnPointerEnter(ValidateEventData<PointerEventData>(eventData));
        }

        private static void Execute(IPointerExitHandler handler, BaseEventData eventData)
        {
            handler.OnPointerExit(ValidateEventData<PointerEventData>(eventData));
        }

        private static void Execute(IPointerDownHandler handler, BaseEventData eventData)
        {
            handler.OnPointerDown(ValidateEventData<PointerEventData>(eventData));
        }

        private static void Execute(IPointerUpHandler handler, BaseEventData eventData)
        {
            handler.OnPointerUp(ValidateEventData<PointerEventData>(eventData));
        }

        private static void Execute(IPointerClickHandler handler, BaseEventData eventData)
        {
            handler.OnPointerClick(ValidateEventData<PointerEventData>(eventData));
        }

        private static void Execute(IBeginDragHandler handler, BaseEventData eventData)
        {
            handler.OnBeginDrag(ValidateEventData<PointerEventData>(eventData));
        }

        private static void Execute(IDragHandler handler, BaseEventData eventData)
        {
            handler.OnDrag(ValidateEventData<PointerEventData>(eventData));
        }

        private static void Execute(IEndDragHandler handler, BaseEventData eventData)
        {
            handler.OnEndDrag(ValidateEventData<PointerEventData>(eventData));
        }

        private static void Execute(IDropHandler handler, BaseEventData eventData)
        {
            handler.OnDrop(ValidateEventData<PointerEventData>(eventData));
        }

        private static void Execute(IScrollHandler handler, BaseEventData eventData)
        {
            handler.OnScroll(ValidateEventData<PointerEventData>(eventData));
        }

        private static void Execute(ISelectHandler handler, BaseEventData eventData)
        {
            handler.OnSelect(eventData);
        }

        private static void Execute(IDeselectHandler handler, BaseEventData eventData)
        {
            handler.OnDeselect(eventData);
        }

        public static EventFunction<IPointerEnterHandler> pointerEnterHandler
        {
            get { return s_PointerEnterHandler; }
        }

        public static EventFunction<IPointerExitHandler> pointerExitHandler
        {
            get { return s_PointerExitHandler; }
        }

        public static EventFunction<IPointerDownHandler> pointerDownHandler
        {
            get { return s_PointerDownHandler; }
        }

        public static EventFunction<IPointerUpHandler> pointerUpHandler
        {
            get { return s_PointerUpHandler; }
        }

        public static EventFunction<IPointerClickHandler> pointerClickHandler
        {
            get { return s_PointerClickHandler; }
        }

        public static EventFunction<IBeginDragHandler> beginDragHandler
        {
            get { return s_BeginDragHandler; }
        }

        public static EventFunction<IDragHandler> dragHandler
        {
            get { return s_DragHandler; }
        }

        public static EventFunction<IEndDragHandler> endDragHandler
        {
            get { return s_EndDragHandler; }
        }

        public static EventFunction<IDropHandler> dropHandler
        {
            get { return s_DropHandler; }
        }

        public static EventFunction<IScrollHandler> scrollHandler
        {
            get { return s_ScrollHandler; }
        }

        public static EventFunction<ISelectHandler> selectHandler
        {
            get { return s_SelectHandler; }
        }

        public static EventFunction<IDeselectHandler> deselectHandler
        {
            get { return s_DeselectHandler; }
        }

        /// <summary>The components of the object that implement T and are active and enabled.</summary>
        private static List<IEventSystemHandler> GetEventList<T>(GameObject go) where T : IEventSystemHandler
        {
            // New lists are allocated on every call here, where Unity reuses pooled lists; the
            // handlers found are the same.
            var results = new List<IEventSystemHandler>();
            if (go == null || !go.activeInHierarchy)
            {
                return results;
            }
            var components = new List<Component>();
            go.GetComponents(components);
            foreach (Component component in components)
            {
                if (!(component is T))
                {
                    continue;
                }
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.isActiveAndEnabled)
                {
                    continue;
                }
                results.Add((IEventSystemHandler)component);
            }
            return results;
        }

        /// <summary>
        /// Calls functor on every handler of T on the target; an exception in a handler is logged
        /// and the others still run. True when there was a handler.
        /// </summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor) where T : IEventSystemHandler
        {
            List<IEventSystemHandler> handlers = GetEventList<T>(target);
            foreach (IEventSystemHandler handler in handlers)
            {
                T arg;
                try
                {
                    arg = (T)handler;
                }
                catch (Exception e)
                {
                    Debug.LogException(new Exception(string.Format("Type {0} expected {1} received.", typeof(T).Name, handler.GetType().Name), e));
                    continue;
                }
                try
                {
                    functor(arg, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
            return handlers.Count > 0;
        }

        /// <summary>Executes on the first object, from root up its parents, that handles T; returns it or null.</summary>
        public static GameObject ExecuteHierarchy<T>(GameObject root, BaseEventData eventData, EventFunction<T> callbackFunction) where T : IEventSystemHandler
        {
            if (root == null)
            {
                return null;
            }
            Transform t = root.transform;
            while (t != null)
            {
                if (Execute(t.gameObject, eventData, callbackFunction))
                {
                    return t.gameObject;
                }
                t = t.parent;
            }
            return null;
        }

        /// <summary>Whether the object has an active and enabled handler of T.</summary>
        public static bool CanHandleEvent<T>(GameObject go) where T : IEventSystemHandler
        {
            return GetEventList<T>(go).Count != 0;
        }

        /// <summary>The first object, from root up its parents, that handles T, or null.</summary>
        public static GameObject GetEventHandler<T>(GameObject root) where T : IEventSystemHandler
        {
            if (root == null)
            {
                return null;
            }
            Transform t = root.transform;
            while (t != null)
            {
                if (CanHandleEvent<T>(t.gameObject))
                {
                    return t.gameObject;
                }
                t = t.parent;
            }
            return null;
        }
    }
}
