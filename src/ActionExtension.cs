/*
 * Null-safe invocation for events and callbacks: SafeInvoke calls the delegate when it has a
 * target list and does nothing when it is null, so an event with no subscriber or an omitted
 * callback needs no check at the call site.
 */
using System;

namespace Derelicts
{
    public static class ActionExtension
    {
        public static void SafeInvoke(this Action action)
        {
            if (action != null)
            {
                action();
            }
        }

        public static void SafeInvoke<T1>(this Action<T1> action, T1 arg1)
        {
            if (action != null)
            {
                action(arg1);
            }
        }

        public static void SafeInvoke<T1, T2>(this Action<T1, T2> action, T1 arg1, T2 arg2)
        {
            if (action != null)
            {
                action(arg1, arg2);
            }
        }

        public static void SafeInvoke<T1, T2, T3>(this Action<T1, T2, T3> action, T1 arg1, T2 arg2, T3 arg3)
        {
            if (action != null)
            {
                action(arg1, arg2, arg3);
            }
        }

        public static void SafeInvoke<T1, T2, T3, T4>(this Action<T1, T2, T3, T4> action, T1 arg1, T2 arg2, T3 arg3, T4 arg4)
        {
            if (action != null)
            {
                action(arg1, arg2, arg3, arg4);
            }
        }
    }
}
