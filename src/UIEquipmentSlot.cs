using UnityEngine;

/// <summary>
/// User interface script used for equipment items.
/// </summary>

[AddComponentMenu("NGUI/Examples/UI Equipment Slot")]
public class UIEquipmentSlot : UIItemSlot
{
	public InvEquipment equipment;
	/// <summary>
	/// The equipment slot this UI both shows and writes to.
	/// </summary>
	public InvBaseItem.Slot slot;

	/// <summary>
	/// Item that should be displayed in the slot.
	/// </summary>

	override protected InvGameItem observedItem { get { return (equipment != null) ? equipment.GetItem(slot) : null; } }

	/// <summary>
	/// Check to see if the item can be placed into this slot.
	/// </summary>

	override protected InvGameItem Replace(InvGameItem item)
	{
		// With no equipment the item is handed straight back, so nothing is stored and the caller
		// keeps holding it.
		return (equipment != null) ? equipment.Replace(slot, item) : item;
	}
}
