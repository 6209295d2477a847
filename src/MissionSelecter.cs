/*
 * Shows one mission slot on the map: whether its button is available, an exclamation mark, a
 * running countdown or a check mark. OnEnable picks the mission from the slot's sibling position
 * and, when the mission is available, SetMission wires the click and starts a countdown from the
 * stored end time. A click opens the mission popup, asking the server to open the mission first if
 * needed, and subscribes to the popup's start and complete events, which restart or stop the
 * countdown for the matching index. ActiveArrow reports the resulting slot state to callers.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using LitJson;

public class MissionSelecter : MonoBehaviour
{
    [SerializeField]
	UIButton btnScript;
    [SerializeField]
    GameObject ExclamationObj;
    [SerializeField]
    GameObject CheckObj;

    [SerializeField]
    GameObject timerObj;
    [SerializeField]
    UILabel MissionTimeLabel;
	
	public int missionIndex{get;set;}
	DateTime EndTime;
	
	missionUI missionUIScript;
	
	TimeSpan lateTime;

	Coroutine timerCoroutine;
	
	// The selecters stand in the order of StageMissionOpen ([stage, mission index] pairs): each opens its mission once
	// the content limit "Mission" allows missions and its stage is cleared.
	void OnEnable()
	{
		int[] open = Singleton<TELRIVIO.missionInfo>.GetInstance.GetStageMissionOpen()[transform.GetSiblingIndex()];
		missionIndex = open[1];
		bool opened = TELRIVIO.ContentsLimitManager.GetInstance.IsAccessableContent(TELRIVIO.ContentLevelLimitInfo.KEY_MISSION)
			&& MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(open[0].ToString()) > 0;
		btnScript.gameObject.SetActive(opened);
		if (opened)
			SetMission();
	}

	public void SetMission()
	{
		// Assigning a new list drops any earlier click handlers, so repeated calls leave exactly
		// one.
		btnScript.onClick = new List<EventDelegate> () { new EventDelegate (this,"ClickedMission") };
		ExclamationObj.SetActive (true);
		CheckObj.SetActive (false);
              timerObj.SetActive (false);
              // Only an opened mission that already has an end_ts is counting down, so only then
              // is the timer shown and started.
              if (PlayerContext.GetInstance.IsOpenedMission(missionIndex.ToString ()) && gameObject.active)
		{
			JsonData mission = PlayerContext.GetInstance.GetMissionData(missionIndex.ToString ());
			if(mission ["end_ts"] != null)
			{
				string ts = mission["end_ts"].ToString();
				EndTime = SJTimer.ParseDateTime(ts);
				
                              timerObj.SetActive(true);
				timerCoroutine = StartCoroutine (timer ());
			}
		}
	}
	void ClickedMission()
	{
		if(PlayerContext.GetInstance.IsOpenedMission(missionIndex.ToString ()))
		{
			JsonData mission = PlayerContext.GetInstance.GetMissionData (missionIndex.ToString ());
			GameObject popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.mission);
			popup.GetComponent<UIView>().OpenUI();
			missionUIScript = popup.GetComponent<missionUI>();
			missionUIScript.InitData(mission, missionIndex);
			// Replaces its handlers on every open of the popup; the handlers unsubscribe themselves
			// when their own mission index matches.
			missionUIScript.startMission -= new missionUI.StartMission(StartMission);
			missionUIScript.complateMission -= new missionUI.ComplateMission(ComplateMission);
			missionUIScript.startMission += new missionUI.StartMission(StartMission);
			missionUIScript.complateMission += new missionUI.ComplateMission(ComplateMission);
		}
		else
		{
			NetworkManager nm = NetworkManager.GetInstance;
			JsonData request = new JsonData ();
			// An unopened mission goes through the server's open_mission call; on success
			// OpenMissionUI shows the popup and records the returned mission in PlayerContext.
			request ["mindex"] = missionIndex;
			
			nm.RequestProtocol2("open_mission",request, OpenMissionUI, FailedMissionUI, true, true);
		}
	}
	
	public void OpenMissionUI(JsonData responseData)
	{
		Debug.Log (responseData.ToJson ());
		JsonData missions = responseData ["missions"];
		
		GameObject popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.mission);
		popup.GetComponent<UIView>().OpenUI();
		missionUIScript = popup.GetComponent<missionUI>();
		// The response's missions object is keyed by the mission index as a string.
		missionUIScript.InitData(missions [missionIndex.ToString ()],missionIndex);
		missionUIScript.startMission += new missionUI.StartMission(StartMission);
		missionUIScript.complateMission += new missionUI.ComplateMission(ComplateMission);
		
		
		PlayerContext.GetInstance.AddMission(missionIndex.ToString(), missions[missionIndex.ToString ()]);
	}
	
	public void FailedMissionUI(string msg)
	{
		UnityEngine.Debug.Log (msg);
	}
	
	/// <summary>
	/// Updates the label every frame until EndTime passes, then swaps the timer for the check mark.
	/// Each part is zero-padded to two digits, e.g. 1 h 5 min 9 s left shows "01:05:09 ". Negative
	/// parts show as 00, and whole days are left out of the hours because TimeSpan.Hours excludes
	/// them.
	/// </summary>
	IEnumerator timer()
	{
		DateTime currentTime = SJTimer.GetInstance.currentTime;
		lateTime = EndTime - currentTime;
		while(lateTime.TotalMilliseconds > 0)
		{
			currentTime = SJTimer.GetInstance.currentTime;
			lateTime = EndTime - currentTime;
			
			int Hours = 0;
			int minutes = 0;
			int seconds = 0;
			
			if(lateTime.Hours > 0)
			{
				Hours = lateTime.Hours;
			}
			
			if(lateTime.Minutes > 0)
			{
				minutes = lateTime.Minutes;
			}
			
			if(lateTime.Seconds > 0)
			{
				seconds = lateTime.Seconds;
			}
			
			MissionTimeLabel.text = string.Format("{0}:{1}:{2} ",
			                                      Hours >= 10 ? Hours.ToString ():string.Format ("0{0}", Hours.ToString ()),
			                                      minutes >= 10 ? minutes.ToString ():string.Format ("0{0}", minutes.ToString ()),
			                                      seconds >= 10 ? seconds.ToString():string.Format ("0{0}",seconds.ToString ()));
			
			yield return null;
		}
		
		ExclamationObj.SetActive (false);
		timerObj.SetActive (false);
		CheckObj.SetActive (true);
		yield break;
	}
	
	public void StartMission(DateTime time, int mIndex)
	{
		// Every selecter subscribed to the popup receives this event; only the one whose index
		// matches restarts its countdown and unsubscribes.
		if(missionIndex == mIndex)
		{
			EndTime = time;
			ExclamationObj.SetActive(true);
			timerObj.SetActive(true);
			CheckObj.SetActive(false);
			
			timerCoroutine = StartCoroutine(timer());
			
			missionUIScript.startMission -= new missionUI.StartMission(StartMission);
		}
	}
	
	/// <summary>
	/// For the matching mission, returns the slot to the exclamation mark, stops any running
	/// countdown and removes both popup handlers.
	/// </summary>
	public void ComplateMission(int mIndex)
	{
		if(missionIndex == mIndex)
		{
			ExclamationObj.SetActive(true);
			timerObj.SetActive(false);
			CheckObj.SetActive(false);
			
			if(timerCoroutine != null)
			{
				StopCoroutine(timerCoroutine);
			}
			
			missionUIScript.startMission -= new missionUI.StartMission(StartMission);
			missionUIScript.complateMission -= new missionUI.ComplateMission(ComplateMission);
		}
	}
	
	/// <summary>
	/// True when the slot is shown and is either finished (check mark) or not counting down; false
	/// when it is hidden or while the timer runs.
	/// </summary>
	public bool ActiveArrow()
	{
		if(gameObject.activeSelf)
		{
			if(CheckObj.activeSelf)
			{
				return true;
			}
			else if(timerObj.activeSelf)
			{
				return false;
			}
			else
			{
				return true;
			}
		}
		else
		{
			return false;
		}
	}
}
