/*
 * Two list items for the event quest screen. MainEventQuestItem shows one main event's image and
 * days left, lights a highlight when any of its sub quests is completed but not yet rewarded, and
 * reports clicks through its ClickItem delegate. SubEventQuestItem shows one sub quest: its
 * description, reward icons, and either a progress count or a completed or rewarded mark, all read
 * from EventQuestBaseInfo and the player's quest state. When the quest is complete, ComplateEvent
 * sends the reward request. The response refreshes the item, records the reward with PlayerContext
 * and opens the reward list popup.
 */
using UnityEngine;
using System.Collections.Generic;

using TELRIVIO;
using LitJson;

public class MainEventQuestItem : MonoBehaviour
{
    public UISprite tex;
    public UILabel timeLabel;
    public clickItem ClickItem;
    public GameObject highLight;
    /// <summary>
    /// Event id set by SetItem; SetHighLight and Click both depend on it, so SetItem must run
    /// first.
    /// </summary>
    private string id;

    public delegate void OnChangeEventState();
    public OnChangeEventState onChangeEventState;

    public delegate void clickItem(string EventID);

    public void SetItem (string EventID)
    {
        id = EventID;
        tex.spriteName = Singleton<EventQuestBaseInfo>.GetInstance.GetQIDImageName(EventID);
        System.DateTime dt = MonoSingletonWithCreate<PlayerContext>.GetInstance.GetExpireTime(EventID, "1");
        System.DateTime ct = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
        // TimeSpan.Days truncates, e.g. 2 days and 20 hours remaining shows 2; the label reads as
        // days left.
        System.TimeSpan remainTime = dt - ct;
        timeLabel.text = string.Format("{0}일 남음", remainTime.Days.ToString());

        SetHighLight();
    }

    public void SetHighLight()
    {
        // Cleared first so a stale highlight goes away when nothing is pending.
        highLight.SetActive(false);

        List<string> subkeys = Singleton<EventQuestBaseInfo>.GetInstance.GetSubEventQuestKey(id);

        for (int i = 0; i < subkeys.Count; i++)
        {
            bool isComplate = MonoSingletonWithCreate<PlayerContext>.GetInstance.getSubEventQuestState(id, subkeys[i], "completed");
            bool isReward = MonoSingletonWithCreate<PlayerContext>.GetInstance.getSubEventQuestState(id, subkeys[i], "rewarded");

            // One completed but unrewarded sub quest is enough, so the loop stops at the first
            // one.
            if (isComplate && isReward == false)
            {
                highLight.SetActive(true);
				break;
            }
        }
    }

    public void Click()
    {
        // Clicks do nothing until a handler is assigned.
        if(ClickItem != null)
        {
            ClickItem(id);
        }
    }
}

public class SubEventQuestItem : MonoBehaviour
{
    public GameObject countObj;
    public GameObject complateObj;
    public GameObject rewardObj;
    public UILabel nameLabel;
    public UILabel countLabel;
    public UITexture[] rewardIconTex;
    public UISprite[] rewardIconSprite;
    public UILabel[] rewardCount;

    /// <summary>
    /// Sub quest and main quest ids are kept as strings; ComplateEvent converts them to ints for
    /// the request.
    /// </summary>
    private string sqId;
    private string qId;
    /// <summary>
    /// Set only in the non-rewarded branch of UpdateEvent, and read by ComplateEvent to allow the
    /// request.
    /// </summary>
    private bool isComplate = false;
    /// <summary>
    /// True for all-image events, which show no name label and no progress count.
    /// </summary>
    private bool isAllItem = false;

