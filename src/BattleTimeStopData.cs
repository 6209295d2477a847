/// <summary>
/// Length of a time stop for StopScene, where zero means one second.
/// </summary>
public class BattleTimeStopData
{
    public float Duration
    {
        get;
        set;
    }
}
