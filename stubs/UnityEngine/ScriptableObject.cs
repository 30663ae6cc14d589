// Stand-in for UnityEngine.ScriptableObject: a data asset object; CreateInstance constructs one.
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject
        {
            return (T)CreateInstance(typeof(T));
        }

        /// <summary>
        /// Internal here, while Unity's CreateInstance(Type) is public.
        /// </summary>
        internal static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Activator.CreateInstance(type, true);
            Lifecycle.RegisterAsset(so);
            Lifecycle.SendScriptableObjectMessage(so, "Awake");
            Lifecycle.SendScriptableObjectMessage(so, "OnEnable");
            return so;
        }
    }
}
