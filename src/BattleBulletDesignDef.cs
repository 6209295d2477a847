/*
 * Turns bullet hit and buff definitions into per-level values. Each ...Def class holds
 * DesignFactorItem lists, and its Create(lv) evaluates them through the Eval extension, which
 * picks the item whose lowerBound fits the level and runs its expression.
 * BattleBulletHitBuffDataDef.Create chains into the life, absorb and stat definitions, then builds
 * indicator descriptions from the result. BattleCharacterStatusFlagData merges and compares status
 * flags and maps them to resist stat names and indicator keys.
 */
using System;
using System.Collections.Generic;

/// <summary>
/// Groups the loaded definition tables, each keyed by a string name.
/// </summary>
public class BattleBulletDesignDefCollection
{
	public Dictionary<string, BattleBulletDesignDef> Items { get; set; }
	public Dictionary<string, BattleBulletHitDamageDataDef> Damages { get; set; }
	public Dictionary<string, BattleBulletHitBuffDataDef> Buffs { get; set; }
	public Dictionary<string, BattleCharacterSkillTriggerActionSkillCooldownDef> SkillCooldowns { get; set; }
}

/// <summary>
/// Hit is the default payload; StunHit, when set, replaces it as chosen in
/// BattleBulletHit.GetHitData.
/// </summary>
[Serializable]
public class BattleBulletDesignDef
{
	public BattleBulletHitData Hit { get; set; }
	public BattleBulletHitData StunHit { get; set; } // if caster stun state, this is used instead of normal Hit
}

public class BattleBulletHitDamageData
{
	public string ArtKey { get; set; }
	public BattleBulletHitDamageDataDef.DamageType DamageKind { get; set; }
	public BattleBulletHitDamageDataDef.HitType HitKind { get; set; }
	public float DamageFactor { get; set; }
	public float PiercingRate { get; set; }
	public float Piercing { get; set; }
	public bool GenMana { get; set; }

	/// <summary>
	/// Returns a new instance with DamageFactor multiplied by count and every other property
	/// copied, leaving the source unchanged; a factor of 1.5 times 3 gives 4.5.
	/// </summary>
	public static BattleBulletHitDamageData operator * (BattleBulletHitDamageData data, int count) {
		return new BattleBulletHitDamageData {
			ArtKey = data.ArtKey,
			DamageKind = data.DamageKind,
			HitKind = data.HitKind,
			DamageFactor = data.DamageFactor * count,
			PiercingRate = data.PiercingRate,
			Piercing = data.Piercing,
			GenMana = data.GenMana,
		};
	}
}

public class BattleBulletHitDamageDataDef
{
	public enum DamageType {
		Number,
		HpPercentDamage,
		MaxHpPercentDamage,
		AttackRatio,
		DefenceRatio,
		HpRatio,
		Leech,
		AttackPlus,
	}

	public enum HitType {
		RefCharacter,
		Physical,
		Magical,
	}

	public DamageType DamageKind { get; set; }
	public HitType HitKind { get; set; }
	public List<DesignFactorItem> DamageFactor { get; set; }
	public float PiercingRate { get; set; }
	public bool GenMana { get; set; }

	/// <summary>
	/// Copies the kinds and flags, evaluates DamageFactor at lv and stores name as ArtKey; at level
	/// 0 DamageFactor is 0 through Eval.
	/// </summary>
	public BattleBulletHitDamageData Create(string name, int lv) {
		var data = new BattleBulletHitDamageData {
			ArtKey = name,
			DamageKind = DamageKind,
			HitKind = HitKind,
			DamageFactor = DamageFactor.Eval(lv),
			PiercingRate = PiercingRate,
			GenMana = GenMana,
		};
		return data;
	}

}

/// <summary>
/// For a level, the chosen item is the one with the largest lowerBound not above it.
/// </summary>
public static class DesignFactorExtensions {

