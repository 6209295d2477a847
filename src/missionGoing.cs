/*
 * Drives one mission's detail panel. Init fills it from the mission JSON, and Update runs the
 * countdown each frame, swapping the rapid-complete button for the complete button once the end
 * time passes. SetCaratLabel prices early completion from the remaining time. ReciveReward sends
 * the reward request, with a VIP check on the direct route, and ReciveRewardOK merges the rewards,
 * notifies complateMission, removes the mission and opens the reward list. currentIndex,
 * difficult, duration, EndTime, lateTime and carat carry state between these steps.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

public class missionGoing : MonoBehaviour {
	
	public missionUI missionUIscript;
	public HeroIconBox[] HeroDeckObjs;
	public GameObject[] rewardObjs;
	public GameObject[] diffObjs;
	public UITexture[] rewardTexture;
	public UISprite[] rewardsprite;
	public UILabel titleLabel;
	public UILabel desciriptionLabel;
	public UILabel timeLabel;
	public GameObject rapidComplateBtn;
	public GameObject ComplateBtn;
	public UILabel CaratLabel;
	public UILabel[] RewardCountLabel;

	List<int> deckHeroList = new List<int>();
	int mainCondition;
	bool SubCondition;
	int duration;
	int difficult;

	DateTime EndTime;

	TimeSpan lateTime;

	/// <summary>
	/// Icon width used for layout; slots sit imageSize + 10 apart.
	/// </summary>
	float imageSize = 80;

	/// <summary>
	/// Mission index from Init, sent as "mindex" and passed to complateMission; -1 until Init runs.
	/// </summary>
	int currentIndex = -1;

	/// <summary>
	/// Last price from SetCaratLabel, checked by ReciveReward on the direct route.
	/// </summary>
	int carat = 0;

	public delegate void ComplateMission(int mindex);
	/// <summary>
	/// Invoked with the mission index after a successful reward response.
	/// </summary>
	public ComplateMission complateMission;

	/// <summary>
	/// Button state is chosen here from the end time and later updated by Update. Icons on active
	/// slots are released first because the panel is reused across missions. subCondition decides
	/// whether sub rewards appear.
	/// </summary>
	public void Init(JsonData data, int mIndex, bool subCondition)
	{
		difficult = (int)data["difficult"];
		currentIndex = mIndex;
		JsonData end_ts = data["end_ts"];
		string m_time  = end_ts.ToString();
		
		EndTime = SJTimer.ParseDateTime(m_time);
		DateTime nowtime = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
		TimeSpan t1 = EndTime - nowtime;
		
		if (t1.TotalMilliseconds <= 0)
		{
			rapidComplateBtn.SetActive(false);
			ComplateBtn.SetActive(true);
		}
		else
		{
			rapidComplateBtn.SetActive(true);
			ComplateBtn.SetActive(false);
		}

		deckHeroList.Clear();

		for(int i = 0 ; i < HeroDeckObjs.Length ; ++i)
		{
			if (HeroDeckObjs[i].gameObject.active)
				HeroDeckObjs[i].ReleaseIcon();
		}

		JsonData deckData = data["deck"];

		for(int i = 0 ; i < deckData.Count ; ++i)
		{
			deckHeroList.Add((int)deckData[i]);
		}

		JsonData subData = data["sub_condition"];
		mainCondition = deckHeroList.Count;

		DeckSlotSort();

		titleLabel.text = data["title"].ToString();
		desciriptionLabel.text = data["description"].ToString();

		rewardSort(data, subCondition);
		// Shows the first difficult markers; difficulty 3 activates indexes 0 to 2.
		for (int i = 0; i < diffObjs.Length; i++)
		{
			bool active = (i < difficult) ? true : false;
			diffObjs[i].SetActive(active);
		}
		duration = (int)data["duration"];
	}
	/// <summary>
	/// Once ComplateBtn is active, only the localized completion text is set, so the carat price
	/// stops updating.
	/// </summary>
	void Update()
	{
		if(ComplateBtn.active)
		{
			timeLabel.text = Singleton<TELRIVIO.Locale>.GetInstance.GetValue("StageSnapshotPvP_Complete");
		}
		else
		{
			DateTime nowtime = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
			lateTime = EndTime - nowtime;
			int hour = 0;
			int minute = 0;
			int second = 0;
			// Components below zero are clamped to 0 and each is padded to two digits, so 1 h 5
			// min 30 s reads 01:05:30.
			if(lateTime.Hours > 0)
			{
				hour = lateTime.Hours;
			}
			if(lateTime.Minutes > 0)
			{
				minute = lateTime.Minutes;
			}
			if(lateTime.Seconds > 0)
			{
				second = lateTime.Seconds;
			}
			timeLabel.text = string.Format("남은 시간 {0}:{1}:{2} ", ((hour >= 10) ? hour.ToString() : string.Format("0{0}", hour.ToString())),
			                               ((minute >= 10) ? minute.ToString() : string.Format("0{0}", minute.ToString())),
			                               ((second >= 10) ? second.ToString(): string.Format("0{0}", second.ToString())));

			// After the buttons swap, the first branch takes over from the next frame.
			if (lateTime.TotalMilliseconds < 0)
			{
				rapidComplateBtn.SetActive(false);
				ComplateBtn.SetActive(true);
			}
			SetCaratLabel();
		}
	}

	/// <summary>
	/// Centres mainCondition icons around x = 0, 90 units apart. Three heroes: middleIndex 1, odd,
	/// start -90, giving -90, 0, 90. Four: middleIndex 2, even, start -180 + 45 = -135, giving
	/// -135, -45, 45, 135. Slots past the deck size stay hidden.
	/// </summary>
	void DeckSlotSort()
	{
		int middleIndex = mainCondition / 2;
		float startPos;

		if (mainCondition % 2 == 1)
		{
			startPos = -(imageSize + 10) * middleIndex;
		}
		else
		{
			startPos = -(imageSize + 10) * middleIndex + (imageSize + 10) / 2;
		}

		for (int i = 0; i < HeroDeckObjs.Length ; ++i)
		{
			HeroDeckObjs[i].gameObject.SetActive(false);
			if (i < mainCondition)
			{
				HeroDeckObjs[i].transform.localPosition = new Vector3(startPos, 0, 0);
				HeroDeckObjs[i].gameObject.SetActive(true);
					
				HeroDeckObjs[i].SetHeroIcon(Singleton<TELRIVIO.HeroManager>.GetInstance.GetAcquiredHeroById(deckHeroList[i]),
				                            new List<HeroIconBox.IconBoxOption>() {
					HeroIconBox.IconBoxOption.basic,
					HeroIconBox.IconBoxOption.evol
				});
			}
			startPos += imageSize + 10;
		}
	}

	/// <summary>
	/// Slot 0 always shows main gold. When subreward is true, each sub_reward key takes the next
	/// slot and known keys choose a sprite; an unrecognised key still uses a slot, with its images
	/// cleared. Slots after the last one used are hidden.
	/// </summary>
	void rewardSort(JsonData data, bool subreward)
	{
		JsonData sub_reward = data["sub_reward"];
		rewardsprite[0].spriteName = "Gold";
		RewardCountLabel[0].text = data["main_reward"]["gold"].ToString();

		int i = 1;
		if (subreward)
		{
			foreach (string key in sub_reward.Keys)
			{
				rewardObjs[i].SetActive(true);

				rewardsprite[i].spriteName = null;
				rewardTexture[i].mainTexture = null;

				if (key == "carat")
				{
					rewardTexture[i].gameObject.SetActive(false);
					rewardsprite[i].gameObject.SetActive(true);
					rewardsprite[i].spriteName = "Carat";
					RewardCountLabel[i].text = sub_reward[key].ToString();
				}else if (key == "medal")
				{
					rewardTexture[i].gameObject.SetActive(false);
					rewardsprite[i].gameObject.SetActive(true);
					rewardsprite[i].spriteName = "Medal";
					RewardCountLabel[i].text = sub_reward[key].ToString();
				}
				else if (key == "stamina")
				{
					rewardTexture[i].gameObject.SetActive(false);
					rewardsprite[i].gameObject.SetActive(true);
					rewardsprite[i].spriteName = "Stamina";
					RewardCountLabel[i].text = sub_reward[key].ToString();
				}
				else if (key == "vip_point")
				{
					rewardTexture[i].gameObject.SetActive(false);
					rewardsprite[i].gameObject.SetActive(true);
					rewardsprite[i].spriteName = "VipPoint";
					RewardCountLabel[i].text = sub_reward[key].ToString();
				}
				else if (key == "materials")
				{
					rewardsprite[i].gameObject.SetActive(false);
					rewardTexture[i].gameObject.SetActive(true);
					JsonData materialsData = sub_reward[key];

					// All material entries write to the same slot, so the last entry's amount and
					// icon remain.
					for (int j = 0; j < materialsData.Count; ++j)
					{
						JsonData materialData = materialsData[j];
						RewardCountLabel[i].text = materialData["amount"].ToString();
						string icon = Singleton<TELRIVIO.MaterialBaseInfo>.GetInstance.GetIcon(materialData["base"].ToString());
						MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, icon, rewardTexture[i]);
					}
				}
				else if (key == "gold")
				{
					rewardTexture[i].gameObject.SetActive(false);
					rewardsprite[i].gameObject.SetActive(true);
					rewardsprite[i].spriteName = "Gold";
					RewardCountLabel[i].text = sub_reward[key].ToString();
				}
				i++;
			}
		}
		for (int k = i; k < rewardObjs.Length; k++)
			rewardObjs[k].SetActive(false);
	}

	public void ReciveReward(GameObject go)
	{
		bool isCondition = false;

		// Only the object named "Btn" takes the direct route. It is refused when VIP level is
		// below the requirement looked up from MissionDirectReward + 1, when VIP level is 0, or
		// when the requirement is -1. With MissionDirectReward 0 the requirement stays 0, so only
		// the level-0 case applies.
		if(go.name == "Btn")
		{
			int requireVIPLevel = 0;
			int mTypeIndex = MonoSingletonWithCreate<PlayerContext>.GetInstance.MissionDirectReward;

			if(mTypeIndex != 0)
			{
				mTypeIndex += 1;
				requireVIPLevel = Singleton<TELRIVIO.VIPMissionInfo>.GetInstance.GetClearCount(mTypeIndex.ToString());
			}

			if(MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel < requireVIPLevel || MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel == 0 || requireVIPLevel == -1)
			{
				isCondition = true;
			}
		}

		if (isCondition)
		{
			PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_VIPLevel", "Common_Button_Confirm");
		}
		else
		{
			NetworkManager networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;
			JsonData param = new JsonData();
			param["mindex"] = currentIndex;

			if (go.name == "Btn")
			{
				param["direct_reward"] = 1;
				
				// If RequireCaratPopup returns true for the current price, no request is sent.
				if(PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().RequireCaratPopup(carat))
					return;
			}

			networkManager.RequestProtocol2("reward_mission", param, ReciveRewardOK, failReciveReward, true, true);
		}

	}

	/// <summary>
	/// Main and sub reward keys are merged into one object, with sub_reward winning on shared keys
	/// except gold, which is summed: main 100 plus sub 50 shows 150.
	/// </summary>
	public void ReciveRewardOK(JsonData responData)
	{
		if (complateMission != null)
		{
			complateMission(currentIndex);
		}

		if (responData.HasField("mission_direct_reward"))
			MonoSingletonWithCreate<PlayerContext>.GetInstance.MissionDirectReward = (int)responData["mission_direct_reward"]["count"];

		JsonData rewardData = new JsonData();

		int goldReward = 0;
		if (responData.HasField("main_reward"))
		{
			JsonData reward = responData["main_reward"];
			foreach (string key in reward.Keys)
			{
				rewardData[key] = reward[key];
				if (key == "gold")
					goldReward += (int)reward[key];
			}
		}
		if (responData.HasField("sub_reward"))
		{
			JsonData subData = responData["sub_reward"];
			foreach (string key in subData.Keys)
			{
				rewardData[key] = subData[key];
				if (key == "gold")
				{
					goldReward += (int)subData[key];
					rewardData[key] = goldReward;
				}
			}
		}

		if (goldReward > 0)
			Singleton<GoogleAnalyticsLog>.GetInstance.EarnGoldMission(goldReward);

		// The mission is removed from the player context, the panel closed and its push cancelled
		// before the reward list opens.
		MonoSingletonWithCreate<PlayerContext>.GetInstance.DeletaMission(currentIndex.ToString());
		missionUIscript.CloseUI();

		Singleton<PushPluginController>.GetInstance.RemoveMissionPush(currentIndex);

		Debug.Log(rewardData.ToJson());
		GameObject go = PopupContainer.GetPopupUI(UIView.OverlayViewName.reward_list);
		go.GetComponent<UIView>().OpenUI();
		go.GetComponent<RewardList>().SetReward(rewardData);
	}

	public void failReciveReward(string msg)
	{
		Debug.Log(msg);
	}
	
	/// <summary>
	/// Price = floor(sc / duration^k × t^k), where t is whole remaining minutes and k is one of two
	/// exponents picked by comparing t / duration with GetCaratBuyChangeModulus. With sc 100,
	/// duration 60, t 30 and k 1, the price is 50. No time left gives 0.
	/// </summary>
	public void SetCaratLabel()
	{                       
		carat = 0;
		if(lateTime.TotalMinutes <= 0)
		{
			carat = 0;
		}
		else
		{
			int complatetime = (int)(lateTime.TotalMinutes);
			float k = 0f;
			
			float tchangerate = (float)complatetime / (float)duration;

			if (tchangerate < Singleton<TELRIVIO.missionInfo>.GetInstance.GetCaratBuyChangeModulus())
			{
				k = Singleton<TELRIVIO.missionInfo>.GetInstance.GetStageMissionCaratBuy2();
			}
			else
			{
				k = Singleton<TELRIVIO.missionInfo>.GetInstance.GetStageMissionCaratBuy1();
			}
			
			int difi = difficult - 1; // 0 부터 시작하기에 , 1을 빼줌

			int r = Singleton<TELRIVIO.missionInfo>.GetInstance.GetStageMissionCaratCost().Length;

			// Difficulties beyond the cost table reuse its last entry.
			if(difi + 1 > r)
			{
				difi = r - 1;
			}

			int sc = Singleton<TELRIVIO.missionInfo>.GetInstance.GetStageMissionCaratCost()[difi];
			
			carat = (int)(Math.Floor((float)sc / (Math.Pow(duration, k)) * Math.Pow(complatetime, k)));
		}
		
		CaratLabel.text = string.Format("x {0}", carat);
		
	}
	
}
