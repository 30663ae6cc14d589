using System;
using System.Text;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

namespace Derelicts
{
	public class EquipmentGenerator
	{
		private struct CardWeight
		{
			public string name;
			public int weight;
		}
		
		private LootParameters _loot;		
		private GameConfiguration _config;

		public EquipmentGenerator(LootParameters loot) {
			_loot = loot;
	        _config = GameManager.Config;
		}
		
		// Tries to generate an item; returns null if invalid parameters or no possible drops
		public InventoryItem Generate() {
			
			if (_loot.NamePrefixes == null) {
				_loot.NamePrefixes = new List<string>();
			} else {
				_loot.NamePrefixes.Clear();
			}
			
			return GenerateMod();
		}
		
		public static int RollItemLevel(int lootLevel) {
		
			// these are the standard weights
			int[] weights = new int[] {5, 10, 75, 8, 2};
		
			// for the first level, the + and ++ weights go entirely to the = and + weights
			if (lootLevel == 1) {
				weights[0] = 0;
				weights[1] = 0;
				weights[3] = 15;
				weights[4] = 10;
			}
			// for the 2nd level, + and ++ go into =, and then ++ goes into +
			else if (lootLevel == 2) {
				weights[0] = 0;
				weights[1] = 12;
				weights[3] = 10;
				weights[4] = 3;
			}
			// for the 9th level, ++ and = split the default chance
			else if (lootLevel == 9) {
				weights[3] = 10;
				weights[4] = 0;
			}
			// for the 10th level, -- is dropped entirely, - goes into =, and ++ goes into +
			else if (lootLevel == 10) {
				weights[0] = 10;
				weights[1] = 15;
				weights[3] = 0;
				weights[4] = 0;
			}
			
			// make the roll; this will choose one of the above weights randomly
			// convert it into -2 through +2 to adjust from the loot level
			int r = UnityEngine.Random.Range(0, 100);
			int index = -1;
			for (int i = 0; i < 5; ++i) {
				r -= weights[i];
				if (r < 0) {
					index = i;
					break;
				}
			}
			
			if (index == -1) {
				Debug.LogError("Invalid index - this shouldn't happen???");
				return 0;
			}
			
			return lootLevel + (index - 2);
		}
		
		private InventoryItem GenerateMod() {

			Debug.Log("GenerateMod");

			// get mod name		
			CSVTable modTable = CSVReader.GetTable("EquipmentMods");
			int modIndex = PickModRow(modTable);
			if (modIndex == -1) {
				Debug.LogError("No matching mods found for loot criteria");
				return null;
			}

			string baseItemName = modTable[modIndex]["BaseItem"];
			InventoryItem item = InventoryItem.CreateItemNamed(baseItemName);
			if (item == null) {
				Debug.LogError("Loot base mod with name " + baseItemName + " not found");
				return null;
			}
			
			// get base item level
			_loot.ItemLevel = RollItemLevel(_loot.Level);
			if (_loot.MinLevel > 0) {
				_loot.ItemLevel = Mathf.Max(_loot.ItemLevel, _loot.MinLevel);
			}
	
			item.GetProperty<LevelProperty>(false).Level = _loot.ItemLevel;
			
			// figure out numbers from min/max
			float min = modTable.GetFloat(modIndex, "BaseStatMin");
			float max = modTable.GetFloat(modIndex, "BaseStatMax");
			min += modTable.GetFloat(modIndex, "BaseStatMinIncrease") * (_loot.ItemLevel - 1);
			max += modTable.GetFloat(modIndex, "BaseStatMaxIncrease") * (_loot.ItemLevel - 1);
			float val = _config.lootValueCurve.Evaluate(UnityEngine.Random.value);
			float baseValue = min + val * (max - min);
			
			// if the name starts with *, this is a multiply stat
			string baseStatString = modTable[modIndex]["BaseStat"];
			StatModifierType baseStatModifierType = StatModifierType.Add;
			
			// if the name starts with E: this is an extension extension
			if (baseStatString.StartsWith("E:")) {
				baseStatString = baseStatString.Substring(2);
				AddExtensionModifier(item, baseStatString, Stats.RoundToInt(baseValue), modTable[modIndex]);
			} else {
				if (baseStatString.StartsWith("*")) {
					baseStatString = baseStatString.Substring(1);
					baseStatModifierType = StatModifierType.Multiply;
				} else {
					baseValue = Stats.RoundToInt(baseValue);					
				}
				
				try {
					StatType statType = (StatType) Enum.Parse(typeof(StatType), baseStatString);
					if (statType != StatType.None) {
						Stat baseStat = new Stat {StatType = statType, ModifierType = baseStatModifierType, Value = baseValue, Source = item};
						item.GetProperty<StatsProperty>(false).Stats = new [] { baseStat };
					}
				} catch {
					if (!string.IsNullOrEmpty(baseStatString)) {
						Debug.LogError("Invalid base stat for " + modTable[modIndex]["Names"]);
					}
					// not a stat, ignore
				}
			}
			
			// store base value for one-off properties to use
			item.GetProperty<StatsProperty>(false).ItemValues = new float[] { baseValue };
			
			// calculate credits
			int credits = modTable.GetInt(modIndex, "BaseCredits") + modTable.GetInt(modIndex, "CreditsPerLevel") * (_loot.ItemLevel - 1);
            PriceProperty itemPrice = item.GetProperty<PriceProperty>(false);
			if (itemPrice == null) {
				itemPrice = new PriceProperty();
				item.AddProperty(itemPrice);
			}
            itemPrice.BuyPrice = credits;

			// generate additional modifiers
			GenerateModifiers(item, modTable[modIndex]);
			
			// generate name
			string[] names = modTable[modIndex]["Names"].Split(',');
			string baseName = names[UnityEngine.Random.Range(0, names.Length)];
			StringBuilder newName = new StringBuilder();
			foreach (string prefix in _loot.NamePrefixes) {
				newName.Append(prefix);
				newName.Append(" ");
			}
			newName.Append(baseName);
			item.GetProperty<NameProperty>(false).DatabaseName = newName.ToString();
			
			// generate card list
			GenerateCards(item, modTable[modIndex]);
			
			return item;
		}
		
