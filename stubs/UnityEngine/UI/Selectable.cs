// Stand-in for UnityEngine.UI.Selectable (Unity's uGUI): a UI element that can be selected and navigated
// between. Explicit navigation answers the set neighbours; automatic navigation picks the nearest active,
// interactable Selectable in the direction, by position, as Unity does.
using System.Collections.Generic;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Selectable : UIBehaviour, IMoveHandler, ISelectHandler, IDeselectHandler
    {
        private static readonly List<Selectable> _allSelectables = new List<Selectable>();

        [SerializeField]
        private bool _interactable = true;
        [SerializeField]
        private Navigation _navigation = Navigation.defaultNavigation;

        public bool interactable
        {
            get { return _interactable; }
            // In this stub, setting false only stores the flag. Unity also clears the EventSystem
            // selection if this object is selected.
            set { _interactable = value; }
        }

        public Navigation navigation
        {
            get { return _navigation; }
            set { _navigation = value; }
        }

        protected override void OnEnable()
        {
            base.OnEnable();
            if (!_allSelectables.Contains(this))
            {
                _allSelectables.Add(this);
            }
        }

        protected override void OnDisable()
        {
            _allSelectables.Remove(this);
            base.OnDisable();
        }

        /// <summary>
        /// This stub ignores CanvasGroups; Unity also returns false when an enclosing CanvasGroup
        /// blocks interaction.
        /// </summary>
        public virtual bool IsInteractable()
        {
            return _interactable;
        }

        public virtual void Select()
        {
            // This stub does not check for a missing EventSystem.current. Unity returns without
            // selecting when there is none.
            EventSystem.current.SetSelectedGameObject(gameObject);
        }

        /// <summary>
        /// This is empty in this stub; Unity updates the selection state and its visual transition
        /// here.
        /// </summary>
        public virtual void OnSelect(BaseEventData eventData)
        {
        }

        public virtual void OnDeselect(BaseEventData eventData)
        {
        }

        public virtual void OnMove(AxisEventData eventData)
        {
            switch (eventData.moveDir)
            {
                case MoveDirection.Right:
                    Navigate(FindSelectableOnRight());
                    break;
                case MoveDirection.Up:
                    Navigate(FindSelectableOnUp());
                    break;
                case MoveDirection.Left:
                    Navigate(FindSelectableOnLeft());
                    break;
                case MoveDirection.Down:
                    Navigate(FindSelectableOnDown());
                    break;
            }
        }

        public virtual Selectable FindSelectableOnLeft()
        {
            if (_navigation.mode == Navigation.Mode.Explicit)
            {
                return _navigation.selectOnLeft;
            }
            // This stub scores by transform positions along a fixed world axis. Unity measures
            // from the rect edge and turns the axis by the object's rotation.
            return (_navigation.mode & Navigation.Mode.Horizontal) != 0 ? FindSelectable(new Vector3(-1, 0, 0)) : null;
        }

        public virtual Selectable FindSelectableOnRight()
        {
            if (_navigation.mode == Navigation.Mode.Explicit)
            {
                return _navigation.selectOnRight;
            }
            return (_navigation.mode & Navigation.Mode.Horizontal) != 0 ? FindSelectable(new Vector3(1, 0, 0)) : null;
        }

        public virtual Selectable FindSelectableOnUp()
        {
            if (_navigation.mode == Navigation.Mode.Explicit)
            {
                return _navigation.selectOnUp;
            }
            return (_navigation.mode & Navigation.Mode.Vertical) != 0 ? FindSelectable(new Vector3(0, 1, 0)) : null;
        }

        public virtual Selectable FindSelectableOnDown()
        {
            if (_navigation.mode == Navigation.Mode.Explicit)
            {
                return _navigation.selectOnDown;
            }
            return (_navigation.mode & Navigation.Mode.Vertical) != 0 ? FindSelectable(new Vector3(0, -1, 0)) : null;
        }

        /// <summary>
        /// The Selectable whose position lies most nearly in direction dir from this one: the largest
        /// (distance along dir) / (distance squared), among those in front of this one.
        /// </summary>
        private Selectable FindSelectable(Vector3 dir)
        {
            _allSelectables.RemoveAll(s => s == null);
            Vector3 position = transform.position;
            float bestScore = float.NegativeInfinity;
            Selectable best = null;
            foreach (Selectable candidate in _allSelectables)
            {
                if (candidate == null || candidate == this || !candidate.IsInteractable() || !candidate.IsActive()
                    || candidate._navigation.mode == Navigation.Mode.None)
                {
                    continue;
                }
                Vector3 offset = candidate.transform.position - position;
                float along = dir.x * offset.x + dir.y * offset.y + dir.z * offset.z;
                if (along <= 0)
                {
                    continue;
                }
                float score = along / (offset.x * offset.x + offset.y * offset.y + offset.z * offset.z);
                if (score > bestScore)
                {
                    bestScore = score;
                    best = candidate;
                }
            }
            return best;
        }

        private void Navigate(Selectable target)
        {
            if (target != null && target.IsActive())
            {
                target.Select();
            }
        }
    }
}
