/*
 * Builds the difficulty picker for one dungeon: each button is bound to a stage id, a lock overlay
 * covers stages that cannot be entered yet, and a title shows how many runs are left today. A
 * caller supplies the stage ids through SetDifficultyUI and the dungeon key through
 * SetTitleAndDesc. Both values are cached so OnEnable can redraw the view when the object is
 * re-enabled, and CloseUI clears them. A click goes to ButtonDel, which opens the stage info popup
 * and hands it a callback that refreshes the remaining count.
 */
using DarkTonic.MasterAudio;
using LitJson;
using TELRIVIO;
using System.Collections.Generic;
using UnityEngine;

public class DifficultyUI : MonoBehaviour {

    /// <summary>
    /// Parallel by index with blocks: SetButton uses the same position for both arrays, so blocks
    /// must be at least as long as difficulties.
    /// </summary>
    public UIButton[] difficulties;
    public GameObject[] blocks;
    public UILabel titleLabel;
    public UILabel descLabel;

	/// <summary>
	/// Kept only after the length check in SetDifficultyUI passes, so it is either null or matches
	/// difficulties in length.
	/// </summary>
	private int[] stageList;

    /// <summary>
    /// Runs left, computed by SetRemainCount as limit minus consumed, e.g. a limit of 5 with 3 used
    /// gives 2; ButtonDel reads it.
    /// </summary>
    int remainCount;

    void Awake()
    {
        UIView uiView = GetComponent<UIView>();
        
        uiView.onOpenUI += PlayOpenSound;
		uiView.onRestoreUI += PlayOpenSound;
        uiView.onCloseUI += PlayCloseSound;
        // Registered after PlayCloseSound, so the sound plays before the cached data is cleared;
        // onCacheUI only plays the sound and keeps the data for OnEnable.
        uiView.onCloseUI += CloseUI;
        uiView.onCacheUI += PlayCloseSound;
		PlayOpenSound();
    }

    void PlayOpenSound()
    {
        MasterAudio.PlaySound("Sound_Popup01");
    }

    void PlayCloseSound()
    {
        MasterAudio.PlaySound("Sound_Popup01");
        print("PlayCloseSound");
    }

	void CloseUI()
	{
		//data clear
		stageList = null;
        dungeonKey = string.Empty;
	}

	/// <summary>
	/// Each cached value is restored on its own, so the buttons can be redrawn even when no dungeon
	/// key was set, and the reverse.
	/// </summary>
	void OnEnable()
	{
		if (null != stageList)
		{
			SetDifficultyUI(stageList);
		}
        if (false == string.IsNullOrEmpty(dungeonKey))
        {
            SetRemainCount(dungeonKey);
        }
	}

	public void SetDifficultyUI(int[] _stageList)
    {
		//check datas
		if (_stageList.Length != difficulties.Length)
		{
			//print fail
			Debug.LogError("UI and Read stageList data's length does not match");
			// Returns before caching or binding anything, so the previous stage list and buttons
			// stay as they were.
			return;
		}

		stageList = _stageList;
		
		//set difficulties
		for (int i = 0; i < difficulties.Length; i++)
		{
			SetButton(_stageList[i], i);
		}
	}

