/*
 * Drives a dungeon difficulty panel whose stage list and dungeon key come in from outside through
 * SetDifficultyUI and SetTitleAndDesc. It caches both, and OnEnable reapplies them, so buttons,
 * lock states and the remaining count refresh each time the panel shows again. CloseUI clears the
 * cache. Each difficulty button shows the stage name, its first required stage and its required
 * account level. A click either shows the limit popup when no runs remain or opens the stage info
 * popup, whose callback recomputes the count.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;
using LitJson;

public class ScholarDifficultyUI : MonoBehaviour {
	public UIButton[] difficulties;
	public GameObject[] locks;
	public GameObject[] unlocks;
	
	private int[] stageList;
	
	public UILabel titleLabel;
	public UILabel descLabel;
	
	public SJLabel[] stageNames;
	public SJLabel[] requiredStages;
	public SJLabel[] requiredLevels;
	
	private int remainCount;
	private static Dictionary<string, int> ark;

	private string dungeonKey = string.Empty;

	private void Awake() {
		PlayOpenSound();
	}
	
	void PlayOpenSound() {
		DarkTonic.MasterAudio.MasterAudio.PlaySound( "Sound_Popup01" );
	}
	
	void PlayCloseSound() {
		DarkTonic.MasterAudio.MasterAudio.PlaySound( "Sound_Popup01" );
		print( "PlayCloseSound" );
	}

	/// <summary>
	/// Clearing both fields makes the next OnEnable skip the refresh until new data is set.
	/// </summary>
	private void CloseUI() {
		stageList = null;
		dungeonKey = string.Empty;
	}
	
	void OnEnable() {
		if( stageList != null ) {
			SetDifficultyUI( stageList );
		}
		if( string.IsNullOrEmpty( dungeonKey ) == false ) {
			SetRemainCount( dungeonKey );
		}
	}
	
	public void SetDifficultyUI( int[] _stageList ) {
		// A length mismatch logs and returns, leaving stageList and the buttons unchanged.
		if( _stageList.Length != difficulties.Length ) {
			Debug.LogError( "UI and Read stageList data's length does not match" );
			return;
		}
		
		stageList = _stageList;
		for( int i=0; i<difficulties.Length; ++i ) {
			SetButton( _stageList[i], i );
		}
	}
	
	public void SetTitleAndDesc( string _dungeonKey ){
		dungeonKey = _dungeonKey;
		SetRemainCount( dungeonKey );
				
		StageTypeTimeInfo typeTimeInfo = Singleton<StageTypeTimeInfo>.GetInstance;
		// dayInfo is read only for the Condition keys, which need at least three entries.
		TimeCondition[] dayInfo = typeTimeInfo.GetTimeOfDungeon( dungeonKey );
		string desc = null;
		Locale localeInstance = Singleton<Locale>.GetInstance;

		// An unlisted key returns before assigning, so descLabel keeps its previous text. The
		// Daily and Monster keys clear it.
		switch( dungeonKey ) {
		case "Daily01":
		case "Daily02":
			desc = string.Empty;
			break;
		case "Condition01":
		case "Condition02":
		case "Condition03":
		case "Condition04":
			desc = Singleton<Locale>.GetInstance.GetValue( "Stage_Required_ConditionDungeonDay" );
			// The localized template takes three weekday names, filled from the first three time
			// conditions.
			desc = string.Format( desc, 
			                     localeInstance.GetDayofWeekString( dayInfo[0].dayOfWeek ),
			                     localeInstance.GetDayofWeekString( dayInfo[1].dayOfWeek ),
			                     localeInstance.GetDayofWeekString( dayInfo[2].dayOfWeek ) );
			break;
		case "Monster01":
		case "Monster02":
		case "Monster03":
		case "Monster04":
		case "Monster05":
		case "Monster06":
		case "Monster07":
			desc = string.Empty;
			break;
		default:
			return;
		}
		
		descLabel.text = desc;
	}
	
	private void SetRemainCount( string dungeonKey ) {
		StageTypeTimeInfo typeTimeInfo = Singleton<StageTypeTimeInfo>.GetInstance;
		PlayRecords playRecords = MonoSingletonWithCreate<PlayRecords>.GetInstance;

		if( typeTimeInfo.IsCompleteLimited( dungeonKey ) ) {
			// A completion limit of 5 with 2 completions consumed gives 3. The entrance limit and
			// entrance count are used when the dungeon is not completion-limited.
			remainCount = typeTimeInfo.GetCompleteLimit( dungeonKey ) - playRecords.GetStageCompleteConsume( dungeonKey );
		}
		else {
			remainCount = typeTimeInfo.GetEnteranceLimit( dungeonKey ) - playRecords.GetStageEnteranceConsume( dungeonKey );
		}
		titleLabel.text = remainCount.ToString();
	}
	
	private void SetButton( int stageId, int pos ) {
		// NGUI calls ButtonDel by name with stageId. A fresh list replaces handlers from earlier
		// refreshes.
		EventDelegate eventDelegate = new EventDelegate( this, "ButtonDel" );
		eventDelegate.parameters[0].value = stageId;

		List<EventDelegate> events = new List<EventDelegate>();
		events.Add( eventDelegate );
		difficulties[pos].onClick = events;

		stageNames[pos].SetTextByKey( Singleton<TELRIVIO.StageBaseInfo>.GetInstance.GetName(stageId.ToString()) );

		TELRIVIO.StageBaseInfo.StageAndRank[] list = Singleton<StageBaseInfo>.GetInstance.GetRequiredStageList( stageId.ToString() );
		string requiredStageId = string.Empty;
		// Only the first required stage is shown. With none, the label is cleared.
		if ( list.Length > 0 ) requiredStageId = list[0].stageId.ToString();
		if( string.IsNullOrEmpty( requiredStageId ) ) {
			requiredStages[pos].SetText( string.Empty );
		}
		else {
			requiredStages[pos].SetTextByKey( Singleton<TELRIVIO.StageBaseInfo>.GetInstance.GetName( requiredStageId ) );
		}
		
		int requiredAccountLv = Singleton<TELRIVIO.StageBaseInfo>.GetInstance.GetRequiredAccountLv( stageId.ToString() );
		requiredLevels[pos].SetText( "Lv." + requiredAccountLv.ToString() );
		
		// Lock state here comes from IsEnterableStage. The unlock object is always set opposite to
		// the lock.
		if( MonoSingletonWithCreate<PlayRecords>.GetInstance.IsEnterableStage( stageId.ToString() ) ) {
			locks[pos].SetActive(false);
			unlocks[pos].SetActive(true);
		}
		else {
			locks[pos].SetActive(true);
			unlocks[pos].SetActive(false);
		}
	}

	private void ButtonDel( int stageId ) {
		// Zero remaining runs shows the limit popup. Otherwise the stage must pass
		// CheckEnterableStage before its info popup opens, and the popup's callback refreshes the
		// count while a dungeon key is set.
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
}
