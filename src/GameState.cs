/*
 * The saved run: crew, shared inventory, credits and energy, the starmap and where the crew stands
 * on the current map. SaveManager stores it inside SaveContainerV1 through SharpSerializer, so
 * everything kept is a public property with a getter and a setter. Energy and credit changes go
 * through UseEnergy, UseEnergyRaw and UseCredits, which raise Events.EnergyChanged and
 * Events.CreditsChanged.
 */
using System.Collections.Generic;
using System.Linq;
using Polenter.Serialization;
using UnityEngine;

namespace Derelicts
{
    public class GameState
    {
        public const int DefaultMaxEnergy = 100;

        /// <summary>
        /// Not saved with the state: SaveManager keeps the crew as SavedCharacters beside it and
        /// refills this list after loading.
        /// </summary>
        [ExcludeFromSerialization]
        public List<Character> Characters { get; set; }

        public ItemInventory Inventory { get; set; }

        public int Credits { get; set; }

        public int Energy { get; set; }

        public int MaxEnergy { get; set; }

        /// <summary>
        /// Steps taken on ship maps; PlayerController adds one per tile moved.
        /// </summary>
        public int Time { get; set; }

        public List<SavedShipInfo> Starmap { get; set; }

        /// <summary>
        /// When set, launching from the starmap buys back missing energy with credits.
        /// </summary>
        public bool StarmapEnergyRefill { get; set; }

        public Vector2i MapPosition { get; set; }

        /// <summary>
        /// Name of the map the crew is on; null or empty while at the station.
        /// </summary>
        public string MapName { get; set; }

        public bool ArenaMode { get; set; }

        public ArenaScore ArenaScore { get; set; }

        public GameState()
        {
            Characters = new List<Character>();
            Inventory = new ItemInventory();
            Starmap = new List<SavedShipInfo>();
            ArenaScore = new ArenaScore();
            MaxEnergy = DefaultMaxEnergy;
            Energy = MaxEnergy;
            StarmapEnergyRefill = true;
        }

        public bool EnergyAvailable(int amount)
        {
            return Energy >= amount;
        }

        /// <summary>
        /// Takes amount from the energy (a negative amount adds energy, up to MaxEnergy) and returns
        /// what is left. A result below zero means the energy ran out; the stored energy then stays
        /// at zero.
        /// </summary>
        public int UseEnergy(int amount, bool forceUiUpdate = false)
        {
            int remaining = Energy - amount;
            SetEnergy(remaining, forceUiUpdate);
            return remaining;
        }

        /// <summary>
        /// Takes an amount already scaled by the caller (combat cards and boosts); energy stays
        /// between zero and MaxEnergy.
        /// </summary>
        public void UseEnergyRaw(int amount, bool forceUiUpdate)
        {
            SetEnergy(Energy - amount, forceUiUpdate);
        }

        /// <summary>
        /// Takes amount from the credits; a negative amount adds credits.
        /// </summary>
        public void UseCredits(int amount, bool forceUiUpdate = false)
        {
            int oldCredits = Credits;
            Credits = Mathf.Max(0, Credits - amount);
            if (Credits != oldCredits || forceUiUpdate)
            {
                Events.CreditsChanged(Credits, oldCredits);
            }
        }

        /// <summary>
        /// Shop prices follow the crew's best PriceBonus (a percentage): buying gets cheaper and
        /// selling pays more.
        /// </summary>
        public int GetDiscountedPrice(int price, bool selling = false)
        {
            float bonus = GetBestStat(StatType.PriceBonus);
            float factor = selling ? 1f + bonus / 100f : Mathf.Max(0f, 1f - bonus / 100f);
            return Stats.RoundToInt(price * factor);
        }

        /// <summary>
        /// Contract payments grow with the crew's best Speech skill and QuestRewardBonus (a
        /// percentage).
        /// </summary>
        public int GetQuestRewardWithBonus(int reward)
        {
            float value = Skills.SpeechCredits(GetBestStat(StatType.Speech), reward);
            value *= 1f + GetBestStat(StatType.QuestRewardBonus) / 100f;
            return Stats.RoundToInt(value);
        }

        public int GetMaxCharacterLevel()
        {
            return Characters.Count > 0 ? Characters.Max(c => c.Level) : 0;
        }

        /// <summary>
        /// The first living crew member, or the first one when all are down.
        /// </summary>
        public Character GetLeader()
        {
            var leader = Characters.FirstOrDefault(c => c.Health > 0);
            return leader ?? Characters.FirstOrDefault();
        }

        private void SetEnergy(int value, bool forceUiUpdate)
        {
            int oldEnergy = Energy;
            Energy = Mathf.Clamp(value, 0, MaxEnergy);
            if (Energy != oldEnergy || forceUiUpdate)
            {
                Events.EnergyChanged(Energy, oldEnergy);
            }
        }

        private float GetBestStat(StatType type)
        {
            float best = 0f;
            foreach (var character in Characters)
            {
                if (character.Health > 0)
                {
                    best = Mathf.Max(best, character.Stats.GetValue(type));
                }
            }
            return best;
        }
    }
}
