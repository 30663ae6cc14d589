/*
 * One shot of an attack against one target. baseAttackDamage is the attack's base damage (a
 * misfire hits the attacker for half of it), attackDamage the shot's damage after the range roll,
 * multipliers and a critical hit, rawDamage the same before the target's defences, damage what is
 * left after resistance and armor, and shieldDamage/healthDamage how it splits between the
 * target's shields and health. triggeredEffects holds the chance stats that fired (CriticalChance,
 * PunctureChance, ...) and the stat of every status effect applied, which statusEffects lists.
 */
using System.Collections.Generic;

namespace Derelicts
{
    public class ShotResult
    {
        public HitResult hit;
        public float baseAttackDamage;
        public float attackDamage;
        public float rawDamage;
        public float damage;
        public float shieldDamage;
        public float healthDamage;
        public Equipment equipment;
        public int focusGained;
        public StatusEffect[] statusEffects = new StatusEffect[0];
        public HashSet<StatType> triggeredEffects = new HashSet<StatType>();
    }
}