	/// <summary>
	/// Level 0 returns 0 without reading the list, so an empty list at level 0 is not reported.
	/// </summary>
	public static float Eval(this List<DesignFactorItem> factors, int lv) {
		if (lv == 0) {
			return 0;
		}

		DesignFactorItem designInfo = null;
		// Example: lowerBounds 1, 5 and 10 with lv 7 skip 10, keep 1, then replace it with 5, so
		// the 5 item is evaluated. List order does not matter; on equal bounds the later item
		// wins, since only a strictly larger stored bound causes a skip.
		for (int i = 0; i < factors.Count; ++i) {
			if (factors[i].lowerBound > lv) {
				continue;
			}
			if (designInfo != null) {
				if (designInfo.lowerBound > factors[i].lowerBound) {
					continue;
				}
				designInfo = factors[i];
			}
			else {
				designInfo = factors[i];
			}		
		}

		// Reached when the list is empty or every lowerBound exceeds lv; it logs and returns 0
		// instead of throwing.
		if (designInfo == null) {
			UnityEngine.Debug.LogError("Human Error for DesingeFactor(No LowerBound Found)");
			return 0;
		}

		return designInfo.Eval(lv);
	}

	/// <summary>
	/// Same selection as Eval, but returns text for display.
	/// </summary>
	public static string EvalStr(this List<DesignFactorItem> factors, int lv) {
		if (lv == 0) {
			return "0";
		}

		DesignFactorItem designInfo = null;
		for (int i = 0; i < factors.Count; ++i) {
			if (factors[i].lowerBound > lv) {
				continue;
			}
			if (designInfo != null) {
				if (designInfo.lowerBound > factors[i].lowerBound) {
					continue;
				}
				designInfo = factors[i];
			}
			else {
				designInfo = factors[i];
			}
		}

		if (designInfo == null) {
			UnityEngine.Debug.LogError("Human Error for DesingeFactor(No LowerBound Found)");
			return "0";
		}

		// With no decimal places the value is floored, so 3.9 shows as 3.
		if (designInfo.floatCount == 0) {
			return UnityEngine.Mathf.FloorToInt(designInfo.Eval(lv)).ToString();
		}

		// Builds a custom format with floatCount zeros after the point, such as ".00" for 2, so
		// the value is rounded to that many decimals.
		string format = ".";
		for (int i = 0; i < designInfo.floatCount; ++i) {
			format += "0";
		}
		return designInfo.Eval(lv).ToString(format);
	}


}

/// <summary>
/// One level band: expression applies from lowerBound upward until a higher band starts, and
/// floatCount sets the decimals EvalStr shows.
/// </summary>
public class DesignFactorItem {
	public int lowerBound;
	public string expression;
	public int floatCount;
	public float Eval(int lv) {
		return SkillFactorInterpreter.Eval(expression, lv);
	}
}


/// <summary>
/// What a hit applies: damage, buffs and cooldown given as string keys, plus conditions for buffs
/// to remove.
/// </summary>
[Serializable]
public class BattleBulletHitData
{
	public string DamageKey { get; set; }

	public List<string> AttackerBuffs { get; set; }

	public List<string> DefenderBuffs { get; set; }

	public string SkillCooldown { get; set; }

	public List<BattleCharacterSkillTriggerConditionBuff> RemoveBuffs { get; set; }
}

public class BattleBulletHitBuffDataDef
{
	public string Name { get; set; }
	public int MaxStack { get; set; }
	public bool ResetWhenStacked { get; set; }
	public BattleBulletHitBuffLifeDataDef Life { get; set; }
	public List<DesignFactorItem> Chance { get; set; }
	public List<BattleCharacterStatModifierDef> Stats { get; set; }
	public string DamageKey { get; set; }
	public BattleBulletHitBuffAbsorbDataDef Absorb { get; set; }
	public BattleBulletHitBuffForceMoveData ForceMove { get; set; }
	public BattleCharacterStatusFlagData StatusFlag { get; set; }
	public BattleCharacterStatusFlagData StatusFlagImmune { get; set; }
	public BattleCharacterVisualChangeData VisualChange { get; set; }

	public BattleBulletHitBuffScopeData onAttack { get; set; }