		private int PickModRow(CSVTable modTable) {
			List<int> validRowIndices = new List<int>();
			for (int i = 0; i < modTable.Count; ++i) {
				string modName = modTable[i]["BaseItem"];
				// ignore rows starting with - to disable things
				if (modName.StartsWith("-")) {
					continue;
				}
				InventoryItem[] items = Database.Instance.GetEntries<InventoryItem>().Where(item => item.DatabaseName == modName).ToArray();
				
				// is the name valid?
				if (items.Length > 0) {					
					bool valid = true;

					// is the name compatible?
					if (_loot.EquipmentType != null && !items[0].EquipmentType.Entry.IsCompatibleWith(_loot.EquipmentType)) {
						valid = false;
					}
					
					// is the name a core mod if this is a core item?
					// note that we always willingly loot extensions, even for core items
					if (_loot.FixedModType == LootParameters.ModType.Core && !items[0].IsCore) {
						valid = false;
					}
					
					if (_loot.FixedModType == LootParameters.ModType.Extension && items[0].IsCore) {
						valid = false;
					}

					if (valid) {
						validRowIndices.Add(i);
					}
				}
			}

			return validRowIndices.Count > 0 ? validRowIndices[UnityEngine.Random.Range(0, validRowIndices.Count)] : -1;
		}
			
		private void AddExtensionModifier(InventoryItem item, string modifier, float baseValue, Dictionary<string, string> row) {
			Debug.Log("AddExtensionModifier: " + modifier + " " + baseValue);
		
			// load the modifier table
			CSVTable modifierTable = CSVReader.GetTable("ModifierTypes");
			
			// figure out the modifier
			Dictionary<string, string> modifierRow = null;
			foreach (Dictionary<string, string> modRow in modifierTable) {
				if (modRow["ModifierName"] == modifier) {
					modifierRow = modRow;
					break;
				}
			}
			
			if (modifierRow == null) {
				Debug.LogError("Extension modifier " + modifier + " not found");
				return;
			}
		
			if (modifierRow["ModifierType"] == "StatusEffect") {
				AddExtensionStatusEffect(item, baseValue, modifierRow);
			} else if (modifierRow["ModifierType"] == "StartFunc") {
				AddExtensionStartFunc(item, baseValue, modifierRow);
			}
		}
		
