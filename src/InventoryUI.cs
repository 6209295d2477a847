using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// The inventory view: each time it is shown, an InventoryItem from baseItem in the grid for every material and
/// equipment the player holds, in id order. The item reads its own count and hides itself when none is owned.
/// </summary>
public class InventoryUI : MonoBehaviour
{
	public UIGrid grid;
	public GameObject baseItem;

	private List<GameObject> items = new List<GameObject>();

	void OnEnable()
	{
		for (int i = 0; i < items.Count; i++)
			DestroyImmediate(items[i]);
		items.Clear();

		TELRIVIO.MaterialManager manager = Singleton<TELRIVIO.MaterialManager>.GetInstance;
		List<int> ids = new List<int>(manager.materialCount.Keys);
		ids.AddRange(manager.equipmentCount.Keys);
		ids.Sort();

		foreach (int id in ids)
		{
			GameObject go = Instantiate(baseItem, Vector3.zero, Quaternion.identity) as GameObject;
			go.name = id.ToString();
			go.transform.SetParent(grid.transform);
			go.transform.localScale = Vector3.one;
			// The id is set while the copy is still inactive, so its OnEnable loads it.
			go.GetComponent<InventoryItem>().SetItem(id.ToString());
			go.SetActive(true);
			items.Add(go);
		}
		grid.repositionNow = true;
	}
}
