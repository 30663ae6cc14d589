// Stand-in for UnityEngine.Transform: the hierarchy (parent, ordered children, Find by name or path) and the
// local position/rotation/scale from which the world values are worked out.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Transform : Component, IEnumerable
    {
        internal Transform _parent;
        internal readonly List<Transform> _children = new List<Transform>();
        internal Vector3 _localPosition;
        internal Quaternion _localRotation = Quaternion.identity;
        internal Vector3 _localScale = Vector3.one;

        internal Transform()
        {
        }

        // ---- local values ---------------------------------------------------------------------

        public Vector3 localPosition
        {
            get { return GetLocalPosition(); }
            set { SetLocalPosition(value); }
        }

        internal virtual Vector3 GetLocalPosition()
        {
            return _localPosition;
        }

        internal virtual void SetLocalPosition(Vector3 value)
        {
            _localPosition = value;
        }

        public Quaternion localRotation
        {
            get { return _localRotation; }
            set { _localRotation = value; }
        }

        public Vector3 localScale
        {
            get { return _localScale; }
            set { _localScale = value; }
        }

        // ---- world values ---------------------------------------------------------------------

        public Vector3 position
        {
            get { return _parent == null ? localPosition : _parent.TransformPoint(localPosition); }
            set { localPosition = _parent == null ? value : _parent.InverseTransformPoint(value); }
        }

        public Quaternion rotation
        {
            get { return _parent == null ? _localRotation : _parent.rotation * _localRotation; }
            set { _localRotation = _parent == null ? value : Quaternion.Inverse(_parent.rotation) * value; }
        }

        /// <summary>
        /// This stub has an internal LossyScale made by multiplying local scales up the parent
        /// chain. Unity exposes lossyScale as a public property.
        /// </summary>
        internal Vector3 LossyScale
        {
            get { return _parent == null ? _localScale : Vector3.Scale(_parent.LossyScale, _localScale); }
        }

        /// <summary>
        /// This is read-only in this stub; Unity's up can also be set.
        /// </summary>
        public Vector3 up
        {
            get { return rotation * Vector3.up; }
        }

        public Vector3 TransformPoint(Vector3 point)
        {
            Vector3 p = _localRotation * Vector3.Scale(_localScale, point) + localPosition;
            return _parent == null ? p : _parent.TransformPoint(p);
        }

        public Vector3 InverseTransformPoint(Vector3 point)
        {
            Vector3 p = _parent == null ? point : _parent.InverseTransformPoint(point);
            p = Quaternion.Inverse(_localRotation) * (p - localPosition);
            return new Vector3(Div(p.x, _localScale.x), Div(p.y, _localScale.y), Div(p.z, _localScale.z));
        }

        private static float Div(float a, float b)
        {
            return b == 0f ? 0f : a / b;
        }

        public void Rotate(float xAngle, float yAngle, float zAngle)
        {
            _localRotation = _localRotation * Quaternion.Euler(xAngle, yAngle, zAngle);
        }

        public void Rotate(Vector3 axis, float angle)
        {
            _localRotation = _localRotation * Quaternion.AngleAxis(angle, axis);
        }

        public void Translate(Vector3 translation)
        {
            position += rotation * translation;
        }

        // ---- hierarchy ------------------------------------------------------------------------

        public Transform parent
        {
            get { return _parent; }
        }

        public Transform root
        {
            get
            {
                Transform t = this;
                while (t._parent != null)
                {
                    t = t._parent;
                }
                return t;
            }
        }

        public int childCount
        {
            get { return _children.Count; }
        }

        public Transform GetChild(int index)
        {
            if (index < 0 || index >= _children.Count)
            {
                // This stub throws ArgumentOutOfRangeException; Unity throws a UnityException with
                // this message.
                throw new ArgumentOutOfRangeException(nameof(index), "Transform child out of bounds");
            }
            return _children[index];
        }

        public Transform Find(string n)
        {
            if (n == null)
            {
                return null;
            }
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                if (part.Length == 0)
                {
                    continue;
                }
                Transform next = null;
                foreach (Transform child in t._children)
                {
                    if (child.name == part)
                    {
                        next = child;
                        break;
                    }
                }
                if (next == null)
                {
                    return null;
                }
                t = next;
            }
            return t;
        }

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < _children.Count; i++)
            {
                yield return _children[i];
            }
        }

        public void SetParent(Transform p)
        {
            SetParent(p, true);
        }

        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (ReferenceEquals(p, _parent))
            {
                return;
            }
            for (Transform a = p; a != null; a = a._parent)
            {
                if (ReferenceEquals(a, this))
                {
                    Debug.LogError("SetParent: cannot make an object a child of itself or of its own child");
                    return;
                }
            }
            Vector3 worldPos = position;
            Quaternion worldRot = rotation;
            Vector3 worldScale = LossyScale;

            DetachFromParent();
            _parent = p;
            if (p != null)
            {
                p._children.Add(this);
            }
            else
            {
                Lifecycle.AddRoot(_gameObject);
            }

            if (worldPositionStays)
            {
                rotation = worldRot;
                if (p != null)
                {
                    Vector3 ps = p.LossyScale;
                    _localScale = new Vector3(Div(worldScale.x, ps.x), Div(worldScale.y, ps.y), Div(worldScale.z, ps.z));
                }
                else
                {
                    _localScale = worldScale;
                }
                position = worldPos;
            }
            Lifecycle.RefreshTree(_gameObject);
        }

        internal void DetachFromParent()
        {
            if (_parent != null)
            {
                Lifecycle.RemoveRef(_parent._children, this);
            }
            else
            {
                Lifecycle.RemoveRoot(_gameObject);
            }
            _parent = null;
        }

        private List<Transform> SiblingList()
        {
            return _parent != null ? _parent._children : Lifecycle.RootTransforms();
        }

        public int GetSiblingIndex()
        {
            return Lifecycle.IndexOfRef(SiblingList(), this);
        }

        public void SetSiblingIndex(int index)
        {
            List<Transform> list = SiblingList();
            if (!Lifecycle.RemoveRef(list, this))
            {
                return;
            }
            if (index < 0)
            {
                index = 0;
            }
            if (index > list.Count)
            {
                index = list.Count;
            }
            list.Insert(index, this);
        }

        public void SetAsFirstSibling()
        {
            SetSiblingIndex(0);
        }

        public void SetAsLastSibling()
        {
            SetSiblingIndex(int.MaxValue);
        }
    }
}
