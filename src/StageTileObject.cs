/*
 * Shows one stage on the chapter map: its name, index label, star icons, boss reward hero icons
 * and a cleared, available or locked state. The controller calls SetStageID before SetStageIndex
 * and SetTileState, since SetStageID stores the StageID that SetTileState reads stars for.
 * Starting a battle first reports this tile through the battleStageObj delegate, then opens the
 * stage info popup. Boss stages show remaining completions against their limit in the name.
 */
using UnityEngine;
using System.Collections;
using TELRIVIO;

public class StageTileObject : MonoBehaviour
{

    public GameObject clearAni, avaliableAni, clearIcon, close;
    public UILabel[] stageName;

    [SerializeField]
    private string areaName;
    [SerializeField]
    public string StageID;
    public UILabel[] stageIndex;
    /// <summary>
    /// Stars last read in SetTileState; the controller uses it to work out how many stars a repeat
    /// clear adds.
    /// </summary>
    public int starCount;
    public UITexture[] HeroIcon;

    bool boss;
    bool SetupBattleInfoUI;
    public delegate void SetBattleStageObj(GameObject stageObj);
    /// <summary>
    /// Set by the controller and called in StartBattle with this tile's GameObject.
    /// </summary>
    public SetBattleStageObj battleStageObj;
    public GameObject[] starObj;
    public GameObject[] iconStarObj;
    private GameObject StageInfoPopup;

    public UIFxController controller;
    public FxPanel panel;
    private string[] AreaList = new string[] { "Forest", "Sea", "Volcano" };

    /// <summary>
    /// Guards the available-state effect so it is requested at most once per tile.
    /// </summary>
    bool IsCreateEffect = false;

    StageBaseInfo stageBaseInfo { get { return StageBaseInfo.GetInstance; } }

    private void OnDisable()
    {
        SetupBattleInfoUI = false;
    }

    private void StarInit()
    {
        // Hides the first three starObj entries, so the array needs at least three.
        for (int i = 0; i < 3; i++)
        {
            starObj[i].SetActive(false);
        }
    }

    public void SetStageIndex(string AreaName,int index)
    {
        // Maps the position in the chapter's main list to the stage's display index, written into
        // every index label as "stage N".
        int stageID = StageListInfo.GetInstance.GetMainStageIDList(AreaName)[index];
        int stageIndex = StageBaseInfo.GetInstance.GetIndex(stageID.ToString());

        for (int i = 0; i < this.stageIndex.Length; i++)
        {
            this.stageIndex[i].text = string.Format("stage {0}", stageIndex.ToString());
        }
    }
    

    public void SetStageID(string stageID, string AreaName)
    {
        
        StarInit();
        areaName = AreaName; // 스테이지 키
        StageID = stageID; // 스테이지 ID

        // Boss stages are those whose ID starts with the character '2'.
        if (stageID[0] == '2') // 보스 스테이지
        {
            boss = true;
            System.Collections.Generic.List<LitJson.JsonData> rewardIcon = stageBaseInfo.GetRewardIcon(stageID);

            // Each Character entry requests its icon into every HeroIcon slot, so a later entry
            // loads over an earlier one.
            for (int i = 0; i < rewardIcon.Count; i++)
            {
                // Each reward entry holds its type at index 0 and its value at index 1; only
                // Character is acted on.
                string type = rewardIcon[i][0].ToString();

                string value = rewardIcon[i][1].ToString();

                switch (type)
                {
                    case "Character":
                        for (int j = 0; j < HeroIcon.Length; j++)
                        {
                            IconLoader.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, IOCharacterBaseInfo.GetInstance.GetIcon(value), HeroIcon[j]);
                        }
                        break;
                    default:
                        break;
                }
            }
        }