    /// <summary>
    /// An empty value means no dungeon; OnEnable and the popup callback in ButtonDel skip the count
    /// refresh in that case.
    /// </summary>
    string dungeonKey = string.Empty;
    public void SetTitleAndDesc(string _dungeonKey)
    {
        dungeonKey = _dungeonKey;

        // The count is refreshed before the switch, so even a key that falls to the default case
        // updates the title and leaves only descLabel unchanged.
        SetRemainCount(dungeonKey);

        TELRIVIO.StageTypeTimeInfo stageTypeTimeInfo = Singleton<TELRIVIO.StageTypeTimeInfo>.GetInstance;
        TimeCondition[] timeCondition = stageTypeTimeInfo.GetTimeOfDungeon(dungeonKey);
        string descString = null;
        Locale locale = Singleton<Locale>.GetInstance;

        switch (dungeonKey)
        {
            //일일던전은 Stage Base INFO에 정보가 따로 기입되어 있지 않음, 전투 정보란 빈 칸으로 남겨두어야 함
            case "Daily01":
            case "Daily02":
                {
                    descString = string.Empty;
                }
                break;
            //조건던전은 현재기입된 정보에대하여 값만 수정후 라벨 셋팅
            case "Condition01":
            case "Condition02":
            case "Condition03":
            case "Condition04":
                {
                    descString = Singleton<Locale>.GetInstance.GetValue("Stage_Required_ConditionDungeonDay");
                    // The localized pattern takes three placeholders, filled with the day names of
                    // the first three time conditions, so these keys need at least three entries.
                    descString = string.Format(descString, locale.GetDayofWeekString(timeCondition[0].dayOfWeek), locale.GetDayofWeekString(timeCondition[1].dayOfWeek), locale.GetDayofWeekString(timeCondition[2].dayOfWeek));
                }
                break;
            //경험치 던전은 Stage base INFO에 정보가 따로 기입되어 있지 않음, 전투 정보란 빈 칸으로 남겨두어야 함
            case "Monster01":
            case "Monster02":
            case "Monster03":
            case "Monster04":
            case "Monster05":
            case "Monster06":
            case "Monster07":
                {
                    descString = string.Empty;
                }
                break;
            default:
                {
                    return;
                };
        }

        descLabel.text = descString;
    }

    /// <summary>
    /// Uses the completion limit when the key is completion-limited and the entrance limit
    /// otherwise. For example, an entrance limit of 3 with 1 used gives the title "&lt;prefix&gt;
    /// 2".
    /// </summary>
    void SetRemainCount(string dungeonKey)
    {
        TELRIVIO.StageTypeTimeInfo stageTimeInfo = Singleton<TELRIVIO.StageTypeTimeInfo>.GetInstance;
        PlayRecords playrecords = MonoSingletonWithCreate<PlayRecords>.GetInstance;

        if (stageTimeInfo.IsCompleteLimited(dungeonKey))
        {
            remainCount = stageTimeInfo.GetCompleteLimit(dungeonKey) - playrecords.GetStageCompleteConsume(dungeonKey);
        }
        else
        {
            remainCount = stageTimeInfo.GetEnteranceLimit(dungeonKey) - playrecords.GetStageEnteranceConsume(dungeonKey);
        }
        
        titleLabel.text = string.Format ("{0} {1}", Singleton<Locale>.GetInstance.GetValue("Stage_Info_TodayLimit"), remainCount);
    }

    void SetButton(int stageId, int pos)
    {   
        EventDelegate del = new EventDelegate(this, "ButtonDel");
        del.parameters[0].value = stageId;
        List<EventDelegate> _onclick = new List<EventDelegate>();
        _onclick.Add(del);
        // The onClick list is replaced rather than appended to, so calling this again does not
        // stack handlers; the delegate reaches ButtonDel by name with the stage id as its
        // argument.
        difficulties[pos].onClick = _onclick;

        if (MonoSingletonWithCreate<PlayRecords>.GetInstance.IsEnterableStage(stageId.ToString()))
        {
            blocks[pos].SetActive(false);
        }
        else
        {
            blocks[pos].SetActive(true);
        }
    }

    void ButtonDel(int stageId)
    {
        // Only exactly zero shows the limit popup; a stage that fails CheckEnterableStage gets no
        // response from this method.
        if (remainCount == 0)
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Arena_Required_MaxOverLimit", "Common_Button_Confirm");
        }
        else if (MonoSingletonWithCreate<PlayRecords>.GetInstance.CheckEnterableStage(stageId.ToString()))
        {
            GameObject stageInfoUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.stage_info_from_home);
            stageInfoUI.GetComponent<StageInfoUI>().SetStageInfo(stageId, () => 
            {
                if (false == string.IsNullOrEmpty(dungeonKey))
                {
                    SetRemainCount(dungeonKey);
                }
            });
            stageInfoUI.GetComponent<UIView>().OpenUI();
        }
    }
}
