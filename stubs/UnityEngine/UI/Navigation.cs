// Stand-in for UnityEngine.UI.Navigation (Unity's uGUI): how a Selectable finds its neighbours.
using System;

namespace UnityEngine.UI
{
    public struct Navigation
    {
        [Flags]
        public enum Mode
        {
            None = 0,
            Horizontal = 1,
            Vertical = 2,
            Automatic = 3,
            Explicit = 4
        }

        [SerializeField]
        private Mode _mode;
        [SerializeField]
        private Selectable _selectOnUp;
        [SerializeField]
        private Selectable _selectOnDown;
        [SerializeField]
        private Selectable _selectOnLeft;
        [SerializeField]
        private Selectable _selectOnRight;

        public Mode mode
        {
            get { return _mode; }
            set { _mode = value; }
        }

        public Selectable selectOnUp
        {
            get { return _selectOnUp; }
            set { _selectOnUp = value; }
        }

        public Selectable selectOnDown
        {
            get { return _selectOnDown; }
            set { _selectOnDown = value; }
        }

        public Selectable selectOnLeft
        {
            get { return _selectOnLeft; }
            set { _selectOnLeft = value; }
        }

        public Selectable selectOnRight
        {
            get { return _selectOnRight; }
            set { _selectOnRight = value; }
        }

        public static Navigation defaultNavigation
        {
            get
            {
                var navigation = new Navigation();
                navigation._mode = Mode.Automatic;
                return navigation;
            }
        }
    }
}
