/*
 * Drives the Daily01 gold dungeon panel. Awake fixes the dungeon key and stage list. Each enable
 * recomputes the remaining run count, lists the open weekdays, rewires the difficulty buttons and
 * shows the dialogue bubble. Update counts the bubble's timer down and hides the bubble once the
 * timer drops below zero. A click goes to ButtonDel, which stops at zero remaining runs or opens
 * the stage info popup with a callback that recomputes the count and its label.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;
using LitJson;

public class GoldDifficultyUI : MonoBehaviour {
	public string stageType;
	public int[] stageList;

	[SerializeField]
	private UIButton[] difficulties;
	[SerializeField]
	private SJLabel[] stageNames;
	[SerializeField]
	private UILabel[] requiredLevels;
	[SerializeField]
	private SJLabel[] recommendLevels;
	[SerializeField]
	private GameObject[] locks;
	[SerializeField]
	private UILabel remainDesc;
	[SerializeField]
	private SJLabel dayLabel;

	[SerializeField]
	private GameObject dialogue;
	[SerializeField]
	private float initDialogueTime;

	[SerializeField]
	private GameObject AccesableDay;

	private int remainCount;
    private float dialogueTime;

	void Awake() {
        stageType = StageTypeTimeInfo.KEY_DAILY01;
        stageList = Singleton<StageListInfo>.GetInstance.GetDailyStageList(StageListInfo.KEY_DAILY01);
    }

	void OnEnable() {
		if (Singleton<StageTypeTimeInfo>.GetInstance.IsCompleteLimited (stageType)) {
			// Remaining runs are the limit minus consumed runs. The completion limit is used when
			// the dungeon is completion-limited, and the entrance limit otherwise.
			remainCount = Singleton<StageTypeTimeInfo>.GetInstance.GetCompleteLimit (stageType) - MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageCompleteConsume (stageType);
		} else {
			remainCount = Singleton<StageTypeTimeInfo>.GetInstance.GetEnteranceLimit (stageType) - MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageEnteranceConsume (stageType);
		}

		remainDesc.text = remainCount.ToString ();

		// setDate
		TimeCondition[] check = Singleton<StageTypeTimeInfo>.GetInstance.GetTimeOfDungeon (stageType);
		List<string> temp = new List<string> ();
		for (int i = 0; i < check.Length; i++) {
			temp.Add( Singleton<Locale>.GetInstance.GetValue ("Common_Unit_" + check [i].dayOfWeek.ToString ()).Substring(0,1));
		}
		dayLabel.SetText (string.Join (",", temp.ToArray()));

		bool AccessableDayCheck = Singleton<StageTypeTimeInfo>.GetInstance.IsOpenedDungeon ("Daily01");
		if (AccessableDayCheck) {
			AccesableDay.SetActive (false);
		} else {
			AccesableDay.SetActive (true);
			// On a closed day the label reads 0, while remainCount keeps the computed value.
			remainDesc.text = "0";
		}

		SetDifficultyUI (stageList);
		DialougeClick ();
    }

	void Update() {
		// The timer counts down only while it is positive. It hides the dialogue once it goes
		// below zero, then rests at 0. With initDialogueTime 3 and frames of 0.4 s, it reaches
		// about -0.2 on the eighth frame and the dialogue hides. A start value of exactly 0 leaves
		// the dialogue shown.
		if ( dialogueTime > 0f ) dialogueTime -= Time.deltaTime;
		if (dialogueTime < 0f) {
			dialogue.SetActive (false);

			dialogueTime = 0f;
		}
	}

	public void DialougeClick() {
		// Restarts the countdown from initDialogueTime and shows the dialogue.
		dialogueTime = initDialogueTime;
		dialogue.SetActive (true);
	}

	public void SetDifficultyUI( int[] _stageList ) {
		// A length mismatch logs and returns without touching any button.
		if( _stageList.Length != difficulties.Length ) {
			Debug.LogError( "UI and Read stageList data's length does not match" );
			return;
		}

		stageList = _stageList;
		for( int i=0; i<difficulties.Length; ++i ) {
			SetButton( _stageList[i], i );
		}
	}

	private void SetButton( int stageId, int pos ) {
		// NGUI calls ButtonDel by name with stageId. The new list replaces any handlers from an
		// earlier enable.
		EventDelegate eventDelegate = new EventDelegate( this, "ButtonDel" );
		eventDelegate.parameters[0].value = stageId;

		List<EventDelegate> events = new List<EventDelegate>();
		events.Add( eventDelegate );
		difficulties[pos].onClick = events;

		JsonData sectorData = ExJsonData.GetField( Singleton<TELRIVIO.StageBaseInfo>.GetInstance.GetJsonData(), stageId.ToString() );
		int goldSum = 0;
		// Sums the Gold field of every entry in the stage's Sector array, and the label shows
		// twice that total with group separators. Sectors of 1000, 1500 and 2500 sum to 5000,
		// shown as 10,000.
		for (int i = 0; i < ExJsonData.GetField( sectorData, "Sector" ).Count; i++) {
			goldSum +=  (int)ExJsonData.GetField( ExJsonData.GetField( sectorData, "Sector" ) [i], "Gold" );
		}

		stageNames[pos].SetText((goldSum*2).ToString("N0"));

		TELRIVIO.StageBaseInfo.StageAndRank[] list = Singleton<StageBaseInfo>.GetInstance.GetRequiredStageList( stageId.ToString() );
		
		int requiredAccountLv = Singleton<TELRIVIO.StageBaseInfo>.GetInstance.GetRequiredAccountLv( stageId.ToString() );
		requiredLevels[pos].text = requiredAccountLv.ToString();

		// The recommended account level fills the argument of the localized format key.
		recommendLevels [pos].SetTextByKey ("Home_Daily01_Gold_RecomendLv", new string[] {Singleton<StageBaseInfo>.GetInstance.GetRecommandAccountLevel(stageId.ToString()).ToString()});

		if( MonoSingletonWithCreate<PlayRecords>.GetInstance.IsAccesableStage( stageId.ToString() ) ) {
			locks[pos].SetActive(false);
		}
		else {
			locks[pos].SetActive(true);
		}
	}

	private void ButtonDel( int stageId ) {
		if( remainCount == 0 ) {
			GameObject popup = PopupContainer.GetPopupUI( UIView.OverlayViewName.popup_ui );
			popup.GetComponent<PopupUI>().SetPopup( "Arena_Required_MaxOverLimit", "Common_Button_Confirm" );
		}
		else {
			if( MonoSingletonWithCreate<PlayRecords>.GetInstance.CheckEnterableStage( stageId.ToString() ) ) {
				GameObject go = PopupContainer.GetPopupUI( UIView.OverlayViewName.stage_info_from_home );
				go.GetComponent<StageInfoUI>().SetStageInfo( stageId, delegate {
					// Recomputes the count the same way OnEnable does, but without the closed-day
					// override to 0.
					if (Singleton<StageTypeTimeInfo>.GetInstance.IsCompleteLimited (stageType)) {
						remainCount = Singleton<StageTypeTimeInfo>.GetInstance.GetCompleteLimit (stageType) - MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageCompleteConsume (stageType);
					} else {
						remainCount = Singleton<StageTypeTimeInfo>.GetInstance.GetEnteranceLimit (stageType) - MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageEnteranceConsume (stageType);
					}
					
					remainDesc.text = remainCount.ToString ();
				});
				go.GetComponent<UIView>().OpenUI();
			}
		}
	}
}
