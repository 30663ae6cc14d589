// Stand-in for InControl: action sets and actions that hold their bindings. An action is pressed while its set
// is enabled and a key or mouse button bound to it is pressed in the engine's Input stand-in; no device
// (gamepad) is present, so device bindings and the mouse's movement and wheel never press, and the last input
// type never changes.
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
            var action = new PlayerAction(name, this);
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
        private readonly PlayerActionSet _owner;
        private readonly List<object> _defaultBindings = new List<object>();

        internal PlayerAction(string name, PlayerActionSet owner)
        {
            _name = name;
            _owner = owner;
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

        /// <summary>Held this frame: the set is enabled and a bound key combination or mouse button is held.</summary>
        public bool IsPressed
        {
            get { return _owner.Enabled && _defaultBindings.Exists(b => IsBindingDown(b, Input.GetKey, Input.GetMouseButton)); }
        }

        /// <summary>Went down this frame: the set is enabled and a bound key combination or mouse button went down.</summary>
        public bool WasPressed
        {
            get { return _owner.Enabled && _defaultBindings.Exists(b => IsBindingDown(b, Input.GetKeyDown, Input.GetMouseButtonDown)); }
        }

        private static bool IsBindingDown(object binding, Func<KeyCode, bool> key, Func<int, bool> mouseButton)
        {
            Key[] keys = binding as Key[];
            if (keys != null)
            {
                // The bound keys are Shift (read as the left shift key) and Escape.
                return Array.TrueForAll(keys, k => key(k == Key.Shift ? KeyCode.LeftShift : KeyCode.Escape));
            }
            if (binding is Mouse)
            {
                switch ((Mouse)binding)
                {
                    case Mouse.LeftButton:
                        return mouseButton(0);
                    case Mouse.RightButton:
                        return mouseButton(1);
                    case Mouse.MiddleButton:
                        return mouseButton(2);
                }
            }
            return false;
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
