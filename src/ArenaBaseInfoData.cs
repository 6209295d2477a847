/*
 * Holds two integer arena entrance standby time settings.
 */
using UnityEngine;

public class ArenaBaseInfoData  
{
    public int EntranceStandbyTime{get;set;}
    public int EntranceStandbyTimeReset{get;set;}
}
