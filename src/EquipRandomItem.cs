/*
 * When clicked, builds an item from a random entry of the first database list and equips it;
 * nothing happens without equipment or with an empty list.
 */
using UnityEngine;
using System.Collections.Generic;

[AddComponentMenu("NGUI/Examples/Equip Random Item")]
public class EquipRandomItem : MonoBehaviour
{
	public InvEquipment equipment;

	void OnClick ()
	{
		if (equipment == null) return;

		List<InvBaseItem> items = InvDatabase.list[0].items;

		if (items.Count == 0) return;

        int itemCount = 12;
		int itemIndex = Random.Range(0, items.Count);
		InvBaseItem bi = items[itemIndex];
		InvGameItem item = new InvGameItem(itemIndex, bi);
		// Random.Range with ints excludes its upper bound, so quality is one of 0 to 11.
		item.quality = (InvGameItem.Quality)Random.Range(0, itemCount);
		item.itemLevel = NGUITools.RandomRange(bi.minItemLevel, bi.maxItemLevel);
		equipment.Equip(item);
	}
}
