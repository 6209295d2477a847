using UnityEngine;

/// <summary>
/// This script sits on item storage slots, making them respond to user input.
/// </summary>

[AddComponentMenu("NGUI/Examples/UI Storage Slot")]
public class UIStorageSlot : UIItemSlot
{
	public UIItemStorage storage;
	/// <summary>
	/// Index into storage; the default 0 is the first storage slot.
	/// </summary>
	public int slot = 0;

	/// <summary>
	/// Item that should be displayed in the slot.
	/// </summary>

	override protected InvGameItem observedItem { get { return (storage != null) ? storage.GetItem(slot) : null; } }

	/// <summary>
	/// Check to see if the item can be placed into this slot.
	/// </summary>

	override protected InvGameItem Replace(InvGameItem item)
	{
		// With no storage the item is handed straight back, so nothing is stored and the caller
		// keeps holding it.
		return (storage != null) ? storage.Replace(slot, item) : item;
	}
}
