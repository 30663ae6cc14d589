/*
 * Defines an inventory item that has no use of its own and can run a Dialogue System Lua snippet
 * when picked up. Its editable values are serialized fields behind properties. Clone builds a new
 * instance carrying every property, including the pickup script.
 */
using System;
using UnityEngine;
using UnityEngine.EventSystems;

using Random = UnityEngine.Random;
using PixelCrushers.DialogueSystem;

namespace Derelicts {
    [CreateAssetMenu(menuName="Derelicts/Loot/Generic Item")]
    public class GenericLootItem : ScriptableObject, IInventoryItem, IDragAndDropObject {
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

        /// <summary>
        /// This is Lua source text that OnPickup runs. If it is left empty, pickup runs nothing.
        /// </summary>
        [SerializeField, TextArea] private string _runOnPickup;
        public string RunOnPickup { get { return _runOnPickup; } set { _runOnPickup = value; } }

        public bool HasBeenInspected { get; set; }

        public bool Use()
        {
            // Generic items can't be used, so this returns false on every call.
            return false;
        }

        public IInventoryItem OnPickup()
        {
            // A null or empty string skips Lua.Run. The script runs on each OnPickup call, so
            // picking the same item up twice runs it twice.
            if (!String.IsNullOrEmpty(_runOnPickup)) Lua.Run(_runOnPickup);
            return this;
        }

        /// <summary>
        /// Clone copies RunOnPickup, so the copy runs the same script when it is picked up.
        /// </summary>
        public GenericLootItem Clone() {
            GenericLootItem instance = CreateInstance<GenericLootItem>();

            instance.Id = this.Id;
            instance.Name = this.Name;
            instance.Icon = this.Icon;
            instance.Description = this.Description;
            instance.BuyPrice = this.BuyPrice;
            instance.SellPrice = this.SellPrice;
            instance.RunOnPickup = this.RunOnPickup;
            instance.HasBeenInspected = this.HasBeenInspected;
            return instance;
        }
    }
}
