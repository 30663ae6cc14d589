/*
 * One target of an attack: the unit hit (possibly a defender standing in for the chosen one), the
 * attack stats used against it, the per-target bonus kept apart so the stats can be rebuilt after
 * PreAttack handlers change the base stats, the shots rolled against it and the result applied.
 */
using System.Collections.Generic;

namespace Derelicts
{
    public class AttackTarget
    {
        public CombatUnit targetUnit;
        public Stats attackStats;
        public Stats additionalStats;
        public List<ShotResult> shotResults;
        public AttackResult attackResult;
    }
}
