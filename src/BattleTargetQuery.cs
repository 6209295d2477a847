/*
 * Resolves battle targets for a character. BattleTargetQueryDef gathers character results from
 * BattleTargetQueryCharacter, can turn them into fixed positions, and then adds screen-relative
 * predefined positions. BattleTargetQueryCharacter picks candidates by team, swapping sides when
 * the caller is charmed or in chaos. It then sorts them by a property and filters them by liveness
 * and per-property parameters, stopping at Max. Each BattleTargetQueryResult holds either a
 * character or a fixed world position with a team, and later answers position, team and hit
 * checks. Screen-relative positions start from the battle camera x read from the
 * BattleTargetQueryDB singleton.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class BattleTargetQueryDef
{
	public BattleTargetQueryCharacter Character {get; set;}

	public List<string> PredefinedPosition {get; set;}

	public BattleTargetQueryCharacter.TargetTeam TargetTeam {get; set; }

	public bool ConvertCharacterToPosition {get; set;}

	/// <summary>
	/// Converted character results keep their own team as PositionTeam, while predefined positions
	/// take their team from GetPositionTeam.
	/// </summary>
	public List<BattleTargetQueryResult> Query(BattleCharacter me, QueryParamData queryParam)
	{
		List<BattleTargetQueryResult> result = new List<BattleTargetQueryResult>();
		if (Character != null)
			Character.Query(me, ref result, queryParam);

		// Each character becomes a snapshot of its team and transform position at query time.
		// Later movement is not followed, and Check then matches by team instead of by identity.
		if (ConvertCharacterToPosition && result.Count > 0) {
			List<BattleTargetQueryResult> temp = new List<BattleTargetQueryResult>();
			result.ForEach((r)=>{
					temp.Add(new BattleTargetQueryResult(r.Character.Team, r.Character.transform.position));
				});
			result = temp;
		}

		if (PredefinedPosition != null && PredefinedPosition.Count > 0)
		{
			PredefinedPosition.ForEach((p)=>{
					// x is the camera x plus a fraction of Screen.width, and y and z come from me.
					// Example: camera x 10, width 800, left side, "forward_screen" gives x = 10 +
					// 600 = 610.
					var curCamPosition = MonoSingletonBreakable<BattleTargetQueryDB>.GetInstance.BattleCamera.transform.position.x; 
					var v = new Vector3(curCamPosition, 0, 0);

					switch(p)
					{
					case "forward_screen":
						if(me.Team.LeftSide)
							v += new Vector3(Screen.width * 0.75f, me.transform.position.y, me.transform.position.z);
						else
							v += new Vector3(-Screen.width * 0.75f, me.transform.position.y, me.transform.position.z);
						break;
					case "backward_screen":
						if(me.Team.LeftSide)
							v += new Vector3(-Screen.width * 0.75f, me.transform.position.y, me.transform.position.z);
						else
							v += new Vector3(Screen.width * 0.75f, me.transform.position.y, me.transform.position.z);
						break;
					case "middle_of_enemy_side":
						if(me.Team.LeftSide)
							v += new Vector3(Screen.width * 0.25f, me.transform.position.y, me.transform.position.z);	
						else
							v += new Vector3(-Screen.width * 0.25f, me.transform.position.y, me.transform.position.z);	
						break;
					// An unknown name is logged but still adds a result at (camera x, 0, 0),
					// unless a bone changes y.
					default:
						Debug.LogErrorFormat("Invalid predefined position {0}", p);
						break;
					}

					// Only y is replaced, and only by a bone found under me. x and z stay
					// screen-derived.
					if(queryParam != null && !string.IsNullOrEmpty(queryParam.BoneName)) {
						var trans = me.transform.FindChildRecursively(queryParam.BoneName);
						if(trans != null) {
							v = new Vector3(v.x, trans.position.y, v.z);
						}
					}
					// GetPositionTeam returns null for Self or Any, so those results carry no
					// team.
					result.Add(new BattleTargetQueryResult(GetPositionTeam(me), v));
				});
		}

		return result;
	}

	/// <summary>
	/// Runs the full query each call, including sorting, filtering and any random shuffle.
	/// </summary>
	public int Count(BattleCharacter me, QueryParamData queryParam)
	{
		return Query(me, queryParam).Count;
	}

	/// <summary>
	/// Only Ally and Enemy map to a team. Every other value logs an error and yields null.
	/// </summary>
	private BattleTeam GetPositionTeam(BattleCharacter me)
	{
		switch (TargetTeam) {
		case BattleTargetQueryCharacter.TargetTeam.Ally:
			return me.Team;
		case BattleTargetQueryCharacter.TargetTeam.Enemy:
			return me.Team.Against;
		default:
			Debug.LogErrorFormat("{0} type doesn't support with position", TargetTeam);
			return null;
		}
	}

}

public class BattleTargetQueryCharacter
{
	public enum SortMode {
		nil,
		Ascending,
		Decending,
		Randomize,
	}

	public enum TargetProperty {
		nil,
		Distance,
		Range,
		Scholarship,
		Element,
		AttackRange,
		StatusFlag,
		Hp,
		HitKind,
		CurrentHp,
		Buff
	}

	public enum TargetTeam {
		Self,
		Ally,
		Enemy,
		Any
	}

	public int Max{get; set;}
	public SortMode Sort{get; set; }
	public TargetTeam Team{get; set; }
	public TargetProperty Property {get;set;}
	public bool Alive {get;set;}

	/// <summary>
	/// Appends to the caller's list rather than replacing it, so earlier entries stay.
	/// </summary>
	public void Query(BattleCharacter me, ref List<BattleTargetQueryResult> result, QueryParamData param) 
	{
		List<BattleCharacter> characters;


		switch (Team) {
		case TargetTeam.Ally:
			// Under charm or chaos, "allies" are drawn from the opposing team. The normal Ally
			// branch includes me itself.
			if(me.StatusFlag.Charmed || me.StatusFlag.Chaos) {
				characters = me.Team.Against.Members.FindAll((m)=>!m.StatusFlag.Ether);
			}
			else {
				characters = me.Team.Members.FindAll((m)=>!m.StatusFlag.Ether);
			}
			break;
		case TargetTeam.Enemy:
			if(me.StatusFlag.Charmed || me.StatusFlag.Chaos) {
				characters = me.Team.Members.FindAll((m)=>!m.StatusFlag.Ether);
				// me is removed so a charmed or chaotic character never picks itself as an enemy
				// from its own team.
				characters.Remove(me);
			}
			else {
				characters = me.Team.Against.Members.FindAll((m)=>!m.StatusFlag.Ether);
			}
			break;
		case TargetTeam.Self:
			characters = new List<BattleCharacter>(){me};
			break;
		// Self and Any skip the Ether exclusion the other branches apply.
		case TargetTeam.Any:
			characters = new List<BattleCharacter>();
			characters.AddRange(me.Team.Members);
			characters.AddRange(me.Team.Against.Members);
			break;
		default:
			characters = new List<BattleCharacter>();
			break;
		}

		// Sorting runs before filtering, so the Max limit keeps the first matches in sorted order.
		SortByProperty(me, ref characters, param);
		Filter(me, ref characters, param);

		for (int i = 0; i < characters.Count; i++)
		{
			result.Add(new BattleTargetQueryResult(characters[i]));
		}
	}
	
	void SortByProperty(BattleCharacter me, ref List<BattleCharacter> members, QueryParamData param)
	{
		// Every comparer orders smallest first. Decending leaves that order, while Ascending
		// reverses it to largest first. Example: HP ratios 0.2, 0.9 become 0.9, 0.2 under
		// Ascending.
		if(Property == TargetProperty.Distance || Property == TargetProperty.Hp || Property == TargetProperty.CurrentHp) {
			if(Property == TargetProperty.Distance) {
				members.Sort((l, r) => l.Distance(me).CompareTo(r.Distance(me)));
			}
			else if(Property == TargetProperty.Hp) {
				members.Sort((l, r) => l.Stat.GetHpRatio().CompareTo(r.Stat.GetHpRatio()));
			}
			else if(Property == TargetProperty.CurrentHp) {
				members.Sort((l, r) => l.Stat.Hp.Value().CompareTo(r.Stat.Hp.Value()));
			}
			switch (Sort) {
				case SortMode.Decending:
					break;
				case SortMode.Ascending:
					members.Reverse();
				break;
			}
		}

		// Range always orders nearest to the pivot first, whatever the sort mode. A null param
		// returns early, which also skips Randomize.
		if(Property == TargetProperty.Range) {
			if(param == null) {
				Debug.LogError("Range Property Query should have parameter about range");
				return ;
			}
			var pos = GetPivot(param.AttackRangePivot, me);

			members.Sort((l, r) => l.Distance(pos).CompareTo(r.Distance(pos)));
		}

		if(Sort == SortMode.Randomize) {
			// Shuffles by giving each item a random key, which replaces any property order set
			// above. The new list reaches the caller through ref.
			System.Random rnd = new System.Random();
			
			var sorted = members.OrderBy(item => rnd.Next());
			members = sorted.ToList();
		}
	}

	/// <summary>
	/// An empty pivot uses me's position. "middle_of_enemy_side" is camera x plus or minus a
	/// quarter of the screen width. Anything else logs an error and returns (camera x, 0, 0).
	/// </summary>
	Vector3 GetPivot(string pivot, BattleCharacter me)
	{
		if(string.IsNullOrEmpty(pivot)) {
			return me.transform.position;
		}

		var curCamPosition = MonoSingletonBreakable<BattleTargetQueryDB>.GetInstance.BattleCamera.transform.position.x;
		var v = new Vector3(curCamPosition, 0, 0);

		switch(pivot) {
		case "middle_of_enemy_side":
			if(me.Team.LeftSide)
				v += new Vector3(Screen.width * 0.25f, me.transform.position.y, me.transform.position.z);	
			else
				v += new Vector3(-Screen.width * 0.25f, me.transform.position.y, me.transform.position.z);	
			break;
		default:
			Debug.LogErrorFormat("invalid pivot type : {0}", pivot);
			break;
		}

		return v;
	}

	/// <summary>
	/// With Alive set, Dead and Corpse are rejected. Without it, only Dead or Corpse characters
	/// pass.
	/// </summary>
	bool CheckAlive(BattleCharacter bc) 
	{
		if(Alive)
			return !bc.sm.IsStateOf(BattleCharacterSM.State.Dead) && !bc.sm.IsStateOf(BattleCharacterSM.State.Corpse);
		else
			return bc.sm.IsStateOf(BattleCharacterSM.State.Dead) || bc.sm.IsStateOf(BattleCharacterSM.State.Corpse);
	}

	private void Filter(BattleCharacter me, ref List<BattleCharacter> members, QueryParamData param)
	{
		var result = new List<BattleCharacter>();
		// Capacity only preallocates; the list still grows past it when Max is zero.
		result.Capacity = Max;
		
		for (int i = 0; i < members.Count; i++)
		{
			if (CheckAlive(members[i])) 
			{
				// Without parameters, every character that passes CheckAlive is kept and no
				// property test applies.
				if(param != null) 
				{
					// The range is half-open, and the pivot is recomputed for each member.
					// Example: MinRange 0 and MaxRange 5 keep d = 4.9 but not d = 5.
					if(param.Range != null && Property == TargetProperty.Range) {
						var pos = GetPivot(param.AttackRangePivot, me);
						var d = members[i].Distance(pos);
						if(param.Range.MinRange <= d && d < param.Range.MaxRange) {
							result.Add(members[i]);
						}
					}
					if(Property == TargetProperty.Scholarship) 
					{
						if(param.Scholarship != BattleCharacterStat.CharacterScholarship.Invalid)
						{
							if(members[i].Stat.Scholarship == param.Scholarship)
							{
								result.Add(members[i]);
							}
						}
						else
						{
							// This is logged once per live member, and none are added.
							Debug.LogError("Scholarship Property Query should have parameter about Scholarship");
						}
					}
					else if(Property == TargetProperty.Element) 
					{
						if(param.Element != BattleCharacterStat.CharacterElement.Invalid)
						{
							if(members[i].Stat.Element == param.Element)
							{
								result.Add(members[i]);
							}
						}
						else
						{
							Debug.LogError("Element Property Query should have parameter about Element");
						}
					}
					else if(Property == TargetProperty.AttackRange) 
					{
						if(param.AttackRange != null) 
						{
							var v = members[i].Stat.GetStatByName("AttackRange");
							// Unlike Range, both ends are inclusive here. The stat is read by the
							// name "AttackRange".
							if(param.AttackRange.MinRange <= v && param.AttackRange.MaxRange >= v)
							{
								result.Add(members[i]);
							}
						}
					}
					else if(Property == TargetProperty.StatusFlag)
					{
						// Kept when the member's flags overlap the requested flags. A null
						// StatusFlag keeps no one.
						if(param.StatusFlag != null && members[i].StatusFlag.Overlap(param.StatusFlag)) {
							result.Add(members[i]);
						}
					}
					else if(Property == TargetProperty.HitKind)
					{
						if(param.HitKind != BattleCharacterStat.CharacterAttackType.Invalid  
						   && members[i].Stat.AttackType == param.HitKind)
						{
							result.Add(members[i]);
						}
					}
					else if(Property == TargetProperty.Buff)
					{
						// Kept when any of the member's buffs overlaps the condition.
						if(param.BuffCondition != null && members[i].Buffs.OverlapAnyOf(param.BuffCondition))
						{
							result.Add(members[i]);
						}
					}

				}
				else 
				{
					result.Add(members[i]);
				}



				// Only characters that passed the filters are counted, so Max is the number of
				// targets kept. When Max is zero or below, every match is kept.
				if (Max > 0 && result.Count == Max)
				{
					break;
				}
			}
		}
		// Replaces the caller's list through ref with the filtered and limited one.
		members = result;
	}
}


/// <summary>
/// Holds either a character or a fixed position. A null Character is what marks it as fixed.
/// </summary>
public class BattleTargetQueryResult {
	public BattleTargetQueryResult(BattleCharacter character)
	{
		Character = character;
	}

	public BattleTargetQueryResult(BattleTeam team, Vector3 position)
	{
		PositionTeam = team;
		Position = position;
	}

	public BattleCharacter Character {get; set;}

	public Vector3 Position {get; set;}

	public BattleTeam PositionTeam {get; set;}

	/// <summary>
	/// A fixed position adds the offset in world space. If the bone is missing, the character's
	/// position is returned without the offset. Otherwise the offset is taken in the bone's local
	/// space.
	/// </summary>
	public Vector3 GetPosition(string boneName, Vector3 offset)
	{
		if (HasFixedPosition)
			return Position + offset;

		var bone = Character.transform.FindChildRecursively(boneName);
		if (bone == null)
			return Character.transform.position;

		return bone.TransformPoint(offset);
	}

	public Vector3 GetPosition()
	{
		if (HasFixedPosition)
			return Position;
		return Character.transform.position;
	}

	public BattleTeam GetTeam()
	{
		if (HasFixedPosition)
			return PositionTeam;
		return Character.Team;
	}

	/// <summary>
	/// With no character, the name shows the stored world coordinates.
	/// </summary>
	public string name {
		get {
			if (Character != null)
				return Character.name;
			else {
				return string.Format("WorldPosition ({0},{1},{2})", Position.x, Position.y, Position.z);
			}
		}
	}

	public bool HasFixedPosition {
		get {
			return Character == null;
		}
	}

	/// <summary>
	/// A fixed result accepts any character of PositionTeam. A charmed or chaotic hit character
	/// counts for its opposing team. A character result accepts only that same character.
	/// </summary>
	public bool Check(BattleBulletHit bullet, BattleCharacter hitted)
	{
		if (HasFixedPosition) {
			if(hitted.StatusFlag.Charmed || hitted.StatusFlag.Chaos) {
				return hitted.Team.Against == PositionTeam;
			}
			else {
				return hitted.Team == PositionTeam;
			}
		}
		return hitted == Character;
	}
}
