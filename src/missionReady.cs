/*
 * Drives the screen where a player builds a deck for one mission and starts or refreshes it.
 * InitData fills the screen from mission JSON: title, rewards, difficulty, duration, the deck slot
 * layout and the list of available heroes. It also flattens the sub-conditions into the parallel
 * lists subKeyList and subDepthKeyList. HeroItemClick and ClickDeckIcon move heroes between the
 * list and the deck. After each change SubmissionCheck re-evaluates the sub-conditions, and
 * mainCheck shows when the deck holds mainCondition heroes. MissionStart sends the deck to the
 * server, and requestMissionStart hands the started mission to missionGoing and reports its end
 * time through startTimer.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELRIVIO;

public class missionReady : MonoBehaviour {
#pragma warning disable 649
	public UnityEngine.GameObject HeroListItem;
	public UIGrid HeroListGrid;

	public UnityEngine.GameObject readyGo;
	public UnityEngine.GameObject onGoingGo;

	public UILabel titleLabel;
	public UILabel desciptionLabel;

	public UILabel mainRewardCount;
	public UILabel timeLabel;
	public UILabel[] subRewardCounts;

	public HeroIconBox[] heroDeckGo; //Deck slot icon

	public UnityEngine.GameObject[] diffObjs;

	public UILabel mainConditionLabel;
	public UnityEngine.GameObject mainCheck;

	public UnityEngine.GameObject subConditionGo;
	public UILabel subConditionLabel;
	public UnityEngine.GameObject subCheck;
	public UITexture[] subRewardTex;
	public UISprite[] subRewardSprite;
#pragma warning restore 649

	/// <summary>
	/// Server index of the mission on screen; it is sent as "mindex" in the start and refresh
	/// requests.
	/// </summary>
	private int currentIndex = -1;

	/// <summary>
	/// Number of heroes the deck needs; it sets how many slots are shown and when mainCheck turns
	/// on.
	/// </summary>
	private int mainCondition;

	/// <summary>
	/// Parallel to subDepthKeyList: entry i holds a sub-condition category such as "gender", and
	/// the other list holds its value key such as "1".
	/// </summary>
	private List<string>  subKeyList = new List<string>();
	private List<string> subDepthKeyList = new List<string>();

	public enum subMissionType
	{
		gender,
		element,
		scholarship,
		attack_type,
		attack_range
	}

	/// <summary>
	/// Field initializers, so the Locale lookups run when the component is created. Each array is
	/// indexed by the numeric value key of its category.
	/// </summary>
	private string[] genderStrArray = new string[]{Singleton<Locale>.GetInstance.GetValue("StageMission_Gender_Male"),
	                                               Singleton<Locale>.GetInstance.GetValue("StageMission_Gender_Female")};
	private string[] elemntStrArray = new string[]{Singleton<Locale>.GetInstance.GetValue("StageMission_Element_Void"),
	                                               Singleton<Locale>.GetInstance.GetValue("StageMission_Element_Fire"),
	                                               Singleton<Locale>.GetInstance.GetValue("StageMission_Element_Water"),
	                                               Singleton<Locale>.GetInstance.GetValue("StageMission_Element_Wind"),
	                                               Singleton<Locale>.GetInstance.GetValue("StageMission_Element_Earth"),
	                                               Singleton<Locale>.GetInstance.GetValue("StageMission_Element_Light"),
	                                               Singleton<Locale>.GetInstance.GetValue("StageMission_Element_Magical")};
	private string[] shipStrArray = new string[]{Singleton<Locale>.GetInstance.GetValue("StageMission_Scholarship_None"),
	                                             Singleton<Locale>.GetInstance.GetValue("StageMission_Scholarship_King"),
	                                             Singleton<Locale>.GetInstance.GetValue("StageMission_Scholarship_God"),
	                                             Singleton<Locale>.GetInstance.GetValue("StageMission_Scholarship_Anti-King"),
	                                             Singleton<Locale>.GetInstance.GetValue("StageMission_Scholarship_Anti-God")};
	private string[] attackTypeArray = new string[]{Singleton<Locale>.GetInstance.GetValue("StageMission_AtkType_Physical"),
	                                                Singleton<Locale>.GetInstance.GetValue("StageMission_AtkType_Magical")};
	private string[] rangeTypeArray = new string[]{Singleton<Locale>.GetInstance.GetValue("StageMission_AttackRange_Melee"),
	                                               Singleton<Locale>.GetInstance.GetValue("StageMission_AttackRange_Middle"),
	                                               Singleton<Locale>.GetInstance.GetValue("StageMission_AttackRange_Range")};

	/// <summary>
	/// Called with the mission's end time and index after the server confirms a start.
	/// </summary>
	public delegate void StartTimer(DateTime time, int index);
	public StartTimer startTimer;

	public UILabel MissionRefreshLabel;

	public void InitData(LitJson.JsonData data, int mIndex)
	{
		Debug.Log(data.ToJson());

		// Deck and sub-condition lists are cleared before the new mission's data is read, so
		// nothing from the previous mission carries over.
		deckHeroList.Clear();
		LitJson.JsonData deckData = data["deck"];
		if(deckData != null)
		{
			for(int i = 0; i < deckData.Count; i++)
				deckHeroList.Add(deckData[i].ToString());
		}

		subKeyList.Clear();
		subDepthKeyList.Clear();

		// DestroyImmediate removes old list items at once, so they are gone before AddHeroList
		// adds items below.
		List<Transform> childList = HeroListGrid.GetChildList();
		for(int i = 0; i < childList.Count; i++)
		{
			HeroListGrid.RemoveChild(childList[i]);
			UnityEngine.Object.DestroyImmediate(childList[i].gameObject);
		}
		// Only active slots are released, because DeckSlotSort hides the slots past mainCondition.
		for(int i = 0; i < heroDeckGo.Length; i++)
		{
			if(heroDeckGo[i].gameObject.active)
				heroDeckGo[i].ReleaseIcon();
		}

		currentIndex = mIndex;

		mainCondition = (int)data["main_condition"];

		// mainCondition must be read before this call, because it decides the slot count and
		// layout.
		DeckSlotSort();

		titleLabel.text = data["title"].ToString();
		desciptionLabel.text = data["description"].ToString();

		mainConditionLabel.text = string.Format(Singleton<Locale>.GetInstance.GetValue("StageMission_Main_Condition"), mainCondition);

		LitJson.JsonData subCondition = data["sub_condition"]; 

		// Flattens the nested object; for example {"gender":{"1":2}} adds "gender" to subKeyList
		// and "1" to subDepthKeyList.
		foreach (string key in subCondition.Keys)
		{			
			foreach(string depthKey in subCondition[key].Keys)
			{
				subKeyList.Add(key);
				subDepthKeyList.Add(depthKey);
			}
		}

		// Runs after the sub-condition lists are filled, so AddHeroList can mark the heroes that
		// meet a sub-condition.
		List<TELRIVIO.CommonHeroInfo> heroList = Singleton<TELRIVIO.HeroManager>.GetInstance.acquiredHeroes; 
		for(int i = 0; i < heroList.Count; ++i)
		{
			int heroId = heroList[i].heroId;
			AddHeroList(heroId);
		}

		mainRewardCount.text = data["main_reward"]["gold"].ToString();

		LitJson.JsonData subRewardData = data["sub_reward"];
		List<string> cheakKey = new List<string>();

		foreach(string key in subRewardData.Keys)
		{
			cheakKey.Add(key);
		}

		LitJson.JsonData SaveData = data["sub_reward"];

		int iConCnt = 0;  // 서브리워드 컨디션 필드값 카운트

		// Each key uses the next reward slot, counted by iConCnt, with its sprite and texture
		// cleared first; the key order decides the slot order.
		foreach(string key in SaveData.Keys)
		{
			subRewardSprite[iConCnt].gameObject.transform.parent.gameObject.SetActive(true);
			subRewardSprite[iConCnt].gameObject.SetActive(true); 
			subRewardSprite[iConCnt].spriteName=null;
			subRewardTex[iConCnt].mainTexture =null;


			// Currency rewards pick a sprite by name and show the amount from the JSON value.
			if (key == "carat") {                                     
				subRewardSprite[iConCnt].spriteName="Carat";                                                                                                       
				subRewardCounts[iConCnt].text = SaveData [key].ToString();
				
				
			} else if (key == "medal") {
				subRewardSprite[iConCnt].spriteName="Medal";                                     
				subRewardCounts[iConCnt].text = SaveData [key].ToString();
				
			} else if (key == "stamina") {
				subRewardSprite[iConCnt].spriteName="Stamina";                                     
				subRewardCounts[iConCnt].text = SaveData [key].ToString();                                     
			}else if(key =="vip_point"){
				subRewardSprite[iConCnt].spriteName="VipPoint";
				subRewardCounts[iConCnt].text = SaveData [key].ToString();
					
			}else if(key=="gold"){
				subRewardSprite[iConCnt].spriteName="Gold";
				subRewardCounts[iConCnt].text = SaveData [key].ToString();      
			}else if(key =="materials"){                         
				// Materials show a texture loaded through IconLoader, with the amount taken from
				// the entry's "amount" field.
				LitJson.JsonData subrewardmaterial = SaveData[key];                                                                                                     

				for(int i =0;i<subrewardmaterial.Count;i++){
					LitJson.JsonData materialData = subrewardmaterial[i];
					subRewardCounts[iConCnt].text = materialData["amount"].ToString();                                                                                                   
					string textuetexId = Singleton<MaterialBaseInfo>.GetInstance.GetIcon(materialData["base"].ToString());

					MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL,textuetexId,subRewardTex[iConCnt]);
				}
			}
					iConCnt++;
		}  // sub reward foreach
		
		// Hides the reward slots that no key used, together with their parent objects.
		for(int i =iConCnt; i<subRewardSprite.Length; i++) //박스 2개이상 숨김
		{
			subRewardSprite[i].gameObject.SetActive(false);
			subRewardSprite[i].gameObject.transform.parent.gameObject.SetActive(false);
		}

		// CombinationText also stores subCheckData, which SubmissionCheck reads below; when there
		// are no sub-conditions SubmissionCheck has nothing to read.
		if(subKeyList.Count == 0)
			subConditionGo.SetActive(false);
		else
		{
			subConditionLabel.text = CombinationText(subCondition);
			subConditionGo.SetActive(true);
		}

		// Shows the first diff difficulty objects; for example diff = 3 turns on indexes 0–2 and
		// turns off the rest.
		int diff = (int)data["difficult"];

		for(int i = 0; i < diffObjs.Length; i++)
		{
			bool active = (i < diff) ? true : false;
			diffObjs[i].SetActive(active);
		}

		// Duration is split into hours and minutes; 125 gives h = 2 and m = 5, shown as
		// "02:05:00".
		int durationTime = (int)data["duration"];
		int h = durationTime / 60;
		int m = durationTime % 60;

		timeLabel.text = string.Format("{0}:{1}:00", h < 10 ? string.Format("0{0}", h) : h.ToString(),
		                                             m < 10 ? string.Format("0{0}", m) : m.ToString());

		// The main check starts off and turns on only when HeroItemClick fills the deck.
		mainCheck.SetActive(false);

		SubmissionCheck();
		MissionRefreshLabel.text = Singleton<missionInfo>.GetInstance.GetMissionResetCost();
	}

	private TELRIVIO.CommonHeroInfo.Gender subCheckGender;
	private TELRIVIO.CommonHeroInfo.AttackRange subCheckRange;
	private BattleCharacterStat.CharacterElement subCheckElement;
	private BattleCharacterStat.CharacterScholarship subCheckShip;
	private BattleCharacterStat.CharacterAttackType subCheckType;

	/// <summary>
	/// Sub-condition JSON kept by CombinationText so SubmissionCheck can read each required count.
	/// </summary>
	private LitJson.JsonData subCheckData;

	/// <summary>
	/// Builds the sub-condition text from subKeyList and subDepthKeyList. Each entry picks a
	/// localized format string by its value key and fills it with the required count. The parts are
	/// joined with ", ". An unknown category adds an empty part.
	/// </summary>
	public string CombinationText(LitJson.JsonData data)
	{
		subCheckData = data;
		string stringResult = string.Empty;

		for( int i = 0; i < subKeyList.Count; i++)
		{
			string checkKey = subKeyList[i];
			string str = string.Empty;

			switch(checkKey)
			{
			case "gender":
				// The value key is parsed as an array index, so "1" under "gender" picks the
				// second gender string.
				str = string.Format(genderStrArray[Convert.ToInt32(subDepthKeyList[i])],data[subKeyList[i]][subDepthKeyList[i]]);
				break;
			case "element":
				str = string.Format(elemntStrArray[Convert.ToInt32(subDepthKeyList[i])],data[subKeyList[i]][subDepthKeyList[i]]);
				break;
			case "scholarship":
				str = string.Format(shipStrArray[Convert.ToInt32(subDepthKeyList[i])],data[subKeyList[i]][subDepthKeyList[i]]);
				break;
			case "attack_type":
				str = string.Format(attackTypeArray[Convert.ToInt32(subDepthKeyList[i])],data[subKeyList[i]][subDepthKeyList[i]]);
				break;
			case "attack_range":
				str = string.Format(rangeTypeArray[Convert.ToInt32(subDepthKeyList[i])],data[subKeyList[i]][subDepthKeyList[i]]);
				break;
			}

			if(i == 0)
				stringResult = str;
			else
				stringResult =  string.Format("{0}, {1}",stringResult,str);
		}

		return stringResult; 
	}

	/// <summary>
	/// Slot width in layout units; each step between slots adds 10 units of spacing to this width.
	/// </summary>
	private float imageSize = 80f; //Image size

	/// <summary>
	/// Places the first mainCondition slots in a row centred on x = -50 and hides the rest. With 3
	/// slots: dividData = 1, so they sit at -140, -50 and 40. With 4 slots: dividData = 2 and xPos
	/// starts at -180 + 45 - 50 = -185, giving -185, -95, -5 and 85.
	/// </summary>
	private void DeckSlotSort() //Deck number of allocations
	{
		int dividData = mainCondition / 2;
		
		float xPos;
		if(mainCondition % 2 == 1)
			xPos = -((imageSize + 10f) * (float)dividData) -50f;
		else
			xPos = -((imageSize + 10f) * (float)dividData) + (( imageSize + 10f) * 0.5f) - 50f;
		
		for(int i = 0; i < heroDeckGo.Length; i++)
		{
			heroDeckGo[i].gameObject.SetActive(false);
			
			if(i < mainCondition)
			{
				heroDeckGo[i].transform.localPosition = new Vector3(xPos,0,0);
				heroDeckGo[i].gameObject.SetActive(true);
			}
			
			// xPos also advances for hidden slots, but those slots are never shown.
			xPos += imageSize + 10f;
		}
	}
	
	/// <summary>
	/// Hero ids on the deck as strings, in slot order; index i is shown in heroDeckGo[i].
	/// </summary>
	private List<string> deckHeroList = new List<string>();
	/// <summary>
	/// The list item's name is the hero id. When the deck has room, the hero is appended, every
	/// filled slot is redrawn, and the item is removed from the list.
	/// </summary>
	public void HeroItemClick(GameObject obj)
	{
		if(deckHeroList.Count < mainCondition){
			deckHeroList.Add(obj.name);
			for(int i =0;i<deckHeroList.Count;i++){
				heroDeckGo[i].SetHeroIcon(Singleton<HeroManager>.GetInstance.GetAcquiredHeroById(int.Parse(deckHeroList[i])), new List<HeroIconBox.IconBoxOption>(){HeroIconBox.IconBoxOption.evol});
			}
			HeroListGrid.RemoveChild(obj.transform);
			UnityEngine.Object.DestroyObject(obj);
			HeroListGrid.repositionNow = true;
			SubmissionCheck();
		}
		
		// Checked even when nothing was added, so clicking on a full deck keeps mainCheck on.
		if(deckHeroList.Count == mainCondition)
		{
			mainCheck.SetActive(true);
		}
	}
	
	/// <summary>
	/// Adds a clickable list item for a hero that is not set in another mission; otherwise only a
	/// grid reposition is requested.
	/// </summary>
	public void AddHeroList(int HeroID)
	{
		if(!MonoSingletonWithCreate<PlayerContext>.GetInstance.isSetInanotherMission(HeroID)){
			GameObject mListItem = (GameObject)GameObject.Instantiate(HeroListItem, Vector3.one,Quaternion.identity);
			mListItem.SetActive(true);
			mListItem.name = HeroID.ToString();
			
			// The item itself is passed as the handler's parameter, so HeroItemClick receives the
			// clicked object.
			EventDelegate CallBack = new EventDelegate (this, "HeroItemClick");
			EventDelegate.Parameter tempPar = new EventDelegate.Parameter();
			
			tempPar.obj = mListItem;
			CallBack.parameters[0] = tempPar;
			mListItem.GetComponent<UIButton>().onClick = new List<EventDelegate>(){CallBack};
			
			
			missionHeroListItem listItem = mListItem.GetComponent<missionHeroListItem>();
			listItem.Init();
			listItem.SetHeroIcon(HeroID.ToString());
			// Marks heroes that match at least one sub-condition; see HeroCheckSubMission.
			if(HeroCheckSubMission(HeroID.ToString()))
				listItem.SetSubRewardHero();
			
			HeroListGrid.AddChild(mListItem.transform);
			mListItem.transform.localScale = Vector3.one;
		}
		HeroListGrid.repositionNow = true;
	}

	

	/// <summary>
	/// The icon's name is its slot index. Clicks on empty slots are ignored. Otherwise the hero is
	/// removed, the remaining heroes move left, and the removed hero returns to the list. For
	/// example, deck [11, 22, 33] with slot "1" clicked becomes [11, 33], and the third slot is
	/// released.
	/// </summary>
	public void ClickDeckIcon(GameObject go)
	{
	int maxIndex = Convert.ToInt32( go.name);
	if(maxIndex >= deckHeroList.Count ) return;
		
		//RemoveHero;
		string heroID = deckHeroList[Convert.ToInt32(go.name)];
		
		// List.Remove drops the first matching id.
		deckHeroList.Remove(heroID);
		
		for(int i = 0 ; i<mainCondition;i++){
			if(i >= deckHeroList.Count)
				heroDeckGo[i].ReleaseIcon();
			else
				heroDeckGo[i].SetHeroIcon(Singleton<HeroManager>.GetInstance.GetAcquiredHeroById(int.Parse(deckHeroList[i])), new List<HeroIconBox.IconBoxOption>(){HeroIconBox.IconBoxOption.evol});
		}
		
		AddHeroList(Convert.ToInt32(heroID));
		
		HeroListGrid.repositionNow = true;
		SubmissionCheck();
		// The deck now holds fewer than mainCondition heroes, so the main check turns off.
		mainCheck.SetActive(false);
	}


	/// <summary>
	/// Sends the mission index and the deck ids as integers. Nothing is sent unless mainCheck is
	/// on.
	/// </summary>
	public void MissionStart()
	{		
		if(mainCheck.active) // only when the deck has enough heroes
		{
			NetworkManager networkMgr = MonoSingletonWithCreate<NetworkManager>.GetInstance;
			LitJson.JsonData data = new LitJson.JsonData();
			data["mindex"] =  currentIndex;
			
			LitJson.JsonData heroArray = new LitJson.JsonData();
			for(int i = 0; i < deckHeroList.Count; i++)
				heroArray.Add( Convert.ToInt32(deckHeroList[i]));
			
			data["deck"] = heroArray;

			networkMgr.RequestProtocol2("start_mission", data, requestMissionStart, failMissionStart);
		}
	}

	/// <summary>
	/// Records the started mission in PlayerContext and passes it to missionGoing. Whether the
	/// sub-conditions were met at start is read from subCheck. This screen is then swapped for the
	/// ongoing view.
	/// </summary>
	public void requestMissionStart(LitJson.JsonData data)
	{
		Debug.Log (data.ToJson());

		LitJson.JsonData missionData = data["missions"];
		
		LitJson.JsonData currentMission = missionData[currentIndex.ToString()];
		
		MonoSingletonWithCreate<PlayerContext>.GetInstance.TransMission(currentMission, currentIndex.ToString());
		
		missionGoing going = onGoingGo.GetComponent<missionGoing>();
		bool check = false;
		check = subCheck.active;
		
		going.Init(data["missions"][currentIndex.ToString()],currentIndex, check);
		
		// The push reminder and the timer callback are set up only when a startTimer listener
		// exists.
		if(startTimer != null)
		{
			string strETime = data["missions"][currentIndex.ToString()]["end_ts"].ToString();
			
			DateTime strDT = SJTimer.ParseDateTime(strETime);
			TimeSpan gap = strDT - MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
			
			// Minutes from the current timer time to the mission end; for example, an end 90
			// minutes ahead gives 90.0.
			double gapMin = gap.TotalMinutes;
			Singleton<PushPluginController>.GetInstance.StoreMissionPush(gapMin, currentIndex);
			
			startTimer(SJTimer.ParseDateTime(strETime), currentIndex);
		}
		
		gameObject.SetActive(false);
		going.gameObject.SetActive(true);
	}
	
	public void failMissionStart(string msg)
	{
		Debug.Log(msg);
	}
	
	/// <summary>
	/// Asks the server for a replacement for the current mission; refreshRespon applies the result.
	/// </summary>
	public void RefreshMission()
	{
		LitJson.JsonData data = new LitJson.JsonData();
		data["mindex"] = currentIndex; 
		MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("refresh_mission", data, refreshRespon, refreshFail);
	}
	
	public void refreshRespon(LitJson.JsonData data)
	{
		// Each mission returned under "missions" is keyed by its index as a string.
		LitJson.JsonData refreshBody = LitJson.ExJsonData.GetField(data, "missions");
		
		
		// Each returned mission re-initializes the screen. The index in use before InitData is
		// kept, so the delete on the next line removes the replaced mission.
		foreach(string key in refreshBody.Keys){
			int oldIndex = currentIndex;
			InitData(LitJson.ExJsonData.GetField(refreshBody, key), Convert.ToInt32(key));
			
			
			MonoSingletonWithCreate<PlayerContext>.GetInstance.DeletaMission(oldIndex.ToString());
			MonoSingletonWithCreate<PlayerContext>.GetInstance.AddMission(key,LitJson.ExJsonData.GetField(refreshBody, key));
			currentIndex = Convert.ToInt32(key);
			
		}
	}

	/// <summary>
	/// Failures of the refresh request are ignored.
	/// </summary>
	public void refreshFail(string msg)
	{
	}

	/// <summary>
	/// Sets subCheck only when every sub-condition is met. Unmet conditions add nothing to the list,
	/// so a list shorter than subKeyList means failure. With no sub-conditions, subCheck is off.
	/// </summary>
	private void SubmissionCheck()
	{
		List<bool> checkList = new List<bool>();
		
		for( int i = 0; i < subKeyList.Count; i++)
		{
			string checkKey = subKeyList[i];
			int checkCount = 0;
			
			switch(checkKey)
			{
			case "gender":
				subCheckGender = (subDepthKeyList[i] == "0") ? TELRIVIO.CommonHeroInfo.Gender.Male : TELRIVIO.CommonHeroInfo.Gender.Female;
				
				for( int p = 0; p < deckHeroList.Count; p++)
				{
					string heroGender = Singleton<IOCharacterBaseInfo>.GetInstance.GetGender(deckHeroList[p]);
					if(subCheckGender == TELRIVIO.CommonHeroInfo.GetGender(heroGender))
						checkCount++;
				}
				
				// The requirement is a minimum; a needed count of 2 with three matching heroes
				// passes.
				if(checkCount >= (int)subCheckData[subKeyList[i]][subDepthKeyList[i]])
					checkList.Add(true);
				break;
			case "element":
				subCheckElement = GetCheckElement(subDepthKeyList[i]);
				
				for( int p = 0; p < deckHeroList.Count; p++)
				{
					string heroElement = Singleton<IOCharacterBaseInfo>.GetInstance.GetElement(deckHeroList[p]);
					if(subCheckElement == TELRIVIO.CommonHeroInfo.GetElement(heroElement))
						checkCount++;
				}
				if(checkCount >= (int)subCheckData[subKeyList[i]][subDepthKeyList[i]])
					checkList.Add(true);
				break;
			case "scholarship":
				subCheckShip = GetCheckShip(subDepthKeyList[i]);
				
				for( int p = 0; p < deckHeroList.Count; p++)
				{
					string heroScholarShip = Singleton<IOCharacterBaseInfo>.GetInstance.GetScholarship(deckHeroList[p]);
					if(subCheckShip == TELRIVIO.CommonHeroInfo.GetScholarship(heroScholarShip))
						checkCount++;
				}
				if(checkCount >= (int)subCheckData[subKeyList[i]][subDepthKeyList[i]])
					checkList.Add(true);
				break;
			case "attack_type":
				subCheckType = (subDepthKeyList[i] == "0") ? BattleCharacterStat.CharacterAttackType.Physical : BattleCharacterStat.CharacterAttackType.Magical;
				
				for( int p = 0; p < deckHeroList.Count; p++)
				{
					string heroAttackType = Singleton<IOCharacterBaseInfo>.GetInstance.GetAttackType(deckHeroList[p]);
					if(subCheckType == TELRIVIO.CommonHeroInfo.GetAttackType(heroAttackType))
						checkCount++;
				}
				if(checkCount >= (int)subCheckData[subKeyList[i]][subDepthKeyList[i]])
					checkList.Add(true);
				break;
			case "attack_range":
				subCheckRange = GetAttackRange(subDepthKeyList[i]);
				
				for( int p = 0; p < deckHeroList.Count; p++)
				{
					string heroAttackRange = Singleton<IOCharacterBaseInfo>.GetInstance.GetAttackRange(deckHeroList[p]);
					if(subCheckRange == TELRIVIO.CommonHeroInfo.GetAttackRange(heroAttackRange))
						checkCount++;
				}
				if(checkCount >= (int)subCheckData[subKeyList[i]][subDepthKeyList[i]])
					checkList.Add(true);
				break;
			}
		}
		
		// Passes only when there is at least one sub-condition and each one added an entry.
		bool successCheck = checkList.Count > 0 && checkList.Count == subKeyList.Count;
		for(int i = 0; i < checkList.Count; i++)
		{
			if(!checkList[i])
				successCheck = false;
		}
		
		subCheck.SetActive(successCheck);
	}
	
	/// <summary>
	/// Returns true when the hero matches any single sub-condition, without regard to required
	/// counts. It overwrites the shared subCheck* fields that SubmissionCheck also sets.
	/// </summary>
	private bool HeroCheckSubMission(string HeroID)
	{
		bool successCheck = false;
		for( int i = 0; i < subKeyList.Count; i++)
		{
			string checkKey = subKeyList[i];
			
			switch(checkKey)
			{
			case "gender":
				subCheckGender = (subDepthKeyList[i] == "0") ? TELRIVIO.CommonHeroInfo.Gender.Male : TELRIVIO.CommonHeroInfo.Gender.Female;
				
				string checkGender = Singleton<IOCharacterBaseInfo>.GetInstance.GetGender(HeroID);
				
				if(subCheckGender == TELRIVIO.CommonHeroInfo.GetGender(checkGender))
					successCheck = true;

				break;
			case "element":
				subCheckElement = GetCheckElement(subDepthKeyList[i]);
				
				string checkElement = Singleton<IOCharacterBaseInfo>.GetInstance.GetElement(HeroID);

				if(subCheckElement == TELRIVIO.CommonHeroInfo.GetElement(checkElement))
					successCheck = true;
				
				break;
			case "scholarship":
				subCheckShip =  GetCheckShip(subDepthKeyList[i]);
				string checkShip = Singleton<IOCharacterBaseInfo>.GetInstance.GetScholarship(HeroID);
				
				if(subCheckShip == TELRIVIO.CommonHeroInfo.GetScholarship(checkShip))
					successCheck = true;
				break;
			case "attack_type":
				subCheckType = (subDepthKeyList[i] == "0") ? BattleCharacterStat.CharacterAttackType.Physical : BattleCharacterStat.CharacterAttackType.Magical;
				string checkAttackType = Singleton<IOCharacterBaseInfo>.GetInstance.GetAttackType(HeroID);
				if(subCheckType == TELRIVIO.CommonHeroInfo.GetAttackType(checkAttackType))
					successCheck = true;
				
				break;
			case "attack_range":
				subCheckRange = GetAttackRange(subDepthKeyList[i]);
				
				string checkAttackRange = Singleton<IOCharacterBaseInfo>.GetInstance.GetAttackRange(HeroID);
				if(subCheckRange == TELRIVIO.CommonHeroInfo.GetAttackRange(checkAttackRange))
					successCheck = true;
				break;
			}
		}
		return successCheck;
	}

	/// <summary>
	/// Maps a value key "0"–"6" to an element; any other key gives Invalid, which fits no condition
	/// the lookups produce.
	/// </summary>
	private BattleCharacterStat.CharacterElement GetCheckElement(string checkKey)
	{
		if(checkKey == "0")
			return BattleCharacterStat.CharacterElement.Void;
		else if(checkKey == "1")
			return BattleCharacterStat.CharacterElement.Fire;
		else if(checkKey == "2")
			return BattleCharacterStat.CharacterElement.Water;
		else if(checkKey == "3")
			return BattleCharacterStat.CharacterElement.Wind;
		else if(checkKey == "4")
			return BattleCharacterStat.CharacterElement.Earth;
		else if(checkKey == "5")
			return BattleCharacterStat.CharacterElement.Light;
		else if(checkKey == "6")
			return BattleCharacterStat.CharacterElement.Magic;
		else
			return BattleCharacterStat.CharacterElement.Invalid;
	}

	/// <summary>
	/// Maps a value key "0"–"4" to a scholarship; other keys give Invalid.
	/// </summary>
	private BattleCharacterStat.CharacterScholarship GetCheckShip(string checkKey)
	{
		if(checkKey == "0")
			return BattleCharacterStat.CharacterScholarship.None;
		else if(checkKey == "1")
			return BattleCharacterStat.CharacterScholarship.Kingdom;
		else if(checkKey == "2")
			return BattleCharacterStat.CharacterScholarship.Theologist;
		else if(checkKey == "3")
			return BattleCharacterStat.CharacterScholarship.AntiKingdom;
		else if(checkKey == "4")
			return BattleCharacterStat.CharacterScholarship.AntiTheologist;
		else
			return BattleCharacterStat.CharacterScholarship.Invalid;
	}

	/// <summary>
	/// Maps a value key "0"–"2" to an attack range; any other key falls back to Melee.
	/// </summary>
	private TELRIVIO.CommonHeroInfo.AttackRange GetAttackRange(string checkKey)
	{
		if(checkKey == "0")
			return TELRIVIO.CommonHeroInfo.AttackRange.Melee;
		else if(checkKey == "1")
			return TELRIVIO.CommonHeroInfo.AttackRange.Middle;
		else if(checkKey == "2")
			return TELRIVIO.CommonHeroInfo.AttackRange.Range;
		else
			return TELRIVIO.CommonHeroInfo.AttackRange.Melee;
	}
}
