using UnityEngine;

/// <summary>
/// Supplies the arena screen's ranking rows to its CustomScrollView: one row per entry of
/// ArenaUI.normalRankList, in the list's order. Returns null past the end of the data, which ends
/// the list.
/// </summary>
public class ArenaRankingItems : BaseCustomScrollItem {
	public UIScrollView scrollview;
	public ArenaUI arenaUI;

	[SerializeField] GameObject scrollItem;

	public override GameObject GetNextContents(int index) {
		if (index >= GetDataCount())
			return null;

		GameObject go = Instantiate(scrollItem, Vector3.zero, Quaternion.identity) as GameObject;
		go.SetActive(true);
		var comp = go.GetComponent<UIDragScrollView>();
		if (comp != null)
			comp.scrollView = scrollview;

		go.GetComponent<ArenaRankerItem>().SetRanker(arenaUI.normalRankList[index]);
		return go;
	}

	public override int GetDataCount() {
		return arenaUI.normalRankList.Count;
	}
}
