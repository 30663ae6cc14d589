/*
 * Represents one timed effect on a combat unit, driven by Lua callbacks. Each Tick runs the tick
 * callback, counts TurnsLeft down and, on reaching zero, cancels. Cancelling runs the cancel
 * callback, posts the end event, removes registered Lua event callbacks, cleans up the view and
 * detaches the effect from the unit. A TurnsLeft of -1 never expires through ticking.
 */
using System.Collections.Generic;
using Language.Lua;
using PixelCrushers.DialogueSystem;

namespace Derelicts
{
    public class UnitEffect : ITickEffect
    {
        public CombatUnit Owner { get; set; } 
        public CombatUnit unit;
        public string effectResourceName;
        public int TurnsLeft { get; set; }
        public LuaFunction onTick;
        public LuaFunction onCancel;
        public UnitEffectView view;
        public Card card;
        /// <summary>
        /// When set, the next Tick skips the decrement, and Tick then clears it again.
        /// </summary>
        public bool FreeTick { get; set; }
        public string CardName { get; private set; }
        public StatFlags flags;
        public StatusIconType iconType;
        public string description;
        
        List<int> _luaCallbackIds;
        public LuaUserdata luaEffect;
        
        /// <summary>
        /// CardName comes from the card being resolved, else from the current ability, else it is
        /// empty; a view is spawned only for a non-empty resource name.
        /// </summary>
        public UnitEffect(CombatUnit u, string resource, int turns, LuaFunction tickCallback, LuaFunction cancelCallback, StatFlags statFlags)
        {
            unit = u;
            effectResourceName = resource;
            TurnsLeft = turns;
            onTick = tickCallback;
            onCancel = cancelCallback;
            card = CombatManager.Instance.GetCurrentCard();

            if (card != null)
            {
                CardName = card.Name;
            }
            else if (LuaWrappers.GetCurrentAbility() != null)
            {
                CardName = LuaWrappers.GetCurrentAbility().Name;
            }
            else
            {
                CardName = string.Empty;
            }
            flags = statFlags;
            _luaCallbackIds = new List<int>();

            if (!string.IsNullOrEmpty(effectResourceName))
            {
                SetEffectPrefab(effectResourceName);
            }
        }

        internal void AddCallback(int id)
        {
            _luaCallbackIds.Add(id);
        }

        /// <summary>
        /// Cleans up any existing view first, so the effect holds at most one view.
        /// </summary>
        public void SetEffectPrefab(string prefabName)
        {
            if (view != null)
            {
                view.Cleanup();
            }
            view = UnitEffectView.CreateEffect(prefabName, unit);
        }

        public void SetIcon(StatusIconType icon)
        {
            iconType = icon;
            unit.View.HUD.Icons.SetIcon(this, iconType);
        }

        public void SetDescription(string desc)
        {
            description = desc;
        }

        /// <summary>
        /// The tick callback runs only once luaEffect is set. With TurnsLeft 2, Tick returns true
        /// at 1, then cancels and returns false at 0. With FreeTick set and TurnsLeft 1, TurnsLeft
        /// stays 1. The tick event is posted before any cancel.
        /// </summary>
        public bool Tick()
        {
            if (luaEffect != null && onTick != null)
            {
                onTick.Invoke(new LuaValue[] { luaEffect });
            }
            if (TurnsLeft == -1)
            {
                Events.PostEffectTick(this);
                return true;
            }
            if (!FreeTick)
            {
                TurnsLeft--;
            }
            FreeTick = false;
            Events.PostEffectTick(this);
            if (TurnsLeft <= 0)
            {
                CancelEffect();
                return false;
            }
            return true;
        }

        public bool IsPositive()
        {
            return (flags & StatFlags.PositiveEffect) > 0;
        }

        public bool IsNegative()
        {
            return (flags & StatFlags.NegativeEffect) > 0;
        }

        public void Cancel()
        {
            CancelEffect();
        }
        
        /// <summary>
        /// Order matters: the cancel callback still sees the live effect, and Lua callbacks and the
        /// view are released before the effect leaves the unit.
        /// </summary>
        public void CancelEffect()
        {
            if (onCancel != null)
            {
                onCancel.Invoke(new LuaValue[] { luaEffect });
            }
            Events.UnitEffectEnded(this);
            foreach (var id in _luaCallbackIds)
            {
                LuaEvents.RemoveCallback(id);
            }
            if (view != null)
            {
                view.Cleanup();
            }
            unit.RemoveEffect(this);
        }
    }
}
