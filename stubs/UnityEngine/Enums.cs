// Stand-ins for the engine-core enums the game uses (values as in Unity).
using System;

namespace UnityEngine
{
    [Flags]
    public enum HideFlags
    {
        HideAndDontSave = 61,
    }

    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1,
    }

    public enum LogType
    {
        Error = 0,
        Warning = 2,
        Log = 3,
        Exception = 4,
    }
}
