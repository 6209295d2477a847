/*
 * Reads per-grade fusion requirements from LegoFusionInfo: gold, material count and probability,
 * each stored under the grade's entry.
 */
using UnityEngine;


using LitJson;
// ReSharper disable once CheckNamespace
public class LegoFusionInfo : BaseJsonIO<LegoFusionInfo>
{

    #region Contruct

    private static readonly string FILE_NAME = "LegoFusionInfo";
    public LegoFusionInfo()
    {
        Load(FILE_NAME);
    }

    #endregion

    #region Local Method

    public bool HasRequiredGold(string grade)
    {
        // Any exception while reading the grade entry is swallowed; the Has methods then return
        // false and the Get methods return 0.
        try
        {
            return data.GetField(grade).HasField("FusionGold");
        }
        catch
        {
            return false;
        }
    }

    /// <summary>
    /// Callers can pair this with HasRequiredGold to tell an absent value from a stored 0.
    /// </summary>
    public int GetRequiredGold(string grade)
    {
        try
        {
            return (int)data.GetField(grade).GetField("FusionGold");
        }
        catch
        {
            return 0;
        }
    }

    public bool HasRequiedLegoFusionMat(string grade)
    {
        try
        {
            return data.GetField(grade).HasField("FusionMaterialCount");
        }
        catch
        {
            return false;
        }
    }

    public int GetRequiedLegoFusionMat(string grade)
    {
        try
        {
            return (int)data.GetField(grade).GetField("FusionMaterialCount");
        }
        catch
        {
            return 0;
        }
    }


    /// <summary>
    /// Unlike the methods above, this reads EvolutionProbability with no catch, so any exception
    /// reaches the caller.
    /// </summary>
    public float GetFusionProbability(string grade)
    {
        return (float)data.GetField(grade).GetField("EvolutionProbability");
    }
    #endregion
}