		private void AddExtensionStatusEffect(InventoryItem item, float baseValue, Dictionary<string, string> modifierRow) {		
			string[] parameters = modifierRow["StatType"].Split(',');
			if (parameters.Length < 5) {
				Debug.LogError("Invalid format for extension status effect " + modifierRow["ModifierName"]);
				return;
			}

			// parameters
			// 0 = application chance percentage
			// 1 = status check stat
			// 2 = stat to modify
			// 3 = value to modify (including $ tokens)
			// 4 = status effect duration
			// >=5 = function name (with P: if pre-attack)
			
			StatusEffect effect = new StatusEffect();
			
			effect.ChancePct = ParseExtensionValue(parameters[0], baseValue);
			if (parameters[1].StartsWith("+")) {
				effect.AddChanceStat = true;
				effect.ChanceStat = (StatType) Enum.Parse(typeof(StatType), parameters[1].Substring(1));
			} else {
				effect.ChanceStat = (StatType) Enum.Parse(typeof(StatType), parameters[1]);
			}
			effect.StatType = (StatType) Enum.Parse(typeof(StatType), parameters[2]);
			effect.ModifierType = (StatModifierType) Enum.Parse(typeof(StatModifierType), modifierRow["StatModifierType"]);
			effect.Value = ParseExtensionValue(parameters[3], baseValue);
			effect.Turns = (int) ParseExtensionValue(parameters[4], baseValue);
			if (parameters.Length > 5) {
				if (parameters[5].StartsWith("P:")) {
					effect.PreAttackFunc = parameters[5].Substring(2);
				} else {
					effect.StartFunc = parameters[5];
				}
			}
			effect.ItemValues = new [] { baseValue };

			if (!string.IsNullOrEmpty(modifierRow["Description"])) {
				effect.DescriptionFormat = modifierRow["Description"];
			}

			StatusEffectsProperty statusEffectProperty = item.GetProperty<StatusEffectsProperty>(false);
			if (statusEffectProperty == null) {
				statusEffectProperty = new StatusEffectsProperty();
				statusEffectProperty.StatusEffects = new StatusEffect[0];
				item.AddProperty(statusEffectProperty);
			}

			// create the new list to add by copying the current set
			// there's normally only going to be one, but future extension?
			List<StatusEffect> effects = new List<StatusEffect>();
			effects.AddRange(statusEffectProperty.StatusEffects);
			effects.Add(effect);
			statusEffectProperty.StatusEffects = effects.ToArray();
		}
		
		// Fun fact: this lets us shoehorn old behaviors into the item database
		// little bit of extra ass, but whatever, it's easier to work with
		// it would be nice to call this a 'spell', since the library/ui handles them
		// but that will require extra changes...
		private void AddExtensionStartFunc(InventoryItem item, float baseValue, Dictionary<string, string> modifierRow) {	
			// get the property; if it doesn't exist, make a new one
			ScriptsProperty scriptProperty = item.GetProperty<ScriptsProperty>(true);

			// the function col has the function; it should have one parameter for the potential value
			// we're going to use the base value for this, and calculating it is tricky otherwise
			scriptProperty.OnStartCombatFunction = modifierRow["StatType"];
						
			// if there's a description column, set the description to the same string, formatted with the base value
			// this uses AppendOtherProperties to combine with the normal description
			if (!string.IsNullOrEmpty(modifierRow["Description"])) {
				DescriptionProperty descProp = item.GetProperty<DescriptionProperty>(true);
				descProp.Description = string.Format(modifierRow["Description"], baseValue);
				descProp.AppendOtherProperties = true;
			}
		}
		
