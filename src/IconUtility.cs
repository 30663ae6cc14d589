/*
 * Loads status-effect sprites, duration markers and card-symbol sprites from Unity Resources once,
 * when the lazily created shared instance is first built, and keeps them in dictionaries keyed by
 * enum. Map icons arrive later through SetMapIcons, and only the first non-empty list is kept. The
 * sprite getters return null for each enum's None value and otherwise index their dictionary
 * directly, so a key that was never added throws KeyNotFoundException. Text colours come from a
 * fixed table, with black as the fallback.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Derelicts {

	public class IconUtility {

		/// <summary>
		/// Folders relative to a Resources folder, given without file extensions as Resources.Load
		/// expects; StatusIconPath and the card-symbol loop append a file name to them.
		/// </summary>
		private readonly string StatusIconResourcePath = "UI/Status Icons";
		private readonly string CardSymbolResourcePath = "UI/Card Symbols";

		/// <summary>
		/// These colours are shared by several symbol types, so changing one recolours every table
		/// entry that uses it.
		/// </summary>
		private static Color CardSymbolRed = HexRGB.Color("9b394d");
		private static Color CardSymbolBlue = HexRGB.Color("39779b");
		private static Color CardSymbolGreen = HexRGB.Color("426139");
		private static Color CardSymbolYellow = HexRGB.Color("a28351");

		/// <summary>
		/// Lookup table for GetCardSymbolColor; any type not listed here, None included, gets
		/// black.
		/// </summary>
		private readonly Dictionary<CardSymbolType, Color> CardSymbolTextColors = new Dictionary<CardSymbolType, Color> {
			{ CardSymbolType.ArmorBuff, CardSymbolBlue },
			{ CardSymbolType.ArmorDebuff, CardSymbolBlue },
			{ CardSymbolType.BuffGeneral, CardSymbolGreen },
			{ CardSymbolType.DrawCards, CardSymbolGreen },
			{ CardSymbolType.PickCards, CardSymbolGreen },
			{ CardSymbolType.DamageArea, CardSymbolRed },
			{ CardSymbolType.DamageGeneral, CardSymbolRed },
			{ CardSymbolType.DamageMelee, CardSymbolRed },
			{ CardSymbolType.DamageRanged, CardSymbolRed },
			{ CardSymbolType.DebuffMissChance, CardSymbolYellow },
			{ CardSymbolType.DebuffRestrictive, CardSymbolYellow },
			{ CardSymbolType.DebuffSevere, CardSymbolRed },
			{ CardSymbolType.MedicalEnergize, CardSymbolRed },
			{ CardSymbolType.MedicalHeal, CardSymbolRed },
			{ CardSymbolType.MedicalPurify, CardSymbolRed },
			{ CardSymbolType.ShieldsDamageArea, CardSymbolBlue },
			{ CardSymbolType.DamageResistanceDebuff, CardSymbolBlue },
			{ CardSymbolType.DamageResistanceBuff, CardSymbolBlue },
			{ CardSymbolType.ShieldsRecharge, CardSymbolBlue },
 		};
		
		/// <summary>
		/// Set on the first Instance access and never reset, so the loaded sprites stay held for
		/// the rest of the run.
		/// </summary>
		private static IconUtility _instance;

		private Dictionary<StatusIconType, StatusIcon> _statusIcons = new Dictionary<StatusIconType, StatusIcon>();

		private class StatusIcon {
			public Sprite icon;
			public Sprite durationIcon;
		}
		
		/// <summary>
		/// Each of these shared sprites is referenced by several status entries rather than loaded
		/// again per entry.
		/// </summary>
		private Sprite _durationRed, _durationGreen, _durationBlue, _durationYellow;

		private Dictionary<MapIconType, Sprite> _mapIcons = new Dictionary<MapIconType, Sprite>();
		private Dictionary<CardSymbolType, Sprite> _cardSymbols = new Dictionary<CardSymbolType, Sprite>();
		
		/// <summary>
		/// The first access constructs the instance and runs LoadIcons, so Resources loading
		/// happens at that moment.
		/// </summary>
		public static IconUtility Instance {
			get {
				if (_instance == null) {
					_instance = new IconUtility();
				}
				return _instance;
			}
		}

		public IconUtility() {
			LoadIcons();
		}

		/// <summary>
		/// The guard makes only the first non-empty list stick: an empty first list leaves Count at
		/// 0, so a later call still fills the table. A duplicate type inside one list makes Add
		/// throw partway, leaving the earlier entries in place.
		/// </summary>
		public void SetMapIcons(MapIconList mapIcons) {
			if (_mapIcons.Count == 0) {
				foreach (var obj in mapIcons.icons) {
					_mapIcons.Add(obj.type,obj.icon);
				}

			}
		}

		/// <summary>
		/// Only the types added in LoadIcons can be looked up; any other non-None value throws.
		/// </summary>
		public Sprite GetStatusIcon(StatusIconType type) {
			if (type == StatusIconType.None)
				return null;

			return _statusIcons[type].icon;
		}

		/// <summary>
		/// Returns a shared sprite, so for example Debuff and DamageOverTime both give
		/// _durationRed.
		/// </summary>
		public Sprite GetDurationIcon(StatusIconType type) {
			if (type == StatusIconType.None)
				return null;

			return _statusIcons[type].durationIcon;
		}

		/// <summary>
		/// Until SetMapIcons has run, the table is empty and any non-None type throws.
		/// </summary>
		public Sprite GetMapIcon(MapIconType type) {
			if (type == MapIconType.None)
				return null;

			return _mapIcons[type];
		}

		/// <summary>
		/// LoadIcons adds every enum value, None included, so the lookup finds a key; a sprite file
		/// that is missing yields a null entry.
		/// </summary>
		public Sprite GetCardSymbolIcon(CardSymbolType symbol) {
			if (symbol == CardSymbolType.None)
				return null;

			return _cardSymbols[symbol];
		}

		/// <summary>
		/// DamageMelee gives CardSymbolRed, while None, which is not in the table, gives
		/// Color.black.
		/// </summary>
		public Color GetCardSymbolColor(CardSymbolType symbol) {
			return CardSymbolTextColors.ContainsKey(symbol) ? CardSymbolTextColors[symbol] : Color.black;
		}

		/// <summary>
		/// The duration sprites must load first, because the status entries below copy those
		/// references. Loading them later would leave every durationIcon null. Add throws on a
		/// repeated key, so each StatusIconType can appear only once.
		/// </summary>
		private void LoadIcons() {
			_durationRed = Resources.Load<Sprite>(StatusIconPath("duration-indicator-red"));
			_durationGreen = Resources.Load<Sprite>(StatusIconPath("duration-indicator-green"));
			_durationBlue = Resources.Load<Sprite>(StatusIconPath("duration-indicator-blue"));
			_durationYellow = Resources.Load<Sprite>(StatusIconPath("duration-indicator-yellow"));

			_statusIcons.Add(
				StatusIconType.AbilityLock, 
				new StatusIcon {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-abilitylock")), 
					durationIcon = _durationYellow
				});

			_statusIcons.Add(
				StatusIconType.Buff, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-buff")), 
					durationIcon = _durationGreen
				});

			_statusIcons.Add(
				StatusIconType.DamageOverTime, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-damageovertime")), 
					durationIcon = _durationRed
				});

			_statusIcons.Add(
				StatusIconType.Debuff, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-debuff")), 
					durationIcon = _durationRed
				});

			_statusIcons.Add(
				StatusIconType.Overload, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-overload")), 
					durationIcon = _durationYellow
				});

			_statusIcons.Add(
				StatusIconType.Stun, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-stunned")), 
					durationIcon = _durationBlue
				});

			_statusIcons.Add(
				StatusIconType.Taunt, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-taunt")),
					durationIcon = _durationBlue
				});

			_statusIcons.Add(
				StatusIconType.CardDebuff, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-card-debuff")), 
					durationIcon = _durationBlue
				});
			
			_statusIcons.Add(
				StatusIconType.Disruption, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-disruption")), 
					durationIcon = _durationBlue
				});
			
			_statusIcons.Add(
				StatusIconType.EvationBuff, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-evation-buff")), 
					durationIcon = _durationBlue
				});
			
			_statusIcons.Add(
				StatusIconType.InitiativeBuff, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-iniative-buff")), 
					durationIcon = _durationBlue
				});
			
			_statusIcons.Add(
				StatusIconType.Knockback, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-iniative-debuff")), 
					durationIcon = _durationBlue
				});
			
			_statusIcons.Add(
				StatusIconType.MentalBuff, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-mental-buff")), 
					durationIcon = _durationBlue
				});
			
			_statusIcons.Add(
				StatusIconType.MentalDebuff, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-mental-debuff-09")), 
					durationIcon = _durationBlue
				});
			
			_statusIcons.Add(
				StatusIconType.MissChance, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-miss-chance")), 
					durationIcon = _durationBlue
				});
			
			_statusIcons.Add(
				StatusIconType.Energize, 
				new StatusIcon() {
					icon = Resources.Load<Sprite>(StatusIconPath("status-effect-energize")), 
					durationIcon = _durationRed
				});

			// CARD SYMBOLS
			foreach (CardSymbolType type in System.Enum.GetValues(typeof(CardSymbolType))) {
				// The file name is the enum member's name, so DrawCards loads the sprite named
				// DrawCards in the card-symbol folder. Renaming a member changes the path it
				// loads.
				Sprite icon = Resources.Load<Sprite>(Path.Combine(CardSymbolResourcePath, type.ToString()));
				_cardSymbols.Add(type, icon);
			}
		}

		/// <summary>
		/// Joins a status-icon file name onto the status-icon folder for Resources.Load.
		/// </summary>
		private string StatusIconPath(string name) {
			return Path.Combine(StatusIconResourcePath, name);
		}
	}
}
