/*
 * Builds a scrollable list of every stage known to StageBaseInfo and lets the user filter it by
 * stage type. Awake clones one button per stage id in string order, labels it with the id and
 * localized name, and files it under main, daily or condition by its type text. Clicking an item
 * imports that stage into the enemy team and closes the list. The View methods toggle the groups
 * and lay out the grid again.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;

public class BattleStageListUI : MonoBehaviour {
    public UIScrollView itemView;
    public UIGrid itemGrid;
    public GameObject BaseItem;

    private Dictionary<string, GameObject> mainStageLists;
    private Dictionary<string, GameObject> dailyStageLists;
    private Dictionary<string, GameObject> conditionStageLists;

    void Awake() {
        List<string> stageKeyList = new List<string>();
        stageKeyList.AddRange(stageBaseInfo.Keys());
        stageKeyList.Sort();
        mainStageLists = new Dictionary<string, GameObject>();
        dailyStageLists = new Dictionary<string, GameObject>();
        conditionStageLists = new Dictionary<string, GameObject>();

        for (int i = 0; i < stageKeyList.Count; i++) {
            GameObject go = Instantiate(BaseItem, Vector3.zero, Quaternion.identity) as GameObject;
            Transform tr = go.transform;
            tr.SetParent(itemGrid.transform);
            tr.localScale = Vector3.one;
            tr.localPosition = Vector3.zero;
            go.SetActive(true);

            //stage string, name of stage.
            go.GetComponentInChildren<UILabel>().text = stageKeyList[i] + "|" + Locale.GetInstance.GetValue(stageBaseInfo.GetName(stageKeyList[i]));

            //button set
            EventDelegate ed = new EventDelegate(this, "SetStage");
            ed.parameters[0].value = stageKeyList[i];
            go.GetComponent<UIButton>().onClick = new List<EventDelegate>(new EventDelegate[] { ed, new EventDelegate(CloseUI) });

            //stage type seperate, main, daily, cond
            if (stageBaseInfo.GetStageType(stageKeyList[i]).Contains("Main")) {
                mainStageLists.Add(stageKeyList[i], go);
            }
            else if (stageBaseInfo.GetStageType(stageKeyList[i]).Contains("Daily")) {
                dailyStageLists.Add(stageKeyList[i], go);
            }
            else if (stageBaseInfo.GetStageType(stageKeyList[i]).Contains("Condition")) {
                conditionStageLists.Add(stageKeyList[i], go);
            }
            else {
                Destroy(go);
            }
        }
    }

    private StageBaseInfo stageBaseInfo { get { return StageBaseInfo.GetInstance; } }

    public void SetStage(string stageId) {
        BattleSimulator.GetInstance.et.ImportStage(stageId);
    }

    public void ViewStage(bool main, bool daily, bool cond) {
        // Items are only shown or hidden here, never recreated.
        foreach (KeyValuePair<string, GameObject> iter in mainStageLists) {
            iter.Value.SetActive(main);
        }

        foreach (KeyValuePair<string, GameObject> iter in dailyStageLists) {
            iter.Value.SetActive(daily);
        }

        foreach (KeyValuePair<string, GameObject> iter in conditionStageLists) {
            iter.Value.SetActive(cond);
        }

        // Lays out the grid again and resets the scroll position after the visibility changes.
        itemGrid.Reposition();
        itemView.ResetPosition();
    }

    public void ViewAllStageList() {
        ViewStage(true, true, true);
    }

    public void ViewMainStageList() {
        ViewStage(true, false, false);
    }

    public void ViewDailyStageList() {
        ViewStage(false, true, false);
    }

    public void ViewCondStageList() {
        ViewStage(false, false, true);
    }

    public void CloseUI() {
        gameObject.SetActive(false);
    }
}