	/// <summary>
	/// Chance is always evaluated, so at any level above 0 it must be set, because Eval reads its
	/// Count; optional parts are filled only when defined and stay null otherwise.
	/// </summary>
	public BattleBulletHitBuffData Create(int lv) {
		var ret = new BattleBulletHitBuffData {
			Name = Name,
			MaxStack = MaxStack,
			ResetWhenStacked = ResetWhenStacked,
			Chance = Chance.Eval(lv),
			DamageKey = DamageKey,			
		};
		if (Life != null) {
			ret.Life = Life.Create(lv);
		}
		if (Absorb != null) {
			ret.Absorb = Absorb.Create(lv);
		}

		// Each stat modifier is created for the same level, in list order.
		if (Stats != null) {
			ret.Stats = new List<BattleCharacterStatModifier> ();
			for (int i = 0; i < Stats.Count; ++i) {
				ret.Stats.Add (Stats [i].Create (lv));
			}
		}

		// Status flags, immunity, visual change, force move and onAttack are assigned by
		// reference, so every buff created from this definition shares those objects.
		if (StatusFlag != null) {
			ret.StatusFlag = StatusFlag;
		}

		if (StatusFlagImmune != null) {
			ret.StatusFlagImmune = StatusFlagImmune;
		}

		if (VisualChange != null) {
			ret.VisualChange = VisualChange;
		}

		if (ForceMove != null) {
			ret.ForceMove = ForceMove;
		}

		if (onAttack != null)
		{
			ret.onAttack = onAttack;
		}

		// Runs last so the indicators see the Stats, Absorb and StatusFlag set above.
		ret.CreateDescription();

		return ret;
	}
}

public class BattleBulletHitBuffData
{
	public string Name { get; set; }
	public int MaxStack { get; set; }
	public bool ResetWhenStacked { get; set; }
	public BattleBulletHitBuffLifeData Life { get; set; }
	public float Chance { get; set; }
	public List<BattleCharacterStatModifier> Stats { get; set; }
	public string DamageKey { get; set; }
	public BattleBulletHitBuffAbsorbData Absorb { get; set; }
	public BattleBulletHitBuffForceMoveData ForceMove { get; set; }
	public BattleCharacterStatusFlagData StatusFlag { get; set; }
	public BattleCharacterStatusFlagData StatusFlagImmune { get; set; }
	public BattleCharacterVisualChangeData VisualChange { get; set; }

	public BattleBulletHitBuffScopeData onAttack { get; set; }

	public List<BattleIndicatorDescription> Indicators { get; set; }

	/// <summary>
	/// Rebuilds Indicators from scratch in the order stats, absorb shield, then status flags; Life,
	/// ForceMove and VisualChange add nothing.
	/// </summary>
	public void CreateDescription() {
		Indicators = new List<BattleIndicatorDescription>();

		if (Stats != null) {
			Stats.ForEach (s => {
				var desc = s.GetDescription ();
				// Drops stat descriptions equal to Empty, that is, those whose Desc matches the
				// default value.
				if (desc != BattleIndicatorDescription.Empty) {
					Indicators.Add (desc);
				}
			});
		}

		if (Absorb != null) {
			Indicators.Add (Absorb.GetDescription ());
		}

		if (StatusFlag != null) {
			Indicators.AddRange (StatusFlag.GetDescriptions ());
		}
	}
}

public struct BattleIndicatorDescription
{
	/// <summary>
	/// Declared without an initializer, so it starts as the default value with Desc null.
	/// </summary>
	public static BattleIndicatorDescription Empty;

	public string Desc { get; set; }

	/// <summary>
	/// Two descriptions are equal when their Desc strings are equal by value.
	/// </summary>
	public static bool operator == (BattleIndicatorDescription obj1, BattleIndicatorDescription obj2) {
		return obj1.Desc == obj2.Desc;
	}

	public static bool operator != (BattleIndicatorDescription obj1, BattleIndicatorDescription obj2) {
		return obj1.Desc != obj2.Desc;
	}
}



public class BattleBulletHitBuffScopeData
{
	public enum DamageTarget {
		Owner,
		Defender,
	}

