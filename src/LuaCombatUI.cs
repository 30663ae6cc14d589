/*
 * The CombatUI table card scripts use to ask the player for choices while a card plays: pick one
 * unit or a group of units with the combat target selectors, pick cards from a list of cards,
 * pick an entry of a list box, and show a prompt or status lines. Every choice is asynchronous:
 * the script passes a Lua function that is called with the outcome (a script that waits this way
 * queues its action and ends it with Combat.EndAction). A unit whose controller chooses its own
 * targets (AI, fear, confusion) gets them at once instead of the selector. Selector options come
 * in a table with the keys team (a CombatTeam value), units, minions (booleans) and adjacent (a number). A script that
 * sets CombatUI.OnSelectionChanged to a function hears every change of the hovered selection,
 * with the list of units (empty when nothing is selected).
 *
 *   CombatUI.SelectUnit(function(ok, units) ... end, { team = CombatTeam.Enemy })
 *   CombatUI.SelectUnits(callback, { team = CombatTeam.Enemy, adjacent = 1 })
 *   CombatUI.UpdateSelection({ adjacent = 2 })      -- new options for the running selection
 *   CombatUI.GetSelectedUnits()                      -- the units of the last accepted selection
 *   CombatUI.SelectCards(cards, max, function(ok, indices) ... end)   -- 1-based indices
 *   CombatUI.ShowListBox(title, { "A", "B" }, function(index) ... end) -- 1-based index
 *   CombatUI.SetCardPrompt(text)
 *   local id = CombatUI.AddStatusText(text); CombatUI.UpdateStatusText(id, text); CombatUI.RemoveStatusText(id)
 */
using System.Collections.Generic;
using System.Linq;
using Language.Lua;
using UnityEngine;

namespace Derelicts
{
    public static class LuaCombatUI
    {
        private const string SelectionChangedName = "OnSelectionChanged";

        private static LuaTable _combatUITable;

        public static void Create(LuaTable environment)
        {
            _combatUITable = new LuaTable();
            _combatUITable.Register("SelectUnit", SelectUnit);
            _combatUITable.Register("SelectUnits", SelectUnits);
            _combatUITable.Register("UpdateSelection", UpdateSelection);
            _combatUITable.Register("GetSelectedUnits", GetSelectedUnits);
            _combatUITable.Register("SelectCards", SelectCards);
            _combatUITable.Register("ShowListBox", ShowListBox);
            _combatUITable.Register("SetCardPrompt", SetCardPrompt);
            _combatUITable.Register("AddStatusText", AddStatusText);
            _combatUITable.Register("UpdateStatusText", UpdateStatusText);
            _combatUITable.Register("RemoveStatusText", RemoveStatusText);
            environment.SetNameValue("CombatUI", _combatUITable);
        }

        /// <summary>
        /// Hands the new selection to the function a script stored in CombatUI.OnSelectionChanged.
        /// </summary>
        public static void OnSelectionChanged(List<CombatUnit> units)
        {
            if (_combatUITable == null)
            {
                return;
            }

            LuaFunction handler = _combatUITable.GetValue(SelectionChangedName) as LuaFunction;
            if (handler != null)
            {
                handler.Invoke(UnitList(units));
            }
        }

        // CombatUI.SelectUnit(callback, options)
        private static LuaValue SelectUnit(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombatUI", "SelectUnit", false, args, typeof(LuaFunction)))
            {
                return LuaNil.Nil;
            }

            if (!AnswerWithControllerTargets((LuaFunction)args[0], true))
            {
                CombatUIManager.Instance.SelectUnit(SelectionCallback((LuaFunction)args[0]), ParseOptions(args, 1));
            }
            return LuaNil.Nil;
        }

        // CombatUI.SelectUnits(callback, options)
        private static LuaValue SelectUnits(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombatUI", "SelectUnits", false, args, typeof(LuaFunction)))
            {
                return LuaNil.Nil;
            }

            if (!AnswerWithControllerTargets((LuaFunction)args[0], false))
            {
                CombatUIManager.Instance.SelectUnits(SelectionCallback((LuaFunction)args[0]), ParseOptions(args, 1));
            }
            return LuaNil.Nil;
        }

        // CombatUI.UpdateSelection(options)
        private static LuaValue UpdateSelection(LuaValue[] args)
        {
            TargetSelector selector = CombatUIManager.Instance.ActiveSelector;
            if (selector != null)
            {
                selector.UpdateParameters(ParseOptions(args, 0));
            }
            return LuaNil.Nil;
        }

        // CombatUI.GetSelectedUnits()
        private static LuaValue GetSelectedUnits(LuaValue[] args)
        {
            return UnitList(CombatUIManager.Instance.GetLastSelectorTargets());
        }

        // CombatUI.SelectCards(cards, maxCards, callback)
        private static LuaValue SelectCards(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombatUI", "SelectCards", false, args, typeof(LuaTable), typeof(LuaNumber), typeof(LuaFunction)))
            {
                return LuaNil.Nil;
            }

            var cards = new List<Card>();
            IEnumerable<LuaValue> values = ((LuaTable)args[0]).ListValues;
            if (values != null)
            {
                foreach (LuaValue value in values)
                {
                    Card card = value.Value as Card;
                    if (card == null)
                    {
                        Debug.LogError("LuaCombatUI.SelectCards: invalid card in list");
                        return LuaNil.Nil;
                    }
                    cards.Add(card);
                }
            }

            int maxCards = (int)((LuaNumber)args[1]).Number;
            LuaFunction callback = (LuaFunction)args[2];
            CombatUIManager.Instance.SelectCards(cards.ToArray(), maxCards, (ok, indices) =>
            {
                var selected = new LuaTable();
                if (indices != null)
                {
                    foreach (int index in indices)
                    {
                        selected.AddValue(new LuaNumber(index + 1));
                    }
                }
                callback.Invoke(LuaBoolean.From(ok), selected);
            });
            return LuaNil.Nil;
        }

