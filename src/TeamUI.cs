/*
 * Drives a team editor UI that places BattleData entries into sector and position slots. Each slot
 * also keeps a BattleCharacterSelection of level, evolution, promotion, skill levels and six equip
 * flags. Two parallel dictionaries, keyed by sector then position strings, hold the data and the
 * selections. The selections are serialized with LitJson into PlayerPrefs under selectionPrefKey
 * and, on Init, drive the rebuild of the data map. Tab buttons call ChangeSector and ViewCharacter
 * to repaint highlights and the info panel, and edits go through SetCharacter, ApplyPrefData, the
 * equip toggles, RemovePrefData or ImportStage. Most of these end with makeCustomStage to refresh
 * the BattleSimulator stage.
 */
using LitJson;
using System.Collections.Generic;
using UnityEngine;

public class TeamUI : MonoBehaviour {
    public const int MaxCharacter = 10;
    /// <summary>
    /// Sector keys "0" to "998" are created up front in both maps; any other sector index makes the
    /// dictionary lookups throw KeyNotFoundException.
    /// </summary>
    public const int MaxPhase = 999;

    public Color selectedColor;
    public Color unselectedColor;

    public UIButton[] characterTab;
    public UISprite[] characterTabSprite;
    public UIButton[] sectorTab;
    public UISprite[] sectorTabSprite;
    public GameObject infoTab;
    /// <summary>
    /// Candidates searched by FindData; the first entry with a matching Id wins.
    /// </summary>
    public List<BattleData> datas;

    public UILabel characterName;
    public UILabel idLabel;
    public UILabel aniName;

    public UILabel level;
    public UILabel promote;
    public UILabel evol;

    public UILabel ultimateSkill;
    public UILabel autoSkill1;
    public UILabel autoSkill2;
    public UILabel autoSkill3;

    public UIButton[] equipBtns;
    public GameObject[] equipTrues;
    public GameObject[] equipFlases;

    public string selectionPrefKey;

    /// <summary>
    /// Same key layout as dataDic; this is the map that gets persisted, while dataDic is rebuilt
    /// from it.
    /// </summary>
    private Dictionary<string, Dictionary<string, BattleCharacterSelection>> selections;
    private Dictionary<string, Dictionary<string, BattleData>> dataDic;

    public int currentSector;
    /// <summary>
    /// Position within currentSector that the info panel shows and every edit method targets.
    /// </summary>
    private int currentPos;

    private void Awake() {
        Init();
    }

    public void Init() {
        dataDic = new Dictionary<string, Dictionary<string, BattleData>>();
        for( int i = 0; i < MaxPhase; i++) {
            dataDic.Add( i.ToString(), new Dictionary<string, BattleData>());
        }
        for( int i = 0; i < sectorTab.Length; i++ ) {
            // NGUI invokes the method by name with the stored argument, so sector tab i calls
            // ChangeSector(i); renaming ChangeSector or ViewCharacter would break this
            // string-based binding.
            EventDelegate ed = new EventDelegate( this, "ChangeSector" );
            ed.parameters[0].value = i; 
            sectorTab[i].onClick = new List<EventDelegate>( new EventDelegate[] { ed } );
        }
        for (int i = 0; i < characterTab.Length; i++) {
            EventDelegate ed = new EventDelegate( this, "ViewCharacter" );
            ed.parameters[0].value = i; 
            characterTab[i].onClick = new List<EventDelegate>( new EventDelegate[] { ed } );
        }
        
        // An absent key yields "{}", an empty map; stored keys must parse as integers because the
        // loop below calls int.Parse on them.
        selections = JsonMapper.ToObject<Dictionary<string, Dictionary<string, BattleCharacterSelection>>>(PlayerPrefs.GetString(selectionPrefKey, "{}"));
        for( int i = 0; i < MaxPhase; i++) {
            if( !selections.ContainsKey( i.ToString() ) ) {
                selections.Add(i.ToString(), new Dictionary<string, BattleCharacterSelection>());
            }
        }
        // Rebuilds dataDic from the saved ids; an id that FindData cannot resolve stores null for
        // that slot.
        foreach(KeyValuePair<string, Dictionary<string, BattleCharacterSelection>> secElements in selections) {
            foreach( KeyValuePair<string, BattleCharacterSelection> posElements in secElements.Value) {
                AddData(int.Parse(secElements.Key), int.Parse(posElements.Key), FindData(posElements.Value.Id));
            }
        }
        DebugPref();
        // Always opens on position 0 of the current sector.
        ViewCharacter(0);
    }

