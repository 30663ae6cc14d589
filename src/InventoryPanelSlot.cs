using UnityEngine;
using UnityEngine.UI;

namespace Derelicts
{
	/// <summary>
	/// Inventory grid slot that adds a new-item marker and the acceptance rules for drops. The
	/// marker is the slot's second child and is shown on icon refresh while the held item has not
	/// been inspected. CanAcceptItem decides, from the held item and the drag source, whether a
	/// drop is accepted, swapped, rejected or ignored. Drops play a UI sound, and right-click menu
	/// clicks are passed to the owner.
	/// </summary>
	public class InventoryPanelSlot : DragAndDropSlot
	{
		protected override void Awake()
		{
			base.Awake();

			_newItemIndicator = transform.GetChild(1).gameObject;
		}

		public override void SetItem(IDragAndDropObject item)
		{
			base.SetItem(item);

			IInventoryItem equip = item as IInventoryItem;
			if (equip != null)
			{
				_newItemIndicator.SetActive(false);
			}
			else
			{
				_newItemIndicator.SetActive(false);
			}
		}

		public override void UpdateIcon()
		{
			base.UpdateIcon();

			IInventoryItem equip = _item as IInventoryItem;
			if (equip != null)
			{
				_newItemIndicator.SetActive(!equip.HasBeenInspected);
			}
			else
			{
				_newItemIndicator.SetActive(false);
			}
		}

		/// <summary>
		/// An empty slot always accepts. Two inventory slots always swap. From an equipment mod
		/// slot, only equipment held here is judged: its core flag must match the slot's. A core
		/// item swaps if the slot allows any type, the exact type or a compatible type in either
		/// direction. A non-core item swaps if it is compatible with the slot element's first mod.
		/// With no first mod, the drop is ignored. Every other case is ignored.
		/// </summary>
		public override DragAndDropAccept CanAcceptItem(IDragAndDropObject item)
		{
			if (_item == null)
			{
				return DragAndDropAccept.Accept;
			}
			if (DragAndDropHandler.Instance.Source is InventoryPanelSlot)
			{
				return DragAndDropAccept.Swap;
			}
			else
			{
				EquipmentModSlot modSource = DragAndDropHandler.Instance.Source as EquipmentModSlot;
				if (modSource != null)
				{
					// The cast assumes anything held in this slot is an InventoryItem.
					InventoryItem mod = (InventoryItem)_item;
					if (mod.IsEquipment)
					{
						if (mod.IsCore != modSource.IsCoreSlot)
						{
							return DragAndDropAccept.Reject;
						}

						if (mod.IsCore)
						{
							if (modSource.AllowedType == null)
							{
								return DragAndDropAccept.Swap;
							}

							if (modSource.AllowedType.Equals(mod.EquipmentType))
							{
								return DragAndDropAccept.Swap;
							}

							if (mod.EquipmentType.Entry.IsCompatibleWith(modSource.AllowedType.Entry) || modSource.AllowedType.Entry.IsCompatibleWith(mod.EquipmentType.Entry))
							{
								return DragAndDropAccept.Swap;
							}
						}
						else
						{
							InventoryItem equip = null;
							if (modSource.Element != null && modSource.Element.Equipment != null && modSource.Element.Equipment.Mods[0] != null)
							{
								equip = modSource.Element.Equipment.Mods[0];
							}
							if (equip == null)
							{
								return DragAndDropAccept.Ignore;
							}

							if (mod.EquipmentType.Entry.IsCompatibleWith(equip.EquipmentType.Entry) || equip.EquipmentType.Entry.IsCompatibleWith(mod.EquipmentType.Entry))
							{
								return DragAndDropAccept.Swap;
							}
						}

						return DragAndDropAccept.Reject;
					}
				}
			}
			return DragAndDropAccept.Ignore;
		}

		public override void AcceptDrop(IDragAndDropObject obj, bool swap)
		{
			base.AcceptDrop(obj, swap);
			AudioManager.PlayUISound("Inventory Slot Drop");
		}

		public override void OnMenuClick()
		{
			_owner.DragAndDropSlotRightClicked(this);
		}

		private GameObject _newItemIndicator;
	}
}
