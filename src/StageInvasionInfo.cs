/*
 * Reads invasion battle settings from the loaded data. Gold lost on defeat is the entry gold times
 * LosePillagedGoldRate, truncated toward zero, so 999 and 0.5 give 499.
 */
using UnityEngine;
using LitJson;

public class StageInvasionInfo : BaseJsonIO<StageInvasionInfo>
{

    private readonly string FILE_NAME = "StageInvasionInfo";

    public StageInvasionInfo()
    {
        Load(FILE_NAME);
    }


    public int BattleEnterGold { get { return (int)data["BattleEnterGold"]; } }
    public int LoseLostGold { get { return (int)((int)data["BattleEnterGold"] * (float)data["LosePillagedGoldRate"]); } }

    public float RecoveryHP_Rate()
    {
        return (float)data["HPRecoveryRate"];
    }

    public float RecoveryMP_Rate()
    {
        return (float)data["ManaRecoveryRate"];
    }


}
