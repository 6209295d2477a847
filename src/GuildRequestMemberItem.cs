/*
 * Feeds the join request list to the scroll view. SetList copies each element of a JSON array into
 * dataPool. GetNextContents builds a GuildRequestMember row from the entry's _name, _id, cbase, lv
 * and requested fields and hooks the row's delete callback back to this list.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class GuildRequestMemberItem : BaseCustomScrollItem {
	
    public List<LitJson.JsonData> dataPool;

	void Awake()
	{
		dataPool = new List<LitJson.JsonData>();
	}

    public override GameObject GetNextContents(int index)
    {
        if (index >= dataPool.Count)
            return null;

        GameObject tCloneObj = Instantiate(HomeUILoadManager.GetUIAsset("GuildRequestMember"), Vector3.zero, Quaternion.identity) as GameObject;
        GuildRequestMember requestMember = tCloneObj.GetComponent<GuildRequestMember>();
        string userName =   dataPool[index]["_name"].ToString();
        int aid = (int)dataPool[index]["_id"];
        int cbase = (int)dataPool[index]["cbase"];
        string lv = dataPool[index]["lv"].ToString();
        string requested = dataPool[index]["requested"].ToString();

        requestMember.SetUserInfo(index, aid, cbase, userName, lv, requested);
        // Row removal goes through deleteItem below, which drops the entry at the index the row
        // was built with.
        requestMember.deleteItem = new GuildRequestMember.DeleteItem(deleteItem);

        tCloneObj.name = index.ToString();
        return (tCloneObj);
    }

	public override int GetDataCount()
	{
		return dataPool.Count;
	}

    public void SetList(LitJson.JsonData memberlist)
    {
        dataPool.Clear();

        for (int i = 0; i < memberlist.Count; i++)
        {
            dataPool.Add(memberlist[i]);
        }

        customScrollView.DataUpdated();

    }


    void deleteItem(int nIndex, GameObject obj)
    {

        dataPool.RemoveAt(nIndex);

        // The view is refreshed from the shortened pool before the row object is destroyed.
        customScrollView.DataUpdated();

        DestroyObject(obj);

    }
}