		// Possibilities:
		// 1. Is the object already present?
		//  a. No? Make it, then continue
		//  b. Yes? Continue
		// 2. Add value to object
		private void GenerateModifiers(InventoryItem item, Dictionary<string, string> row) {
			int numModifiers = LootGenerator.WeightedChoice(row["NumModifiersChances"], 
			                                                row["NumModifiersChanceIncrease"], 
			                                                _loot.ItemLevel - 1);
			Debug.Log("numModifiers: " + numModifiers);
			
			if (_loot.MinModifiers > 0) {
				numModifiers = Mathf.Max(numModifiers, _loot.MinModifiers);
			}
			
			if (numModifiers == 0) {
				return;
			}
			
			// generate a list of weighted modifiers
			string[] modifierGroups = row["ModifierGroups"].Split(',');
			List<int> validModifiersIndex = new List<int>();
			CSVTable modifierTable = CSVReader.GetTable("ModifierTypes");
			int totalWeight = 0;
			for (int i = 0; i < modifierTable.Count; ++i) {
				// skip stat modifers; these are for base stats
				if (string.IsNullOrEmpty(modifierTable[i]["StatType"])) {
					continue;
				}
			
				// split by , for optional param
				string[] groups = modifierTable[i]["ModifierGroup"].Split(new [] {','}, StringSplitOptions.RemoveEmptyEntries);
			
				// check for different modifier groups
				bool valid = false;
				foreach (string group in groups) {
					if (Array.IndexOf(modifierGroups, group) != -1) {
						valid = true;
						break;
					}
				}

				// if this modifier is valid, add it to the list
				if (valid) {
					// hack: Explosive is not valid for melee or unarmed
					// there's no way to specify this from a group list, so just screw it
					if (modifierTable[i]["ModifierName"] == "Explosive" && !item.EquipmentType._IDSurrogate.StartsWith("Equipment_Ranged")) {
						continue;
					}
					
					validModifiersIndex.Add(i);
					totalWeight += modifierTable.GetInt(i, "AppearWeight");
				}
			}
			
			// roll for the number of modifiers we need
			List<int> chosenModifiers = new List<int>();
			for (int x = 0; x < numModifiers && validModifiersIndex.Count > 0; ++x) {
				int roll = UnityEngine.Random.Range(0, totalWeight);
				int i = -1;
				do {
					++i;
					roll -= modifierTable.GetInt(validModifiersIndex[i], "AppearWeight");
				} while (roll >= 0 && i < validModifiersIndex.Count - 1);
				
				int selectedIndex = validModifiersIndex[i];
				
				// add it to the list of modifiers for later
				chosenModifiers.Add(selectedIndex);

				// remove it from the available ones (multiple modifiers can't show up twice)
				totalWeight -= modifierTable.GetInt(selectedIndex, "AppearWeight");
				validModifiersIndex.RemoveAt(i);	

				// also remove any others with the same group (but don't pick them)
				// specifically here to keep single elemental mods in an item
				if (modifierTable[selectedIndex]["ModifierGroup"].Contains("Elemental")) {
					for (int j = validModifiersIndex.Count - 1; j >= 0; --j) {
						if (modifierTable[validModifiersIndex[j]]["ModifierGroup"].Contains("Elemental")) {
							totalWeight -= modifierTable.GetInt(validModifiersIndex[j], "AppearWeight");
							validModifiersIndex.RemoveAt(j);
						}
					}
				}
			}
			
			// if no valid modifiers were found, return
			if (chosenModifiers.Count == 0) {
				return;
			}
			
			// add up all of the credit modifiers before writing them out
			float creditMultiplierSum = 0;
			foreach (int chosenModifier in chosenModifiers) {
	
				// make the modifier
				Dictionary<string, string> modRow = modifierTable[chosenModifier];
				float[] itemValues = null;
				if (modRow["ModifierType"] == "Stat") {
					itemValues = MakeStatModifier(item, modifierTable, chosenModifier);
				} else if (modRow["ModifierType"] == "StatusEffect") {
					itemValues = MakeStatusEffect(item, modifierTable, chosenModifier);
				}
				
				creditMultiplierSum += GetModifierValue(item, chosenModifier, itemValues);
			}
			
			// add 1 to the multiplier to convert to percent
			creditMultiplierSum += 1;
			
			Debug.Log("final credits multiplier: " + creditMultiplierSum);
			
			// now apply the credits
            PriceProperty itemPrice = item.GetProperty<PriceProperty> (false);
            itemPrice.BuyPrice = Stats.RoundToInt(itemPrice.BuyPrice * creditMultiplierSum);
            Debug.Log(itemPrice.BuyPrice);
		}
		
