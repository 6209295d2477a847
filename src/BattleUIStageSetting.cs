/*
 * Stage test settings serialized with LitJson into PlayerPrefs; the defaults are an empty stage id
 * and "Defeat".
 */
using UnityEngine;

public class BattleUIStageSetting {
    public BattleUIStageSetting() {
        StageId = string.Empty;
        BattleTimeCondition = "Defeat";
    }

    public string StageId { get; set; }
    public int BattleTime { get; set; }
    public string BattleTimeCondition { get; set; }
    public int BattleSurvivorCondition { get; set; }
}
