/*
 * Defines an inventory item as a database entry whose data lives in a list of ItemProperty
 * objects. Most getters look up one property by type and fall back to a default when it is absent.
 * The static helpers find entries in the Database and return clones, so each caller gets its own
 * item. The equipment type is resolved lazily and cached, and Clone calls UpdateIcon to load the
 * icon from Resources. An item can also turn its card entries into Card instances tied to its
 * equipment, and can run an on-use Lua script.
 */
using System;
using System.Text;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PixelCrushers.DialogueSystem;
using UnityEngine;
using Card = Derelicts.Card;
using Object = System.Object;

namespace Derelicts
{
	public class InventoryItemAttribute : PropertyAttribute
	{
		public bool equipmentOnly = false;

		public InventoryItemAttribute()
		{
		}
	}

	public class InventoryItem : DatabaseEntry, IDragAndDropObject, IStatSource
	{
		/// <summary>
		/// _icon is set only by UpdateIcon. _hasEquipmentType records that _equipmentType was
		/// resolved or assigned, so the property lookup runs at most once.
		/// </summary>
		private Sprite _icon;
		private bool _hasEquipmentType;
		private DatabaseEntryRef<EquipmentType> _equipmentType;

		public InventoryItem()
		{
			Properties = new List<ItemProperty>();
		}

		public List<ItemProperty> Properties { get; set; }

		#region Static Helpers

		/// <summary>
		/// The argument is tried first as a database id and returned unchanged if found. Otherwise
		/// it is matched against Name, the display or database name, and the first match's
		/// DatabaseID is returned as a string; with no match the result is null.
		/// </summary>
		public static string GetItemId(string itemIdOrName)
		{
			if (Database.Instance.GetEntry<InventoryItem>(itemIdOrName) != null)
			{
				return itemIdOrName;
			}
			var item = Database.Instance.GetEntries<InventoryItem>().Where(i => i.Name == itemIdOrName).FirstOrDefault();
			return item != null ? item.DatabaseID.ToString() : null;
		}

		public static InventoryItem CreateItem(string itemId)
		{
			InventoryItem item = null;
			var prefab = Database.Instance.GetEntry<InventoryItem>(itemId);
			if (prefab != null)
			{
				item = prefab.Clone();
			}

			return item;
		}

		public static InventoryItem CreateItemNamed(string itemName)
		{
			InventoryItem item = null;

			// Matching uses DatabaseName here, unlike GetItemId, which matches Name; only the
			// first match is cloned.
			var items = Database.Instance.GetEntries<InventoryItem>().Where(i => i.DatabaseName == itemName).ToArray();
			if (items.Length > 0)
			{
				item = items[0].Clone();
			}

			return item;
		}

		#endregion

		[XmlIgnore]
		public int Id { get; set; }

		public override string ToString()
		{
			return string.Format("{0} ({1})", DatabaseName, DatabaseID.ToString().Substring(5));
		}

		#region Property Helpers

		[Polenter.Serialization.ExcludeFromSerialization]
		public string Name
		{
			get
			{
				NameProperty nameProperty = this.GetProperty<NameProperty>();
				if (nameProperty == null)
				{
					return null;
				}

				return nameProperty.UseDisplayName ? nameProperty.Name : nameProperty.DatabaseName;
			}
		}

		[Polenter.Serialization.ExcludeFromSerialization]
		public string DatabaseName
		{
			get
			{
				NameProperty nameProperty = this.GetProperty<NameProperty>();
				return nameProperty != null ? nameProperty.DatabaseName : null;
			}
		}

		[Polenter.Serialization.ExcludeFromSerialization]
		public Sprite Icon
		{
			get { return _icon; }
		}

		[Polenter.Serialization.ExcludeFromSerialization]
		public string Description
		{
			get
			{
				StringBuilder sb = new StringBuilder();

				// The quest marker always comes first, even before a standalone description.
				if (IsNeededForQuest || IsQuestItem)
				{
					sb.Append("<color=#a94976>Quest Item</color>\n\n");
				}
				
				DescriptionProperty descriptionProperty = this.GetProperty<DescriptionProperty>();
				if (descriptionProperty != null)
				{
					sb.Append(descriptionProperty.Description);
					// When AppendOtherProperties is false, the description stands alone and the
					// stats and status effects are left out.
					if (!descriptionProperty.AppendOtherProperties)
					{
						return sb.ToString();
					}

					sb.Append("\n");
				}

				StatsProperty statsProperty = this.GetProperty<StatsProperty>();
				if (statsProperty != null)
				{
					foreach (var stat in statsProperty.GetStats())
					{
						sb.Append(stat.GetDescription(!IsCore));
						sb.Append("\n");
					}
				}

				StatusEffectsProperty statusEffectsProperty = this.GetProperty<StatusEffectsProperty>();
				if (statusEffectsProperty != null)
				{
					foreach (var statusEffect in statusEffectsProperty.StatusEffects)
					{
						sb.Append(statusEffect.GetDescription());
						sb.Append("\n");
					}
				}

				return sb.ToString();
			}
		}

