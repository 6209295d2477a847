/*
 * Drives a chapter's stage map: it fills each stage tile from the chapter's main stage ID list and
 * play records, sums the chapter's stars, and shows progress toward the next star-count dig reward
 * with an icon, count, label and bar. Play-record events keep it current: a clear event flags a
 * finished battle so the next OnEnable refreshes the tiles and adds newly earned stars, and a
 * dig-record event re-runs TreasureBarSet while subscribed. Tiles report the stage that started a
 * battle through battleStageObjs, and claiming a dig reward sends stage_dig_reward with the first
 * reachable unclaimed index.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;
using LitJson;

public class StageTileController : MonoBehaviour
{
    public GameObject tiles;
    public UISprite backTex;
    public UnityEngine.GameObject[] StageButtons;
    public StageTileObject[] StageObjs;

    //DigItem
    public UITexture digItemIcon;
    public UILabel digItemCount;
    public UISlider digPointBar;
    public GameObject digRewardComplete;
    public GameObject digRewardItem;
    public GameObject CanReciveDigReward;
    public GameObject digButtonOn;
    public GameObject digButtonOff;
    public GameObject digDoingObj;

    /// <summary>
    /// Stage IDs as strings in the chapter's main list order; index i matches StageObjs[i].
    /// </summary>
    List<string> StageIDList;
    List<GameObject> BonusStageObjs = new List<GameObject>();
    List<string> OpenTreasureList = new List<string>();
    /// <summary>
    /// Delegates are kept as fields so the same instances can be added to and removed from the
    /// PlayRecords events.
    /// </summary>
    PlayRecords.OnRecordChange callback;
    PlayRecords.OnRecordDicChange digCallback;

    string AreaName;
    public UILabel StarCountText;
    GameObject BattleStageObj;
    StageListInfo stageListInfo { get { return StageListInfo.GetInstance; } }
    StageDicInfo digInstance { get { return StageDicInfo.GetInstance; } }
    EventDelegate closeStageTile;

    HomeTopUI topUIscript;

    Camera ViewCamera;

    /// <summary>
    /// Chapter star total: zeroed in init, summed over all stages in StageInitData, then raised in
    /// StageObjUpdata.
    /// </summary>
    int StarCount;

    /// <summary>
    /// Set by a clear-record change and consumed by the next OnEnable.
    /// </summary>
    bool isBattleEnd;

    ChattingManager chat;
    UIFlow uiflow;

    private void Awake()
    {
        StageIDList = new List<string>();
        callback = new PlayRecords.OnRecordChange(PlayRecordChange);
        // Any clear-record change flags the battle as ended for the next OnEnable.
        PlayRecords.GetInstance.onClearRecordChange += callback;

        digCallback = new PlayRecords.OnRecordDicChange(TreasureBarSet);

        closeStageTile = new EventDelegate(this, "CloseStageTile");

        // Opens the chat view as soon as this controller wakes.
        chat = TopViewContainer.GetTopViewUI(UIView.TopViewName.chatting).GetComponent<ChattingManager>();
        chat.GetComponent<UIView>().OpenUI();
        uiflow = GameObject.Find("NewUIFlow").GetComponent<UIFlow>();
    }

    private void OnEnable()
    {
        // The bar starts empty on each enable and TreasureBarSet fills it again.
        digPointBar.value = 0;
        if (isBattleEnd)
        {
            // Refreshes only after a recorded clear, then resets the flag so later enables skip
            // it.
            StageObjUpdata();
            isBattleEnd = false;
            if (UIFlow.GetInstance.IsEmpty == true)
            {
                GoogleAnalyticsLog.GetInstance.ChapterView(AreaName); //구글 로그
            }
        }
        tiles.SetActive(true);
    }

    public void HipassEnd()
    {
        if (StageIDList != null)
        {
            // Relabels the last tile with the last stage ID.
            StageObjs[StageObjs.Length - 1].SetLimitStageCount(StageIDList[StageIDList.Count - 1]);
        }
    }

    public void GoWorldmap()
    {
        CloseStageTile();
    }

    void CloseStageTile()
    {
        UIFlow.GetInstance.BackInStageMode();
    }

    public void init(string areaName)
    {
        GoogleAnalyticsLog.GetInstance.ChapterView(areaName);   //구글 로그
        // Reset before StageInitData, which adds every stage's stars again.
        StarCount = 0;
        AreaName = areaName;
        digRewardComplete.SetActive(false);
        digDoingObj.SetActive(true);
        digRewardItem.SetActive(true);
        StageInitData();
    }

    void PlayRecordChange()
    {
        isBattleEnd = true;
    }

    void StageObjUpdata()
    {
        if (BattleStageObj != null)
        {
            // The tile's GameObject name must parse as its index in StageObjs.
            int index = System.Convert.ToInt32(BattleStageObj.name);
            int count = PlayRecords.GetInstance.GetStageStarCount(StageObjs[index].StageID);

            // On a repeat clear the stars already counted are subtracted, so StarCount gains only
            // the new stars: 2 stars before and 3 now adds 1, while a first clear adds all 3.
            if (PlayRecords.GetInstance.GetStageClearCount(StageObjs[index].StageID) > 1)
            {
                count -= StageObjs[index].starCount;
            }

            // The count is taken before this loop because SetTileState overwrites each tile's
            // starCount.
            for (int i = 0; i < StageObjs.Length; i++)
            {
                bool clear = PlayRecords.GetInstance.GetStageClearCount(StageIDList[i]) > 0 ? true : false;
                bool available = PlayRecords.GetInstance.IsEnterableStage(StageIDList[i]);

                StageObjs[i].battleStageObj = battleStageObjs;
                StageObjs[i].SetStageID(StageIDList[i], AreaName);
                StageObjs[i].SetTileState(clear, available, true);
            }
            StarCount += count;
            TreasureBarSet();
            // Stops dig-record refreshes until battleStageObjs or a dig reward response subscribes
            // again.
            PlayRecords.GetInstance.onUpdateDicRecord -= digCallback;
        }
    }

    void StageInitData()
    {
        // Does nothing until init has set an area.
        if (AreaName == null) return;

        StageIDList.Clear();
        int[] IDs = stageListInfo.GetMainStageIDList(AreaName);

        for (int i = 0; i < IDs.Length; i++)
        {
            StageIDList.Add(IDs[i].ToString());
        }

        // StageIDList must hold at least as many IDs as StageObjs has entries, since both are
        // indexed by i.
        for (int i = 0; i < StageObjs.Length; i++)
        {
            bool clear = PlayRecords.GetInstance.GetStageClearCount(StageIDList[i]) > 0 ? true : false;
            bool available = PlayRecords.GetInstance.IsEnterableStage(StageIDList[i]);
            StarCount += PlayRecords.GetInstance.GetStageStarCount(StageIDList[i]);

            // Each tile calls back into battleStageObjs when it starts a battle.
            StageObjs[i].battleStageObj = battleStageObjs;
            StageObjs[i].SetStageID(StageIDList[i], AreaName);
            StageObjs[i].SetStageIndex(AreaName, i);
            StageObjs[i].SetTileState(clear, available, false, false);
        }

        TreasureBarSet();
    }

    void TreasureBarSet()
    {
        // Star thresholds for the dig rewards in order; itemTypes and itemNames are read at the
        // same target index.
        List<int> starCount = GeneralInfo.GetInstance.GetStageDigCount();
        List<string> itemTypes = digInstance.GetImageTypes(AreaName);
        List<string> itemNames = digInstance.GetImageValues(AreaName);

        digButtonOn.SetActive(false);
        digButtonOff.SetActive(true);

        int targetNum = 0;

        // Picks the reward to show: a reached but unclaimed threshold turns the button on and
        // stops; a reached and claimed one moves the target to the next; an unreached one adds one
        // only if its reward is claimed. Example: thresholds [10, 20, 30], StarCount 15, index 0
        // claimed gives target 1 with the button off.
        for (int i = 0; i < starCount.Count; i++)
        {
            // Once every dig reward is claimed, the completed state is shown and the last reward
            // is targeted.
            if (PlayRecords.GetInstance.IsDigRewardAllClear(AreaName) == true)
            {
                digRewardItem.SetActive(false);
                digRewardComplete.SetActive(true);
                digDoingObj.SetActive(false);
                targetNum = starCount.Count - 1;
                break;
            }

            if (starCount[i] <= StarCount)
            {
                if (PlayRecords.GetInstance.IsClearDigStage(AreaName, i) == false) 
                {
                    digButtonOff.SetActive(false);
                    digButtonOn.SetActive(true);
                    targetNum = i;
                    break;
                }

                digButtonOff.SetActive(true);
                digButtonOn.SetActive(false);

                if ((i + 1) < starCount.Count)
                {
                    targetNum = i + 1;
                }
                else
                {
                    targetNum = starCount.Count;
                }
            }
            else
            {
                if (PlayRecords.GetInstance.IsClearDigStage(AreaName, i) == true)
                {
                    targetNum++;
                }
            }
        }

        // The item type string is upper-cased and parsed as an IconLoader.ICON member name;
        // Enum.Parse throws if it names none.
        IconLoader.ICON type = (IconLoader.ICON)System.Enum.Parse(typeof(IconLoader.ICON), itemTypes[targetNum].ToUpper());

        // Material rewards load through the REAL_MATERIAL icon kind.
        if (type == IconLoader.ICON.MATERIAL)
        {
            IconLoader.GetInstance.LoadIcon(IconLoader.ICON.REAL_MATERIAL, itemNames[targetNum], digItemIcon);
        }
        else
        {
            IconLoader.GetInstance.LoadIcon(type, itemNames[targetNum], digItemIcon);
        }

        // The count text changes only for Gold and Carat; other items leave it as it was.
        if (itemNames[targetNum].Equals("Gold"))
        {
            digItemCount.text = digInstance.GetGoldCount(AreaName, targetNum).ToString();
        }
        else if (itemNames[targetNum].Equals("Carat"))
        {
            digItemCount.text = digInstance.GetCaratCount(AreaName, targetNum).ToString();
        }

        // Capped at the threshold, so 25 stars against 20 shows 20/20.
        string curStar = StarCount > starCount[targetNum] ? starCount[targetNum].ToString() : StarCount.ToString();

        StarCountText.text = string.Format("{0}/{1}", curStar, starCount[targetNum].ToString());
        // Equals StarCount divided by the threshold: 15 of 20 gives 0.75; with zero stars and a
        // positive threshold the inner quotient is infinite and the value is 0.
        digPointBar.value = 1.0f / ((float)starCount[targetNum] / (float)StarCount);
    }

    public void ReciveDigItem()
    {
        JsonData stageData = new JsonData();

        int targetNum = -1;

        List<int> starCount = GeneralInfo.GetInstance.GetStageDigCount();

        // Finds the first index whose reward is unclaimed and whose threshold is reached; if none
        // is found, no request is sent.
        for (int i = 0; i < digInstance.DicDataCount(AreaName); i++)
        {
            if (PlayRecords.GetInstance.IsClearDigStage(AreaName, i) == false && starCount[i] <= StarCount)
            {
                targetNum = i;
                break;
            }
        }
        if (targetNum != -1)
        {
            stageData["chapter_id"] = AreaName;
            stageData["reward_index"] = System.Convert.ToInt32(targetNum);

            NetworkManager.GetInstance.RequestProtocol2("stage_dig_reward", stageData, OnResponseBattleEmpty, FailRespon, true, true);
        }
    }

    private void OnResponseBattleEmpty(JsonData responData)
    {
        GameObject reward_list = PopupContainer.GetPopupUI(UIView.OverlayViewName.reward_list);
        reward_list.GetComponent<UIView>().OpenUI();
        JsonData digReward = responData.GetField("reward");
        reward_list.GetComponent<RewardList>().SetReward(digReward, true);

        // Subscribed before UpdateDigReward so a dig-record change raised by it re-runs
        // TreasureBarSet.
        PlayRecords.GetInstance.onUpdateDicRecord += digCallback;
        PlayRecords.GetInstance.UpdateDigReward(responData["stage_dig_reward"]);

        //구글로그
        if (digReward != null)
        {
            // Only a gold amount in the reward is logged as dig gold.
            if (digReward.HasField("gold"))
            {
                int goldCount = (int)digReward["gold"];
                GoogleAnalyticsLog.GetInstance.EarnGoldDig(goldCount);
            }
        }
        GoogleAnalyticsLog.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.chapter_xxx_dig);
    }

    void FailRespon(string msg)
    {
        Debug.Log(msg);
    }

   

    /// <summary>
    /// Assigned to every tile's battleStageObj; records which tile started a battle and listens for
    /// dig-record changes until StageObjUpdata unsubscribes.
    /// </summary>
    public void battleStageObjs(GameObject battleObj)
    {
        BattleStageObj = battleObj;
        PlayRecords.GetInstance.onUpdateDicRecord += digCallback;
    }
}
