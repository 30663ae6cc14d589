// Stand-in for Panda BT (behaviour-tree plug-in): the node kinds of the interpreter. A node ticked while it
// is not running starts over (its children back to Ready); composites stop early when the tree is Reset
// from inside a task.
using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

namespace Panda
{
    internal abstract class BTNode
    {
        public readonly List<BTNode> Children = new List<BTNode>();
        public Status Status = Status.Ready;
        public PandaBehaviour Owner;
        public int Line;

        public Status Tick()
        {
            if (Status != Status.Running)
            {
                Restart();
            }
            Status = DoTick();
            return Status;
        }

        public virtual void Reset()
        {
            Status = Status.Ready;
        }

        protected virtual void Restart()
        {
            foreach (BTNode child in Children)
            {
                child.Status = Status.Ready;
            }
        }

        protected bool Aborted
        {
            get { return Owner.ResetRequested; }
        }

        protected abstract Status DoTick();
    }

    internal sealed class BTTree : BTNode
    {
        public string Name;

        protected override Status DoTick()
        {
            return Children.Count > 0 ? Children[0].Tick() : Status.Failed;
        }
    }

    internal sealed class BTTreeRef : BTNode
    {
        public string Name;
        public BTTree Target;

        protected override Status DoTick()
        {
            return Target != null ? Target.Tick() : Status.Failed;
        }

        protected override void Restart()
        {
            if (Target != null)
            {
                Target.Status = Status.Ready;
            }
        }
    }

    /// <summary>
    /// A sequence (stops at the first child that fails) or a fallback (stops at the first child
    /// that succeeds); running through all children gives the other status.
    /// </summary>
    internal sealed class BTComposite : BTNode
    {
        private readonly Status _stopOn;
        private int _index;

        public BTComposite(Status stopOn)
        {
            _stopOn = stopOn;
        }

        public override void Reset()
        {
            base.Reset();
            _index = 0;
        }

        protected override void Restart()
        {
            base.Restart();
            _index = 0;
        }

        protected override Status DoTick()
        {
            while (_index < Children.Count)
            {
                Status s = Children[_index].Tick();
                if (Aborted || s == Status.Running)
                {
                    return Status.Running;
                }
                if (s == _stopOn)
                {
                    return _stopOn;
                }
                _index++;
            }
            return _stopOn == Status.Failed ? Status.Succeeded : Status.Failed;
        }
    }

    internal sealed class BTNot : BTNode
    {
        protected override Status DoTick()
        {
            Status s = Children[0].Tick();
            if (s == Status.Succeeded)
            {
                return Status.Failed;
            }
            if (s == Status.Failed)
            {
                return Status.Succeeded;
            }
            return s;
        }
    }

    /// <summary>while condition action: checks the condition every tick and runs the action while it holds.</summary>
    internal sealed class BTWhile : BTNode
    {
        protected override Status DoTick()
        {
            Status condition = Children[0].Tick();
            if (Aborted || condition == Status.Running)
            {
                return Status.Running;
            }
            if (condition == Status.Failed)
            {
                Children[1].Status = Status.Ready;
                return Status.Failed;
            }
            return Children[1].Tick();
        }
    }

    /// <summary>repeat: runs the child again each tick until it fails; repeat n: succeeds after n successes.</summary>
    internal sealed class BTRepeat : BTNode
    {
        public int Count;
        private int _done;

        public override void Reset()
        {
            base.Reset();
            _done = 0;
        }

        protected override void Restart()
        {
            base.Restart();
            _done = 0;
        }

        protected override Status DoTick()
        {
            while (true)
            {
                Status s = Children[0].Tick();
                if (Aborted || s == Status.Running)
                {
                    return Status.Running;
                }
                if (s == Status.Failed)
                {
                    return Status.Failed;
                }
                _done++;
                if (Count <= 0)
                {
                    return Status.Running;
                }
                if (_done >= Count)
                {
                    return Status.Succeeded;
                }
            }
        }
    }

    /// <summary>A call of a [Task] method: a bool method succeeds or fails at once, a void method runs until
    /// it calls Task.current.Succeed() or Fail().</summary>
    internal sealed class BTTask : BTNode
    {
        public string Name;
        public object Target;
        public MethodInfo Method;
        public object[] Arguments;
        public Status? Constant;
        private readonly Task _task = new Task();
        private bool _starting;

        protected override void Restart()
        {
            _starting = true;
        }

        protected override Status DoTick()
        {
            if (Constant.HasValue)
            {
                return Constant.Value;
            }
            if (Method == null)
            {
                return Status.Failed;
            }

            Task previous = Task.current;
            Task.current = _task;
            _task.isStarting = _starting;
            _task.Result = Status.Running;
            _starting = false;
            try
            {
                object result = Method.Invoke(Target, Arguments);
                if (Method.ReturnType == typeof(bool))
                {
                    return (bool)result ? Status.Succeeded : Status.Failed;
                }
                return _task.Result;
            }
            catch (TargetInvocationException e)
            {
                Debug.LogError("Task " + Name + ": " + (e.InnerException ?? e));
                return Status.Failed;
            }
            finally
            {
                _task.isStarting = false;
                Task.current = previous;
            }
        }
    }
}