	public BattleCharacterStatusFlagData StatusFlag { get; set; }
	public string DamageKey { get; set; }
	public DamageTarget Target { get; set; }
}

/// <summary>
/// Create builds only the time, attack and defence parts that are defined; missing ones stay null
/// in the result.
/// </summary>
public class BattleBulletHitBuffLifeDataDef
{
	public BattleBulletHitBuffLifeTimeBasedDataDef TimeBased { get; set; }
	public BattleBulletHitBuffLifeCountBasedDataDef AttackBased { get; set; }
	public BattleBulletHitBuffLifeCountBasedDataDef DefenceBased { get; set; }
	public bool RemoveWhenCasterDies { get; set; }

	public BattleBulletHitBuffLifeData Create(int lv) {
		var ret = new BattleBulletHitBuffLifeData();
		if (TimeBased != null) {
			ret.TimeBased = TimeBased.Create(lv);
		}
		if (AttackBased != null) {
			ret.AttackBased = AttackBased.Create(lv);
		}
		if (DefenceBased != null) {
			ret.DefenceBased = DefenceBased.Create(lv);
		}
		ret.RemoveWhenCasterDies = RemoveWhenCasterDies;

		return ret;
	}
}

public class BattleBulletHitBuffLifeTimeBasedDataDef
{
	public List<DesignFactorItem> Duration { get; set; }
	public List<DesignFactorItem> Interval { get; set; }
	public bool Infinite { get; set; }

	/// <summary>
	/// A missing Duration or Interval list leaves that value at 0.
	/// </summary>
	public BattleBulletHitBuffLifeTimeBasedData Create(int lv) {
		var ret = new BattleBulletHitBuffLifeTimeBasedData();
		if (Duration != null) {
			ret.Duration = Duration.Eval(lv);
		}
		if (Interval != null) {
			ret.Interval = Interval.Eval(lv);
		}
		ret.Infinite = Infinite;

		return ret;
	}
}

public class BattleBulletHitBuffLifeCountBasedDataDef
{
	public List<DesignFactorItem> Count { get; set; }
	public bool WithCritical { get; set; }
	public BattleBulletHitBuffLifeCountBasedActionData Action { get; set; }

	public BattleBulletHitBuffLifeCountBasedData Create(int lv) {
		var ret = new BattleBulletHitBuffLifeCountBasedData();
		if (Count != null) {
			// The evaluated count is floored, so 2.7 becomes 2; without a Count list it stays 0.
			ret.Count = UnityEngine.Mathf.FloorToInt(Count.Eval(lv));
		}
		ret.WithCritical = WithCritical;
		// Action is shared by reference, not evaluated per level.
		ret.Action = Action;

		return ret;
	}
}

public class BattleBulletHitBuffLifeData
{
	public BattleBulletHitBuffLifeTimeBasedData TimeBased { get; set; }
	public BattleBulletHitBuffLifeCountBasedData AttackBased { get; set; }
	public BattleBulletHitBuffLifeCountBasedData DefenceBased { get; set; }
	public bool RemoveWhenCasterDies { get; set; }
}

public class BattleBulletHitBuffLifeTimeBasedData
{
	public float Duration { get; set; }
	public float Interval { get; set; }
	public bool Infinite { get; set; }
}

public class BattleBulletHitBuffLifeCountBasedData
{
	public int Count { get; set; }
	public bool WithCritical { get; set; }
	public BattleBulletHitBuffLifeCountBasedActionData Action { get; set; }
}

public class BattleBulletHitBuffLifeCountBasedActionData
{
	public bool Evaded { get; set; }
}


public class BattleBulletHitBuffAbsorbDataDef
{
	public enum AbsorbType {
		Absolute,
		Ratio,
	}

	public enum AbsorbKind {
		/// <summary>
		/// Any is 3, the bitwise union of Physical 1 and Magical 2.
		/// </summary>
		Physical = 1,
		Magical = 2,
		Any = 3,
	}

	public enum AbsorbFactor {
		Number,
		CurrentHp,
		MaxHp,
	}

	public enum AbsorbFactorOp {
		Assign,
		Add,
		Mult,
	}