		[Polenter.Serialization.ExcludeFromSerialization]
		public bool IsEquipment
		{
			get
			{
				EquipmentTypeProperty equipmentTypeProperty = this.GetProperty<EquipmentTypeProperty>();
				return equipmentTypeProperty != null;
			}
		}

		[Polenter.Serialization.ExcludeFromSerialization]
		public bool IsCore
		{
			get
			{
				IsCoreModProperty coreProperty = this.GetProperty<IsCoreModProperty>();
				return coreProperty != null ? coreProperty.IsCoreMod : false;
			}
		}
		
		[Polenter.Serialization.ExcludeFromSerialization]
		public bool IsQuestItem
		{
			get
			{
				NameProperty nameProperty = this.GetProperty<NameProperty>();
				return nameProperty != null ? nameProperty.IsQuestItem : false;
			}
		}
		
		[Polenter.Serialization.ExcludeFromSerialization]
		public bool IsNotLootDrop
		{
			get
			{
				NameProperty nameProperty = this.GetProperty<NameProperty>();
				return nameProperty != null ? nameProperty.IsNotLootDrop : false;
			}
		}

		[XmlIgnore]
		[Polenter.Serialization.ExcludeFromSerialization]
		public DatabaseEntryRef<EquipmentType> EquipmentType
		{
			get
			{
				// The first read caches the result. With no EquipmentTypeProperty the cached value
				// stays default but is still marked resolved, so a property added later is not
				// picked up.
				if (!_hasEquipmentType)
				{
					var property = this.GetProperty<EquipmentTypeProperty>();
					if (property != null)
					{
						_equipmentType = new DatabaseEntryRef<EquipmentType>(ID.GetID(property.EquipmentTypeID));
					}

					_hasEquipmentType = true;
				}

				return _equipmentType;
			}
			set
			{
				// Assigning also marks the value resolved, so the getter never overwrites it from
				// properties.
				_equipmentType = value;
				_hasEquipmentType = true;
			}
		}

		[Polenter.Serialization.ExcludeFromSerialization]
		public Stat[] Stats
		{
			get
			{
				StatsProperty statsProperty = this.GetProperty<StatsProperty>();
				if (statsProperty == null || statsProperty.FinalStats == null)
				{
					return new Stat[0];
				}

				Stat[] stats = new Stat[statsProperty.FinalStats.Length];
				for (var i = 0; i < statsProperty.FinalStats.Length; i++)
				{
					// Each final stat is cloned, so callers can change the returned stats without
					// touching the property's own array.
					stats[i] = statsProperty.FinalStats[i].Clone();
				}

				return stats;
			}
		}

		[Polenter.Serialization.ExcludeFromSerialization]
		public int Level
		{
			get
			{
				LevelProperty levelProperty = this.GetProperty<LevelProperty>();
				return levelProperty != null ? levelProperty.Level : 1;
			}
		}

		[Polenter.Serialization.ExcludeFromSerialization]
		public int BuyPrice
		{
			get
			{
				var priceProperty = this.GetProperty<PriceProperty>();
				if (priceProperty != null)
				{
					// A PriceProperty decides the price even when its BuyPrice is 0. Without one,
					// the price is the level times 100: level 3 gives 300. With neither property
					// it is 0.
					return priceProperty.BuyPrice;
				}

				var levelProperty = this.GetProperty<LevelProperty>();
				return levelProperty != null ? levelProperty.Level * 100 : 0;
			}
		}

		[Polenter.Serialization.ExcludeFromSerialization]
		public int SellPrice
		{
			get
			{
				// The default is a fifth of BuyPrice using integer division, so 300 gives 60 and 7
				// gives 1; only a positive SellPrice in a PriceProperty replaces it.
				int price = BuyPrice / 5;
				var priceProperty = this.GetProperty<PriceProperty>();
				if (priceProperty != null && priceProperty.SellPrice > 0)
				{
					price = priceProperty.SellPrice;
				}

				return price;
			}
		}

		[Polenter.Serialization.ExcludeFromSerialization]
		public int AdjustedBuyPrice
		{
			get { return GameManager.State.GetDiscountedPrice(BuyPrice); }
		}

		[Polenter.Serialization.ExcludeFromSerialization]
		public int AdjustedSellPrice
		{
			get { return GameManager.State.GetDiscountedPrice(SellPrice, true); }
		}
		#endregion

		#region IDragAndDropObject

		[XmlIgnore]
		[Polenter.Serialization.ExcludeFromSerialization]
		public Equipment Equipment { get; set; }