    /// <summary>
    /// Overwrites an existing position instead of throwing on a duplicate key; AddSelection follows
    /// the same rule for the selection map.
    /// </summary>
    private void AddData(int sector, int pos, BattleData data) {
        if( dataDic[sector.ToString()].ContainsKey(pos.ToString()) ) {
            dataDic[sector.ToString()][pos.ToString()] = data;   
        } else {
            dataDic[sector.ToString()].Add(pos.ToString(), data) ;
        }
    }

    private void AddSelection(int sector, int pos, BattleCharacterSelection selection) {
        if( selections[sector.ToString()].ContainsKey( pos.ToString() ) ) {
            selections[sector.ToString()][pos.ToString()] = selection;   
        } else {
            selections[sector.ToString()].Add( pos.ToString() ,selection );
        }
    }

    /// <summary>
    /// Removing an absent position is a no-op.
    /// </summary>
    private void RemoveData(int sector, int pos) {
        if( dataDic[sector.ToString()].ContainsKey(pos.ToString())) {
            dataDic[sector.ToString()].Remove(pos.ToString());
        }
    }

    private void RemoveSelection(int sector, int pos) {
        if( selections[sector.ToString()].ContainsKey(pos.ToString() ) ) {
            selections[sector.ToString()].Remove(pos.ToString());   
        }
    }

    /// <summary>
    /// Returns null for an empty position, but an unknown sector key still throws.
    /// </summary>
    private BattleData GetData(int sector, int pos) {
        if( dataDic[sector.ToString()].ContainsKey(pos.ToString()) ) {
            return dataDic[sector.ToString()][pos.ToString()];   
        }
        return null;
    }

    private BattleCharacterSelection GetSelection(int sector, int pos) {
        if( selections[sector.ToString()].ContainsKey(pos.ToString())) {
            return selections[sector.ToString()][pos.ToString()];   
        }
        return null;
    }

    /// <summary>
    /// The first pass matches the id as a string. If none match, the first entry whose Id is
    /// 777777777 is returned, and the result is null only when neither exists.
    /// </summary>
    private BattleData FindData(string id) {
        for( int i = 0;i < datas.Count; i++ ) {
            if( datas[i].Info.Id.ToString() == id ) {
                return datas[i];                
            }
        }
        for( int i = 0;i < datas.Count; i++ ) {
            if( datas[i].Info.Id == 777777777) {
                return datas[i];                
            }
        }
        return null;
    }

    /// <summary>
    /// Switching sector resets the view to position 0.
    /// </summary>
    public void ChangeSector( int sector ) {
        currentSector = sector;
        ViewCharacter(0);   
    }

    public void SetCharacter(BattleData data, int sector, int pos) {
        currentSector = sector;

        AddData(sector, pos, data);

        // Fresh slot defaults: level 1, promote 0, all skill levels 1, six unequipped slots, and
        // evolution from the character's initial grade.
        BattleCharacterSelection selection = new BattleCharacterSelection(){
            Id = data.Info.Id.ToString(),
            CharacterLevel = 1,
            evolution = IOCharacterBaseInfo.GetInstance.GetInitGrade(data.Info.Id.ToString()),
            promote = 0,
            equips = new bool[6],

            UltimateSkillLevel = 1,
            AutoSkill1Level = 1,
            AutoSkill2Level = 1,
            AutoSkill3Level = 1
        };
        // Caps the initial grade at the global evolution maximum.
        if( selection.evolution > TELRIVIO.GeneralInfo.GetInstance.GetCharacterEvolutionMax() ) {
            selection.evolution = TELRIVIO.GeneralInfo.GetInstance.GetCharacterEvolutionMax();   
        }
        AddSelection( sector, pos, selection );
        
        // Saved immediately so the new slot survives a reload.
        PlayerPrefs.SetString(selectionPrefKey, JsonMapper.ToJson( selections ));

        DebugPref();

        ViewCharacter(pos);
        makeCustomStage();
    }

    public void ViewCharacter( int pos ) {
        currentPos = pos;
        for( int i = 0;i < characterTab.Length; i++ ) {
            if( i == currentPos ) {
                characterTabSprite[i].color = selectedColor;
            } else {
                characterTabSprite[i].color = unselectedColor;
            }
        }
        for( int i = 0;i < sectorTab.Length; i++ ) {
            if( i == currentSector ) {
                sectorTabSprite[i].color = selectedColor;
            } else {
                sectorTabSprite[i].color = unselectedColor;
            }
        }
        // The info panel shows only when the slot has BattleData; a null stored during Init hides
        // it too.
        if( GetData(currentSector,currentPos) == null) {
            infoTab.SetActive(false);
        } else {
            infoTab.SetActive(true);
            SetInfoTab();
        }
    }