	public AbsorbType Type { get; set; }
	public AbsorbKind Kind { get; set; }
	public AbsorbFactor Factor1 { get; set; }
	public AbsorbFactorOp Op { get; set; }
	public List<DesignFactorItem> Factor2 { get; set; }

	public BattleBulletHitBuffAbsorbData Create(int lv) {
		return new BattleBulletHitBuffAbsorbData {
			Type = Type,
			Kind = Kind,
			Factor1 = Factor1,
			Op = Op,
			Factor2 = Factor2.Eval(lv),
		};
	}
}

public class BattleBulletHitBuffAbsorbData
{
	public BattleBulletHitBuffAbsorbDataDef.AbsorbType Type { get; set; }
	public BattleBulletHitBuffAbsorbDataDef.AbsorbKind Kind { get; set; }
	public BattleBulletHitBuffAbsorbDataDef.AbsorbFactor Factor1 { get; set; }
	public BattleBulletHitBuffAbsorbDataDef.AbsorbFactorOp Op { get; set; }
	public float Factor2 { get; set; }

	/// <summary>
	/// Base value for the Absolute type: 1 for Number, so Mult with Number yields Factor2 itself,
	/// or the owner's current or maximum HP.
	/// </summary>
	float getFactor1(BattleCharacter owner) {
		switch (Factor1) {
		case BattleBulletHitBuffAbsorbDataDef.AbsorbFactor.Number:
			return 1;
		case BattleBulletHitBuffAbsorbDataDef.AbsorbFactor.CurrentHp:
			return owner.Stat.Hp.Value();
		case BattleBulletHitBuffAbsorbDataDef.AbsorbFactor.MaxHp:
			return owner.Stat.MaxHp.Value();
		default:
			UnityEngine.Debug.LogError("Invalid absorb factor");
			return 0f;
		}
	}

	/// <summary>
	/// Ratio returns Factor2 unchanged. Absolute combines the base value and Factor2 by Op: with
	/// MaxHp 1000 and Factor2 0.2, Mult gives 200, Add gives 1000.2 and Assign gives 0.2. Unknown
	/// values log an error and give 0.
	/// </summary>
	public float GetAbsorbAmount(BattleCharacter owner) {
		switch (Type) {
		case BattleBulletHitBuffAbsorbDataDef.AbsorbType.Ratio:
			return Factor2;

		case BattleBulletHitBuffAbsorbDataDef.AbsorbType.Absolute:
			{
			float f1 = getFactor1(owner);
			float f2 = Factor2;
			switch (Op) {
				case BattleBulletHitBuffAbsorbDataDef.AbsorbFactorOp.Assign:
					return f2;
				case BattleBulletHitBuffAbsorbDataDef.AbsorbFactorOp.Add:
					return f1 + f2;
				case BattleBulletHitBuffAbsorbDataDef.AbsorbFactorOp.Mult:
					return f1 * f2;
				default:
					UnityEngine.Debug.LogError("Invalid absorb op");
					return 0f;
				}
			}
			
		default:
			UnityEngine.Debug.LogError("Invalid absorb type");
			return 0f;
		}
	}

	/// <summary>
	/// Every absorb buff shows the same shield indicator key, whatever its settings.
	/// </summary>
	public BattleIndicatorDescription GetDescription() {
		
		return new BattleIndicatorDescription () { 
			Desc = "Battle_Buff_Shield",
		};
	}
}

public class BattleBulletHitBuffForceMoveData
{
	public enum ForceMoveDir {
		Normal,
		Inverse,
	}
	public enum ForceMoveOrigin {
		Caster,
		Hit,
	}

	public ForceMoveDir Dir { get; set; }
	public ForceMoveOrigin Origin { get; set; }
	public float Force { get; set; }
}

public class BattleCharacterStatusFlagData 
{
	public bool Knockback { get; set; }

	public bool Blind { get; set; }
	public bool Silence { get; set; }
	public bool Stun { get; set; }
	public bool Freeze { get; set; }
	public bool Charmed { get; set; }

	public bool Ether { get; set; }