        for (int i = 0; i < stageName.Length; i++)
        {
            if (boss == true)
            {
                string name = Locale.GetInstance.GetValue(stageBaseInfo.GetName(stageID.ToString()));
                int limitCount = StageTimeInfo.GetInstance.GetCompleteLimit(stageBaseInfo.GetStageTimeConditionId(StageID.ToString()));
                int playerCount = PlayRecords.GetInstance.GetStageCompleteConsume(StageID.ToString());

                // Example: a limit of 3 with 1 completion consumed gives "Name [2/3]".
                string stageNameText = string.Format("{0} [{1}/{2}]", name, limitCount - playerCount, limitCount);
                stageName[i].GetComponent<UILabel>().text = stageNameText;
            }
            else
            {
                // Non-boss names go through SJLabel's key lookup instead of a formatted string.
                stageName[i].gameObject.GetComponent<SJLabel>().SetTextByKey(StageBaseInfo.GetInstance.GetName(stageID.ToString()));
            }
        }
    }

    /// <summary>
    /// 이미 StageTile이 열려 있는 상태의 StageObj의 limitCount를 보여주기 위한 용도입니다.
    /// </summary>
    public void SetLimitStageCount(string stageID)
    {
        // The name comes from the stageID argument, while the limit and consumed counts come from
        // the StageID field.
        for (int i = 0; i < stageName.Length; i++)
        {
            if (boss == true)
            {
                string name = Locale.GetInstance.GetValue(stageBaseInfo.GetName(stageID.ToString()));
                int limitCount = StageTimeInfo.GetInstance.GetCompleteLimit(stageBaseInfo.GetStageTimeConditionId(StageID.ToString()));
                int playerCount = PlayRecords.GetInstance.GetStageCompleteConsume(StageID.ToString());

                string stageNameText = string.Format("{0} [{1}/{2}]", name, limitCount - playerCount, limitCount);
                stageName[i].GetComponent<UILabel>().text = stageNameText;
            }
            else
            {
                stageName[i].gameObject.GetComponent<SJLabel>().SetTextByKey(StageBaseInfo.GetInstance.GetName(stageID.ToString()));
            }
        }
    }

    public void StartBattle()
    {
        // Nothing happens if the play records say the stage cannot be entered.
        if (PlayRecords.GetInstance.CheckEnterableStage(StageID) == true)
        {
            if (battleStageObj != null)
            {
                // Reported before the popup opens, so the controller knows which tile started the
                // battle.
                battleStageObj(this.gameObject);
            }

            StageInfoPopup = PopupContainer.GetPopupUI(UIView.OverlayViewName.stage_info_from_home);
            StageInfoPopup.GetComponent<StageInfoUI>().SetStageInfo(int.Parse(StageID), null);
            StageInfoPopup.GetComponent<UIView>().OpenUI();
        }
    }

    public void UpdateStarCount(int updateStarCount)
    {
        // From the old star count up, icons past the new count are hidden and the rest animate in
        // one second apart: going from 1 to 3 with three icons, index 1 starts at once and index 2
        // after one second.
        if(starCount != updateStarCount)
        {
            for (int i = starCount; i < iconStarObj.Length; i++)
            {
                if(i > updateStarCount - 1)
                    iconStarObj[i].SetActive(false);
                else
                    StartCoroutine(UpdateStarAni(iconStarObj[i], i-1));
            }
        }
    }

    private IEnumerator UpdateStarAni(GameObject starIcon, int duration)
    {
        // Waits the given number of seconds before showing the icon.
        yield return new WaitForSeconds(duration);

        starIcon.SetActive(true);
        starIcon.transform.localScale = new Vector3(2.0f, 2.0f, 1.0f);

        Vector3 iconScale;


        iconScale = starIcon.transform.localScale;

        // Shrinks x and y by 0.1 per frame from 2 until x is no longer above 1, about ten frames;
        // z stays 1.
        while (iconScale.x > 1.0f)
        {
            iconScale.x -= 0.1f;
            iconScale.y -= 0.1f;
            starIcon.transform.localScale = iconScale;
            yield return null;
        }

        yield break;
    }

    public IEnumerator SetBattleInfo()
    {
        // Waits one second before opening the stage info, then marks the UI as set up; OnDisable
        // clears the mark.
        yield return new WaitForSeconds(1.0f);
        StartBattle();
        SetupBattleInfoUI = true;
    }

    public void SetTileState(bool clear, bool avaliable, bool startInit, bool startAni = false)
    {
        if (clear == true)
        {
            // Stars are read again from play records each time a cleared tile is set.
            starCount = PlayRecords.GetInstance.GetStageStarCount(StageID);

            // Loops over starObj's length but toggles iconStarObj, so iconStarObj needs at least
            // as many entries.
            for (int i = 0; i < starObj.Length; i++)
            {
                if (i < starCount)
                {
                    iconStarObj[i].SetActive(true);
                }
                else
                {
                    iconStarObj[i].SetActive(false);
                }
            }

            clearIcon.SetActive(true);
            avaliableAni.SetActive(false);
            clearAni.SetActive(false);
            close.SetActive(false);
        }
        else if (avaliable == true)
        {
            clearIcon.SetActive(false);
            avaliableAni.SetActive(true);
            clearAni.SetActive(false);
            close.SetActive(false);

            // The effect is only requested while the panel is active; if it was inactive, a later
            // call can still create it.
            if (panel.gameObject.activeSelf == true)
            {
                if(IsCreateEffect == false)
                {
                    panel.GetUIFx("ME_ui_stage_select_00", delegate(CharacterFxInst loaded)
                    {
                        loaded.gameObject.SetActive(true);
                        // The loaded effect is shown, placed left of the tile at five times scale,
                        // and played through this tile's controller.
                        loaded.transform.localPosition = new Vector3(-190, 7, 0);
                        loaded.transform.localScale = new Vector3(5, 5, 5);
                        loaded.Init();
                        loaded.Play(controller, CharacterFxControlListenOption.All, false, false);
                    });
                    IsCreateEffect = true;
                }
            }            
        }
        else
        {
            // Neither cleared nor available: only the locked marker shows.
            clearIcon.SetActive(false);
            avaliableAni.SetActive(false);
            clearAni.SetActive(false);
            close.SetActive(true);
        }
    }
}
