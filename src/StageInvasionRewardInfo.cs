/*
 * Loads the invasion reward data and copies its top-level keys into stageids, so a screen slot
 * index maps to the key at that position in data.Keys.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using LitJson;

public class StageInvasionRewardInfo : BaseJsonIO<StageInvasionRewardInfo>
{
    private readonly string FILE_NAME = "StageInvasionRewardInfo";

    public StageInvasionRewardInfo()
    {
        Load(FILE_NAME);

        stageids = new string[data.Keys.Count];

        data.Keys.CopyTo(stageids, 0);

    }

    private string[] stageids;


    /// <summary>
    /// 対応する√画面にあるボタンの順番をinvasionSlotに与えます
    /// invasionSlotは0から数えます
    /// -1は不可
    /// 0 : 侵略ボタン左上
    /// 1 : 侵略ボタン右上
    /// 2 : 侵略ボタン左下
    /// 3 : 侵略ボタン右下
    /// </summary>
    /// <param name="invasionSlotIndex"></param>
    public string GetStageID(int invasionSlotIndex)
    {
        try
        {
            return stageids[invasionSlotIndex];

        }
        catch (System.IndexOutOfRangeException e)
        {
            Debug.LogError("slot index out of range");
        }
        // A bad slot, including -1, is logged and falls back to the first key. With no keys at
        // all, this line also throws.
        return stageids[0];

    }


}