    private void SetInfoTab() {
        BattleData data = GetData(currentSector, currentPos);

        // Character Name
        try {
            // Any exception during the name lookup, such as an unknown id, falls back to
            // "Unknown".
            characterName.text = TELRIVIO.Locale.GetInstance.GetValue( IOCharacterBaseInfo.GetInstance.GetName(data.Info.Id.ToString()) );
        }catch {
            characterName.text = "Unknown";
        }
        idLabel.text = data.Info.Id.ToString();
        aniName.text = data.Info.Asset.Base;
        
        // Expects a selection wherever data exists; Init, SetCharacter and ImportStage keep this
        // by writing both maps together, and RemovePrefData removes both.
        BattleCharacterSelection selection = GetSelection(currentSector, currentPos);
        level.text = selection.CharacterLevel.ToString();
        evol.text = selection.evolution.ToString();
        promote.text = selection.promote.ToString();

        ultimateSkill.text = selection.UltimateSkillLevel.ToString();
        autoSkill1.text = selection.AutoSkill1Level.ToString();
        autoSkill2.text = selection.AutoSkill2Level.ToString();
        autoSkill3.text = selection.AutoSkill3Level.ToString();

        // Rebinds each equip button to the opposite action: an equipped slot i calls
        // RemoveEquip(i), an empty one AddEquip(i). equipTrues[i] is shown for an empty slot and
        // equipFlases[i] for an equipped one.
        for( int i = 0; i < selection.equips.Length; i++ ) {
            if( selection.equips[i] ) {
                EventDelegate ed = new EventDelegate( this, "RemoveEquip");
                ed.parameters[0].value = i;
                equipBtns[i].onClick = new List<EventDelegate>( new EventDelegate[] { ed } );
            }else {
                EventDelegate ed = new EventDelegate( this, "AddEquip" );
                ed.parameters[0].value = i;
                equipBtns[i].onClick = new List<EventDelegate>( new EventDelegate[] { ed } ); 
            }
            equipTrues[i].SetActive(!selection.equips[i]);
            equipFlases[i].SetActive(selection.equips[i]);
        }
    } 

    private void makeCustomStage()
    {
        // Empties the stage id label, which ImportStage fills, before reapplying the stage
        // setting.
        BattleSimulator bs = BattleSimulator.GetInstance;
        bs.LabelStageId.text = string.Empty;
        bs.ApplyStageSetting();
    }

    public void AddEquip(int pos) {
        BattleCharacterSelection selection = GetSelection(currentSector, currentPos);
        // Changes the flag in memory only; it reaches PlayerPrefs with the next UpdatePref or
        // SetCharacter save.
        selection.equips[pos] = true;
        SetInfoTab();
        makeCustomStage();
    }

    public void RemoveEquip(int pos) {
        BattleCharacterSelection selection = GetSelection(currentSector, currentPos);
        selection.equips[pos] = false;
        SetInfoTab();
        makeCustomStage();
    }

    /// <summary>
    /// Does nothing when the current slot has no selection; otherwise clears the slot in both maps,
    /// saves and hides the info panel.
    /// </summary>
    public void RemovePrefData() {
        if( GetSelection(currentSector, currentPos) != null ) {
            RemoveData(currentSector, currentPos);
            RemoveSelection(currentSector, currentPos);        
            UpdatePref();
            ViewCharacter(currentPos);
            makeCustomStage();
        }
    }

