/*
 * Exposes a CombatUnit to Lua combat scripts as a userdata whose method table gives access to the
 * unit's fields, deck, hand, attacks, effects, event handlers and animations. Create builds that
 * table once per wrapper. It copies a few scalar fields, wraps Summoner, Stats and Hand through
 * LuaWrappers, and registers the static functions below. Every function expects the unit userdata
 * as args[0] and reads the CombatUnit back from its Value. Most of them validate argument types
 * with LuaWrappers.CheckArguments and return nil on mismatch, then forward to the unit, its Deck
 * and Hand, or the CombatManager singleton. GetWeaponDamage and the non-ability branch of AddCard
 * read CombatManager's current card, so they need a card to be executing when they are called.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using Language.Lua;


namespace Derelicts
{

    // ******************************************* LuaUnit class

    public static class LuaUnit
    {

        public static LuaUserdata Create(CombatUnit unit)
        {
            // Name, ID, Type and Team are stored as values built at creation time, so later
            // changes on the unit do not show up in these four table entries.
            var table = new LuaTable();
            table.SetNameValue("Name", new LuaString(unit.Name));
            table.SetNameValue("ID", new LuaNumber(unit.ID));
            // Enums are handed to Lua as their integer values; scripts pass the same integers
            // back, for example to IsType.
            table.SetNameValue("Type", new LuaNumber((int)unit.Type));
            table.SetNameValue("Team", new LuaNumber((int)unit.Team));
            // Summoner, Stats and Hand are wrapped through LuaWrappers rather than copied into
            // plain Lua values.
            table.SetNameValue("Summoner", LuaWrappers.Unit(unit.Summoner));
            table.SetNameValue("Stats", LuaWrappers.Stats(unit.Stats));
            table.SetNameValue("Hand", LuaWrappers.Hand(unit.Hand));

            // The registered functions all read the unit from args[0], so scripts must pass the
            // unit userdata as the first argument, as unit:Method(...) does in Lua.
            table.Register("GetEquipment", GetEquipment);
            
            table.Register("IsDead", IsDead);
            table.Register("IsType", IsType);
            
            table.Register("IsCovered", IsCovered);
            table.Register("RemoveCover", RemoveCover);
            
            table.Register("DrawCard", DrawCard);
            table.Register("DrawCards", DrawCards);
            table.Register("DrawMatchingCard", DrawMatchingCard);
            table.Register("Discard", Discard);
            
            table.Register("PeekCards", PeekCards);
            table.Register("GetCards", GetCards);
            
            table.Register("EnableCards", EnableCards);
            table.Register("AddEnableCardsRule", AddEnableCardsRule);
            table.Register("RemoveEnableCardsRule", RemoveEnableCardsRule);
            
            // Deck manipulation
            table.Register("AddCard", AddCard);
            table.Register("Shuffle", Shuffle);
            
            // Attacks
            table.Register("GetWeaponDamage", GetWeaponDamage);
            table.Register("Attack", Attack);
            table.Register("AttackUnits", AttackUnits);
            table.Register("GetFocus", GetFocus);
            table.Register("SetFocus", SetFocus);
            table.Register("ResetFocus", ResetFocus);
            
            // Utilities
            table.Register("ApplyDamage", ApplyDamage);
            table.Register("Heal", Heal);
            table.Register("AddEffect", AddEffect);
            table.Register("CancelEffects", CancelEffects);

            // Event hadling
            table.Register("AddHandler", AddHandler);
            table.Register("RemoveHandler", RemoveHandler);
            table.Register("IsHandlerValid", IsHandlerValid);
            
            // Visuals
            table.Register("PlayAnimation", PlayAnimation);
            table.Register("SetIdleAnimation", SetIdleAnimation);
            
            // Utilities (?)
            table.Register("RollCritical", RollCritical);
            
            // Metatable
            table.SetNameValue("__index", table);
            table.SetNameValue("__newindex", table);
            
            // The CombatUnit becomes the userdata's Value, which is what every function below
            // reads back through args[0].Value.
            return new LuaUserdata(unit, table);
        }

        // ******************************************* UNIT

        static LuaValue GetEquipment(LuaValue[] args)
        {
            // There is no argument check here, so args[0] must already be a unit userdata. A unit
            // with no Character yields an empty table.
            var unit = args[0].Value as CombatUnit;
            var table = new LuaTable();
            if (unit.Character != null)
            {                
                foreach (var equipment in unit.Character.Inventory.Equipment)
                {
                    // Entries whose Type is null are skipped, so the result is a compact 1-based
                    // list holding only the equipment that has a Type.
                    if (equipment.Type != null)
                        table.AddValue(LuaWrappers.Equipment(equipment));
                }
            }
            return table;
        }

        static LuaValue IsCovered(LuaValue[] args)
        {
            // When the type check fails, the function returns nil without touching the unit. Most
            // functions below guard themselves the same way.
            if (!LuaWrappers.CheckArguments("LuaUnit", "IsCovered", true, args, typeof(CombatUnit)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            return LuaBoolean.From(unit.Cover != null);
        }

        static LuaValue RemoveCover(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "RemoveCover", true, args, typeof(CombatUnit)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // Calling this on a unit without cover does nothing and still returns nil.
            if (unit.Cover != null)
                unit.Cover.Remove();
            return LuaNil.Nil;
        }

        static LuaValue IsDead(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "IsDead", true, args, typeof(CombatUnit)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            return LuaBoolean.From(unit.IsDead);
        }


        static LuaValue IsType(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "IsType", true, args, typeof(CombatUnit), typeof(LuaNumber)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // The Lua number is truncated to an int and cast to the flag enum. The test then
            // checks for any shared bit. For example, unit type 0b0101 matches argument 0b0100,
            // and also matches 0b0011 through the shared low bit.
            var type = (UnitType)(int)((LuaNumber)args[1]).Number;
            return LuaBoolean.From((unit.Type & type) != 0);
        }

        static LuaValue DrawCard(LuaValue[] args)
        {
            // There is no argument check here. An optional second argument sets instant only when
            // it is an actual boolean; any other value leaves instant false.
            var unit = args[0].Value as CombatUnit;
            bool instant = false;
            if (args.Length > 1)
            {
                var boolean = args[1] as LuaBoolean;
                if (boolean != null)
                    instant = boolean.BoolValue;
            }
            return LuaWrappers.Card(unit.DrawCard(instant));
        }

        static LuaValue DrawCards(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "DrawCards", true, args, typeof(CombatUnit), typeof(LuaNumber)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // The count is truncated toward zero, so 2.9 draws 2 cards. PeekCards and GetCards use
            // Stats.RoundToInt instead.
            int numCards = (int)((LuaNumber)args[1]).Number;
            var cards = unit.DrawCards(numCards);
            var table = new LuaTable();
            foreach (var card in cards)
                table.AddValue(LuaWrappers.Card(card));
            return table;
        }

        static LuaValue DrawMatchingCard(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "DrawMatchingCard", true, args, typeof(CombatUnit), typeof(LuaFunction)))
                return LuaNil.Nil;
            // An optional third argument set to true suppresses the reshuffle that otherwise
            // follows a draw which empties the deck.
            var unit = (CombatUnit)args[0].Value;
            var predicate = (LuaFunction)args[1];
            bool noShuffle = false;
            if (args.Length > 2) {
                var boolean = args[2] as LuaBoolean;
                if (boolean != null)
                    noShuffle = boolean.BoolValue;
            }
            
            // -1 marks "no match"; if it survives the loop, the function returns nil and the deck
            // is left untouched.
            int drawIndex = -1;
            // Cards are tested front to back in Deck.Cards order, and only the first card whose
            // predicate returns true is drawn.
            for (int i = 0; i < unit.Deck.Cards.Count; i++) {
                var card = unit.Deck.Cards[i];

                var result = predicate.Invoke(new LuaValue[] { LuaWrappers.Card(card) });

                // A non-boolean predicate result is logged and treated as no match, and scanning
                // continues with the next card.
                if (!(result is LuaBoolean)) {
                    Debug.LogError("LuaCombat: Invalid return value from DrawMatchingCard() predicate, expected boolean");
                }
                else if (result.GetBooleanValue()) {
                    drawIndex = i;
                    break;
                }
            }
            if (drawIndex != -1) {
                // Drawing by index takes that exact card out of the deck. The shuffle check runs
                // after the draw, so it only fires when this draw leaves Count at 0.
                var card = unit.Deck.DrawCard(drawIndex);
                if (unit.Deck.Count == 0 && !noShuffle)
                    unit.Deck.Shuffle();
                // A null card is not added to the hand but is still passed to LuaWrappers.Card and
                // returned.
                if (card != null)
                    unit.Hand.AddCard(card);
                return LuaWrappers.Card(card);
            }

            return LuaNil.Nil;
        }

        static LuaValue Discard(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "Discard", true, args, typeof(CombatUnit)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // The second argument can be a list table or a single value. Each entry can be a
            // 1-based hand position or a card userdata.
            var discardList = new List<LuaValue>();
            // Support for both array or single index
            if (args[1] is LuaTable)
            {
                discardList.AddRange(((LuaTable)args[1]).ListValues);
            }
            else
            {
                discardList.Add(args[1]);
            }
            
            var realDiscard = new List<int>();
            foreach (var discardIndex in discardList)
            {
                if (discardIndex is LuaNumber)
                {
                    int index = (int)((LuaNumber)discardIndex).Number;
                    // Positions are 1-based from Lua, so hand position 3 becomes index 2. One
                    // out-of-range number aborts the whole call before anything is discarded, even
                    // if earlier entries were valid.
                    if (index < 1 || index > unit.Hand.Count)
                    {
                        Debug.LogError(string.Format("LuaUnit: Invalid index ({0}) for Discard()", index));
                        return LuaNil.Nil;
                    }
                    realDiscard.Add(index - 1);
                }
                else if (discardIndex is LuaUserdata)
                {
                    Card card = (discardIndex as LuaUserdata).Value as Card;
                    if (card != null)
                    {
                        // A card userdata is located in the hand with IndexOf. A card that is not
                        // in the hand is logged and skipped while the other entries still go
                        // through. Entries of any other Lua type are ignored without a message.
                        int index = unit.Hand.Cards.IndexOf(card);
                        if (index != -1)
                            realDiscard.Add(index);
                        else
                            Debug.LogWarning("Discard: Card to be discarded not in hand: " + card.Name);
                    }
                    else
                        Debug.LogWarning("Invalid card for Discard()");
                }
            }
            
            // All collected 0-based positions go to unit.Discard in a single call, and the call is
            // skipped entirely when none were valid.
            if (realDiscard.Count > 0)
                unit.Discard(realDiscard);
            return LuaNil.Nil;
        }

        static LuaValue PeekCards(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "PeekCards", true, args, typeof(CombatUnit), typeof(LuaNumber)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // The requested count is passed through Stats.RoundToInt before asking the deck. When
            // Deck.PeekCards returns null, an empty table comes back.
            var numCards = Stats.RoundToInt((float)((LuaNumber)args[1]).Number);
            var table = new LuaTable();
            var cards = unit.Deck.PeekCards(numCards);
            if (cards != null)
            {
                foreach (var card in cards)
                    table.AddValue(LuaWrappers.Card(card));
            }
            return table;
        }

        static LuaValue GetCards(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "GetCards", true, args, typeof(CombatUnit), typeof(LuaNumber)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // The requested count is passed through Stats.RoundToInt.
            var numCards = Stats.RoundToInt((float)((LuaNumber)args[1]).Number);
            var table = new LuaTable();
            // Cards are drawn off the deck one at a time but are only returned in the table, not
            // put into the hand. The loop stops at the first null draw, so the result can be
            // shorter than requested. Unlike DrawMatchingCard, no reshuffle happens here.
            for (int i = 0; i < numCards; i++)
            {
                var card = unit.Deck.DrawCard();
                if (card == null)
                    break;
                table.AddValue(LuaWrappers.Card(card));
            }
            return table;
        }

        static LuaValue EnableCards(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "EnableCards", true, args, typeof(CombatUnit), typeof(LuaNumber), typeof(LuaBoolean)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // The number is cast to DisabledCardType, and the third argument's boolean value
            // enables or disables that card type on the unit.
            var cardType = (DisabledCardType)(int)((LuaNumber)args[1]).Number;
            bool enabled = args[2].GetBooleanValue();
            unit.EnableCardType(cardType, enabled);
            return LuaNil.Nil;
        }

        static LuaValue AddEnableCardsRule(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "AddEnableCardsRule", true, args, typeof(CombatUnit), typeof(LuaFunction)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            var handle = (LuaFunction)args[1];
            // The number returned by the unit identifies this rule; scripts pass it to
            // RemoveEnableCardsRule to remove it.
            var index = unit.AddCardEnableRule(handle);
            return new LuaNumber(index);
        }

        static LuaValue RemoveEnableCardsRule(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "AddEnableCardsRule", true, args, typeof(CombatUnit), typeof(LuaNumber)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // The index is truncated to an int before being handed to the unit's
            // RemoveCardEnableRule.
            int index = (int)((LuaNumber)args[1]).Number;
            unit.RemoveCardEnableRule(index);
            return LuaNil.Nil;
        }

        // unit.AddCard(card)
        // unit.AddCard(cardid)
        //      Adds a card to the unit's deck, ready to be drawn.
        //      Cards are duplicated before being added.
        static LuaValue AddCard(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "AddCard", true, args, typeof(CombatUnit)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // Only the unit's type is checked above, so the card argument's presence is checked
            // here by hand.
            if (args.Length < 2)
            {
                Debug.LogError("Invalid number of arguments for Unit:AddCard()");
                return LuaNil.Nil;
            }
            if (args[1] is LuaUserdata)
            {
                // Check if userdata
                var templateCard = args[1].Value as Card;
                var card = new Card();
                // The template card is copied into a fresh instance before going into the deck.
                // Later changes to the deck copy therefore do not alter the card the script passed
                // in.
                templateCard.CopyTo(card);
                unit.Deck.AddCard(card);
            }
            else if (args[1] is LuaString)
            {
                // Check string
                string idOrName = ((LuaString)args[1]).Text;
                // The string is first matched case-insensitively against card names in the
                // database. If no name matches, the string itself is used as the card ID.
                string cardId = idOrName;
                var card = Database.Instance.GetEntries<Card>().FirstOrDefault(c => c.Name.Equals(idOrName, StringComparison.OrdinalIgnoreCase));
                if (card != null) {
                    cardId = card.CardID;
                }
                var newCard = Card.CreateInstance(cardId);
                // When Card.CreateInstance returns null, nothing is added and the call still
                // returns nil.
                if (newCard != null)
                {
                    newCard.Owner = unit;
                    if (newCard.IsAbility)
                    {
                        // Ability cards need the CharacterAbility whose CardId matches. Without
                        // one, the card is dropped with an error.
                        var ability = Database.Instance.GetEntries<CharacterAbility>().FirstOrDefault(a => a.CardId == newCard.CardID);
                        if (ability == null)
                        {
                            Debug.LogError("AddCard: no matching ability for ability card???");
                            return LuaNil.Nil;
                        }
                        newCard.Source = ability;
                        // Look up the rank
                        int rank = unit.Character.GetAbilityRank(ability);
                        // The description is reduced to the rank's text first, then its values are
                        // expanded for that rank, and then the card's ability stats are expanded
                        // for the same rank.
                        newCard.Description = CharacterAbility.GetTextForRank(newCard.Description, rank);
                        newCard.Description = ability.ExpandValues(newCard.Description, rank, true);
                        newCard.ExpandAbilityStats(rank);
                        newCard.AbilityRank = rank;
                    }
                    else
                    {
                        // Hack: assign source of the current executing card to this card
                        // this assumes the triggering card is an ability card, which might be wrong in some case?
                        newCard.Source = CombatManager.Instance.GetCurrentCard().Source;
                    }
                    unit.Deck.AddCard(newCard);
                }
            }
            return LuaNil.Nil;
        }


        static LuaValue Shuffle(LuaValue[] args)
        {
            // There is no argument check here; args[0] must already be a unit userdata.
            var unit = args[0].Value as CombatUnit;
            unit.Deck.Shuffle();
            return LuaNil.Nil;
        }

        static LuaValue GetWeaponDamage(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "GetWeaponDamage", true, args, typeof(CombatUnit)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // The current card's Source is used as Equipment, so this is meant to be called from a
            // card whose source is an equipment item.
            var card = CombatManager.Instance.GetCurrentCard();
            var equipment = card.Source as Equipment;
            var stats = equipment.GetAttackStats();
            // The unit's own stats are added on top of the weapon's attack stats before the damage
            // is read from the combined stats.
            stats.AddStats(unit.Stats);
            float damage = stats[StatType.Damage] * stats.GetDamageMultiplier();
            bool applyRange = true;
            // An optional second argument turns the random range bonus off when it is false. Any
            // non-boolean value there is an error and returns nil.
            if (args.Length > 1)
            {
                LuaBoolean boolean = args[1] as LuaBoolean;
                if (boolean == null)
                {
                    Debug.LogError("LuaUnit.GetWeaponDamage: Invalid argument, expected boolean");
                    return LuaNil.Nil;
                }
                applyRange = boolean.BoolValue;
            }
            if (applyRange && stats[StatType.DamageRange] > 0)
            {
                // The integer overload of Random.Range excludes its maximum, so the bonus is a
                // whole number from 0 to the truncated range. For example, Damage 10, DamageRange
                // 3.7 and multiplier 1.5 give 15 plus 0, 1.5, 3 or 4.5.
                float extraDamage = UnityEngine.Random.Range(0, (int)stats[StatType.DamageRange] + 1);
                damage += extraDamage * stats.GetDamageMultiplier();
            }
            return new LuaNumber(damage);
        }

        static LuaValue Attack(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "Attack", true, args, typeof(CombatUnit), typeof(CombatUnit)))
                return LuaNil.Nil;
            var attacker = args[0].Value as CombatUnit;
            var target = args[1].Value as CombatUnit;
            Stats[] stats = null;
            // Arguments 3 to 5 are each optional and are skipped when missing or nil. The stats
            // table is parsed into a single Stats object wrapped in a one-element array.
            if (args.Length > 2 && args[2] != LuaNil.Nil)
            {
                LuaTable table = args[2] as LuaTable;
                if (table == null)
                {
                    Debug.LogError("LuaUnit.Attack: Invalid stats argument, expected array");
                    return LuaNil.Nil;
                }
                Stats stat = new Stats(null);
                stat.AddStats(LuaStats.ParseStatTable(table));
                stats = new Stats[] { stat };
            }
            Card attackingCard = null;
            if (args.Length > 3 && args[3] != LuaNil.Nil)
            {
                // The fourth argument must be a card userdata. Anything whose Value is not a Card
                // logs an error and aborts the attack.
                attackingCard = (args[3] as LuaUserdata).Value as Card;
                if (attackingCard == null)
                {
                    Debug.LogError("LuaUnit.Attack: Invalid Card argument");
                    return LuaNil.Nil;
                }
            }
            WeaponType weaponType = WeaponType.None;
            if (args.Length > 4 && args[4] != LuaNil.Nil)
            {
                // The weapon type number is truncated and cast to WeaponType. Without it,
                // WeaponType.None is used.
                weaponType = (WeaponType)(int)((LuaNumber)args[4]).Number;
            }
            // A single-target attack goes through the same multi-target CombatManager path, and
            // only the first result is returned.
            var results = CombatManager.Instance.AttackUnits(attacker, new CombatUnit[] { target }, stats, attackingCard, weaponType);
            return LuaWrappers.AttackResult(results[0]);
        }

        static LuaValue AttackUnits(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "AttackUnits", true, args, typeof(CombatUnit), typeof(LuaTable)))
                return LuaNil.Nil;
            var attacker = args[0].Value as CombatUnit;
            var targets = new List<CombatUnit>();
            List<Stats> stats = null;
            var tableTargets = args[1].Value as LuaTable;
            // Every list entry must be a unit. One invalid entry aborts the call before any attack
            // is made.
            foreach (var value in tableTargets.ListValues)
            {
                CombatUnit target = value.Value as CombatUnit;
                if (target == null)
                {
                    Debug.LogError("LuaUnit.AttackUnits: Invalid target in list");
                    return LuaNil.Nil;
                }
                targets.Add(target);
            }
            if (args.Length > 2 && args[2] != LuaNil.Nil)
            {
                LuaTable statsTable = args[2].Value as LuaTable;
                if (statsTable == null)
                {
                    Debug.LogError("LuaUnit.AttackUnits: Invalid stats argument, expected array");
                    return LuaNil.Nil;
                }
                stats = new List<Stats>();
                // Each entry of the stats list is parsed into its own Stats object, in list order.
                foreach (var value in statsTable.ListValues)
                {
                    Stats s = new Stats(null);
                    s.AddStats(LuaStats.ParseStatTable((value as LuaTable)));
                    stats.Add(s);
                }
            }
            Card attackingCard = null;
            if (args.Length > 3 && args[3] != LuaNil.Nil)
            {
                attackingCard = (args[3] as LuaUserdata).Value as Card;
                if (attackingCard == null)
                {
                    Debug.LogError("LuaUnit.Attack: Invalid Card argument");
                    return LuaNil.Nil;
                }
            }
            WeaponType weaponType = WeaponType.None;
            if (args.Length > 4 && args[4] != LuaNil.Nil)
            {
                weaponType = (WeaponType)(int)((LuaNumber)args[4]).Number;
            }
            var results = CombatManager.Instance.AttackUnits(attacker, targets.ToArray(), stats != null ? stats.ToArray() : null, attackingCard, weaponType);
            // The results come back as a 1-based Lua list in the order CombatManager.AttackUnits
            // returns them.
            var table = new LuaTable();
            foreach (var result in results)
                table.AddValue(LuaWrappers.AttackResult(result));
            return table;
        }

        static LuaValue ApplyDamage(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "ApplyDamage", true, args, typeof(CombatUnit), typeof(LuaNumber)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            float damage = (float)((LuaNumber)args[1]).Number;
            Stats stats = new Stats(null);
            // An optional third argument is parsed as a table of stat modifiers. Those modifiers
            // are added only when the parse yields at least one entry; otherwise an empty Stats is
            // passed.
            if (args.Length > 2)
            {
                var modList = LuaStats.ParseStatTable(args[2] as LuaTable);
                if (modList.Count > 0)
                {
                    stats.AddStats(modList);
                }
            }
            Debug.Log("LuaUnit.ApplyDamage: " + unit.Name + " source: " + LuaCombat.GetCallbackOwnerName() + " damage: " + damage);
            // The damage is attributed to LuaCombat.GetOriginalCard() rather than to a card passed
            // by the script.
            CombatManager.Instance.ApplyDamage(unit, LuaCombat.GetOriginalCard(), damage, stats);
            return LuaNil.Nil;
        }

        static LuaValue GetFocus(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "GetFocus", true, args, typeof(CombatUnit), typeof(CombatUnit)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            var target = args[1].Value as CombatUnit;
            // Focus is kept per target, so this returns the unit's focus value for that specific
            // target.
            return new LuaNumber(unit.GetFocusForTarget(target));
        }

        static LuaValue SetFocus(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "SetFocus", true, args, typeof(CombatUnit), typeof(CombatUnit), typeof(LuaNumber)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            var target = args[1].Value as CombatUnit;
            float focus = (float)((LuaNumber)args[2]).Number;
            // The focus value is stored for the given target only; ResetFocus below clears the
            // unit's focus state.
            unit.SetFocus(target, focus);
            return LuaNil.Nil;
        }

        static LuaValue ResetFocus(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "ResetFocus", true, args, typeof(CombatUnit)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            unit.ResetFocus();
            return LuaNil.Nil;
        }

        static LuaValue Heal(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "ApplyDamage", true, args, typeof(CombatUnit), typeof(LuaNumber), typeof(LuaNumber)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // Health and armor amounts are both required. An optional fourth argument names the
            // source, and only a string is accepted there; anything else leaves the source null.
            float health = (float)((LuaNumber)args[1]).Number;
            float armor = (float)((LuaNumber)args[2]).Number;
            string source = null;
            if (args.Length > 3 && args[3] is LuaString)
            {
                source = (args[3] as LuaString).Text;
            }
            unit.Heal(health, armor, source);
            return LuaNil.Nil;
        }

        static LuaValue AddEffect(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "AddEffect", true, args, typeof(CombatUnit), typeof(LuaString), typeof(LuaNumber)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            string source = ((LuaString)args[1]).Text;
            // The tick type is truncated to an int. The optional handler and attach handler become
            // null when they are not functions, and the optional flags number is cast to
            // StatFlags.
            int tickType = (int)((LuaNumber)args[2]).Number;
            LuaFunction handler = null;
            if (args.Length > 3)
            {
                handler = args[3] as LuaFunction;
            }
            LuaFunction attachHandler = null;
            if (args.Length > 4)
            {
                attachHandler = args[4] as LuaFunction;
            }
            StatFlags flags = StatFlags.None;
            if (args.Length > 5)
            {
                flags = (StatFlags)(int)((LuaNumber)args[5]).Number;
            }
            UnitEffect effect = new UnitEffect(unit, source, tickType, handler, attachHandler, flags);
            
            // Call all handlers of all units on add
            foreach (var chkUnit in CombatManager.Instance.Units)
            {
                effect = LuaEvents.InvokeHandlers(chkUnit, LuaHandlerType.AddEffect, effect, unit);
            }
            if (effect == null)
                return LuaNil.Nil;
            // An effect placed on CombatManager's current unit is marked FreeTick.
            if (unit == CombatManager.Instance.GetCurrentUnit())
                effect.FreeTick = true;
            unit.AddEffect(effect);
            var luaEffect = LuaWrappers.UnitEffect(effect);
            // The wrapper is stored on the effect so that later code holding the effect can reach
            // the same Lua object this call returns.
            effect.luaEffect = luaEffect as LuaUserdata;
            return luaEffect;
        }

        static LuaValue CancelEffects(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "CancelEffects", true, args, typeof(CombatUnit), typeof(LuaNumber)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // The number is cast to StatFlags and passed to CancelEffectsAndModifiers, which
            // receives the flags as a single value.
            StatFlags flags = (StatFlags)(int)((LuaNumber)args[1]).Number;
            unit.CancelEffectsAndModifiers(flags);
            return LuaNil.Nil;
        }

        static LuaValue AddHandler(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "AddHandler", true, args, typeof(CombatUnit), typeof(LuaNumber), typeof(LuaFunction)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // The handler type number is cast to LuaHandlerType. An optional fourth argument is
            // stored as userdata exactly as passed.
            var type = (LuaHandlerType)(int)((LuaNumber)args[1]).Number;
            var handler = (LuaFunction)args[2];
            LuaValue userdata = null;
            if (args.Length > 3)
                userdata = args[3];
            // The callback also records LuaCombat's current callback owner and the ability and
            // rank of the running ability. The returned id is what RemoveHandler and
            // IsHandlerValid take.
            int id = unit.AddHandler(new LuaEventCallback()
            {
                type = type,
                source = LuaCombat.callbackOwner,
                ability = LuaWrappers.GetCurrentAbility(),
                abilityRank = LuaWrappers.GetCurrentAbilityRank(),
                callback = handler,
                userdata = userdata
            });
            return new LuaNumber(id);
        }

        static LuaValue RemoveHandler(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "RemoveHandler", true, args, typeof(CombatUnit), typeof(LuaNumber)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            int id = (int)((LuaNumber)args[1]).Number;
            unit.RemoveHandler(id);
            return LuaNil.Nil;
        }

        static LuaValue IsHandlerValid(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "IsHandlerValid", true, args, typeof(CombatUnit)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            // A missing id is reported as an error and returns nil rather than false.
            if (args.Length < 2)
            {
                Debug.LogError("LuaEvents.IsHandlerValid: missing id argument");
                return LuaNil.Nil;
            }
            int id = -1;
            // A nil id is looked up as -1. The result is true only when the unit returns a handler
            // for the id.
            if (args[1] != LuaNil.Nil)
            {
                id = (int)((LuaNumber)args[1]).Number;
            }
            bool valid = unit.GetHandler(id) != null;
            return LuaBoolean.From(valid);
        }

        static LuaValue PlayAnimation(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "PlayAnimation", true, args, typeof(CombatUnit), typeof(LuaString)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            string anim = ((LuaString)args[1]).Text;
            // The animation name is passed to the unit's view together with a fixed second
            // argument of 0.
            unit.View.PlayAnimation(anim, 0f);
            return LuaNil.Nil;
        }

        static LuaValue SetIdleAnimation(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "SetIdleAnimation", true, args, typeof(CombatUnit), typeof(LuaString)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            string anim = ((LuaString)args[1]).Text;
            // The override has to be assigned before UpdateIdleAnimation so the update picks up
            // the new name.
            unit.View.OverrideIdleAnimation = anim;
            unit.View.UpdateIdleAnimation();
            return LuaNil.Nil;
        }

        static LuaValue RollCritical(LuaValue[] args)
        {
            if (!LuaWrappers.CheckArguments("LuaUnit", "RollCritical", true, args, typeof(CombatUnit)))
                return LuaNil.Nil;
            var unit = args[0].Value as CombatUnit;
            float extra = 0;
            if (args.Length > 1)
            {
                // The optional second argument adds percentage points to the unit's critical
                // chance.
                extra = (float)((LuaNumber)args[1]).Number;
            }
            // A uniform roll between 0 and 100 is compared with the critical chance plus the
            // bonus. For example, a chance of 15 and a bonus of 10 succeed on rolls below 25,
            // about one time in four.
            bool crit = UnityEngine.Random.Range(0f, 100f) < unit.Stats.GetValue(StatType.CriticalChance) + extra;
            return LuaBoolean.From(crit);
        }

    }
}
