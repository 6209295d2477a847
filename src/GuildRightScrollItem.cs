/*
 * Feeds the recommended guild list to the scroll view. Each row is a GuildListItem in request
 * state, and its moveLeftList callback hands the row's data to leftItem, so a guild picked here is
 * added to the left list.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GuildRightScrollItem : BaseCustomScrollItem {

	public List<LitJson.JsonData> dataPool;
	public GameObject basePrefab;

    public GuildleftScrollItem leftItem;

	void Awake()
	{
		dataPool = new List<LitJson.JsonData>();
	}

    public override GameObject GetNextContents(int index)
    {
        if(index >= dataPool.Count)
			return null;

        GameObject tCloneObj = Instantiate(HomeUILoadManager.GetUIAsset("GuildListItem"), Vector3.zero, Quaternion.identity) as GameObject;

        GuildListItem rankInfo = tCloneObj.GetComponent<GuildListItem>();

        rankInfo.InitItem(dataPool[index]);
        rankInfo.SetRequestState(true);

        rankInfo.moveLeftList = new GuildListItem.MoveLeftList(MoveLeftList);

        tCloneObj.name = index.ToString();
		return ( tCloneObj );
	}

	public override int GetDataCount()
	{
		return dataPool.Count;
	}

    //json서식에 이대로 저장.....
    public void SetList(LitJson.JsonData data)
	{
		dataPool.Clear();

        // Copies the array element by element; data must be a JSON array, since its Count and
        // indexer are used.
        for (int i=0; i<data.Count; i++)
        {
            dataPool.Add(data[i]);
        }

        customScrollView.DataUpdated();
	}

    public void MoveLeftList(LitJson.JsonData data)
    {
        // With no leftItem assigned, the move is dropped without any message.
        if(leftItem != null)
        {
            leftItem.AddList(data);
        }
    }

}