		[XmlIgnore]
		public bool HasBeenInspected { get; set; }

		[XmlIgnore]
		[Polenter.Serialization.ExcludeFromSerialization]
		public bool IsNeededForQuest { get; set; }

		#endregion

		/// <summary>
		/// The check is one-directional. It is true when both types are equal, or when this item's
		/// type is the parent of the other's type, so A accepting B does not mean B accepts A.
		/// </summary>
		public bool IsCompatibleWith(InventoryItem other)
		{
			if (other == null)
			{
				return false;
			}

			if (EquipmentType.Equals(other.EquipmentType))
			{
				return true;
			}

			if (other.EquipmentType.Entry.ParentType != null && EquipmentType.Equals(other.EquipmentType.Entry.ParentType))
			{
				return true;
			}

			return false;
		}

		public bool IsCompatibleWith(Equipment equipment)
		{
			if (equipment == null)
			{
				return false;
			}

			// An empty first mod slot accepts any item; otherwise only the first mod is compared.
			if (equipment.Mods[0] == null)
			{
				return true;
			}

			return IsCompatibleWith(equipment.Mods[0]);
		}

		/// <summary>
		/// Returns the first property castable to T, which includes subclasses of T. When none
		/// exists, create adds and returns a new default instance; otherwise the result is null.
		/// </summary>
		public T GetProperty<T>(bool create = false) where T : ItemProperty, new()
		{
			foreach (var i in Properties)
			{
				T result = i as T;
				if (result != null)
					return result;
			}

			if (create)
			{
				T newProperty = new T();
				Properties.Add(newProperty);
				return newProperty;
			}

			return default(T);
		}

		public void AddProperty(ItemProperty attr)
		{
			Properties.Add(attr);
		}

		public void RemoveProperty(ItemProperty attr)
		{
			Properties.Remove(attr);
		}


		public bool Use()
		{
			ScriptsProperty dock = this.GetProperty<ScriptsProperty>();
			if (dock != null)
			{
				if (!string.IsNullOrEmpty(dock.OnUseScript))
				{
					// The script's result is returned as a bool; with no ScriptsProperty or an
					// empty script, Use returns false without running anything.
					return Lua.Run(dock.OnUseScript).AsBool;
				}
			}

			return false;
		}


		/// <summary>
		/// Creates item cards, if there are any for this item.
		/// </summary>
		public List<Card> CreateCards(Dictionary<string, string> replaceCards = null, bool uniqueOnly = false)
		{
			var cards = new List<Card>();
			CardsProperty cardsProperty = this.GetProperty<CardsProperty>();
			if (cardsProperty == null)
			{
				return cards;
			}

			
			foreach(EquipmentCard card in cardsProperty.Cards)
			{
				// uniqueOnly creates one card per entry whatever its amount: an entry with amount
				// 3 gives three cards normally and one with uniqueOnly.
				var powerup = uniqueOnly ? 1 : card.amount;
				for (int i = 0; i < powerup; ++i)
				{
					var cardID = card.cardId;
					if (replaceCards != null && replaceCards.ContainsKey(cardID))
					{
						// Replacement is applied once, so a replacement id is not itself looked up
						// again in the map.
						cardID = replaceCards[cardID];
					}
					var c = Card.CreateInstance(cardID);
					// Source is set even when Equipment is null; Character is taken only from the
					// equipment.
					c.Source = Equipment;
					if (Equipment != null)
					{
						c.Character = Equipment.Character;
					}

					c.Mod = this;
					cards.Add(c);
				}
			}

			return cards;

		}

		public void UpdateIcon()
		{         
			var iconProperty = this.GetProperty<IconProperty>();
			var iconPath = iconProperty != null ? iconProperty.IconPath : null;
			if (string.IsNullOrEmpty(iconPath))
			{
				_icon = null;
				return;
			}
			// Resources.Load returns null when no sprite exists at the path, so _icon can be null
			// after this too.
			_icon = Resources.Load<Sprite>(iconPath);
		}

		
		public InventoryItem Clone()
		{
			// Only Id, DatabaseID and the properties are carried over. Equipment,
			// HasBeenInspected, IsNeededForQuest and the cached equipment type start fresh, so the
			// clone resolves its equipment type again.
			InventoryItem prefab = new InventoryItem();
			prefab.Id = Id;
			prefab.DatabaseID = DatabaseID;

			prefab.Properties = new List<ItemProperty>();
			foreach (var p in Properties)
			{
				// Each property is copied through its own Clone; a property type that keeps the
				// base Clone returns the same instance, which the clone then shares with the
				// original.
				prefab.Properties.Add((ItemProperty)p.Clone());
			}
			prefab.UpdateIcon();
			return prefab;
		}
			
	}
}