    public void SetSubEvent(string desc, string qid, string sid)
    {
        sqId = sid;
        qId = qid;

        isAllItem = Singleton<EventQuestBaseInfo>.GetInstance.isAllImageType(qId);

        // Only normal events show the description; both paths then refresh their state through
        // UpdateEvent.
        if (isAllItem)
        {
            UpdateEvent();
        }
        else
        {
            nameLabel.gameObject.SetActive(true);
            nameLabel.text = desc;
            UpdateEvent();
        }


        List<EventQuestReward> eventQuestReward = Singleton<EventQuestBaseInfo>.GetInstance.GetRewardReward(qid, sid);
        // Reward slots are matched by index, and a slot past the reward count hides its parent.
        // Texture rewards load an icon; the others use SpriteKey as a sprite name.
        for (int i = 0; i < rewardIconTex.Length; i++)
        {
            if (i >= eventQuestReward.Count)
            {
                rewardIconTex[i].gameObject.transform.parent.gameObject.SetActive(false);
            }
            else 
            {
                rewardIconTex[i].transform.parent.gameObject.SetActive(true);
                if (eventQuestReward[i].isTextureType)
                {

                    rewardIconSprite[i].gameObject.SetActive(false);
                    rewardIconTex[i].gameObject.SetActive(true);

                    // Hero rewards use the character icon table.
                    if (eventQuestReward[i].isHeroIcon)
                    {
                        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(eventQuestReward[i].SpriteKey), rewardIconTex[i]);
                        rewardCount[i].text = eventQuestReward[i].itemCount.ToString();
                    }
                    else
                    {
                        // Characters 3 and 4 of the key select the table: "01" loads an equipment
                        // icon, and anything else loads a material icon.
                        if (eventQuestReward[i].SpriteKey.Substring(3, 2) == "01")
                        {
                            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, Singleton<EquipmentBaseInfo>.GetInstance.GetIcon(eventQuestReward[i].SpriteKey), rewardIconTex[i]);

                        }
                        else
                        {
                            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, Singleton<MaterialBaseInfo>.GetInstance.GetIcon(eventQuestReward[i].SpriteKey), rewardIconTex[i]);
                        }
                        rewardCount[i].text = eventQuestReward[i].itemCount.ToString();
                    }
                }
                else 
                {
                    rewardIconSprite[i].gameObject.SetActive(true);
                    rewardIconTex[i].gameObject.SetActive(false);

                    rewardIconSprite[i].spriteName = eventQuestReward[i].SpriteKey;
                    rewardCount[i].text = eventQuestReward[i].itemCount.ToString();
                }
            }
        }
    }


    public void UpdateEvent()
    {
        // The rewarded state takes priority over completed: the reward mark is shown and the
        // completed mark is hidden.
        if (MonoSingletonWithCreate<PlayerContext>.GetInstance.getSubEventQuestState(qId, sqId, "rewarded"))
        {
            rewardObj.SetActive(true);

			// The scale and alpha animations on the reward mark run only while isEventQuestReward
			// returns false for this quest; otherwise they are disabled.
			bool rewardAlert = false == MonoSingletonWithCreate<PlayerContext>.GetInstance.isEventQuestReward(qId, sqId);

			ScaleAnimation[] scaleAnims = rewardObj.GetComponentsInChildren<ScaleAnimation>();
            AlphaAnimation[] alphaAnims = rewardObj.GetComponentsInChildren<AlphaAnimation>();

            for (int i = 0; i < scaleAnims.Length; i++)
            {
				scaleAnims[i].enabled = rewardAlert;
				if (rewardAlert)
				{
					scaleAnims[i].StartAnimation();
				}
            }

            for (int i = 0; i < alphaAnims.Length; i++)
            {
				alphaAnims[i].enabled = rewardAlert;
				if (rewardAlert)
				{
					alphaAnims[i].StartAnimation();
				}
            }

            complateObj.SetActive(false);
        }
        else 
        {
            rewardObj.SetActive(false);

            if (MonoSingletonWithCreate<PlayerContext>.GetInstance.getSubEventQuestState(qId, sqId, "completed")) 
            {
                isComplate = true;
            }
            else 
            {
                isComplate = false;
            }

            // The completed mark follows the player's completed flag.
            complateObj.SetActive(isComplate);

            // All-image items stop here, without a count display.
            if (isAllItem)
                return;

            countObj.SetActive(!isComplate);

            // The count is shown and refreshed only while the quest is unfinished.
            if (!isComplate)
                UpdateLabel();
        }    
    }

    void UpdateLabel()
    {
        //1. 이벤트에서 내가 달성해야할 조건이 무엇인지 저장소에서 가져온다.
        LitJson.JsonData condition = Singleton<EventQuestBaseInfo>.GetInstance.GetCompleteCondition(qId, sqId);

        // Day-based conditions never show a count. The other conditions are checked in the order
        // Promote, Evolution, AccountLevel, ClearStageId, and only the first one present is used;
        // any other condition leaves the label visible with its previous text.
        if (condition.HasField("RetainDays") || condition.HasField("ConsecutiveDays"))
        {
            countLabel.gameObject.SetActive(false);
        }
        else 
        {
            countLabel.gameObject.SetActive(true);

            if (condition.HasField("Promote"))
            {
                //조건 내용 체크(상)
                LitJson.JsonData target = condition.GetField("Promote");
                // Promote holds [required promote level, required hero count]. Example: [3, 2]
                // with heroes at 4, 3 and 1 counts 2, which meets the goal and hides the label;
                // with a count of 1 the label would read "1/2".
                int needPromoteString = (int)target[0];
                int needPromoteCount = (int)target[1];


                //진행도 체크(상)
                int promoteTargetCount = 0;
                List<CommonHeroInfo> userHero = Singleton<HeroManager>.GetInstance.acquiredHeroes;

                for (int j = 0; j < userHero.Count; j++)
                {
                    if (userHero[j].promote >= needPromoteString)
                    {
                        promoteTargetCount++;
                    }
                }

                //완료됐을때 체크
                if (promoteTargetCount >= needPromoteCount)
                {
                    countLabel.gameObject.SetActive(false);
                }
                else
                {
                    countLabel.text = string.Format("{0}/{1}", promoteTargetCount, needPromoteCount);
                }
            }
            else if (condition.HasField("Evolution"))
            {
                LitJson.JsonData target = condition.GetField("Evolution");
                // Same pattern as Promote, counting heroes whose evolution is at least the first
                // value.
                int needEvoString = (int)target[0];
                int needEvoCount = (int)target[1];


                int evoTagetCount = 0;
                List<CommonHeroInfo> userHero = Singleton<HeroManager>.GetInstance.acquiredHeroes;

                for (int j = 0; j < userHero.Count; j++)
                {
                    if (userHero[j].evolution >= needEvoString)
                    {
                        evoTagetCount++;
                    }
                }
                //완료됐을때 체크
                if (evoTagetCount >= needEvoCount)
                {
                    countLabel.gameObject.SetActive(false);
                }
                else
                {
                    countLabel.text = string.Format("{0}/{1}", evoTagetCount, needEvoCount);
                }
            }
            else if (condition.HasField("AccountLevel"))
            {
                LitJson.JsonData target = condition.GetField("AccountLevel");
                // AccountLevel is a single number compared with the player's level, e.g. level 8
                // of 10 shows "8/10".
                int needLevel = (int)target;
                int currentplayerLevel = MonoSingletonWithCreate<PlayerContext>.GetInstance.Level;

                if (currentplayerLevel >= needLevel)
                {
                    countLabel.gameObject.SetActive(false);
                }
                else
                {
                    countLabel.text = string.Format("{0}/{1}", currentplayerLevel, needLevel);
                }
            }
            else if (condition.HasField("ClearStageId"))
            {
                LitJson.JsonData target = condition.GetField("ClearStageId");
                // ClearStageId holds [stage id, clear count]; progress is the player's clear count
                // for that stage.
                int needClearCount = (int)target[1];
                string needStageString = target[0].ToString();
                int currentClearCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(needStageString);
                
                if (currentClearCount >= needClearCount)
                {
                    countLabel.gameObject.SetActive(false);
                }
                else
                {
                    countLabel.text = string.Format("{0}/{1}", currentClearCount, needClearCount);
                }
            }

        }
    }

    public void ComplateEvent()
    {
        // Does nothing unless the last UpdateEvent found the quest completed and not rewarded.
        if (isComplate)
        {
            NetworkManager nm = MonoSingletonWithCreate<NetworkManager>.GetInstance;
            JsonData param = new JsonData();
            // Convert.ToInt32 throws on ids that are not numeric.
            param["sqid"] = System.Convert.ToInt32(sqId);
            param["qid"] = System.Convert.ToInt32(qId);

            nm.RequestProtocol2("reward_event_quest", param, new NetworkManager.Response(requestEventQuest), new NetworkManager.FailMsg(failEventQuest), true, true);
        }
    }

    void requestEventQuest(JsonData response)
    {
        // Logs the response, refreshes this item, records the reward with PlayerContext and opens
        // the reward list popup with the response's "reward" field.
        Debug.Log(response.ToJson());

        //스텝 갱신
        UpdateEvent();
        MonoSingletonWithCreate<PlayerContext>.GetInstance.AddrewardList(qId, sqId);

        // This local rewardObj is the popup, not the item's rewardObj field.
        GameObject rewardObj = PopupContainer.GetPopupUI(UIView.OverlayViewName.reward_list);
        rewardObj.GetComponent<UIView>().OpenUI();
        JsonData jd = ExJsonData.GetField(response, "reward");

		rewardObj.GetComponent<RewardList>().SetReward(jd, true, null);
	}

    void failEventQuest(string msg)
    {
        // A failure is only logged; the item keeps its state, so the request can be sent again.
        Debug.Log(msg);
    }
}