	public bool Paralyze { get; set; }
	public bool Chaos { get; set; }

	public void Reset() {
		Knockback = false;
		Blind = false;
		Silence = false;
		Stun = false;
		Freeze = false;
		Charmed = false;
		Ether = false;
		Paralyze = false;
		Chaos = false;
	}

	/// <summary>
	/// Merges by OR: a flag set on either side stays set, and nothing is cleared here.
	/// </summary>
	public void Apply(BattleCharacterStatusFlagData rhs) {
		Knockback |= rhs.Knockback;

		Blind |= rhs.Blind;
		Silence |= rhs.Silence;
		Stun |= rhs.Stun;
		Freeze |= rhs.Freeze;
		Charmed |= rhs.Charmed;
		Ether |= rhs.Ether;

		Paralyze |= rhs.Paralyze;
		Chaos |= rhs.Chaos;
	}

	/// <summary>
	/// True when at least one flag is set on both sides, such as Stun on both; with no shared flag
	/// it is false.
	/// </summary>
	public bool Overlap(BattleCharacterStatusFlagData rhs) {
		return
			(Knockback && rhs.Knockback)
			|| (Blind && rhs.Blind)
			|| (Silence && rhs.Silence)
			|| (Stun && rhs.Stun)
			|| (Freeze && rhs.Freeze)
			|| (Charmed && rhs.Charmed)
			|| (Ether && rhs.Ether)
			|| (Paralyze && rhs.Paralyze)
			|| (Chaos && rhs.Chaos);
	}

	/// <summary>
	/// Maps each set flag to its resist stat name in declaration order, Knockback included.
	/// </summary>
	public List<string> GetResistStats() {
		List<string> stats = new List<string> ();

		if (Knockback) {
			stats.Add ("ResistKnockback");
		}
		if (Blind) {
			stats.Add ("ResistBlind");
		}
		if (Silence) {
			stats.Add ("ResistSilence");
		}
		if (Stun) {
			stats.Add ("ResistStun");
		}
		if (Freeze) {
			stats.Add ("ResistFreeze");
		}
		if (Charmed) {
			stats.Add ("ResistCharmed");
		}
		if (Ether) {
			stats.Add ("ResistEther");
		}
		if (Paralyze) {
			stats.Add ("ResistParalyze");
		}
		if (Chaos) {
			stats.Add ("ResistChaos");
		}

		return stats;
	}

	/// <summary>
	/// Knockback gets no indicator, and Ether shows as Ether only together with Stun, otherwise as
	/// Invincible.
	/// </summary>
	public List<BattleIndicatorDescription> GetDescriptions() {
		List<BattleIndicatorDescription> Descriptions = new List<BattleIndicatorDescription> ();

		if (Blind) {
			Descriptions.Add (new BattleIndicatorDescription () {
				Desc = "Battle_Buff_Blind",
			});
		}
		if (Silence) {
			Descriptions.Add (new BattleIndicatorDescription () {
				Desc = "Battle_Buff_Silence",
			});
		}
		if (Stun) {
			Descriptions.Add (new BattleIndicatorDescription () {
				Desc = "Battle_Buff_Stun",
			});
		}
		if (Freeze) {
			Descriptions.Add (new BattleIndicatorDescription () {
				Desc = "Battle_Buff_Freeze",
			});
		}
		if (Charmed) {
			Descriptions.Add (new BattleIndicatorDescription () {
				Desc = "Battle_Buff_Charm",
			});
		}
		if (Ether) {
			if (Stun) {
				Descriptions.Add (new BattleIndicatorDescription () {
					Desc = "Battle_Buff_Ether",
				});
			} else {
				Descriptions.Add (new BattleIndicatorDescription () {
					Desc = "Battle_Buff_Invincible",
				});
			}
		}
		if (Paralyze) {
			Descriptions.Add (new BattleIndicatorDescription () {
				Desc = "Battle_Buff_Paralyze",
			});
		}
		if (Chaos) {
			Descriptions.Add (new BattleIndicatorDescription () {
				Desc = "Battle_Buff_Chaos",
			});
		}

		return Descriptions;
	}
}
