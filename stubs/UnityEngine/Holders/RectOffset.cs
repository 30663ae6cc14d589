// Stand-in for UnityEngine.RectOffset: the padding of a layout group.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Keeps the four padding sides as plain serialized fields; horizontal and vertical sum
    /// opposite sides.
    /// </summary>
    [Serializable]
    public class RectOffset
    {
        [SerializeField]
        private int _left;
        [SerializeField]
        private int _right;
        [SerializeField]
        private int _top;
        [SerializeField]
        private int _bottom;

        public RectOffset()
        {
        }

        public int left
        {
            get { return _left; }
            set { _left = value; }
        }

        public int right
        {
            get { return _right; }
            set { _right = value; }
        }

        public int top
        {
            get { return _top; }
            set { _top = value; }
        }

        public int bottom
        {
            get { return _bottom; }
            set { _bottom = value; }
        }

        public int horizontal
        {
            get { return _left + _right; }
        }

        public int vertical
        {
            get { return _top + _bottom; }
        }
    }
}
