/*
 * Asset listing animation names for each reaction, dodge, block, damage and death, each split by
 * attack kind into melee, ranged and area; created from the Derelicts asset menu.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Derelicts
{
    [CreateAssetMenu(menuName = "Derelicts/Unit Animations List")]
    public class UnitAnimations : ScriptableObject
    {
        public string[] dodgeMelee;
        public string[] dodgeRanged;
        public string[] dodgeArea;

        public string[] blockMelee;
        public string[] blockRanged;
        public string[] blockArea;

        public string[] damagedMelee;
        public string[] damagedRanged;
        public string[] damagedArea;

        public string[] deathMelee;
        public string[] deathRanged;
        public string[] deathArea;
    }
}
