/*
 * Plain data holders for character definitions, filled through public setters or fields. A
 * character info holds its asset, hit box and a name-keyed set of states. Each state lists timed
 * events, and each event pairs source and destination queries with their parameters.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class BattleCharacterInfo
{
	public BattleCharacterInfo()
	{
	}

	public Int32 Id {get;set;}
	public BattleCharacterAssetInfo Asset {get;set;}
	public Vector2 BoxSize {get;set;}
	public Vector2 BoxOffset {get;set;}
	/// <summary>
	/// Keyed by state name; each entry gives the animation, its events and the state's time.
	/// </summary>
	public Dictionary<String, BattleCharacterState> States {get;set;}
}

public class BattleCharacterAssetInfo
{
	public BattleCharacterAssetInfo()
	{
	}

	public String Base {get;set;}
	public String Varient {get;set;}
	public Single Size {get;set;}
	public Single ShadowWidth {get;set;}
	public Single ShadowHeight {get;set;}
	public Vector3 ShadowOffset {get;set;}
	public Single ShadowDisappear {get;set;}
}


public class BattleCharacterState
{
    public BattleCharacterState()
	{
	}

	public String AnimationName {get;set;}
	public List<BattleCharacterEventData> Events {get;set;}
	public Single StateTime {get;set;}
}

public class BattleCharacterEventData
{
	public BattleCharacterEventData()
	{
	}

	public String SrcQuery {get;set;}
	public String DstQuery {get;set;}
	public QueryParamData SrcQueryParam {get;set;}
	public QueryParamData DstQueryParam {get;set;}
	/// <summary>
	/// A list, so one event can carry several frames.
	/// </summary>
	public List<Int32> Frame {get;set;}
	public String Bullet {get;set;}
	public BattleTimeStopData TimeStop {get;set;}
	public List<CameraPlan> CameraPlans {get;set;}

    public List<string> Sounds { get; set; }
}

public class QueryParamData
{	
	public QueryParamRangeData Range;
	public BattleCharacterStat.CharacterScholarship Scholarship;
	public BattleCharacterStat.CharacterElement Element;
	public QueryParamRangeData AttackRange;
	public string AttackRangePivot;
    public string BoneName;
	public BattleCharacterStatusFlagData StatusFlag;
	public BattleCharacterStat.CharacterAttackType HitKind;
	/// <summary>
	/// Points to a follow-up query with its own QueryParamData, so query parameters can chain
	/// through further nested levels.
	/// </summary>
	public QueryParamNextData Next;
	public BattleCharacterSkillTriggerConditionBuff BuffCondition;
}

public class QueryParamNextData
{
	public QueryParamNextData()
	{
	}

	public String Query {get;set;}
	public QueryParamData QueryParam {get;set;}
}

public class QueryParamRangeData
{
	public QueryParamRangeData()
	{
	}

	public Single MinRange {get;set;}
	public Single MaxRange {get;set;}
}