    public void ApplyPrefData() {
        BattleData data = GetData(currentSector, currentPos);
        if( data == null) {
            return;   
        }
        // int.Parse throws FormatException on non-numeric label text, leaving the slot unchanged.
        // The equip array is taken from the existing selection rather than created anew.
        BattleCharacterSelection selection = new BattleCharacterSelection(){
            Id = data.Info.Id.ToString(),
            CharacterLevel = int.Parse(level.text),
            evolution = int.Parse(evol.text),
            promote = int.Parse(promote.text),
            UltimateSkillLevel = int.Parse(ultimateSkill.text),
            AutoSkill1Level = int.Parse(autoSkill1.text),
            AutoSkill2Level = int.Parse(autoSkill2.text),
            AutoSkill3Level = int.Parse(autoSkill3.text),
            equips = GetSelection(currentSector,currentPos).equips
        };
        // Character level is capped at 80. The skill caps below compare against the already capped
        // level, so level 95 with ultimate 90 becomes 80 and 80.
        if( selection.CharacterLevel > 80 ) {
            selection.CharacterLevel = 80;
            Debug.LogError(string.Format("Level Max is {0}!", 80));
        }
        if( selection.evolution > TELRIVIO.GeneralInfo.GetInstance.GetCharacterEvolutionMax() ) {
            selection.evolution = TELRIVIO.GeneralInfo.GetInstance.GetCharacterEvolutionMax();
            Debug.LogError(string.Format("Evolution Max is {0}!", TELRIVIO.GeneralInfo.GetInstance.GetCharacterEvolutionMax()));
        }
        if( selection.promote > TELRIVIO.GeneralInfo.GetInstance.GetCharacterPromoteMax() ) {
            selection.promote = TELRIVIO.GeneralInfo.GetInstance.GetCharacterPromoteMax();
            Debug.LogError(string.Format("Promote Max is {0}!", TELRIVIO.GeneralInfo.GetInstance.GetCharacterPromoteMax()));
        }
        if( selection.UltimateSkillLevel > selection.CharacterLevel) {
            selection.UltimateSkillLevel = selection.CharacterLevel;
            Debug.LogError("Skill level is allowed upto character level!");
        }
        if( selection.AutoSkill1Level > selection.CharacterLevel) {
            selection.AutoSkill1Level = selection.CharacterLevel;
            Debug.LogError("Skill level is allowed upto character level!");
        }
        if( selection.AutoSkill2Level > selection.CharacterLevel) {
            selection.AutoSkill2Level = selection.CharacterLevel;
            Debug.LogError("Skill level is allowed upto character level!");
        }
        if( selection.AutoSkill3Level > selection.CharacterLevel) {
            selection.AutoSkill3Level = selection.CharacterLevel;
            Debug.LogError("Skill level is allowed upto character level!");
        }
        AddSelection(currentSector, currentPos, selection);
        UpdatePref();
        DebugPref();
        ViewCharacter(currentPos);
        makeCustomStage();
    }

    private void UpdatePref() {
        PlayerPrefs.SetString(selectionPrefKey, JsonMapper.ToJson( selections ));
    }

    /// <summary>
    /// Deleting the key and rerunning Awake rebuilds both maps empty and rewires the tab buttons.
    /// </summary>
    public void RemoveAllData() {
        PlayerPrefs.DeleteKey(selectionPrefKey);
        Awake();
    }

    /// <summary>
    /// Logs the stored JSON rather than the in-memory map, so it shows only what was last written
    /// to PlayerPrefs.
    /// </summary>
    private void DebugPref() {
        Debug.Log(PlayerPrefs.GetString(selectionPrefKey, "{}"));
    }

    public void OpenStageImport() {
        BattleSimulator.GetInstance.stageList.gameObject.SetActive(true);
    }

    /// <summary>
    /// Starts from an empty team, so any previous slots are discarded.
    /// </summary>
    public void ImportStage(string stageID) {
        this.RemoveAllData();
        TELRIVIO.StageBaseInfo _stageInfo      = TELRIVIO.StageBaseInfo.GetInstance;
        IOCharacterBaseInfo _characterInfo = IOCharacterBaseInfo.GetInstance;

        // The outer list index is the sector and the inner index the position within it.
        List<List<int>> enemyList = _stageInfo.GetEnemyList(stageID);

        int lv      = _stageInfo.GetEnemyLv(stageID);
        int evol    = _stageInfo.GetEnemyEvol(stageID);
        int promote = _stageInfo.GetEnemyPromote(stageID);

        var bs = BattleSimulator.GetInstance;
        bs.LabelStageId.text = stageID;
        // The cast to int drops any fraction before display.
        bs.LabelBattleTime.text = ((int)_stageInfo.GetBattleTime(stageID)).ToString();
        bs.LabelBattleTimeCondition.text = _stageInfo.GetBattleTimeCondition(stageID);
        bs.LabelBattleSurvivorCondition.text = _stageInfo.GetBattleSurvivorCondition(stageID).ToString();
        // The stage setting is applied before the enemy slots are filled below, and no
        // makeCustomStage call follows, so the stage id label keeps the imported id.
        bs.ApplyStageSetting();

        for( int sc = 0; sc < enemyList.Count; sc++ ) {
            for( int po = 0; po < enemyList[sc].Count; po++ ) {
                int chtId = enemyList[sc][po];
                BattleData data = FindData(chtId.ToString());
                AddData(sc, po, data);                
                // Every imported slot gets the stage-wide level, evolution and promotion, with all
                // skill levels equal to that level and no equipment. These values are not capped
                // the way ApplyPrefData caps them.
                BattleCharacterSelection selection = new BattleCharacterSelection(){
                    Id = data.Info.Id.ToString(),
                    CharacterLevel = lv,
                    evolution = evol,
                    promote = promote,
                    UltimateSkillLevel = lv,
                    AutoSkill1Level = lv,
                    AutoSkill2Level = lv,
                    AutoSkill3Level = lv,
                    equips = new bool[6]
                };
                AddSelection(sc, po, selection);
            }
        }
        // One save after all slots are written.
        UpdatePref();
        ViewCharacter( 0 );
    }    
}
