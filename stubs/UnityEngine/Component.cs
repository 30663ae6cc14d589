// Stand-in for UnityEngine.Component: a part of a GameObject; its lookups go through the GameObject.
namespace UnityEngine
{
    /// <summary>
    /// Unity's Component also has tag, CompareTag, GetComponentInParent, BroadcastMessage and
    /// SendMessageUpwards, which this stub lacks; its lookups below throw NullReferenceException on
    /// a component with no GameObject.
    /// </summary>
    public class Component : Object
    {
        internal GameObject _gameObject;

        public GameObject gameObject
        {
            get { return _gameObject; }
        }

        public Transform transform
        {
            get { return _gameObject != null ? _gameObject._transform : null; }
        }

        internal override string GetNameInternal()
        {
            return _gameObject != null ? _gameObject.name : base.GetNameInternal();
        }

        internal override void SetNameInternal(string value)
        {
            if (_gameObject != null)
            {
                _gameObject.name = value;
            }
            else
            {
                base.SetNameInternal(value);
            }
        }

        public T GetComponent<T>()
        {
            return _gameObject.GetComponent<T>();
        }

        public T[] GetComponents<T>()
        {
            return _gameObject.GetComponents<T>();
        }

        public T GetComponentInChildren<T>()
        {
            return _gameObject.GetComponentInChildren<T>();
        }

        public T[] GetComponentsInChildren<T>()
        {
            return _gameObject.GetComponentsInChildren<T>();
        }

        public void SendMessage(string methodName, object value = null, SendMessageOptions options = SendMessageOptions.RequireReceiver)
        {
            _gameObject.SendMessage(methodName, value, options);
        }
    }
}
