// Stand-in for UnityEngine.EventSystems.ExecuteEvents (Unity's uGUI): sends an event to the components of a
// GameObject that implement the handler interface.
using System;
using System.Collections.Generic;

namespace UnityEngine.EventSystems
{
    public static class ExecuteEvents
    {
        public delegate void EventFunction<T1>(T1 handler, BaseEventData eventData);

        private static readonly EventFunction<IMoveHandler> _moveHandler =
            (handler, eventData) => handler.OnMove(eventData as AxisEventData);
        private static readonly EventFunction<ISelectHandler> _selectHandler =
            (handler, eventData) => handler.OnSelect(eventData);
        private static readonly EventFunction<IDeselectHandler> _deselectHandler =
            (handler, eventData) => handler.OnDeselect(eventData);

        public static EventFunction<IMoveHandler> moveHandler
        {
            get { return _moveHandler; }
        }

        public static EventFunction<ISelectHandler> selectHandler
        {
            get { return _selectHandler; }
        }

        public static EventFunction<IDeselectHandler> deselectHandler
        {
            get { return _deselectHandler; }
        }

        /// <summary>
        /// Calls functor on every active component of target that implements T. As in Unity, an exception
        /// thrown by a handler is logged and does not stop the others. Returns whether any handler was called.
        /// </summary>
        public static bool Execute<T>(GameObject target, BaseEventData eventData, EventFunction<T> functor)
            where T : IEventSystemHandler
        {
            if (target == null || functor == null || !target.activeInHierarchy)
            {
                return false;
            }

            var handlers = new List<T>();
            foreach (Component component in target.GetComponents<Component>())
            {
                if (component == null || !(component is T))
                {
                    continue;
                }
                Behaviour behaviour = component as Behaviour;
                if (behaviour != null && !behaviour.enabled)
                {
                    continue;
                }
                handlers.Add((T)(object)component);
            }

            foreach (T handler in handlers)
            {
                try
                {
                    functor(handler, eventData);
                }
                catch (Exception e)
                {
                    Debug.LogError(e);
                }
            }
            return handlers.Count > 0;
        }
    }
}
