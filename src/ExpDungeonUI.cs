/*
 * Drives the Daily02 dungeon difficulty panel. Each time the object is enabled it fetches the
 * Daily02 stage list, wires one button per stage and computes how many runs remain. It also lists
 * the open weekdays and shows AccesableDay when the dungeon is not open. SetTitleAndDesc stores
 * the key and fills remainCount, which ButtonDel checks on every click. The callback handed to the
 * stage info popup recomputes that count.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;
using LitJson;

public class ExpDungeonUI : MonoBehaviour {
    public UIButton[] difficulties;
    public GameObject[] blocks;
    public UILabel[] bloackLevels;

	/// <summary>
	/// Stored by SetDifficultyUI only when its length matches the difficulties array.
	/// </summary>
	private int[] stageList;
    public UILabel titleLabel;
    public SJLabel dayLabel;

	private int remainCount;

    [SerializeField]
	private GameObject AccesableDay;

	/// <summary>
	/// Set by SetTitleAndDesc. ButtonDel's callback refreshes the count only while this is
	/// non-empty.
	/// </summary>
	private string dungeonKey = string.Empty;

    private void Awake() {
    }

	void OnEnable() {
		string dungeonKey = string.Empty;
		int[] stageList = null;

		StageTypeTimeInfo typeTimeInfo = Singleton<StageTypeTimeInfo>.GetInstance;
		dungeonKey = StageTypeTimeInfo.KEY_DAILY02;
		stageList = Singleton<StageListInfo>.GetInstance.GetDailyStageList( StageListInfo.KEY_DAILY02 );

		SetDifficultyUI( stageList );
		// Must run before any click can be handled, because it fills remainCount, which ButtonDel
		// tests.
		SetTitleAndDesc( dungeonKey );

		// setDate
		TimeCondition[] check = Singleton<StageTypeTimeInfo>.GetInstance.GetTimeOfDungeon (dungeonKey);
		List<string> temp = new List<string> ();
		for (int i = 0; i < check.Length; i++) {
			// Takes the first character of each localized day name, so every localized value must
			// be at least one character long. Two conditions whose names localize to "Mon" and
			// "Thu" give "M,T".
			temp.Add( Singleton<Locale>.GetInstance.GetValue ("Common_Unit_" + check [i].dayOfWeek.ToString ()).Substring(0,1));
		}
		dayLabel.SetText (string.Join (",", temp.ToArray()));

		bool AccessableDayCheck = Singleton<StageTypeTimeInfo>.GetInstance.IsOpenedDungeon ("Daily02");
		if (AccessableDayCheck) {
			AccesableDay.SetActive (false);
		} else {
			AccesableDay.SetActive (true);
		}
    }

	/// <summary>
	/// On a length mismatch it logs and returns, leaving stageList and every button as they were.
	/// </summary>
	public void SetDifficultyUI( int[] _stageList ) {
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
		// NGUI calls ButtonDel by name and passes stageId as its one parameter. Assigning a fresh
		// list replaces earlier handlers, so enabling again does not stack clicks.
		EventDelegate eventDelegate = new EventDelegate( this, "ButtonDel" );
		eventDelegate.parameters[0].value = stageId;

		List<EventDelegate> events = new List<EventDelegate>();
		events.Add( eventDelegate );
		difficulties[pos].onClick = events;

		if( MonoSingletonWithCreate<PlayRecords>.GetInstance.IsAccesableStage( stageId.ToString() ) ) {
			blocks[pos].SetActive(false);
		}
		else {
			int requiredAccountLv = Singleton<TELRIVIO.StageBaseInfo>.GetInstance.GetRequiredAccountLv( stageId.ToString() );
			bloackLevels[pos].text = requiredAccountLv.ToString();
			blocks[pos].SetActive(true);
		}
	}

	/// <summary>
	/// A remainCount of zero shows the limit popup. Otherwise the stage must pass
	/// CheckEnterableStage before its info popup opens.
	/// </summary>
	private void ButtonDel( int stageId ) {
		if( remainCount == 0 ) {
			GameObject popup = PopupContainer.GetPopupUI( UIView.OverlayViewName.popup_ui );
			popup.GetComponent<PopupUI>().SetPopup( "Arena_Required_MaxOverLimit", "Common_Button_Confirm" );
		}
		else {
			if( MonoSingletonWithCreate<PlayRecords>.GetInstance.CheckEnterableStage( stageId.ToString() ) ) {
				GameObject go = PopupContainer.GetPopupUI( UIView.OverlayViewName.stage_info_from_home );
				go.GetComponent<StageInfoUI>().SetStageInfo( stageId, delegate {
					if( !string.IsNullOrEmpty( dungeonKey ) ) {
						SetRemainCount( dungeonKey );
					}
				});
				go.GetComponent<UIView>().OpenUI();
			}
		}
	}

	private void SetRemainCount( string dungeonKey ) {
		StageTypeTimeInfo typeTimeInfo = Singleton<StageTypeTimeInfo>.GetInstance;
		PlayRecords playRecords = MonoSingletonWithCreate<PlayRecords>.GetInstance;

		if( typeTimeInfo.IsCompleteLimited( dungeonKey ) ) {
			// Remaining runs are the limit minus what PlayRecords has consumed. The completion
			// limit is used when the dungeon is completion-limited, and the entrance limit
			// otherwise. A limit of 3 with 1 consumed gives 2.
			remainCount = typeTimeInfo.GetCompleteLimit( dungeonKey ) - playRecords.GetStageCompleteConsume( dungeonKey );
		}
		else {
			remainCount = typeTimeInfo.GetEnteranceLimit( dungeonKey ) - playRecords.GetStageEnteranceConsume( dungeonKey );
		}

		bool AccessableDayCheck = Singleton<StageTypeTimeInfo>.GetInstance.IsOpenedDungeon ("Daily02");
		// On a closed day the title shows 0, while remainCount keeps the computed value.
		if (AccessableDayCheck) {
			titleLabel.text = string.Format ("{0}: {1}", Singleton<Locale>.GetInstance.GetValue ("Common_Stage_EteranceLimit"), remainCount); 
		} else {
			titleLabel.text = string.Format ("{0}: {1}", Singleton<Locale>.GetInstance.GetValue ("Common_Stage_EteranceLimit"), 0); 
		}
	}

	public void SetTitleAndDesc( string _dungeonKey ) {
		dungeonKey = _dungeonKey;
		SetRemainCount( dungeonKey );
		
		StageTypeTimeInfo typeTimeInfo = Singleton<StageTypeTimeInfo>.GetInstance;
		TimeCondition[] dayInfo = typeTimeInfo.GetTimeOfDungeon( dungeonKey );
		string desc = null;
	}
}
