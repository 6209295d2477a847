/*
 * Builds the character list with one card per BattleManager data entry, then hands the same data
 * list to both team panels and shows them.
 */
using UnityEngine;

public class BattleCharacterListUI : MonoBehaviour {
	public BattleManager battleManager;

	public TeamUI playerTeam;
	public TeamUI enemyTeam;

	public GameObject baseItem;
	public UIGrid itemList;

	void Awake() {
		for (int i = 0; i < battleManager.Datas.Count; i++) {
			GameObject go = Instantiate(baseItem, Vector3.zero, Quaternion.identity) as GameObject;
			Transform tr = go.transform;
			tr.parent = itemList.transform;
			tr.localScale = Vector3.one;
			go.SetActive(true);

			// Load parses the JSON assets before Init, which reads Info.
			battleManager.Datas[i].Load();
			go.GetComponent<BattleCharacterCardUI>().Init(battleManager.Datas[i]);
		}

		playerTeam.datas = battleManager.Datas;
		enemyTeam.datas = battleManager.Datas;

		playerTeam.gameObject.SetActive(true);
		enemyTeam.gameObject.SetActive(true);
	}
}
