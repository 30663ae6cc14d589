// Stand-in for Panda BT (behaviour-tree plug-in): [Task] marks a method that scripts may call by name; while
// such a method runs, Task.current is the running task, through which a long (void) task ends itself.
using System;

namespace Panda
{
    [AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
    public class Task : Attribute
    {
        public static Task current { get; internal set; }

        /// <summary>True on the first tick of the task since it (re)started.</summary>
        public bool isStarting { get; internal set; }

        internal Status Result { get; set; }

        public void Succeed()
        {
            Result = Status.Succeeded;
        }

        public void Fail()
        {
            Result = Status.Failed;
        }
    }
}
