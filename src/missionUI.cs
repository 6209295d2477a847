/*
 * Hosts one mission as either a ready view or an ongoing view. InitData fills both from the
 * mission JSON and shows the ongoing view only when "start_ts" is present. Start and completion
 * events from the child components are passed on through the startMission and complateMission
 * delegates.
 */
using System;
using UnityEngine;

public class missionUI : MonoBehaviour {
	
	public GameObject GoingObj;
	public GameObject readyObj;
	public MoveAnimation closeAni;

	/// <summary>
	/// Set by the owner; it gets the end time and index of a mission started from the ready view.
	/// </summary>
	public delegate void StartMission(DateTime time, int missionIndex);
	public StartMission startMission;

	public delegate void ComplateMission(int mindex);
	public ComplateMission complateMission;
	
	/// <summary>
	/// The ready view is initialized even for ongoing missions, because its subCheck state is
	/// passed to missionGoing.
	/// </summary>
	public  void InitData(LitJson.JsonData data, int mIndex)
	{
		LitJson.JsonData startDt = data["start_ts"];
		LitJson.JsonData endDt = data["end_ts"];
		
		readyObj.SetActive(true);
		
		missionReady ready = readyObj.GetComponent<missionReady>();
		ready.InitData(data,mIndex);
		ready.startTimer = MissionStart;
		bool check = false;
		
		check = ready.subCheck.active;
		
		missionGoing going = GoingObj.GetComponent<missionGoing>();
		// Each call to this method keeps a single handler on the same missionGoing.
		going.complateMission -= MissionComplate;
		going.complateMission += MissionComplate;
		
		// A present "start_ts" means the mission is under way, so the ongoing view replaces the
		// ready view.
		if(startDt != null){
			GoingObj.SetActive(true);
			going.Init(data, mIndex, check);
			
			readyObj.SetActive(false);
		}
		else if(startDt == null){
			GoingObj.SetActive(false);
			readyObj.SetActive(true);
		}

		Singleton<GoogleAnalyticsLog>.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.mission);
	}

	public void CloseUI()
	{
		gameObject.GetComponent<UIView>().CloseUI();
	}

	public void MissionStart(DateTime time, int missionIndex)
	{
		if(startMission != null)
			startMission(time, missionIndex);
	}

	public void MissionComplate(int mindex)
	{
		if(complateMission !=null)
			complateMission(mindex);
	}
}
