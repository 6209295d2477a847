/*
 * Returns Lego system constants and tables from LegoSystemInfo, indexing its arrays by evolution
 * and grade.
 */
using UnityEngine;

using LitJson;
using TELRIVIO;

public class LegoSystemInfo : BaseJsonIO<LegoSystemInfo>
{
    private static readonly string FILE_NAME = "LegoSystemInfo";

    public LegoSystemInfo()
    {
        Load(FILE_NAME);
    }

    public int GetLegoChangeGold(int evol)
    {
        return (int)data.GetField("LegoChangeGold")[evol];
    }

    public int GetLegoPromotePoint(string id)
    {
        // Characters 1 and 2 of the id form the grade, made zero-based: for "A05", "05" parses to
        // 5, giving index 4. Ids shorter than three characters throw.
        int grade = int.Parse(id.Substring(1,2))-1;
        return (int)data.GetField("LegoPromotePoint")[grade];
    }

    /// <summary>
    /// Two-level tables are indexed by evolution first, then by grade.
    /// </summary>
    public int GetLegoPromoteGold(int evol, int grade)
    {
        return (int)data.GetField("LegoPromoteGold")[evol][grade];
    }

    public int GetLegoPromoteCountLimit()
    {
        return (int)data.GetField("LegoPromoteCountLimit");
    }

    public int GetLegoDetachCount(int evol,int grade)
    {
        return (int)data.GetField("LegoDetachCount")[evol][grade];
    }

    public int GetLegoDetachMaterialId()
    {
        return (int)data.GetField( "LegoDetachMaterialId" );
    }

    public string GetLoegDetachMaterialNameKey()
    {
        // Looks up the detach material's Name field in MaterialBaseInfo, passing its numeric id as
        // a string.
        return Singleton<MaterialBaseInfo>.GetInstance.GetName(GetLegoDetachMaterialId().ToString());
    }

    public int GetLegoFusionPromoteCondition(int evol)
    {
        return (int)data.GetField("LegoFusionPromoteCondition")[evol];
    }
}