		private void GenerateCards(InventoryItem item, Dictionary<string, string> row) {	
			// roll for the number of cards
			int numCards = LootGenerator.WeightedChoice(row["NumCardsChances"], 
			                                            row["NumCardsChanceIncrease"], 
			                                            _loot.ItemLevel - 1);
			Debug.Log("numCards: " + numCards);
			
			// get the card groups for the item
			string[] cardGroups = row["CardGroups"].Split(new [] {','}, System.StringSplitOptions.RemoveEmptyEntries);
			if (cardGroups.Length == 0) {
				Debug.Log("No card groups defined for item");
				return;
			}

			// gather all potential cards into a single group, along with weights
			List<CardWeight> allowedCards = new List<CardWeight>();
			int totalWeight = 0;
			foreach (string group in cardGroups) {
				// get the group
				CSVTable cardTable = CSVReader.GetTable(group);
				if (cardTable == null) {
					Debug.LogError("Card group not found: " + group);
					continue;
				}

				for (int i = 0; i < cardTable.Count; ++i) {
					CardWeight cw = new CardWeight();
					cw.name = cardTable[i]["CardName"];
					cw.weight = cardTable.GetInt(i, "Weight");
					allowedCards.Add(cw);
					totalWeight += cw.weight;
				}
			}

			// for each card pick from the list
			Dictionary<string, int> cardAmounts = new Dictionary<string, int>();
			for (int i = 0; i < numCards; ++i) {
				int r = UnityEngine.Random.Range(0, totalWeight);
				int index = -1;
				do {
					++index;
					r -= allowedCards[index].weight;
				} while (r >= 0 && index < allowedCards.Count - 1);
				
				IEnumerable<Card> cards = Database.Instance.GetEntries<Card>().Where(c => c.Name.Equals(allowedCards[index].name, System.StringComparison.OrdinalIgnoreCase));
				Card card = cards.FirstOrDefault();
				if (card != null) {
					int amt = 1;
					if (cardAmounts.ContainsKey(card.CardID)) {
						amt = cardAmounts[card.CardID] + 1;
					}
					cardAmounts[card.CardID] = amt;
				} else {
					Debug.LogError("Card name not found: " + allowedCards[index].name);
					continue;
				}
			}
			
			// replace card list
			CardsProperty cardsProp = item.GetProperty<CardsProperty>(false);
			cardsProp.Cards = new List<EquipmentCard>();
			foreach (KeyValuePair<string, int> kvp in cardAmounts) {
				cardsProp.Cards.Add(new EquipmentCard { cardId = kvp.Key, amount = kvp.Value });
			}
		}
		
		// parses the modifier's table and returns the mod "value" for credit calculations
		private float GetModifierValue(InventoryItem item, int modifierIndex, float[] itemValues) {
			CSVTable modifierTable = CSVReader.GetTable("ModifierTypes");
		
			string modifierName = modifierTable[modifierIndex]["ModifierName"];

			string[] multiplierString = modifierTable[modifierIndex]["CreditsMultiplier"].Split(new [] {','});
			if (multiplierString.Length < 2) {
				Debug.LogError("Invalid CreditsMultiplier field for modifier: " + modifierName);
				return 0;
			}

			// first param is multiplier for the modified value
			// second param is val to modify
			float modifierMultiplier;
			if (float.TryParse(multiplierString[0], System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out modifierMultiplier)) {
				float baseValue = ParseValue(multiplierString[1], itemValues);
				float result;
				if (modifierTable[modifierIndex]["StatModifierType"] == "Multiply") {
					// convert 1.05 (5% more) to 5
					result = (baseValue - 1) * 100 * modifierMultiplier;
				} else {
					result = baseValue * modifierMultiplier;
				}
			
				Debug.Log("multiplier for " + modifierName + ": " + result);
				
				return result;
			}			
			
			return 0;
		}
		
