/*
 * Holds the rules for one stage battle: time limit, win type, survivor requirement and whether
 * auto battle is allowed. Built from local stage tables, it enables auto battle only after the
 * stage has been cleared at least once; built from a server setting, auto battle is always on.
 * NeedForceEnd says whether the battle must stop early, IsForceEndWin judges such a stop, and
 * IsPlayerTeamWin judges the team states.
 */
using UnityEngine;
using System;
using TELRIVIO;

public class BattleReferee
{
    protected BattleReferee() { }

    //NOTE: Data used at battle
    public BattleReferee(StageBaseInfo sb, string stageId)
    {
        StageId = stageId;
        LimitTime = sb.GetBattleTime(stageId);
        // Enum.Parse needs the condition text to match a BattleType name exactly, "Defeat" or
        // "Survive". Any other string throws.
        battleType = (BattleType)Enum.Parse(typeof(BattleType), sb.GetBattleTimeCondition(stageId));
        RequireSurvivor = sb.GetBattleSurvivorCondition(stageId);
        AutoBattleEnable = MonoSingletonWithCreate<PlayRecords>.GetInstance.GetStageClearCount(stageId) > 0;
    }

    //NOTE : Data from server
    public BattleReferee(BattleUIStageSetting setting)
    {
        StageId = setting.StageId;
        LimitTime = setting.BattleTime;
        battleType = (BattleType)Enum.Parse(typeof(BattleType), setting.BattleTimeCondition);
        RequireSurvivor = setting.BattleSurvivorCondition;
        AutoBattleEnable = true;
    }

    public enum BattleType
    {
        Defeat,
        Survive,
    };

    public string StageId { get; set; }
    /// <summary>
    /// Parsed on every access, so StageId must hold a numeric string or this throws.
    /// </summary>
    public int StageIdInt { get { return int.Parse(StageId); } }
    public float LimitTime { get; set; }
    public BattleType battleType { get; private set; }
    public int RequireSurvivor { get; private set; }
    public bool AutoBattleEnable { get; set; }

    public bool NeedForceEnd(BattleTeam pt)
    {
        // 생존유닛이 부족할떄
        bool RequireSurvivorEnough = (RequireSurvivor == 0) || !(pt.AliveMemberCount < RequireSurvivor);

        // A limit of zero or less disables the timer, leaving only the survivor rule. With a limit
        // of 90, the battle ends once elapsed time passes 90 or survivors drop below the
        // requirement. A RequireSurvivor of 0 means no survivor requirement.
        if (LimitTime > 0.0f)
            return !RequireSurvivorEnough || MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.BattleElapsedTime > LimitTime;
        else
            return !RequireSurvivorEnough;
    }

    /// NeedForceEnd 가 true 인 것을 전제로한다.
    public bool IsForceEndWin(BattleTeam pt)        // NeedForceEnd 조건이 참이어도 승리인지 체크
    {
        switch (battleType)
        {
            case BattleType.Defeat:
                return false;

            case BattleType.Survive:
                // In a Survive stage a forced end is a win while enough members live. With a
                // requirement of 2, three alive wins and one alive loses.
                return (RequireSurvivor == 0) || !(pt.AliveMemberCount < RequireSurvivor);

            default:
                return false;
        }
    }

    public bool IsPlayerTeamWin(BattleTeam pt , BattleTeam et)
    {
        bool RequireSurvivorEnough = (RequireSurvivor == 0) || !(pt.AliveMemberCount < RequireSurvivor);

        switch (battleType)
        {
            case BattleType.Defeat:
                // A Defeat stage counts as won only when the enemy team's Members is null and the
                // survivor requirement holds.
                return (et.Members == null && RequireSurvivorEnough);

            case BattleType.Survive:
                return (RequireSurvivorEnough);

            default:
                return false;
        }
    }

    public bool IsArena()
    {
        // True only for the fixed stage id held in ArenaStageId.
        return StageId == ArenaStageId;
    }

    private readonly string ArenaStageId = "50101";
}
