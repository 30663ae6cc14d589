/*
 * What an attack did to one target: its shots, the damage totals that ProcessAttackResult adds up
 * from the shots, every effect triggered by any shot, and whether the attack was a reaction raised
 * during another attack (Attack and Defense handlers skip reactions).
 */
using System.Collections.Generic;

namespace Derelicts
{
    public class AttackResult
    {
        public CombatUnit target;
        public Equipment equipment;
        public ShotResult[] shotResults = new ShotResult[0];
        public float totalDamage;
        public float totalHealthDamage;
        public float totalRawDamage;
        public float totalShieldDamage;
        public int focusGained;
        public bool isReaction;
        public HashSet<StatType> triggeredEffects = new HashSet<StatType>();
    }
}