        // CombatUI.ShowListBox(title, entries, callback)
        private static LuaValue ShowListBox(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombatUI", "ShowListBox", false, args, typeof(LuaString), typeof(LuaTable), typeof(LuaFunction)))
            {
                return LuaNil.Nil;
            }

            string title = ((LuaString)args[0]).Text;
            IEnumerable<LuaValue> values = ((LuaTable)args[1]).ListValues;
            List<string> entries = values == null ? new List<string>() : values.Select(v => v.ToString()).ToList();
            LuaFunction callback = (LuaFunction)args[2];
            CombatUIManager.Instance.ShowListBox(title, entries, index => callback.Invoke(new LuaNumber(index)));
            return LuaNil.Nil;
        }

        // CombatUI.SetCardPrompt(text); nil clears the prompt
        private static LuaValue SetCardPrompt(LuaValue[] args)
        {
            CombatUIManager.Instance.SetCardPrompt(args.Length > 0 && args[0] is LuaString ? ((LuaString)args[0]).Text : null);
            return LuaNil.Nil;
        }

        // CombatUI.AddStatusText(text) returns the line's id
        private static LuaValue AddStatusText(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombatUI", "AddStatusText", false, args, typeof(LuaString)))
            {
                return LuaNil.Nil;
            }

            return new LuaNumber(CombatUIManager.Instance.AddStatusText(((LuaString)args[0]).Text));
        }

        // CombatUI.UpdateStatusText(id, text)
        private static LuaValue UpdateStatusText(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombatUI", "UpdateStatusText", false, args, typeof(LuaNumber), typeof(LuaString)))
            {
                return LuaNil.Nil;
            }

            CombatUIManager.Instance.UpdateStatusText((int)((LuaNumber)args[0]).Number, ((LuaString)args[1]).Text);
            return LuaNil.Nil;
        }

        // CombatUI.RemoveStatusText(id)
        private static LuaValue RemoveStatusText(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombatUI", "RemoveStatusText", false, args, typeof(LuaNumber)))
            {
                return LuaNil.Nil;
            }

            CombatUIManager.Instance.RemoveStatusText((int)((LuaNumber)args[0]).Number);
            return LuaNil.Nil;
        }

        /// <summary>
        /// A unit whose controller picks the targets itself (an AI unit's tree, a feared or
        /// confused player unit) answers the selection at once with them: the first for a single
        /// target. Otherwise the card waits for the player's choice, so its action becomes async
        /// and the callback ends it with Combat.EndAction. False when the selector must ask.
        /// </summary>
        private static bool AnswerWithControllerTargets(LuaFunction callback, bool single)
        {
            CombatUnit unit = CombatManager.Instance.GetCurrentUnit();
            List<CombatUnit> targets = unit != null && unit.Controller != null ? unit.Controller.GetCardTargets() : null;
            if (targets == null || targets.Count == 0)
            {
                CombatManager.Instance.SetAsyncAction();
                return false;
            }

            var chosen = single ? targets.Take(1).ToList() : targets.ToList();
            CombatUIManager.Instance.SetSelectorTargets(chosen);
            callback.Invoke(LuaBoolean.True, UnitList(chosen));
            return true;
        }

        private static TargetSelectorDelegate SelectionCallback(LuaFunction callback)
        {
            return result => callback.Invoke(LuaBoolean.From(result.isValid), UnitList(result.units));
        }

        /// <summary>
        /// The selector options in args[index], or null when there is no option table.
        /// </summary>
        private static Dictionary<string, object> ParseOptions(LuaValue[] args, int index)
        {
            if (args.Length <= index || !(args[index] is LuaTable))
            {
                return null;
            }

            LuaTable table = (LuaTable)args[index];
            var options = new Dictionary<string, object>();
            LuaNumber team = table.GetValue("team") as LuaNumber;
            if (team != null)
            {
                options["team"] = (CombatTeam)(int)team.Number;
            }
            LuaNumber adjacent = table.GetValue("adjacent") as LuaNumber;
            if (adjacent != null)
            {
                options["adjacent"] = (int)adjacent.Number;
            }
            LuaBoolean units = table.GetValue("units") as LuaBoolean;
            if (units != null)
            {
                options["units"] = units.GetBooleanValue();
            }
            LuaBoolean minions = table.GetValue("minions") as LuaBoolean;
            if (minions != null)
            {
                options["minions"] = minions.GetBooleanValue();
            }
            return options;
        }

        private static LuaTable UnitList(IEnumerable<CombatUnit> units)
        {
            var list = new LuaTable();
            if (units != null)
            {
                foreach (CombatUnit unit in units)
                {
                    list.AddValue(LuaWrappers.Unit(unit));
                }
            }
            return list;
        }
    }
}
