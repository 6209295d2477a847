/*
 * Reads per-level experience values from ExperienceInfo, where each level key holds an AccountExp
 * and a CharacterExp value.
 */
using LitJson;

namespace TELRIVIO { 
public class ExperienceInfo : BaseJsonIO<ExperienceInfo>
{
    static readonly string FILE_NAME = "ExperienceInfo";
    static readonly string KEY_ACCOUNT = "AccountExp";
    static readonly string KEY_CHARACTER = "CharacterExp";

    public ExperienceInfo()
    {
        Load(FILE_NAME);
    }

    /// <summary>
    /// Any failure, such as an unknown level, logs the level and returns -1 instead of throwing.
    /// </summary>
    public int GetHeroExp(string currentLevel)
    {
        try
        {
            return (int)data.GetField(currentLevel).GetField(KEY_CHARACTER);
        }
        catch
        {
            UnityEngine.Debug.Log(string.Format("{0} is not appropriate level", currentLevel));
            return -1;
        }
    }

    public int GetAccoutExp(string currentLevel)
    {
        try
        {
            return (int)data.GetField(currentLevel).GetField(KEY_ACCOUNT);
        }
        catch
        {
            UnityEngine.Debug.Log(string.Format("{0} is not appropriate level", currentLevel));
            return -1;
        }

    }

}

}
