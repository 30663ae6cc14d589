// Stand-in for UnityEngine.EventSystems.EventSystem (Unity's uGUI): holds the selected UI object. There is no
// pointer, so the pointer is never over a UI object.
namespace UnityEngine.EventSystems
{
    public class EventSystem : UIBehaviour
    {
        private static EventSystem _current;

        private GameObject _currentSelected;
        private bool _selectionGuard;

        /// <summary>
        /// The active event system. It is never null: when no event system exists, one is created on a new
        /// GameObject named "EventSystem".
        /// </summary>
        public static EventSystem current
        {
            get
            {
                if (_current == null || !_current.IsActive())
                {
                    _current = null;
                    foreach (EventSystem system in FindObjectsOfType<EventSystem>())
                    {
                        if (system != null && system.IsActive())
                        {
                            _current = system;
                            break;
                        }
                    }
                    if (_current == null)
                    {
                        _current = new GameObject("EventSystem").AddComponent<EventSystem>();
                    }
                }
                return _current;
            }
        }

        public GameObject currentSelectedGameObject
        {
            get { return _currentSelected; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (_current == null || !_current.IsActive())
            {
                _current = this;
            }
        }

        protected override void OnDisable()
        {
            if (_current == this)
            {
                _current = null;
            }
            base.OnDisable();
        }

        public bool IsPointerOverGameObject()
        {
            return false;
        }

        public void SetSelectedGameObject(GameObject selected)
        {
            SetSelectedGameObject(selected, new BaseEventData(this));
        }

        /// <summary>
        /// Sends OnDeselect to the old selection and OnSelect to the new one, as Unity does.
        /// </summary>
        public void SetSelectedGameObject(GameObject selected, BaseEventData pointer)
        {
            if (_selectionGuard)
            {
                Debug.LogError("Attempting to select " + (selected != null ? selected.name : "null") + " while already selecting an object.");
                return;
            }

            _selectionGuard = true;
            try
            {
                if (selected == null)
                {
                    selected = null;
                }
                if (selected == _currentSelected)
                {
                    return;
                }
                ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.deselectHandler);
                _currentSelected = selected;
                ExecuteEvents.Execute(_currentSelected, pointer, ExecuteEvents.selectHandler);
            }
            finally
            {
                _selectionGuard = false;
            }
        }
    }
}
