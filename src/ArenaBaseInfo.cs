/*
 * Loads the ArenaBaseInfo JSON table on construction, maps it to ArenaBaseInfoData and exposes the
 * arena entrance standby reset value.
 */
using LitJson;
using UnityEngine;

public class ArenaBaseInfo :  BaseJsonIO<ArenaBaseInfo>
{
    ArenaBaseInfoData arenaData;

    public ArenaBaseInfo()
    {
        base.Load("ArenaBaseInfo");
        arenaData = JsonMapper.ToObject<ArenaBaseInfoData>(data.ToJson());
    }

    // 아레나 입장에 필요한 대기시간 초기화 설정
    public int GetEntranceStandbyTimeReset()
    {
        return arenaData.EntranceStandbyTimeReset;
    }
}
