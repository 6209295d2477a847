/*
 * Reads per-character stat values from the "CharacterLevelInfo" JSON table. Each stat has a static
 * shortcut that forwards to the singleton from GetInstance, plus an instance getter that looks up
 * data[id][key]. The instance getter returns 0 for an empty id or a null lookup result. The key
 * strings come from the names of the CharactetStats enum members, so JSON keys and enum names must
 * stay in step. Stats reads a different shape, two levels deep by type and then level, and wraps
 * that section in a CommonStats.
 */
using LitJson;
using UnityEngine;
using TELRIVIO;

public class IOCharacterStatByLevel : BaseJsonIO<IOCharacterStatByLevel>
{
    /// <summary>
    /// Public so that other code can refer to the same table name that is passed to Load.
    /// </summary>
    public static readonly string FILE_NAME = "CharacterLevelInfo";

    /// <summary>
    /// Converting an enum to a string gives the member name; for example, CharactetStats.Attack
    /// becomes "Attack". Renaming a member changes the key looked up here without any compile
    /// error.
    /// </summary>
    static readonly string KEY_ATTACK = TELRIVIO.Const.CharactetStats.Attack.ToString();
    static readonly string KEY_DEFENCE = TELRIVIO.Const.CharactetStats.Defence.ToString();
    static readonly string KEY_HP = TELRIVIO.Const.CharactetStats.Hp.ToString();
    static readonly string KEY_ATTACK_SPEED = TELRIVIO.Const.CharactetStats.AttackSpeed.ToString();
    static readonly string KEY_MOVE_SPEED = TELRIVIO.Const.CharactetStats.MoveSpeed.ToString();
    static readonly string KEY_CRITICAL_RATE = TELRIVIO.Const.CharactetStats.CriticalRate.ToString();
    static readonly string KEY_CRITICAL_DAMAGE = TELRIVIO.Const.CharactetStats.CriticalDamage.ToString();

    //======================================================================
    //======================================================================
    public IOCharacterStatByLevel()
    {
        Load(FILE_NAME);
    }

    /// <summary>
    /// Both levels are fetched with GetField, and the result goes straight into the CommonStats
    /// constructor with a second argument of 0. There is no check here for a missing type or level.
    /// </summary>
    public TELRIVIO.CommonStats Stats(string type, string level)
    {
        return new TELRIVIO.CommonStats(data.GetField(type).GetField(level), 0);
    }

    //======================================================================
    //======================================================================
    public static float Attack(string id)
    {
        // The static form lets callers skip fetching the singleton themselves; it behaves exactly
        // like GetAttack.
        return IOCharacterStatByLevel.GetInstance.GetAttack(id);
    }

    public float GetAttack(string id)
    {
        // Null and empty ids both return 0 before `data` is touched.
        if (string.IsNullOrEmpty(id) == true)
            return 0.0f;

        // The id section is indexed without its own null check, so only a null result at the stat
        // key is turned into 0.
        JsonData jsonData = data[id][KEY_ATTACK];
        if (jsonData == null)
            return 0.0f;

        // The JSON number is cast to float; a stored 12 comes back as 12.0f.
        return (float)jsonData;
    }

    //======================================================================
    //======================================================================
    public static float Defence(string id)
    {
        return IOCharacterStatByLevel.GetInstance.GetDefence(id);
    }

    public float GetDefence(string id)
    {
        if (string.IsNullOrEmpty(id) == true)
            return 0.0f;

        JsonData jsonData = data[id][KEY_DEFENCE];
        if (jsonData == null)
            return 0.0f;

        return (float)jsonData;
    }

    //======================================================================
    //======================================================================
    public static float HP(string id)
    {
        return IOCharacterStatByLevel.GetInstance.GetHP(id);
    }

    public float GetHP(string id)
    {
        if (string.IsNullOrEmpty(id) == true)
            return 0.0f;

        JsonData jsonData = data[id][KEY_HP];
        if (jsonData == null)
            return 0.0f;

        return (float)jsonData;
    }

    //======================================================================
    //======================================================================
    public static float AttackSpeed(string id)
    {
        return IOCharacterStatByLevel.GetInstance.GetAttackSpeed(id);
    }
    
    public float GetAttackSpeed(string id)
    {
        if (string.IsNullOrEmpty(id) == true)
            return 0.0f;

        JsonData jsonData = data[id][KEY_ATTACK_SPEED];
        if (jsonData == null)
            return 0.0f;

        return (float)jsonData;
    }

    //======================================================================
    //======================================================================
    public static float MoveSpeed(string id)
    {
        return IOCharacterStatByLevel.GetInstance.GetMoveSpeed(id);
    }

    public float GetMoveSpeed(string id)
    {
        if (string.IsNullOrEmpty(id) == true)
            return 0.0f;

        JsonData jsonData = data[id][KEY_MOVE_SPEED];
        if (jsonData == null)
            return 0.0f;

        return (float)jsonData;
    }

    //======================================================================
    //======================================================================
    public static float CriticalRate(string id)
    {
        return IOCharacterStatByLevel.GetInstance.GetCriticalRate(id);
    }

    /// <summary>
    /// A result of 0 can mean a stored 0, a null value at the key or an empty id, and callers
    /// cannot tell these apart.
    /// </summary>
    public float GetCriticalRate(string id)
    {
        if (string.IsNullOrEmpty(id) == true)
            return 0.0f;

        JsonData jsonData = data[id][KEY_CRITICAL_RATE];
        if (jsonData == null)
            return 0.0f;

        return (float)jsonData;
    }

    //======================================================================
    //======================================================================
    public static float CriticalDamage(string id)
    {
        return IOCharacterStatByLevel.GetInstance.GetCriticalDamage(id);
    }

    public float GetCriticalDamage(string id)
    {
        if (string.IsNullOrEmpty(id) == true)
            return 0.0f;

        JsonData jsonData = data[id][KEY_CRITICAL_DAMAGE];
        if (jsonData == null)
            return 0.0f;

        return (float)jsonData;
    }
}
