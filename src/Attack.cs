/*
 * One attack as CombatManager.BuildAttack assembles it: the card and equipment it is made with,
 * the layered base stats (weapon, equipment bonus, added stats, attacker, card), the combined
 * status effects, the attacker (null for direct damage and misfires, which cannot misfire back),
 * one AttackTarget per target, the base damage read from the final base stats, and whether the
 * hit roll is skipped.
 */
using System.Collections.Generic;

namespace Derelicts
{
    public class Attack
    {
        public Card card;
        public Equipment equipment;
        public Stats baseAttackStats;
        public StatusEffect[] statusEffects;
        public CombatUnit attacker;
        public List<AttackTarget> targets;
        public float damageValue;
        public bool bypassHitCheck;
    }
}