		// adds a stat modifier using the given modifier data, for the given map level
		// returns an array of item values used
		private float[] MakeStatModifier(InventoryItem item, CSVTable modifierData, int index) {
			string modifierTableName = modifierData[index]["ModifierName"];
			Debug.Log("MakeStatModifier: " + modifierTableName);
			
			// now get the table for this name; it'll be the name of a stat
			CSVTable table = CSVReader.GetTable(modifierTableName);
			if (table == null) {
				Debug.Log("Loot: modifier table not found: " + modifierTableName);
				return null;
			}
			
			// since this is based off the name of a stat, we can just use that
			Stat stat = new Stat();

			// stat type
			// remove leading '-', if any (it's just as a marker for the prefix name)
			string statType = modifierData[index]["StatType"];		
			string realStatType = statType.TrimStart(new [] {'-'});
			stat.StatType = (StatType) System.Enum.Parse(typeof(StatType), realStatType);
			stat.ModifierType = (StatModifierType) System.Enum.Parse(typeof(StatModifierType), modifierData[index]["StatModifierType"]);
			stat.Source = item;
			
			float value = table.GetWeightedRangedFloat(_loot.ItemLevel - 1, "Value1", _config.lootValueCurve);

			// it's an extension mod, multiply by the multiplier
			if (!item.IsCore) {
				float mult = modifierData.GetFloat(index, "ExtensionStatMultiplier");
				if (stat.ModifierType == StatModifierType.Multiply) {		
					// convert 1.05 (5% increase) to 0.05
					value = 1 + (value - 1) * mult;
				} else {
					value *= mult;
				}
			}
			
			// if we were negative (which is set on the StatType for prefixes) negate the value
			if (statType.StartsWith("-")) {
				value = -value;
			}
			
			stat.Value = value;
			
			// add the value we rolled, not the modified one for item levels
			float itemValue = stat.Value;
			
			// first, check if the item already has an additive or multiply property of this name
			StatsProperty sp = item.GetProperty<StatsProperty>(false);
			bool needsNewEntry = true;
			if (stat.ModifierType == StatModifierType.Add) {
				foreach (Stat s in sp.Stats) {
					if (s.StatType == stat.StatType && s.ModifierType == StatModifierType.Add) {
						s.Value += stat.Value;
						// yes, yes it does
						needsNewEntry = false;
						// store the new value to advance the name counter
						itemValue = s.Value;
						break;
					}
				}
			}
			
			// if we don't match an additive stat they need to be added as a new entry
			if (needsNewEntry) {
				List<Stat> stats = new List<Stat>();
				stats.AddRange(sp.Stats);
				stats.Add(stat);
				sp.Stats = stats.ToArray();
			}
			
			// add the name to the standard prefix list
			// in this case, we'll grab it from the amount row
			_loot.NamePrefixes.Add(table[_loot.ItemLevel - 1]["PrefixName"]);
			
			return new [] { itemValue };
		}
		
