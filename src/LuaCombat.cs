/*
 * Makes combat actions and enum constants callable from Lua scripts. Create must run first: it
 * builds the static Combat table, registers the script functions on it and installs the enum
 * tables in the environment. UpdateCurrentUnit, UpdateCurrentCard and SetCallbackOwner write into
 * that table, so calling them earlier throws on a null table. The current unit, card and callback
 * owner live in static fields shared by every script, and SummonUnit uses the current unit as its
 * summoner. Each registered function checks its Lua arguments, forwards to CombatManager.Instance
 * or Database.Instance and wraps any results through LuaWrappers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using Language.Lua;

namespace Derelicts
{
    public static class LuaCombat
    {
        /// <summary>
        /// Published to scripts as the global Combat; it also holds the Unit, Card, CallbackOwner
        /// and OriginalCard entries kept current by the update methods.
        /// </summary>
        private static LuaTable _combatTable;

        /// <summary>
        /// Set only by UpdateCurrentUnit and passed to CombatManager.SummonUnit as the summoning
        /// unit.
        /// </summary>
        private static CombatUnit _currentUnit;
        private static Card _currentCard;

        /// <summary>
        /// Assigning this field directly leaves the CallbackOwner and OriginalCard table entries
        /// stale; SetCallbackOwner updates all three together.
        /// </summary>
        public static IModifierSource callbackOwner;

        /// <summary>
        /// Each call builds a fresh Combat table, so the Unit, Card and owner entries are missing
        /// until the update methods run again.
        /// </summary>
        public static void Create(LuaTable environment)
        {
            _combatTable = new LuaTable();
            LuaTable cardTable = new LuaTable();

            _combatTable.Register("EndAction", EndAction);
            _combatTable.Register("QueueAction", QueueAction);
            _combatTable.Register("GetUnits", GetUnits);
            _combatTable.Register("GetTurnOrder", GetTurnOrder);
            _combatTable.Register("GetAdjacentUnits", GetAdjacentUnits);
            _combatTable.Register("MoveUnit", MoveUnit);
            _combatTable.Register("SummonUnit", SummonUnit);
            _combatTable.Register("SummonCover", SummonCover);
            _combatTable.Register("AddDefender", AddDefender);
            _combatTable.Register("RemoveDefender", RemoveDefender);
            _combatTable.Register("SetAttackStats", SetAttackStats);
            _combatTable.Register("CreateCard", CreateCard);

            _combatTable.MetaTable = cardTable;

            // Attack and Melee are added after the generated names and take their numbers from
            // DisabledCardType's underlying values, not from CreateEnumTable's position numbering;
            // a matching CardType name is overwritten.
            LuaTable cardTypeTable = CreateEnumTable(typeof(CardType));
            cardTypeTable.SetNameValue("Attack" , new LuaNumber((double)DisabledCardType.Attack));
            cardTypeTable.SetNameValue("Melee", new LuaNumber((double)DisabledCardType.Melee));
            environment.SetNameValue("CardType", cardTypeTable);

            // The flag tables are filled by hand with the raw enum values, so they keep their
            // underlying numbers instead of being renumbered from 1.
            LuaTable statFlagsTable = new LuaTable();
            statFlagsTable.SetNameValue("PositiveEffect", new LuaNumber((double)StatFlags.PositiveEffect));
            statFlagsTable.SetNameValue("NegativeEffect", new LuaNumber((double)StatFlags.NegativeEffect));
            environment.SetNameValue("StatFlags", statFlagsTable);

            LuaTable statModifierFlagsTable = new LuaTable();
            statModifierFlagsTable.SetNameValue("None", new LuaNumber((double)StatModifierFlags.None));
            statModifierFlagsTable.SetNameValue("HideIcon", new LuaNumber((double)StatModifierFlags.HideIcon));
            statModifierFlagsTable.SetNameValue("HideDescription", new LuaNumber((double)StatModifierFlags.HideDescription));
            statModifierFlagsTable.SetNameValue("Temporary", new LuaNumber((double)StatModifierFlags.Temporary));
            environment.SetNameValue("StatModifierFlags", statModifierFlagsTable);

            environment.SetNameValue("StatusIconType", CreateEnumTable(typeof(StatusIconType)));
            environment.SetNameValue("StatType", CreateEnumTable(typeof(StatType)));
            environment.SetNameValue("Modifier", CreateEnumTable(typeof(StatModifierType)));
            environment.SetNameValue("CombatTeam", CreateEnumTable(typeof(CombatTeam)));
            environment.SetNameValue("HitResult", CreateEnumTable(typeof(HitResult)));
            environment.SetNameValue("WeaponType", CreateEnumTable(typeof(WeaponType)));
            environment.SetNameValue("UnitType", CreateEnumTable(typeof(UnitType)));
            environment.SetNameValue("Combat", _combatTable);
        }

        // Creates an enum lua table. Numbers the enum names from 1, skipping a leading "None" entry
        public static LuaTable CreateEnumTable(Type type)
        {
            // Numbers are positions in Enum.GetNames, not the enum's values, so they agree with a
            // direct cast only when the values run contiguously to match. Example: names None,
            // Fire, Ice give Fire = 1, Ice = 2; names Red, Blue give Red = 1, Blue = 2. The type
            // needs at least one name, because GetValue(0) is read unconditionally.
            LuaTable result = new LuaTable();
            Array values = Enum.GetNames(type);
            int offset = values.GetValue(0).Equals("None") ? 1 : 0;

            for (int i = offset; i < values.Length; i++)
            {
                result.SetNameValue(values.GetValue(i).ToString(), new LuaNumber(i + 1 - offset));
            }

            return result;
        }

        public static void UpdateCurrentUnit(CombatUnit unit)
        {
            // The new wrapper replaces Combat.Unit, so scripts see this unit from their next read
            // of that entry.
            _currentUnit = unit;
            _combatTable.SetNameValue("Unit", LuaWrappers.Unit(_currentUnit));
        }

        public static void UpdateCurrentCard(Card card)
        {
            // A card also becomes the callback owner, wrapped in a CardModifier, and null clears
            // the owner, so an owner set earlier through SetCallbackOwner is replaced.
            _currentCard = card;
            _combatTable.SetNameValue("Card", LuaWrappers.Card(_currentCard));

            SetCallbackOwner(card != null ? new CardModifier() { card = card } : null);
        }

        public static void SetCallbackOwner(IModifierSource source)
        {
            // OriginalCard is filled only when the source is a CardModifier; any other source, or
            // null, stores LuaWrappers.Card(null), and a null source leaves CallbackOwner empty.
            callbackOwner = source;
            string description = source != null ? source.Description : string.Empty;
            _combatTable.SetNameValue("CallbackOwner", new LuaString(description));

            CardModifier cardSource = (source as CardModifier);
            Card originalCard = cardSource != null ? cardSource.card : null;
            _combatTable.SetNameValue("OriginalCard", LuaWrappers.Card(originalCard));
        }

        public static string GetCallbackOwnerName()
        {
            return callbackOwner != null ? callbackOwner.Description : string.Empty;
        }

        public static Card GetOriginalCard()
        {
            // Reads the same card that SetCallbackOwner published to scripts as OriginalCard.
            CardModifier cardSource = (callbackOwner as CardModifier);
            return cardSource != null ? cardSource.card : null;
        }

        #region Lua

        private static LuaValue EndAction(LuaValue[] args)
        {
            // Signals CombatManager that the current card has finished, passing the script's
            // boolean straight to CardFinished.
            if (!LuaWrappers.CheckArguments("LuaCombat", "EndAction", false, args, 
                typeof(LuaBoolean))) return LuaNil.Nil;

            LuaBoolean showUnitPanel = args[0] as LuaBoolean;
            if (showUnitPanel == null)
            {
                Debug.LogError("LuaCombat: Invalid parameter for EndAction(), expected boolean");
                return LuaNil.Nil;
            }

            CombatManager.Instance.CardFinished(showUnitPanel.BoolValue);

            return LuaNil.Nil;
        }

        private static LuaValue QueueAction(LuaValue[] args)
        {
            // The argument is optional: a missing or non-number first argument queues with
            // CardType.None. A number is truncated and cast straight to CardType (2.7 becomes 2),
            // so it only matches a CardType entry when CreateEnumTable's numbering lines up with
            // that enum.
            CardType toIgnore = CardType.None;
            if (args.Length > 0)
            {
                LuaNumber type = args[0] as LuaNumber;
                if (type != null)
                {
                    toIgnore = (CardType)(int)type.Number;
                }
            }

            CombatManager.Instance.CardQueued(toIgnore);

            return LuaNil.Nil;
        }

        private static LuaValue GetUnits(LuaValue[] args)
        {
            List<CombatUnit> allUnits = CombatManager.Instance.Units;
            LuaFunction predicate = null;

            // A non-function first argument aborts with nil; no argument returns every unit.
            if (args.Length > 0)
            {
                if (args[0] is LuaFunction)
                {
                    predicate = (LuaFunction)args[0];
                }
                else
                {
                    Debug.LogError("LuaCombat: Invalid parameter for GetUnits(), expected function");
                    return LuaNil.Nil;
                }
            }

            LuaTable result = new LuaTable();
            foreach (CombatUnit unit in allUnits)
            {
                bool predicateResult = true;
                if (predicate != null)
                {
                    LuaValue predicateValue = predicate.Invoke(new LuaValue[] { LuaWrappers.Unit(unit) });
                    // A predicate returning a non-boolean has that unit logged and skipped while
                    // the loop goes on with the rest.
                    if (!(predicateValue is LuaBoolean))
                    {
                        Debug.LogError("LuaCombat: Invalid return value from GetUnits() predicate, expected boolean");
                        continue;
                    }

                    predicateResult = predicateValue.GetBooleanValue();
                }

                if (predicateResult)
                {
                    result.AddValue(LuaWrappers.Unit(unit));
                }
            }

            // No matches yields nil rather than an empty table, so scripts must test for nil
            // before iterating.
            if (result.Length > 0)
            {
                return result;
            }

            return LuaNil.Nil;
        }

        private static LuaValue GetTurnOrder(LuaValue[] args)
        {
            // Unlike GetUnits this returns an empty table when TurnOrder is empty, keeping
            // TurnOrder's order.
            List<CombatUnit> turnOrder = CombatManager.Instance.TurnOrder;

            LuaTable result = new LuaTable();
            foreach (CombatUnit unit in turnOrder)
            {
                result.AddValue(LuaWrappers.Unit(unit));
            }

            return result;
        }

        private static LuaValue GetAdjacentUnits(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombat", "GetAdjacentUnits", false, args, 
                typeof(CombatUnit), typeof(LuaNumber))) return LuaNil.Nil;

            CombatUnit unit = ((LuaUserdata)args[0]).Value as CombatUnit;
            // The direction is truncated to an int and its meaning is left to
            // Battlefield.GetAdjacentUnits.
            int direction = (int)((LuaNumber)args[1]).Number;

            CombatUnit[] adjacent = CombatManager.Instance.Battlefield.GetAdjacentUnits(unit, direction);

            LuaTable result = new LuaTable();
            foreach(CombatUnit adjacentUnit in adjacent)
            {
                result.AddValue(LuaWrappers.Unit(adjacentUnit));
            }

            return result;
        }

        private static LuaValue MoveUnit(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombat", "MoveUnit", false, args,
                typeof(CombatUnit), typeof(LuaNumber))) return LuaNil.Nil;

            CombatUnit toMove = args[0].Value as CombatUnit;
            List<CombatUnit> turnOrder = CombatManager.Instance.TurnOrder;
            int oldIndex = turnOrder.IndexOf(toMove);

            // IndexOf gives -1 for a unit absent from TurnOrder and 0 for the front unit; both are
            // refused, so the unit acting first is never moved.
            if (oldIndex < 1)
            {
                Debug.Log("MoveUnit tried to move a unit that either didn't exist on the current turn or was the first unit: " + toMove.Name);
                return LuaNil.Nil;
            }

            // The script's position is 1-based, and a target after the old slot is decremented so
            // the unit lands just before whichever unit held that position. Example: order
            // A,B,C,D, moving B to 4 gives newIndex 3, then 2; removing B leaves A,C,D and
            // inserting gives A,C,B,D. Moving D to 2 gives newIndex 1 and A,D,B,C. Positions
            // outside 1 to count+1 make Insert throw.
            int newIndex = (int)((LuaNumber)args[1]).Number - 1;

            if (newIndex > oldIndex)
            {
                newIndex--;
            }

            // TurnOrder is edited in place before CombatManager is told through
            // TurnOrderNeedsSorting.
            turnOrder.RemoveAt(oldIndex);
            turnOrder.Insert(newIndex, toMove);
            CombatManager.Instance.TurnOrderNeedsSorting();

            return LuaNil.Nil;
        }

        private static LuaValue SummonUnit(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombat", "SummonUnit", false, args,
                typeof(LuaString), typeof(LuaNumber), typeof(LuaNumber), typeof(LuaNumber))) return LuaNil.Nil;

            string name = ((LuaString)args[0]).ToString();
            int rank = (int)((LuaNumber)args[1]).Number;
            int count = (int)((LuaNumber)args[2]).Number;
            // Rank, count and battlefield index are all truncated to ints before
            // CombatManager.SummonUnit runs, with the current unit as the summoner.
            int battlefieldIndex = (int)((LuaNumber)args[3]).Number;

            CombatUnit[] result = CombatManager.Instance.SummonUnit(name, _currentUnit, rank, count, battlefieldIndex);

            LuaTable luaResult = new LuaTable();
            foreach(CombatUnit unit in result)
            {
                luaResult.AddValue(LuaWrappers.Unit(unit));
            }

            return luaResult;
        }

        private static LuaValue SummonCover(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombat", "SummonCover", false, args,
                typeof(CombatUnit), typeof(LuaString), typeof(LuaNumber), typeof(LuaFunction))) return LuaNil.Nil;

            CombatUnit unit = ((LuaUserdata)args[0]).Value as CombatUnit;
            string name = ((LuaString)args[1]).Text;
            int battlefieldIndex = (int)((LuaNumber)args[2]).Number;

            LuaFunction callback = (args[3] as LuaFunction);

            // The script's function goes to CreateCover unchanged; the script only learns whether
            // a cover was made, as true or false.
            UnitCover cover = CombatManager.Instance.CreateCover(name, unit, battlefieldIndex, callback);

            return cover != null ? LuaBoolean.True : LuaBoolean.False;
        }

        private static LuaValue AddDefender(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombat", "AddDefender", false, args,
                typeof(CombatUnit), typeof(CombatUnit))) return LuaNil.Nil;

            CombatUnit unit = ((LuaUserdata)args[0]).Value as CombatUnit;
            CombatUnit defender = ((LuaUserdata)args[1]).Value as CombatUnit;

            // RemoveDefender below undoes this by removing the same defender from the first unit's
            // Defenders.
            unit.Defenders.Add(defender);

            return LuaNil.Nil;
        }

        private static LuaValue RemoveDefender(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombat", "RemoveDefender", false, args,
                typeof(CombatUnit), typeof(CombatUnit))) return LuaNil.Nil;

            CombatUnit unit = ((LuaUserdata)args[0]).Value as CombatUnit;
            CombatUnit defender = ((LuaUserdata)args[1]).Value as CombatUnit;

            unit.Defenders.Remove(defender);

            return LuaNil.Nil;
        }

        private static LuaValue SetAttackStats(LuaValue[] args)
        {
            // A missing argument, one whose Value is not a LuaTable, or an empty table clears the
            // bonus by passing null.
            LuaTable statsTable = args.Length > 0 ? args[0].Value as LuaTable : null;

            if (statsTable == null || statsTable.Length == 0)
            {
                CombatManager.Instance.SetBonusAttackStats(null);
                return LuaNil.Nil;
            }

            Stats[] statsArray = new Stats[statsTable.Length];
            // Lua lists start at 1, hence GetValue(i + 1): a list of two stat tables becomes two
            // Stats, each built empty and filled from ParseStatTable. An entry that is not a table
            // fails the cast.
            for (int i = 0; i < statsTable.Length; i++)
            {
                statsArray[i] = new Stats(null);
                statsArray[i].AddStats(LuaStats.ParseStatTable((LuaTable)statsTable.GetValue(i + 1)));
            }

            CombatManager.Instance.SetBonusAttackStats(statsArray);

            return LuaNil.Nil;
        }

        private static LuaValue CreateCard(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaCombat", "CreateCard", false, args,
                typeof(LuaString))) return LuaNil.Nil;

            string name = ((LuaString)args[0]).Text;

            // GetEntry is tried first with the exact name; the case-insensitive scan over every
            // card only runs when it returns null.
            Card card = Database.Instance.GetEntry<Card>(name);
            if (card == null)
            {
                // Try to find a non exact match by name
                card = (Database.Instance.GetEntries<Card>().FirstOrDefault(
                    c => c.Name.Equals(name, StringComparison.OrdinalIgnoreCase)));
            }

            // When neither lookup finds a card, null is passed on to LuaWrappers.Card.
            return LuaWrappers.Card(card);
        }

        #endregion
    }
}
