using UnityEngine;

/// <summary>
/// Trivial class containing a bunch of item ID's that need to be assigned at run-time as items are not accessible until run-time.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Items")]
public class EquipItems : MonoBehaviour
{
	public int[] itemIDs;

	void Start ()
	{
		if (itemIDs != null && itemIDs.Length > 0)
		{
			InvEquipment equipment = GetComponent<InvEquipment>();

			// Adds an InvEquipment when none exists, so the items always have a target.
			if (equipment == null) equipment = gameObject.AddComponent<InvEquipment>();

			// Quality is drawn from 0 to 11, because the int form of Random.Range excludes the
			// upper bound 12.
			int itemCount = 12;

			for (int i = 0, imax = itemIDs.Length; i < imax; ++i)
			{
				int id = itemIDs[i];
				InvBaseItem bi = InvDatabase.FindByID(id);

				if (bi != null)
				{
					InvGameItem item = new InvGameItem(id, bi);
					item.quality = (InvGameItem.Quality)Random.Range(0, itemCount);
					item.itemLevel = NGUITools.RandomRange(bi.minItemLevel, bi.maxItemLevel);
					equipment.Equip(item);
				}
				else Debug.LogWarning("Can't resolve the item ID of " + id);
			}
		}
		// Runs only once: the component removes itself whether or not any id resolved.
		Destroy(this);
	}
}