		// Helper to make a new status effect
		private float[] MakeStatusEffect(InventoryItem item, CSVTable modifierData, int index) {
			string modifierTableName = modifierData[index]["ModifierName"];
			Debug.Log("MakeStatusEffect: " + modifierTableName);
			
			// now get the table for this name; it'll be the name of a stat
			CSVTable table = CSVReader.GetTable(modifierTableName);
			if (table == null) {
				Debug.LogError("Loot: modifier table not found: " + modifierTableName);
				return null;
			}
			
			// parameters
			// 0 = application chance percentage
			// 1 = status check stat (modifier, $1 for the first item value)
			// 2 = stat to modify
			// 3 = value to modify (including $ tokens, can also be negative)
			// 4 = status effect duration (in turns)
			// >=5 = function name (or P: if pre-attack)
			
			StatusEffect effect = new StatusEffect();
			
			string[] parameters = modifierData[index]["StatType"].Split(','); 	
			if (parameters.Length < 5) {
				Debug.LogError("Invalid format for status effect " + modifierTableName);
				return null;
			}
			
			// we need to store these for value parsing
			// they're not stored on the effect, since it doesn't need them
			// we _could_ get them from the effect's tooltip, but that's silly
			// so store them in the item property
			int paramIndex = 1;
			List<float> itemValues = new List<float>();
			string paramName = string.Format("Value{0}", paramIndex);
			while (table[_loot.ItemLevel - 1].ContainsKey(paramName)) {
				itemValues.Add(table.GetWeightedRangedFloat(_loot.ItemLevel - 1, paramName, _config.lootValueCurve));
				paramIndex++;
				paramName = string.Format("Value{0}", paramIndex);
			}
						
			if (itemValues.Count > 0) {
				effect.ItemValues = itemValues.ToArray();
				item.GetProperty<StatsProperty>(false).ItemValues = itemValues.ToArray();
			}

			effect.ChancePct = ParseValue(parameters[0], effect.ItemValues);
			if (parameters[1].StartsWith("+")) {
				effect.AddChanceStat = true;
				effect.ChanceStat = (StatType) Enum.Parse(typeof(StatType), parameters[1].Substring(1));
			} else {
				effect.ChanceStat = (StatType) Enum.Parse(typeof(StatType), parameters[1]);
			}
			effect.StatType = (StatType) Enum.Parse(typeof(StatType), parameters[2]);
			effect.ModifierType = (StatModifierType) Enum.Parse(typeof(StatModifierType), modifierData[index]["StatModifierType"]);
			effect.Value = ParseValue(parameters[3], effect.ItemValues);
			effect.Turns = (int) ParseValue(parameters[4], effect.ItemValues);
			if (parameters.Length > 5) {
				if (parameters[5].StartsWith("P:")) {
					effect.PreAttackFunc = parameters[5].Substring(2);
				} else {
					effect.StartFunc = parameters[5];
				}
			}
			
			if (!string.IsNullOrEmpty(modifierData[index]["Description"])) {
				effect.DescriptionFormat = modifierData[index]["Description"];
			}
			
			StatusEffectsProperty statusEffectProperty = item.GetProperty<StatusEffectsProperty>(false);
			if (statusEffectProperty == null) {
				statusEffectProperty = new StatusEffectsProperty();
				statusEffectProperty.StatusEffects = new StatusEffect[0];
				item.AddProperty(statusEffectProperty);
			}

			// create the new list to add by copying the current set
			// there's normally only going to be one, but future extension?
			List<StatusEffect> effects = new List<StatusEffect>();
			effects.AddRange(statusEffectProperty.StatusEffects);
			effects.Add(effect);
			statusEffectProperty.StatusEffects = effects.ToArray();
			
			// add the name to the standard prefix list
			// in this case, we'll grab it from the amount row
			_loot.NamePrefixes.Add(table[_loot.ItemLevel - 1]["PrefixName"]);
			
			Debug.Log("status effect: " + modifierTableName);
			
			return effect.ItemValues;
		}
		
		// this is all a bit of a kludge, but it lets us parse things like raging(2.0+20%)
		// into a decent formula, and also use variables
		// it doesn't handle sub-formulas, but honestly it doesn't need to - having ) is enough to make the modifier moot for this purpose
		private float ParseValue(string arg, float[] itemValues) {
			// check if it's constant
			string val = arg;
			bool negative = false;
			if (arg.StartsWith("$")) {
				val = arg.Substring(1);
			} else if (arg.StartsWith("-$")) {
				val = arg.Substring(2);
				negative = true;
			}
			
			float argValf;
			if (!float.TryParse(val, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out argValf)) {
				Debug.LogError("Error parsing value: " + val);
				return 0;
			}
			
			// otherwise it's a ref to a parameter, which will either be defined in order in the list
			// or reference a base stat "Stat"
			// in the future, we may also support named params, but that seems crazy expensive compared to just using numbers
			if (!arg.StartsWith("$") && !arg.StartsWith("-$")) {
				return argValf;
			} else {
				float value = itemValues[(int)argValf - 1];
				return negative ? -value : value;
			}
		}
		
		// same
		// baseValue means this is either a positive or negative version of the base value
		// e.g. +1 extra action or -1 heat
		private float ParseExtensionValue(string arg, float baseValue) {
			// check if it's constant
			string val = arg;
			bool negative = false;
			if (arg.StartsWith("$")) {
				val = arg.Substring(1);
			} else if (arg.StartsWith("-$")) {
				val = arg.Substring(2);
				negative = true;
			}
			
			float argValf;
			if (!float.TryParse(val, System.Globalization.NumberStyles.Float | System.Globalization.NumberStyles.AllowThousands, System.Globalization.CultureInfo.InvariantCulture, out argValf)) {
				Debug.LogError("Error parsing value: " + val);
				return 0;
			}
			
			// otherwise it's a ref to a parameter, which will either be defined in order in the list
			// or reference a base stat "Stat"
			// in the future, we may also support named params, but that seems crazy expensive compared to just using numbers
			if (!arg.StartsWith("$") && !arg.StartsWith("-$")) {
				return argValf;
			} else {
				return negative ? -baseValue : baseValue;
			}
		}
	}
}
