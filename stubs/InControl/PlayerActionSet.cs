// Stand-in for InControl: action sets and actions that hold their bindings. No input device is present
// in the stand-in, so no action is ever pressed, axes read 0 and the last input type never changes.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public abstract class PlayerActionSet
    {
        private readonly List<PlayerAction> _actions = new List<PlayerAction>();

        protected PlayerActionSet()
        {
            Enabled = true;
        }

        public bool Enabled { get; set; }

        /// <summary>Raised when input switches between devices, keyboard and mouse; never, without devices.</summary>
        public event Action<BindingSourceType> OnLastInputTypeChanged;

        protected PlayerAction CreatePlayerAction(string name)
        {
            var action = new PlayerAction(name);
            _actions.Add(action);
            return action;
        }

        protected PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negativeAction, PlayerAction positiveAction)
        {
            return new PlayerOneAxisAction(negativeAction, positiveAction);
        }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeXAction, PlayerAction positiveXAction,
            PlayerAction negativeYAction, PlayerAction positiveYAction)
        {
            return new PlayerTwoAxisAction(negativeXAction, positiveXAction, negativeYAction, positiveYAction);
        }
    }

    public class PlayerAction
    {
        private readonly string _name;
        private readonly List<object> _defaultBindings = new List<object>();

        internal PlayerAction(string name)
        {
            _name = name;
        }

        public void AddDefaultBinding(InputControlType control)
        {
            _defaultBindings.Add(control);
        }

        public void AddDefaultBinding(Mouse control)
        {
            _defaultBindings.Add(control);
        }

        public void AddDefaultBinding(params Key[] keys)
        {
            _defaultBindings.Add(keys);
        }

        /// <summary>Held this frame: no bound device exists, so never.</summary>
        public bool IsPressed
        {
            get { return false; }
        }

        /// <summary>Went down this frame: never, without devices.</summary>
        public bool WasPressed
        {
            get { return false; }
        }

        internal float Value
        {
            get { return IsPressed ? 1f : 0f; }
        }

        public static implicit operator bool(PlayerAction action)
        {
            return action != null && action.IsPressed;
        }
    }

    public class PlayerOneAxisAction
    {
        private readonly PlayerAction _negative;
        private readonly PlayerAction _positive;

        internal PlayerOneAxisAction(PlayerAction negativeAction, PlayerAction positiveAction)
        {
            _negative = negativeAction;
            _positive = positiveAction;
        }

        public float Value
        {
            get { return _positive.Value - _negative.Value; }
        }
    }

    public class PlayerTwoAxisAction
    {
        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            Left = negativeX;
            Right = positiveX;
            Down = negativeY;
            Up = positiveY;
        }

        public PlayerAction Left { get; private set; }
        public PlayerAction Right { get; private set; }
        public PlayerAction Up { get; private set; }
        public PlayerAction Down { get; private set; }

        public Vector2 Value
        {
            get { return new Vector2(Right.Value - Left.Value, Up.Value - Down.Value); }
        }
    }
}
