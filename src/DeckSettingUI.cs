/*
 * Runs the screen where the player fills the member slots with heroes for an ordinary stage, an
 * arena attack or defense, or an invasion slot, then asks the server to start the battle. One of
 * the three Open methods sets the stage id, the deck type and the save key, and filters the hero
 * list. When the list has built the item for its last index, it calls SettingSavedDeckmeber, which
 * reselects the saved deck through DecksettingHero.SelectDeckMember and so through EnterDeck.
 * EnterDeck and LeaveDeck keep heros sorted and mirrored in the member slots. StartBattle leads to
 * one request per deck type, and each success handler builds both teams and hands them to
 * BattleManager.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using System.Linq;
using System.Text;
using LitJson;
using TELRIVIO;

public class DeckSettingUI : MonoBehaviour
{
    /// <summary>
    /// Chooses which request Battle sends and, for arena and invasion, the name used in the save
    /// key; OnDisable also skips saving for ArenaDeffense.
    /// </summary>
    public enum DeckType{
    	BattleStage,
    	ArenaOffense,
    	ArenaDeffense,
    	Invasion,
    }
    
    /// <summary>
    /// Set in Awake and cleared in OnDestroy; every DecksettingHero item reaches the screen through
    /// it, so item calls go to whichever instance woke last.
    /// </summary>
    public static DeckSettingUI Instance;

    public DecksettingHeros scrollHeros;
    /// <summary>
    /// Slot views for the chosen heroes, kept in step with heros so that slot i shows heros[i] and
    /// slots past the deck count are hidden.
    /// </summary>
    public DeckMember[] members = new DeckMember[5];
    /// <summary>
    /// Slot backgrounds; only OpenDeckSettingUI sets them, showing one per allowed deck member.
    /// </summary>
    public GameObject[] membersBG = new GameObject[5];
    public UILabel totalPowerUI;
    public UILabel btnLabel;

    /// <summary>
    /// Chosen heroes in DeckOrder order; this is the order shown in the slots, sent to the server
    /// and saved.
    /// </summary>
    private List<DecksettingHero> heros = new List<DecksettingHero>();
    /// <summary>
    /// Becomes true once the saved deck has been restored, and DecksettingHero.onClick ignores taps
    /// until then.
    /// </summary>
    public bool readytoclick{get; private set;}
    public DeckType deckType{get; private set;}

    /// <summary>
    /// Index into InvasionManager.invaderList, also sent as the slot of the invasion request.
    /// </summary>
    private int invasionSlot;

    private int preExp;
    private int preLevel;
    
    private string stageID;
    /// <summary>
    /// Suffix of the PlayerPrefs key for the saved deck: "Main" for stage ids starting with 1 or 2,
    /// the stage's own type for other stages, and the DeckType name for arena and invasion.
    /// </summary>
    private string stageType;

    /// <summary>
    /// Separator used both to write and to split saved deck strings.
    /// </summary>
    private static char[] split = new char[] { ',' };

    /// <summary>
    /// Takes the stage and hero filter from the chosen invasion slot, and keeps the deck under the
    /// key ending in "Invasion".
    /// </summary>
    public void OpenInInvasionUI(int slotIndex)
    {
    	invasionSlot = slotIndex;
    	totalPowerUI.text = "0";
    	stageID = Singleton<StageInvasionRewardInfo>.GetInstance.GetStageID(slotIndex);
    	scrollHeros.SetDeckCondition(Singleton<StageBaseInfo>.GetInstance.GetDeckCondition(stageID));
    	deckType = DeckType.Invasion;
    	stageType = deckType.ToString();
    	GetComponent<UIView>().OpenUI();
    }

    /// <summary>
    /// readToAttack picks offense or defense; both use ArenaUI.arenaStageID and offer every
    /// acquired hero, since a null condition turns the filter off, but each keeps its own saved
    /// deck.
    /// </summary>
    public void OpenInArenaUI(bool readToAttack){
    	totalPowerUI.text = "0";
        if(readToAttack){
            deckType = DeckType.ArenaOffense;
        }else {
            deckType = DeckType.ArenaDeffense;
        }
        stageID = ArenaUI.arenaStageID;
        stageType = deckType.ToString();
        scrollHeros.SetDeckCondition(null);
        GetComponent<UIView>().OpenUI();
    }

    public void OpenDeckSettingUI(string stageid)
    {
        totalPowerUI.text = "0";
        stageID = stageid;
        deckType = DeckType.BattleStage;
        // Ids starting with 1 or 2 share the "Main" key, so one saved deck serves all of them;
        // other ids use the type the stage data gives.
        if(stageid[0] == '1' || stageid[0] == '2')
        {
          stageType = "Main";
        } else {
          stageType = Singleton<StageBaseInfo>.GetInstance.GetStageType(stageid);
        }

        scrollHeros.SetDeckCondition(Singleton<StageBaseInfo>.GetInstance.GetDeckCondition(stageID));

        // Shows one background per allowed member; with a max of 3, backgrounds 0 to 2 are shown
        // and 3 and 4 hidden.
        for (int i = 0; i < membersBG.Length; i++)
        {
            membersBG[i].SetActive(i < Singleton<StageBaseInfo>.GetInstance.GetDeckMaxCount(stageID));
        }

        GetComponent<UIView>().OpenUI();
    }

    /// <summary>
    /// Adds hero at its sorted place and returns true, or shows a deck-full popup and returns false
    /// when the deck already holds the stage's maximum; DecksettingHero.SelectDeckMember marks
    /// itself selected only on true.
    /// </summary>
    public bool EnterDeck(DecksettingHero hero)
    {
        if (heros.Count < Singleton<StageBaseInfo>.GetInstance.GetDeckMaxCount(stageID))
        {
            DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Button_Select_Char");
        	if(heros.Count == 0){
        		heros.Add(hero);
	            members[0].gameObject.SetActive(true);
	            members[0].SetHero(hero);
        	} else {
	        	// Walks to the first chosen hero the new one sorts before. With chosen attack
	        	// ranges 1 and 3 and a new range of 2, DeckOrder gives 1 and then -1, so order is
	        	// 1 and the new hero goes between them.
	        	int order = 0;
	        	for (int i = 0; i < heros.Count; i++)
	        	{
	        		if(DeckOrder(hero.heroInfo, heros[i].heroInfo) == -1)
	        		{
	            		break;
	        		}
	        		order++;
	        	}
	            heros.Insert(order, hero);
	    
	            // Slots before order keep their heroes; from order on each hero has moved one
	            // place, so every later slot is refilled, including the newly used last one.
	            for (int i = order; i < heros.Count; i++)
	            {
	                members[i].gameObject.SetActive(true);
	                members[i].SetHero(heros[i]);
	            }
	            
        	}
            SetTotalPower();
            return true;
        }
        else
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.simple_popup)
            .GetComponent<SimplePopupUI>()
            .SetSimplePopup("Stage_Deck_DeckMaxCount", new string[]{Singleton<StageBaseInfo>.GetInstance.GetDeckMaxCount(stageID).ToString()}, Vector3.zero);
            return false;
        }
    }

	/// <summary>
	/// Sorts by attack range ascending, then by hero type value, then by name. A larger range, or
	/// an equal range with a larger type, returns 1; EnterDeck treats only an exact -1 as
	/// comes-before.
	/// </summary>
	public static int DeckOrder(CommonHeroInfo lhs, CommonHeroInfo rhs){
		if(lhs.attackRange < rhs.attackRange){
			return -1;
		} else if (lhs.attackRange == rhs.attackRange){
			if((int)lhs.heroType < (int)rhs.heroType){
				return -1;
			} else if (lhs.heroType == rhs.heroType){
				return string.Compare(lhs.name, rhs.name);
			}
		}
		return 1; 
	}

    /// <summary>
    /// Clears the slot of the current last hero first, because after removal the heroes shift left
    /// and that slot falls out of use; then every slot is refilled from heros and those past its
    /// count are hidden.
    /// </summary>
    public void LeaveDeck(DecksettingHero hero)
    {
        int membersLastIndex = heros.Count - 1;
        members[membersLastIndex].RemoveHero();

        heros.Remove(hero);

        for (int i = 0; i < members.Length; i++)
        {
            if (i < heros.Count)
            {
                members[i].gameObject.SetActive(true);
                members[i].SetHero(heros[i]);
            }
            else
            {
                members[i].gameObject.SetActive(false);
            }
        }
        SetTotalPower();
    }

    /// <summary>
    /// Sums the base battle power of the chosen heroes into the label; runs after each add and each
    /// remove.
    /// </summary>
    void SetTotalPower()
    {
        int totalPower = 0;
        foreach (DecksettingHero hero in heros)
        {
            totalPower += hero.heroInfo.baseHeroInfo.battlePower;
        }
        totalPowerUI.text = totalPower.ToString();
    }

    /// <summary>
    /// Needs a stage and at least one hero. A full deck is the smaller of the stage's max and the
    /// number of heroes the filter offers, e.g. 5 and 3 give 3; a smaller deck first asks the
    /// player to confirm, and Battle then runs only from that popup.
    /// </summary>
    public void StartBattle()
    {
        if (string.IsNullOrEmpty(stageID))
        {
            return;
        }

        if(heros.Count == 0)
        {
            return;
        }

        int maxCnt;
        if(scrollHeros.GetDataCount() > Singleton<StageBaseInfo>.GetInstance.GetDeckMaxCount(stageID))
        {
            maxCnt = Singleton<StageBaseInfo>.GetInstance.GetDeckMaxCount(stageID);
        }
        else
        {
            maxCnt = scrollHeros.GetDataCount();
        }

        if(heros.Count < maxCnt)
        {
            GameObject popupUI =  PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
            popupUI.GetComponent<PopupUI>().SetDirectPopupPopup("Stage_Deck_RestCharacter", "Stage_Deck_ForceGo", new EventDelegate(Battle));
        }
        else
        {
            Battle();
        }

    }

    /// <summary>
    /// Sends the chosen hero ids, in deck order, with the request for the current DeckType; the
    /// handler passed in each call starts the battle on success, and OnFail handles errors.
    /// </summary>
    void Battle()
    {
        JsonData data = new JsonData();
        JsonData heroIDList = new JsonData();
        foreach (DecksettingHero hero in heros)
        {
            heroIDList.Add(hero.heroInfo.heroId);
        }
        data["deck"] = heroIDList;

        NetworkManager network = MonoSingletonWithCreate<NetworkManager>.GetInstance;

        if(deckType == DeckType.ArenaDeffense)
        {
            network.RequestProtocol2("arena_defense_deck", data, OnArenaDefenceDeck, OnFail, true, true);
        }
        else if(deckType == DeckType.ArenaOffense)
        {
            ArenaUI arenaUI= ViewContainer.GetViewUI(UIView.BaseViewName.arena).GetComponent<ArenaUI>();
            // The entrance-limit flag takes precedence over the standby-time flag, so at most one
            // of them is sent.
            if(arenaUI.OverEtranceCount)
            {
                data["over_entrance_limit"] = 1;
            }
            else if(arenaUI.WaitBattleTime)
            {
                data["reset_standby_time"] = 1;
            }
            network.RequestProtocol2("start_battle_arena", data, OnArenaBattle, OnFail, true, true);
        }
        else if(deckType == DeckType.Invasion)
        {
        	JsonData deck = new JsonData();
            foreach (DecksettingHero hero in heros)
            {
                deck.Add(hero.heroInfo.heroId);
            }
            data["deck"] = deck;
            data["slot"] = invasionSlot;
        	network.RequestProtocol2("start_invasion", data, OnInvasionBattle, OnFail, true, true);

        }
        else
        {
            // Ordinary stages send the stage id as a number, so stageID has to parse as an integer
            // here.
            data["stage"] = System.Convert.ToInt32(stageID);
            network.RequestProtocol2("start_battle", data, OnBattle, OnFail, true, true);
        }
    }

    /// <summary>
    /// The defense deck is saved only here, after the server accepts it, because OnDisable skips
    /// saving for ArenaDeffense.
    /// </summary>
    void OnArenaDefenceDeck(JsonData data)
    {
        SaveDeckmember();
        MonoSingleton<UIFlow>.GetInstance.Pop(false);
    }

    /// <summary>
    /// Updates the entrance and completion limits when the response carries them, then builds the
    /// player's team from heros and the opponent's from data["matcher"]["heroes"], sorted with
    /// DeckOrder like the player's.
    /// </summary>
    void OnArenaBattle(JsonData data)
    {
        if(ExJsonData.HasField(data, "stage_limit"))
        {
            if(ExJsonData.HasField(data["stage_limit"], "entrance"))
            {
                MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateEntaranceLimit(data["stage_limit"]["entrance"]);
            }
            if(ExJsonData.HasField(data["stage_limit"], "complete"))
            {
                MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateCompleteLimit(data["stage_limit"]["complete"]);
            }
        }

        MonoSingleton<RootContainer>.GetInstance.ViewBattleRoot(true);
        BattleManager battleMgr = MonoSingletonBreakable<BattleManager>.GetInstance;

        List<CommonHeroInfo> commonHeroInfoList = new List<CommonHeroInfo>();

        //My team
        foreach (DecksettingHero hero in heros)
        {
            commonHeroInfoList.Add(hero.heroInfo);
        }
        Singleton<GoogleAnalyticsLog>.GetInstance.EnterStage(stageID, commonHeroInfoList);

        //상대는 서버 정보를 사용함
        List<CommonHeroInfo> comonHeroInfoList2 = new List<CommonHeroInfo>();
        var heroParser = data["matcher"]["heroes"];
        for(int i = 0; i < heroParser.Count; i++)
        {
            comonHeroInfoList2.Add(new CommonHeroInfo(Singleton<HeroManager>.GetInstance.DataToBaseHeroInfo(heroParser[i]), CommonHeroInfo.HeroStatus.acquired));
        }
        comonHeroInfoList2.Sort(DeckOrder);

        // A game speed below 1 is raised to 1 before the battle; faster speeds are kept.
        if(MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed < 1.0f)
        {
            MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed = 1.0f;
        }
        //전투 시작.
        battleMgr.StartArenaBattle(ArenaUI.arenaStageID, new List<List<CommonHeroInfo>>(){commonHeroInfoList}, new List<List<CommonHeroInfo>>(){comonHeroInfoList2}, data);

        MonoSingleton<RootContainer>.GetInstance.ViewUIRoot(false);
    }

    /// <summary>
    /// The enemy team is the invader slot's heroes that still have hp; fallen invaders are left out
    /// of both the team and slainPower.
    /// </summary>
    void OnInvasionBattle(JsonData data)
    {
        MonoSingleton<RootContainer>.GetInstance.ViewBattleRoot(true);
        BattleManager battleMgr = MonoSingletonBreakable<BattleManager>.GetInstance;

        var power = 0;
        var slainPower = 0;
        List<CommonHeroInfo> commonHeroInfoList = new List<CommonHeroInfo>();
        foreach (DecksettingHero hero in heros)
        {
            commonHeroInfoList.Add(hero.heroInfo);
            power += hero.heroInfo.baseHeroInfo.battlePower;
        }
        Singleton<GoogleAnalyticsLog>.GetInstance.EnterStage(stageID, commonHeroInfoList);

        List<CommonHeroInfo> comonHeroInfoList2 = new List<CommonHeroInfo>();
        var manager = Singleton<InvasionManager>.GetInstance;
        var slot = manager.invaderList[invasionSlot];
        for(int i = 0; i < slot.heros.Count; i++)
        {
        	if(slot.heros[i].remaininfo.hpRate > 0.0f)
        	{
            	comonHeroInfoList2.Add(new CommonHeroInfo(slot.heros[i].baseHeroInfo, CommonHeroInfo.HeroStatus.acquired));
            	slainPower += slot.heros[i].baseHeroInfo.battlePower;
            }
        }
        comonHeroInfoList2.Sort(DeckOrder);

        if(MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed < 1.0f)
        {
            MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed = 1.0f;
        }

        // Writes the slot, invader details and both power totals into the response before passing
        // it on, replacing any existing matcher entry; player heroes of 1200 and 800 power give a
        // player power of 2000.
        data["slot"] = invasionSlot;
        data["matcher"] = new JsonData();
        data["matcher"]["cbase"] = manager.invaderList[invasionSlot].cbase;
        data["matcher"]["level"] = manager.invaderList[invasionSlot].aLevel;
        data["matcher"]["aname"] = manager.invaderList[invasionSlot].aName;
        data["matcher"]["power"] = slainPower;
        data["player"] = new JsonData();
        data["player"]["power"] = power;
        //전투 시작.
        battleMgr.StartInvasionBattle(stageID, new List<List<CommonHeroInfo>>(){commonHeroInfoList}, new List<List<CommonHeroInfo>>(){comonHeroInfoList2}, data);

        MonoSingleton<RootContainer>.GetInstance.ViewUIRoot(false);
    }

    /// <summary>
    /// Builds the player team, saves its ids, builds the enemy waves from stage data, and starts a
    /// cinematic battle on a first clear or a normal one otherwise.
    /// </summary>
    void OnBattle(JsonData data)
    {
        List<List<CommonHeroInfo>> enemyInfo = new List<List<CommonHeroInfo>>();

        MonoSingleton<RootContainer>.GetInstance.ViewBattleRoot(true);
        BattleManager battleMgr = MonoSingletonBreakable<BattleManager>.GetInstance;

        var jsonPowerups = data["reward"]["materials"];
        var powerups = new List<string>();
        
        for(int i=0; i<jsonPowerups.Count; ++i) {
            for (int j = 0; j < (int)jsonPowerups[i]["count"]; j++) {
                powerups.Add(jsonPowerups[i]["mbase"].ToString());
            }
        }
        
        System.Random rnd = new System.Random();
        powerups = powerups.OrderBy(item => rnd.Next()).ToList();

        List<CommonHeroInfo> commonHeroInfoList = new List<CommonHeroInfo>();
		List<int> deck = new List<int>();

        foreach (DecksettingHero hero in heros)
        {
        	commonHeroInfoList.Add(hero.heroInfo);
			deck.Add(hero.heroInfo.heroId);
        }
        Singleton<GoogleAnalyticsLog>.GetInstance.EnterStage(stageID, commonHeroInfoList);

        // Stored under a fixed key, not under the per-account KeyDeckType key.
        PlayerPrefs.SetString("PlayerDeck", JsonMapper.ToJson(deck));

        //Enemy
        StageBaseInfo stageBaseInfo = Singleton<StageBaseInfo>.GetInstance;
        // Each inner list is one wave; every enemy in every wave gets the stage's level, evolution
        // and promotion.
        List<List<int>> enemyIDList = stageBaseInfo.GetEnemyList(stageID);
        int enemyLevel = stageBaseInfo.GetEnemyLv(stageID);
        int enemyEvol = stageBaseInfo.GetEnemyEvol(stageID);
        int enemyPromote = stageBaseInfo.GetEnemyPromote(stageID);

        List<int> passivePromotList = Singleton<GeneralInfo>.GetInstance.GetAddPassivePromote();

        // The first passive level always equals the enemy level; each later one equals it only
        // when the promotion reaches its threshold, else it is 0. With thresholds 2, 4, 6 and
        // promotion 4, the levels are L, L, L, 0.
        int enemyLevelPS1 = enemyLevel;
        int enemyLevelPS2 = 0;
        int enemyLevelPS3 = 0;
        int enemyLevelPS4 = 0;

        if(passivePromotList[0] <= enemyPromote)
            enemyLevelPS2 = enemyLevel;
        if(passivePromotList[1] <= enemyPromote)
            enemyLevelPS3 = enemyLevel;
        if(passivePromotList[2] <= enemyPromote)
            enemyLevelPS4 = enemyLevel;

        for (int i = 0; i < enemyIDList.Count; i++)
        {
            List<CommonHeroInfo> commonHeroInfoList2 = new List<CommonHeroInfo>();
            for (int j = 0; j < enemyIDList[i].Count; j++)
            {
                int heroId = enemyIDList[i][j];
                // Each enemy gets six identical equipment entries.
                BaseEquipInfo[] equipInfoArray = new BaseEquipInfo[6];
                for (int k = 0; k < equipInfoArray.Length; k++)
                {
                    equipInfoArray[k] = new BaseEquipInfo(10101000, true);
                }
                BaseHeroInfo baseHeroInfo = new BaseHeroInfo(heroId, enemyEvol, enemyLevel, 0, enemyPromote, new int[]{enemyLevelPS1, enemyLevelPS2, enemyLevelPS3, enemyLevelPS4}, equipInfoArray, new string[]{}, 0);
                CommonHeroInfo commonHeroInfo = new CommonHeroInfo(baseHeroInfo, CommonHeroInfo.HeroStatus.acquired);
                commonHeroInfoList2.Add(commonHeroInfo);
            }
            enemyInfo.Add(commonHeroInfoList2);
        }

        for (int i = 0; i < enemyInfo.Count; i++)
        {
            // Multipliers default to 1; a non-empty per-wave setting is read as attack, defence
            // and hp in that order and applied to every hero of that wave, e.g. 1.5, 1, 2 scales
            // attack by 1.5 and hp by 2.
            CommonStats StatsFactor = new CommonStats(1.0f);
            StatsFactor.Attack = 1.0f;
            StatsFactor.Defence = 1.0f;
            StatsFactor.Hp = 1.0f;

            List<float> enemyStatusChange = Singleton<StageBaseInfo>.GetInstance.GetEnemyStatusChange(stageID, i);
            if (enemyStatusChange.Count > 0)
            {
                StatsFactor.Attack = enemyStatusChange[0];
                StatsFactor.Defence = enemyStatusChange[1];
                StatsFactor.Hp = enemyStatusChange[2];
            }

            enemyInfo[i].ForEach(h => h.heroStats *= StatsFactor);
        }

        // Cinematic play happens only on a cinematic stage that has never been cleared; later runs
        // use the normal battle.
        if (Singleton<StageBaseInfo>.GetInstance.IsCienematicStage(stageID) && MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(stageID) == 0)
        {
            MonoSingletonBreakable<BattleManager>.GetInstance.StartCinemaBattle(stageID, new List<List<CommonHeroInfo>>() { commonHeroInfoList }, enemyInfo, data);
        }
        else
        {
            MonoSingletonBreakable<BattleManager>.GetInstance.StartNormalBattle(stageID, new List<List<CommonHeroInfo>>() { commonHeroInfoList }, enemyInfo, data);
        }

        if(MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed < 1.0f)
        {
            MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed = 1.0f;
        }
        MonoSingleton<RootContainer>.GetInstance.ViewUIRoot(false);
    }

    /// <summary>
    /// Only "closed sindex" gets a response, a timeout popup and closing this view; the other named
    /// messages and any unknown one are only logged.
    /// </summary>
    void OnFail(string msg)
    {
        switch (msg)
        {
            case "not enough stamina":
                break;

            case "not existed stage":
                break;

            case "not opened stage":
                break;

            case "already entered limit count":
                break;

            case "already completed limit count":
                break;
            case "closed sindex":
                SimplePopupUI.PopupUI("StageSnapshotPvP_PopUp_TimeOut", Vector3.zero);
                MonoSingleton<UIFlow>.GetInstance.Pop(false);
                break;
        }
        Debug.Log(msg);
    }

    /// <summary>
    /// Runs from DecksettingHeros.EndSetting once the item for the last list index is built. It
    /// hides all slots, reselects the saved heroes through SelectDeckMember, which fills the slots
    /// via EnterDeck, and only then allows clicks.
    /// </summary>
    void SettingSavedDeckmeber()
    {
        for (int i = 0; i < members.Length; i++) 
        {
            members[i].gameObject.SetActive(false);
        }

        string[] stageDeck = GetSavedDeckHeros(stageType);

        if(stageDeck != null)
        {
            switch(deckType)
            {
            	case DeckType.BattleStage:
            	case DeckType.ArenaOffense:
            	case DeckType.ArenaDeffense:
		            // Stops at the stage's deck max, counting only heroes found in the list.
		            int selectNum = 0;
		            foreach (string deckhero in stageDeck)
		            {
		                if(selectNum >= Singleton<StageBaseInfo>.GetInstance.GetDeckMaxCount(stageID))
		                {
		                    break;
		                }
		                // A saved hero the list lacks, such as one no longer owned, is skipped.
		                DecksettingHero hero = scrollHeros.GetHero(deckhero);
		                if(hero == null)
		                {
		                    continue;
		                }
		                hero.SelectDeckMember(true);
		                ++selectNum;
		            }
				break;
				case DeckType.Invasion:
					// An invasion deck restores every saved hero that still has hp, looked up by
					// its parsed id.
					var manager = Singleton<InvasionManager>.GetInstance;
		            foreach (string deckhero in stageDeck)
		            {
		                if(manager.GetRemainInfo(int.Parse(deckhero)).hpRate > 0.0f)
		                	scrollHeros.GetHero(deckhero).SelectDeckMember(true);
		            }
				break;
            }
        }

        readytoclick = true;
    }

    /// <summary>
    /// Writes the ids in deck order, each followed by a comma, so heroes 101 and 205 give
    /// "101,205,"; an empty deck writes an empty string.
    /// </summary>
    void SaveDeckmember()
    {
        StringBuilder sb = new StringBuilder();
        foreach (DecksettingHero hero in heros)
        {
            sb.Append(hero.heroInfo.heroId);
            sb.Append(split);
        }
        PlayerPrefs.SetString(KeyDeckType(stageType), sb.ToString());
    }

    /// <summary>
    /// Returns the saved ids without the empty entry left by the trailing comma, or null when
    /// nothing or an empty string is stored.
    /// </summary>
    public static string[] GetSavedDeckHeros(string deckType)
    {
        string deckTypeheros = PlayerPrefs.GetString(KeyDeckType(deckType), string.Empty);
        if(!string.IsNullOrEmpty(deckTypeheros) )
        {   
            return deckTypeheros.Split(split, System.StringSplitOptions.RemoveEmptyEntries);
        }
        return null;
    }
    
    public static void DeleteSavedDeckHeros(string deckType)
    {
        PlayerPrefs.DeleteKey(KeyDeckType(deckType));
    }
    
    /// <summary>
    /// Keys are per account: an AID of 42 and the type "Main" give "42_Main".
    /// </summary>
    private static string KeyDeckType(string deckType)
    {
        return string.Format("{0}_{1}", MonoSingletonWithCreate<PlayerContext>.GetInstance.AID, deckType);
    }

    /// <summary>
    /// Hooks the saved-deck restore to the list's EndSetting, and sounds and analytics to the
    /// view's open, restore, close and cache events.
    /// </summary>
    void Awake()
    {
        readytoclick = false;
        Instance = this;
        scrollHeros.EndSetting += SettingSavedDeckmeber;
        var view = GetComponent<UIView>();
        view.onOpenUI += PlayOpenSound;
        view.onOpenUI += SendGA;
        view.onRestoreUI += PlayOpenSound;
        view.onRestoreUI += SendGA;
        view.onCloseUI += PlayCloseSound;
        view.onCacheUI += PlayCloseSound;
        PlayOpenSound();
    }
    
    void SendGA()
    {
        Singleton<GoogleAnalyticsLog>.GetInstance.EnterDecksettingUI(stageID);
    }
    
    void PlayOpenSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Popup01");
    }
    
    void PlayCloseSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Popup01");
    }
    
    void OnEnable()
    {
    }

    /// <summary>
    /// Saves the current deck for every type but arena defense, which OnArenaDefenceDeck saves
    /// after server confirmation, then empties heros for the next opening.
    /// </summary>
    void OnDisable()
    {
        if(deckType != DeckType.ArenaDeffense)
        {
            SaveDeckmember();
        }
        heros.Clear();
    }

    void OnDestroy()
    {
        heros = null;
        Instance = null;
    }
}
