/*
 * Defines item properties for equipment: card lists, card replacement pairs, stats, status
 * effects, effect tags and script hooks. Each class pairs a public parameterless constructor with
 * a protected copy constructor, and Clone returns a new instance built by that copy constructor,
 * so cloned items get their own collections. The generator fills these properties on a new item:
 * it replaces Cards with a fresh list, writes Stats and ItemValues, and appends status effects by
 * building a new array rather than resizing the existing one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using UnityEngine;

namespace Derelicts
{
	// List of cards in the equipment
	[ItemProperty(Name = "Cards")]
	public class CardsProperty : ItemProperty
	{
		public CardsProperty() { }
		/// <summary>
		/// Builds a new list of new EquipmentCard entries, so adding, removing or changing amounts
		/// on the clone leaves the source's cards untouched.
		/// </summary>
		protected CardsProperty(CardsProperty other) {
			Cards = new List<EquipmentCard>();
			foreach (EquipmentCard card in other.Cards) {
				Cards.Add(new EquipmentCard { cardId = card.cardId, amount = card.amount });
			}
		}
	
		public List<EquipmentCard> Cards { get; set; }

		public override System.Object Clone() {
			return new CardsProperty(this);
		}
	}

	// List of pairs of cards that will replace each other in an inventory
	[ItemProperty(Name = "Replace Cards")]
	public class ReplaceCardsProperty : ItemProperty
	{
		public ReplaceCardsProperty() { }
		/// <summary>
		/// Each pair is rebuilt through the two-id constructor, giving the clone a list separate
		/// from the source's.
		/// </summary>
		protected ReplaceCardsProperty(ReplaceCardsProperty other) {
			ReplaceCards = new List<EquipmentReplaceCard>();
			foreach (EquipmentReplaceCard pair in other.ReplaceCards) {
				ReplaceCards.Add(new EquipmentReplaceCard(pair.cardId1, pair.cardId2));
			}
		}
		
		public List<EquipmentReplaceCard> ReplaceCards { get; set; }

		public override System.Object Clone() {
			return new ReplaceCardsProperty(this);
		}
	}

	// List of stats from the equipment
	[ItemProperty(Name = "Stats")]
	public class StatsProperty : ItemProperty
	{	
		public StatsProperty() { }		
		/// <summary>
		/// Each Stat is cloned rather than shared. ItemValues stays null when the source has none,
		/// while a null FinalStats becomes an empty array, which GetStats treats the same way.
		/// </summary>
		protected StatsProperty(StatsProperty other) {
			this.Stats = new Stat[other.Stats.Length];
			for (int i = 0; i < Stats.Length; ++i) {
				this.Stats[i] = other.Stats[i].Clone();
			}

			if (other.ItemValues != null) {
				ItemValues = new float[other.ItemValues.Length];
				Array.Copy(other.ItemValues, ItemValues, ItemValues.Length);
			}
			
			if (other.FinalStats == null) {
				this.FinalStats = new Stat[0];
			} else {
				this.FinalStats = new Stat[other.FinalStats.Length];
				for (int i = 0; i < FinalStats.Length; ++i) {
					this.FinalStats[i] = other.FinalStats[i].Clone();
				}
			}
		}

		[XmlArray]
		public Stat[] Stats { get; set; }

		/// <summary>
		/// Not serialized, so after loading from XML only Stats and ItemValues carry data, and
		/// GetStats falls back to Stats.
		/// </summary>
		[XmlIgnore]
		public Stat[] FinalStats { get; set; }

		[XmlArray]
		public float[] ItemValues { get; set; }

		/// <summary>
		/// Returns the first non-empty array. With FinalStats empty and two entries in Stats, it
		/// returns those two. With both null or empty, it returns a new zero-length array, never
		/// null.
		/// </summary>
		public Stat[] GetStats() {
			if (FinalStats != null && FinalStats.Length > 0) {
				return FinalStats;
			}
			if (Stats != null && Stats.Length > 0) {
				return Stats;
			}
			return new Stat[0];
		}

		public override System.Object Clone() {
			return new StatsProperty(this);
		}
	}

	// List of status effects from the equipment
	[ItemProperty(Name = "Status Effects")]
	public class StatusEffectsProperty : ItemProperty
	{
		public StatusEffectsProperty() { }	
		protected StatusEffectsProperty(StatusEffectsProperty other) {
			StatusEffects = new StatusEffect[other.StatusEffects.Length];
			for (int i = 0; i < StatusEffects.Length; ++i) {
				StatusEffects[i] = other.StatusEffects[i].Clone();
			}
		}
	
		public StatusEffect[] StatusEffects { get; set; }

		public override System.Object Clone() {
			return new StatusEffectsProperty(this);
		}
	}

	[ItemProperty(Name = "Attacker Effect Tags")]
	public class AttackerEffectTagsProperty : ItemProperty
	{
		public AttackerEffectTagsProperty() { }
		protected AttackerEffectTagsProperty(AttackerEffectTagsProperty other) {
			// Array Clone copies only the references, but strings are immutable, so the clone's
			// array can be changed without affecting the source.
			AttackerEffectTags = (string[]) other.AttackerEffectTags.Clone();
		}
		
		public string[] AttackerEffectTags { get; set; }

		public override System.Object Clone() {
			return new AttackerEffectTagsProperty(this);
		}
	}

	[ItemProperty(Name = "Defender Effect Tags")]
	public class DefenderEffectTagsProperty : ItemProperty
	{	
		public DefenderEffectTagsProperty() { }	
		protected DefenderEffectTagsProperty(DefenderEffectTagsProperty other) {
			DefenderEffectTags = (string[]) other.DefenderEffectTags.Clone();
		}
		
		public string[] DefenderEffectTags { get; set; }

		public override System.Object Clone() {
			return new DefenderEffectTagsProperty(this);
		}
	}

	[ItemProperty(Name = "Scripts")]
	public class ScriptsProperty : ItemProperty
	{
		public ScriptsProperty() { }
		/// <summary>
		/// Plain string assignment is enough here because strings are immutable.
		/// </summary>
		protected ScriptsProperty(ScriptsProperty other) {
			OnPickupScript = other.OnPickupScript;
			OnUseScript = other.OnUseScript;
			OnStartCombatScript = other.OnStartCombatScript;
			OnStartCombatFunction = other.OnStartCombatFunction;
		}
	
		public string OnPickupScript { get; set; }
		public string OnUseScript { get; set; }

		public string OnStartCombatScript { get; set; }
		public string OnStartCombatFunction { get; set; }

		public override System.Object Clone() {
			return new ScriptsProperty(this);
		}
	}
}
