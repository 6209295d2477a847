/*
 * Drives the battle test screen: it saves stage settings in PlayerPrefs and turns the teams picked
 * in the two TeamUI panels into a battle. StartBattle reads each team's saved selection JSON from
 * the key given by its TeamUI and converts it into per-sector hero lists. It scales enemy stats by
 * the stage's per-sector factors, starts the battle through BattleManager and hides itself.
 * ApplyStageSetting and LoadStageSetting move settings between the labels and StageSetting.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;

public class BattleSimulator : MonoSingleton<BattleSimulator> {
    public GameObject simulateUI;
    public BattleManager bm;
    public TeamUI pt;
    public TeamUI et;

    public BattleStageListUI stageList;
    public UILabel LabelStageId;
    public UILabel LabelBattleTime;
    public UILabel LabelBattleTimeCondition;
    public UILabel LabelBattleSurvivorCondition;
   
    public BattleUIStageSetting StageSetting = new BattleUIStageSetting();

	void Awake () {
        // Init loads the saved settings into the labels and is handed to InitializeSingleton as
        // its callback.
        InitializeSingleton(() => {
            Init();
        });
	}

    public void StartBattle() {
        // The saved JSON maps sector index strings to deck position strings to selections; a
        // missing key yields "{}" and so no sectors.
        Dictionary<string, Dictionary<string, BattleCharacterSelection>> playerSelections = JsonMapper.ToObject<Dictionary<string, Dictionary<string, BattleCharacterSelection>>>(PlayerPrefs.GetString(pt.selectionPrefKey, "{}"));
        Dictionary<string, Dictionary<string, BattleCharacterSelection>> enemySelections = JsonMapper.ToObject<Dictionary<string, Dictionary<string, BattleCharacterSelection>>>(PlayerPrefs.GetString(et.selectionPrefKey, "{}"));

        List<List<CommonHeroInfo>> playerTeams = new List<List<CommonHeroInfo>>();
        List<List<CommonHeroInfo>> enemyTeams = new List<List<CommonHeroInfo>>();

        foreach (KeyValuePair<string, Dictionary<string, BattleCharacterSelection>> sectorIter in playerSelections) {
            // The sector key is parsed as a list index. One empty slot is appended when the list
            // is too short, then that slot is overwritten with the sector's table.
            if (playerTeams.Count < int.Parse(sectorIter.Key) + 1) {
                playerTeams.Add(new List<CommonHeroInfo>());
            }
            List<CommonHeroInfo> table = new List<CommonHeroInfo>();
            // Only positions 0 to 9 are read, in ascending order, so the table is compacted:
            // positions "1" and "3" become list entries 0 and 1.
            for (int deckPosition = 0; deckPosition < 10; deckPosition++) {
                if (sectorIter.Value.ContainsKey(deckPosition.ToString())) {
                    table.Add(sectorIter.Value[deckPosition.ToString()].MakeCommonHeroInfo());
                }
            }

            playerTeams[int.Parse(sectorIter.Key)] = table;
        }

        foreach (KeyValuePair<string, Dictionary<string, BattleCharacterSelection>> sectorIter in enemySelections) {
            if (enemyTeams.Count < int.Parse(sectorIter.Key) + 1) {
                enemyTeams.Add(new List<CommonHeroInfo>());
            }
            List<CommonHeroInfo> table = new List<CommonHeroInfo>();
            for (int deckPosition = 0; deckPosition < 10; deckPosition++) {
                if (sectorIter.Value.ContainsKey(deckPosition.ToString())) {
                    table.Add(sectorIter.Value[deckPosition.ToString()].MakeCommonHeroInfo());
                }
            }

            enemyTeams[int.Parse(sectorIter.Key)] = table;
        }

        // Enemy scaling runs only when a stage is set. Each sector starts from a factor of 1 and
        // takes attack, defence and hp from the stage's list when that list has entries.
        if (!string.IsNullOrEmpty(StageSetting.StageId)) {
            for (int sectorCounter = 0; sectorCounter < enemyTeams.Count; sectorCounter++) {
                CommonStats StatsFactor = new CommonStats(1f);
                StatsFactor.Attack = 1f;
                StatsFactor.Defence = 1f;
                StatsFactor.Hp = 1f;

                List<float> EnemyStatusChange = StageBaseInfo.GetInstance.GetEnemyStatusChange(StageSetting.StageId, sectorCounter);
                if(EnemyStatusChange.Count > 0)
                {
                    StatsFactor.Attack = EnemyStatusChange[0];
                    StatsFactor.Defence = EnemyStatusChange[1];
                    StatsFactor.Hp = EnemyStatusChange[2];
                }

                enemyTeams[sectorCounter].ForEach((h) => { h.heroStats *= StatsFactor; });
            }
        }

        // Each side needs at least one hero across all sectors; otherwise an error is logged and
        // the screen stays open.
        int totalCount = 0;
        playerTeams.ForEach(list => totalCount += list.Count);
        if (totalCount == 0) {
            Debug.LogError("Player Team is Empty");
            return;
        }

        totalCount = 0;
        enemyTeams.ForEach(list => totalCount += list.Count);

        if (totalCount == 0) {
            Debug.LogError("Enemy Team is Empty");
            return;
        }

        // A fixed default stage id is used when none is set.
        MonoSingletonBreakable<BattleManager>.GetInstance.StartNormalBattle(string.IsNullOrEmpty(StageSetting.StageId) ? "10101" : StageSetting.StageId, playerTeams, enemyTeams, null);

        gameObject.SetActive(false);
    }

    public void ResetData() {
        pt.RemoveAllData();
        et.RemoveAllData();
    }

    public void ReOpenUI() {
        simulateUI.SetActive(true);
        Init();
    }

    public void ApplyStageSetting() {
        StageSetting.StageId = LabelStageId.text;
        // The time and survivor labels must hold integers, or int.Parse throws before anything is
        // saved.
        StageSetting.BattleTime = int.Parse(LabelBattleTime.text);
        StageSetting.BattleTimeCondition = LabelBattleTimeCondition.text;
        StageSetting.BattleSurvivorCondition = int.Parse(LabelBattleSurvivorCondition.text);
        UpdatePref();
    }

    public void LoadStageSetting() {
        LabelStageId.text = StageSetting.StageId;
        LabelBattleTime.text = StageSetting.BattleTime.ToString();
        LabelBattleTimeCondition.text = StageSetting.BattleTimeCondition.ToString();
        LabelBattleSurvivorCondition.text = StageSetting.BattleSurvivorCondition.ToString();
    }

    public void ToggleTimeCondition() {
        // Any text other than "Defeat" switches to "Defeat", and the result is applied and saved
        // at once.
        if(LabelBattleTimeCondition.text == "Defeat") {
            LabelBattleTimeCondition.text = "Survive";
        } else {
            LabelBattleTimeCondition.text = "Defeat";
        }
        ApplyStageSetting();
    }

    private void UpdatePref() {
        string str = JsonMapper.ToJson(StageSetting);
        PlayerPrefs.SetString("BattleUIStageSetting", str);
    }

    private void Init() {
        // Without a saved setting, the "{}" default maps to a fresh BattleUIStageSetting before
        // the labels are refreshed.
        string str = PlayerPrefs.GetString("BattleUIStageSetting", "{}");
        StageSetting = JsonMapper.ToObject<BattleUIStageSetting>(str);
        LoadStageSetting();
    }
}
