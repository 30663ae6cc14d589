/*
 * Holds designer-tuned game settings as a Unity asset: music sets, economy and energy costs, skill
 * bonus values, per-class default unit templates, name lists and starmap contents. The methods
 * turn the per-level XP and ability-point tables into running totals, map an XP amount back to a
 * level, scale enemy XP by a level ratio, and find a class's template by ID.
 */
using UnityEngine;

namespace Derelicts
{
	[System.Serializable]
	public class SkillBonuses
	{
		public float weaponryDamage;
		public float weaponryDuration;
		public float weaponryCriticalChance;

		public float techShieldDamage;
		public float techShieldRestore;
		public float techDuration;

		public float medicalBuff;
		public float medicalTemporaryHealth;
		public float medicalDuration;

		public float scavengingDamage;
		public float scavengingCardDraw;
		public float scavengingLoot;

		public float speechBuff;
		public float speechDuration;
		public float speechCredits;
	}

	[System.Serializable]
	public class ClassUnitView
	{
		[CharacterClassProperty]
		public string classID;
		public GameObject unitViewPrefab;
	}

	[CreateAssetMenu(menuName = "Derelicts/Game Configuration")]
	public class GameConfiguration : ScriptableObject
	{
		[System.Serializable]
		public struct ClassSettings
		{
			public string classID;
			public UnitTemplate unitTemplate;
		}

		public AudioClip[] mainMenuMusic;
		public AudioClip[] baseMusic;
		public AudioClip[] explorationMusic;
		public AudioClip[] combatMusic;

		public int initialCredits;
		public int startingHandSize;

		public int scanEnergy;
		public int moveEnergy;
		public int defaultScanRadius;

		public float emergencyBoostEnergyPercentage;
		public float emergencyBoostShieldRestorePercentage;

		public int[] requiredXPToNextLevel;

		public AnimationCurve lootValueCurve;

		public int shopRestockTime;

		public int healCostPerHP;
		public int reviveCost;

		public int[] abilityPointsPerLevel;

		public SkillBonuses skillBonuses;

		public ClassSettings[] characterClasses;

		public TextAsset characterNames;
		public TextAsset crewNames;
		[TextArea]
		public string[] shipNamesPerLevel;

		public ShipParametersTemplate[] tier1ShipParameters;

		public ShipInfo[] defaultStarmapContents;

		/// <summary>
		/// Clamps the level to 1..10 and sums that many leading table entries, so a level of 10
		/// needs at least ten entries; with table [100,200,300], level 2 gives 300.
		/// </summary>
		public int GetLevelXP(int characterLevel)
		{
			characterLevel = Mathf.Clamp(characterLevel, 1, 10);
			int xp = 0;
			for (int i = 0; i < characterLevel; ++i)
			{
				xp += requiredXPToNextLevel[i];
			}
			return xp;
		}

		/// <summary>
		/// Sums from index 1 and returns the first i whose running total exceeds xp, else the table
		/// length; with table [0,100,200] and xp 150, the totals are 100 and then 300, giving 2.
		/// </summary>
		public int GetLevelForXP(int xp)
		{
			int levelXP = 0;
			for (int i = 1; i < requiredXPToNextLevel.Length; ++i)
			{
				levelXP += requiredXPToNextLevel[i];
				if (xp < levelXP)
				{
					return i;
				}
			}
			return requiredXPToNextLevel.Length;
		}

		/// <summary>
		/// Scales xp by enemyLevel over averagePlayerLevel in float; 100 xp, player level 4, enemy
		/// level 6 gives 150.
		/// </summary>
		public static int CalculateScaledEnemyXP(int xp, int averagePlayerLevel, int enemyLevel)
		{
			return Stats.RoundToInt(xp * ((float) enemyLevel / averagePlayerLevel));
		}

		/// <summary>
		/// Same clamped running sum as GetLevelXP, over abilityPointsPerLevel.
		/// </summary>
		public int GetTotalAbilityPointsForLevel(int characterLevel)
		{
			characterLevel = Mathf.Clamp(characterLevel, 1, 10);
			int points = 0;
			for (int i = 0; i < characterLevel; ++i)
			{
				points += abilityPointsPerLevel[i];
			}
			return points;
		}

		/// <summary>
		/// Linear search, so duplicate IDs resolve to the earliest entry; returns null when none
		/// matches.
		/// </summary>
		public UnitTemplate GetDefaultCharacterForClass(string classID)
		{
			foreach (var characterClass in characterClasses)
			{
				if (characterClass.classID == classID)
				{
					return characterClass.unitTemplate;
				}
			}
			return null;
		}
	}
}
