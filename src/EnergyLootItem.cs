/*
 * Defines an inventory item, created as an asset, that adds energy when used. Its editable values
 * sit in serialized fields behind properties. Clone creates a new instance with CreateInstance and
 * copies every property onto it, including the inspected flag.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

using Random = UnityEngine.Random;

namespace Derelicts {
    [CreateAssetMenu(menuName="Derelicts/Loot/Energy Item")]
    public class EnergyLootItem : ScriptableObject, IInventoryItem, IDragAndDropObject {
        public int Id {get;set;}

        [SerializeField] private string _name;
        public string Name { get { return _name;} set { _name = value; }}

        [SerializeField] private Sprite _icon;
        public Sprite Icon { get { return _icon;} set { _icon = value; }}

        public Sprite InventoryIcon { get { return Icon; } set { Icon = value; }}

        [SerializeField, TextArea] private string _description;
        public string Description { get { return _description;} set { _description = value; }}

        [SerializeField] private int _buyPrice;
        public int BuyPrice { get { return _buyPrice;} set { _buyPrice = value; }}

        [SerializeField] private int _sellPrice;
        public int SellPrice { get { return _sellPrice;} set { _sellPrice = value; }}

        [SerializeField] private int _energy;
        public int Energy { get { return _energy;} set { _energy = value; }}

        public bool HasBeenInspected { get; set; }

        public bool Use()
        {
            // The energy amount is negated before the call, so an item with Energy 5 calls
            // UseEnergy(-5, true). Use reports success on every call.
            GameManager.State.UseEnergy(-_energy, true);
            return true;
        }

        public IInventoryItem OnPickup()
        {
            // Picking the item up has no side effect, and the item itself is what goes into the
            // inventory.
            return this;
        }

        /// <summary>
        /// Id and HasBeenInspected are plain auto-properties without SerializeField, so Unity
        /// doesn't store them with the asset. Clone is how they reach a copy.
        /// </summary>
        public EnergyLootItem Clone() {
            EnergyLootItem instance = CreateInstance<EnergyLootItem>();

            instance.Id = this.Id;
            instance.Name = this.Name;
            instance.Icon = this.Icon;
            instance.Description = this.Description;
            instance.BuyPrice = this.BuyPrice;
            instance.SellPrice = this.SellPrice;
            instance.Energy = this.Energy;
            instance.HasBeenInspected = this.HasBeenInspected;
            return instance;
        }
    }
}
