/*
 * Exposes global game settings from GeneralInfo, a flat object whose top-level keys are the
 * constants declared below. Scalar getters cast one key's value directly, with no fallback when
 * the key is missing or holds another type. List getters either copy the array element by element
 * or round-trip it through JSON text into a typed list. One getter returns a value fixed in code
 * instead of reading the file.
 */
using System.Collections.Generic;
using TELRIVIO;
using LitJson;

namespace TELRIVIO
{

public class GeneralInfo : BaseJsonIO<GeneralInfo>
{
    public GeneralInfo()
    {
        Load(FILE_NAME);
    }

    static readonly string FILE_NAME = "GeneralInfo";

    static readonly string KEY_INITIAL_CHARACTER = "InitialCharacter";
    static readonly string KEY_MAIN_STAMINA_RECOVERY_TIME = "MainStaminaRecoveryTime";
    static readonly string KEY_MAIN_STAMINA_LIMIT = "MainStaminaLimit";
    static readonly string KEY_GOLD_LIMIT = "GoldLimit";
    static readonly string KEY_CARAT_LIMIT = "CaratLimit";
    static readonly string KEY_DIALOGUE_AUTO_PASS = "DialogueAutoPass";
    static readonly string KEY_STAGE_DIG_COUNT = "DigRewardPoint";
    static readonly string KEY_CONTENT_OPEN_POPUP_CLOSE_TIME = "OpenContentPopupCloseTime";
    static readonly string KEY_CHARACTER_EVOLUTION_MAX = "CharacterEvolutionMax";
    static readonly string KEY_ADD_PASSIVE_SKILL_BY_PROMOTE = "AddPassiveSkillByPromote";
    static readonly string KEY_CHARACTER_PROMOTE_MAX = "CharacterPromoteMax";
    static readonly string KEY_STATUS_ATTACK_SPEED_MAX = "StatusAttackSpeedMax";
    static readonly string KEY_STATUS_CRITICAL_RATE_MAX = "StatusCriticalRateMax";
    static readonly string KEY_DEFAULT_SKILL_POINT_LIMIT = "DefaultSkillPointLimit";
    static readonly string KEY_SKILL_POINT_RECOVERY_TIME = "SkillPointRecoveryTime";
    static readonly string KEY_OVER_HIGHPASS_LIMIT = "OverHighPassLimit";
    static readonly string KEY_REQUIRED_HIGHPASS_COST = "RequiredHighPassCost";
    static readonly string KEY_STAGE_MISSION_OPEN = "StageMissionOpen";
    static readonly string KEY_STAGE_RANK_CONDITION_TIME = "StageRankConditionTime";

    /// <summary>
    /// Returns the stored value unchanged; no unit conversion happens here.
    /// </summary>
    public int GetMainStaminaDuration()
    {
        return (int)data.GetField(KEY_MAIN_STAMINA_RECOVERY_TIME);
    }

    public int GetMainStaminaLimit()
    {
        return (int)data.GetField(KEY_MAIN_STAMINA_LIMIT); 
    }

    public int GetGoldLimit()
    {
        return (int)data.GetField(KEY_GOLD_LIMIT);
    }

    public int GetCaratLimit()
    {
        return (int)data.GetField(KEY_CARAT_LIMIT);
    }

    public int GetCharacterEvolutionMax()
    {
        return (int)data.GetField(KEY_CHARACTER_EVOLUTION_MAX);
    }

    /// <summary>
    /// Copies AddPassiveSkillByPromote element by element into a new list, keeping array order.
    /// </summary>
    public List<int> GetAddPassivePromote()
    {
        List<int> returnList = new List<int>();

        JsonData jList = data.GetField(KEY_ADD_PASSIVE_SKILL_BY_PROMOTE);
        for (int i = 0; i < jList.Count; i++)
        {
            returnList.Add((int)jList[i]);
        }

        return returnList;
    }

    public int GetCharacterPromoteMax()
    {
        return (int)data.GetField(KEY_CHARACTER_PROMOTE_MAX);
    }

    /// <summary>
    /// The value goes through the int conversion before it is widened to float, so only its integer
    /// form is returned.
    /// </summary>
    public float GetMaxAttackSpeed()
    {
        return (int)data.GetField(KEY_STATUS_ATTACK_SPEED_MAX);
    }

    public float GetMaxCriticalRate()
    {
        return (int)data.GetField(KEY_STATUS_CRITICAL_RATE_MAX);
    }

    public int GetDefaultSkillPointLimit()
    {
        return (int)data.GetField(KEY_DEFAULT_SKILL_POINT_LIMIT);
    }

    public int GetSkillPointDuration()
    {
        return (int)data.GetField(KEY_SKILL_POINT_RECOVERY_TIME);
    }

    public int GetHighpassMaterialId()
    {
        // Returns an ID fixed in code rather than reading it from the file.
        return 10104001;
    }

    public int GetHighpassMaxLimit()
    {
        return (int)data.GetField(KEY_OVER_HIGHPASS_LIMIT);
    }

    public int GetHighpassCost()
    {
        return (int)data.GetField(KEY_REQUIRED_HIGHPASS_COST);
    }

    public List<int> GetInitCharacterID()
    {
        // Returns null when InitialCharacter is absent. Otherwise it returns a new list
        // deserialized from the array's JSON text, so [1,2] becomes a two-element list.
        var jInitCharacter = data[KEY_INITIAL_CHARACTER];

        if (jInitCharacter == null)
            return null;

        return JsonMapper.ToObject<List<int>>(jInitCharacter.ToJson());
    }

    public float GetDialogueAutoPassTime()
    {
        return (float)data[KEY_DIALOGUE_AUTO_PASS];
    }

    public List<int> GetStageDigCount()
    {
        // Requires DigRewardPoint to be present, since there is no null branch here as in
        // GetInitCharacterID.
        return JsonMapper.ToObject<List<int>>(data[KEY_STAGE_DIG_COUNT].ToJson());
    }

    public float GetContentOpenPopupCloseTime()
    {
        return (float)data[KEY_CONTENT_OPEN_POPUP_CLOSE_TIME];
    }


    public List<int[]> GetStageMissionOpen()
    {
        // Each inner array becomes an int[], so [[1,3],[2,5]] yields two arrays of two values
        // each.
        return JsonMapper.ToObject<List<int[]>>(data[KEY_STAGE_MISSION_OPEN].ToJson());
    }

    public float GetStageRankConditionTime()
    {
        return (float)data.GetField(KEY_STAGE_RANK_CONDITION_TIME);
    }

}

}
