// Stand-in for UnityEngine.Serialization.FormerlySerializedAsAttribute: an old name under which a field's
// value may still be found in asset data (the asset loader honours it).
using System;

namespace UnityEngine.Serialization
{
    [AttributeUsage(AttributeTargets.Field, AllowMultiple = true, Inherited = false)]
    public class FormerlySerializedAsAttribute : Attribute
    {
        private readonly string _oldName;

        public FormerlySerializedAsAttribute(string oldName)
        {
            _oldName = oldName;
        }

        public string oldName
        {
            get { return _oldName; }
        }
    }
}
