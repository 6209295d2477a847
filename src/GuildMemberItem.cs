/*
 * Feeds the guild member list to the scroll view. For each visible index it creates a fresh
 * Guildmember UI clone and fills it from the JsonData at that position in dataPool. SetList swaps
 * in a new list and tells the scroll view to rebuild.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using LitJson;

public class GuildMemberItem : BaseCustomScrollItem {


	public List<JsonData> dataPool;


	void Awake()
	{
		dataPool = new List<JsonData>();
	}

	public override GameObject GetNextContents(int index)
	{
		if(index >= dataPool.Count)
			return null;
		
		GameObject tCloneObj = Instantiate( HomeUILoadManager.GetUIAsset("Guildmember"), Vector3.zero, Quaternion.identity ) as GameObject;
		tCloneObj.SetActive(true);

		GuildMemberInfo memberInfo = tCloneObj.GetComponent<GuildMemberInfo>();

		JsonData aName = dataPool[index]["aname"];
		if(aName != null)
			memberInfo.NickName = dataPool[index]["aname"].ToString();
		JsonData level = dataPool[index]["level"];
		if(level != null)
			memberInfo.Level = (int)dataPool[index]["level"];
		//재가입일
		JsonData dataTime = dataPool[index]["joined"];
		if (dataTime != null) {
			// Days since joining, measured against the SJTimer clock. TimeSpan.Days drops partial
			// days, so a gap of 2 days 18 hours shows 2.
			TimeSpan day1 = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime - DateTime.Parse (dataTime.ToString ());
			memberInfo.m_AccessDayLabel.text = day1.Days.ToString ();
		}
		memberInfo.AID = (int)dataPool[index]["aid"];
        memberInfo.SetBaseHero(dataPool[index]["cbase"].ToString());

        tCloneObj.name = index.ToString();
		return tCloneObj;
	}

	public void SetList(List<JsonData> list)
	{
		// The old pool is emptied only when a different list is passed. The caller's list is then
		// kept by reference, not copied.
		if (dataPool != list)
			dataPool.Clear();
		dataPool = list;
		customScrollView.DataUpdated();

	}

	public override int GetDataCount()
	{
		return dataPool.Count;
	}
}
