/*
 * Defines the property objects an InventoryItem is built from: an abstract base, plus name,
 * description, icon, price, level and equipment-type properties that each hold plain data and are
 * tagged with ItemPropertyAttribute. The XmlInclude attributes on the base name the subclasses
 * XmlSerializer must know when reading or writing collections typed by the base. Copying goes
 * through Clone, which each subclass here overrides by calling its protected copy constructor.
 * IsPropertyRequired reads the attribute by reflection.
 */
using System;
using System.Reflection;
using System.Xml.Serialization;

namespace Derelicts
{

    [XmlInclude(typeof(ScriptsProperty))]
    [XmlInclude(typeof(PriceProperty))]
    [XmlInclude(typeof(LevelProperty))]
    [XmlInclude(typeof(EquipmentTypeProperty))]
    [XmlInclude(typeof(NameProperty))]
    [XmlInclude(typeof(DescriptionProperty))]
    [XmlInclude(typeof(IconProperty))]
    [XmlInclude(typeof(IsCoreModProperty))]
    [XmlInclude(typeof(StatusEffectsProperty))]
    [XmlInclude(typeof(AttackerEffectTagsProperty))]
    [XmlInclude(typeof(DefenderEffectTagsProperty))]
    [XmlInclude(typeof(CardsProperty))]
    [XmlInclude(typeof(ReplaceCardsProperty))]
    [XmlInclude(typeof(StatsProperty))]
    public abstract class ItemProperty
    {
        protected ItemProperty()
        {
        }

        protected ItemProperty(ItemProperty other)
        {
        }

        /// <summary>
        /// The base version returns the same instance, so a subclass that does not override it is
        /// shared between copies of an item.
        /// </summary>
        public virtual object Clone()
        {
            return this;
        }

        /// <summary>
        /// Looks at the type's attributes, inherited ones included, and uses the first
        /// ItemPropertyAttribute found; a type without one counts as not required.
        /// </summary>
        public static bool IsPropertyRequired(Type property)
        {
            bool required = false;
            foreach (var attr in property.GetCustomAttributes(true))
            {
                ItemPropertyAttribute ipa = attr as ItemPropertyAttribute;
                if (ipa != null)
                {
                    required = ipa.IsRequired;
                    break;
                }
            }
            return required;
        }
    }

    /// <summary>
    /// Name and Icon are the properties here marked as required.
    /// </summary>
    [ItemPropertyAttribute(Name = "Name", IsRequired = true)]
    public class NameProperty : ItemProperty
    {
        public NameProperty()
        {
        }

        /// <summary>
        /// Every field is copied, so the clone's name data is independent of the source.
        /// </summary>
        protected NameProperty(NameProperty other)
        {
            FolderName = other.FolderName;
            DatabaseName = other.DatabaseName;
            UseDisplayName = other.UseDisplayName;
            Name = other.Name;
            IsQuestItem = other.IsQuestItem;
            IsNotLootDrop = other.IsNotLootDrop;
        }

        public string FolderName { get; set; }

        public string DatabaseName { get; set; }

        /// <summary>
        /// InventoryItem.Name returns Name when this is true and DatabaseName when it is false.
        /// </summary>
        public bool UseDisplayName { get; set; }

        public string Name { get; set; }

        public bool IsQuestItem { get; set; }
        public bool IsNotLootDrop { get; set; }

        public override object Clone()
        {
            return new NameProperty(this);
        }
    }

    [ItemPropertyAttribute(Name = "Description")]
    public class DescriptionProperty : ItemProperty
    {
        public DescriptionProperty()
        {
        }

        protected DescriptionProperty(DescriptionProperty other)
        {
            Description = other.Description;
            AppendOtherProperties = other.AppendOtherProperties;
        }

        public string Description { get; set; }

        /// <summary>
        /// Read by InventoryItem.Description to decide whether stats and status effects follow the
        /// text.
        /// </summary>
        public bool AppendOtherProperties { get; set; }

        public override object Clone()
        {
            return new DescriptionProperty(this);
        }
    }

    [ItemPropertyAttribute(Name = "Icon", IsRequired = true)]
    public class IconProperty : ItemProperty
    {
        public IconProperty()
        {
        }

        protected IconProperty(IconProperty other)
        {
            IconPath = other.IconPath;
        }

        public string IconPath { get; set; }

        public override object Clone()
        {
            return new IconProperty(this);
        }
    }


    [ItemPropertyAttribute(Name = "Price")]
    public class PriceProperty : ItemProperty
    {
        public PriceProperty()
        {
        }

        protected PriceProperty(PriceProperty other)
        {
            BuyPrice = other.BuyPrice;
            SellPrice = other.SellPrice;
        }

        /// <summary>
        /// A PriceProperty's BuyPrice is used even at 0, while SellPrice counts only when it is
        /// positive.
        /// </summary>
        public int BuyPrice { get; set; }

        public int SellPrice { get; set; }

        public override object Clone()
        {
            return new PriceProperty(this);
        }
    }


    [ItemPropertyAttribute(Name = "Level")]
    public class LevelProperty : ItemProperty
    {
        public LevelProperty()
        {
        }

        protected LevelProperty(LevelProperty other)
        {
            Level = other.Level;
        }

        public int Level { get; set; }

        public override object Clone()
        {
            return new LevelProperty(this);
        }
    }

    [ItemPropertyAttribute(Name = "Equipment Type")]
    public class EquipmentTypeProperty : ItemProperty
    {
        public EquipmentTypeProperty()
        {
        }

        protected EquipmentTypeProperty(EquipmentTypeProperty other)
        {
            EquipmentTypeID = other.EquipmentTypeID;
        }

        /// <summary>
        /// InventoryItem.EquipmentType passes this string to ID.GetID to build its database
        /// reference.
        /// </summary>
        public string EquipmentTypeID { get; set; }

        public override object Clone()
        {
            return new EquipmentTypeProperty(this);
        }
    }
}
