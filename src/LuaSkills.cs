/*
 * Exposes a global Lua table named Skills whose functions take a base number from the script and
 * return it scaled by a stat of the acting combat unit, using the Skills calculator. Create must
 * run before any script calls Skills, because it builds the table and binds it into the given
 * environment. The acting unit is the LuaEvents callback owner when one is set, and otherwise the
 * combat manager's current unit. Damage and Duration also need a card, which is
 * LuaCombat.GetOriginalCard() when that is non-null and otherwise the current combat card.
 */
using System;
using Language.Lua;
using UnityEngine;

namespace Derelicts
{
    public static class LuaSkills
    {
        /// <summary>
        /// Replaced on every Create call, so an environment bound earlier keeps the table object it
        /// was given, not the newest one.
        /// </summary>
        private static LuaTable _skillsTable;

        public static void Create(LuaTable environment)
        {
            _skillsTable = new LuaTable();
            _skillsTable.Register("Damage", GetDamage);
            _skillsTable.Register("Duration", GetDuration);
            _skillsTable.Register("Critical", GetCritical);
            _skillsTable.Register("ShieldDamage", GetShieldDamage);
            _skillsTable.Register("ShieldRestore", GetShieldRestore);
            _skillsTable.Register("Medical", GetMedical);
            _skillsTable.Register("Health", GetHealth);
            _skillsTable.Register("CardDraw", GetCardDraw);
            _skillsTable.Register("Speech", GetSpeech);

            // The metatable is left empty; no metamethods are set on it here.
            LuaTable metaTable = new LuaTable();
            _skillsTable.MetaTable = metaTable;

            environment.SetNameValue("Skills", _skillsTable);
        }

        private static Stats GetUnitStats()
        {
            // The combat manager's current unit is used only when no event callback owner is set,
            // so effects run from an event callback scale with that callback's unit.
            CombatUnit unit = LuaEvents
                    .callbackOwnerUnit ?? CombatManager.Instance.GetCurrentUnit();
            return unit.Stats;
        }

        /// <summary>
        /// Reads one stat from the same unit that GetUnitStats would pick.
        /// </summary>
        private static float GetUnitStat(StatType type)
        {
            CombatUnit unit = LuaEvents
                .callbackOwnerUnit ?? CombatManager.Instance.GetCurrentUnit();
            return unit.Stats[type];
        }

        public static LuaValue GetDamage(LuaValue[] args)
        {
            // The first argument is cast directly to LuaNumber with no CheckArguments call, so a
            // missing or non-number argument throws instead of returning nil.
            float baseValue = (float)((LuaNumber)args[0]).Number;
            // The original card is preferred over the current card, so its type decides the
            // scaling.
            Card card = LuaCombat
                .GetOriginalCard() ?? CombatManager.Instance.GetCurrentCard();

            // Unlike the single-stat helpers below, Damage passes the card type and the whole
            // Stats object, so which stats apply is decided inside Skills.Damage.
            float dmg = Skills.Damage(card.Type, GetUnitStats(), baseValue);
            return new LuaNumber(dmg);
        }

        public static LuaValue GetDuration(LuaValue[] args)
        {
            float baseValue = (float)((LuaNumber)args[0]).Number;
            Card card = LuaCombat
                .GetOriginalCard() ?? CombatManager.Instance.GetCurrentCard();
            float duration = Skills
                .Duration(card.Type, GetUnitStats(), baseValue);
            return new LuaNumber(duration);
        }

        public static LuaValue GetCritical(LuaValue[] args)
        {
            float baseValue = (float)((LuaNumber)args[0]).Number;
            // Critical chance scales only with the Weaponry stat.
            return new LuaNumber(
                Skills.WeaponryCriticalChance(GetUnitStat(StatType.Weaponry),
                    baseValue));
        }

        public static LuaValue GetShieldDamage(LuaValue[] args)
        {
            float baseValue = (float)((LuaNumber)args[0]).Number;
            // Shield damage and shield restore below both scale with the Tech stat.
            return new LuaNumber(Skills.TechShieldDamage(GetUnitStat(
                StatType.Tech), baseValue));
        }

        public static LuaValue GetShieldRestore(LuaValue[] args)
        {
            float baseValue = (float)((LuaNumber)args[0]).Number;
            return new LuaNumber(Skills.TechShieldRestore(GetUnitStat(
                StatType.Tech), baseValue));
        }

        public static LuaValue GetMedical(LuaValue[] args)
        {
            float baseValue = (float)((LuaNumber)args[0]).Number;
            // Medical buff and Health both read the Medical stat but go through different Skills
            // formulas.
            return new LuaNumber(Skills.MedicalBuff(GetUnitStat(
                StatType.Medical), baseValue));
        }

        public static LuaValue GetHealth(LuaValue[] args)
        {
            float baseValue = (float)((LuaNumber)args[0]).Number;
            return new LuaNumber(Skills.MedicalHealth(GetUnitStat(
                StatType.Medical), baseValue));
        }

        public static LuaValue GetCardDraw(LuaValue[] args)
        {
            float baseValue = (float)((LuaNumber)args[0]).Number;
            // Card draw scales with the Scavenging stat.
            return new LuaNumber(Skills.ScavengingCardDraw(GetUnitStat(
                StatType.Scavenging), baseValue));
        }

        public static LuaValue GetSpeech(LuaValue[] args)
        {
            float baseValue = (float)((LuaNumber)args[0]).Number;
            // The speech buff scales with the Speech stat.
            return new LuaNumber(Skills.SpeechBuff(GetUnitStat(StatType.Speech),
                baseValue));
        }
    }
}
