/*
 * Feeds the scroll view with the guilds the player has applied to. Entries live in dataPool keyed
 * by guild name, while dataKeys holds the same names in display order, so view index i maps to
 * dataKeys[i] and then to its entry. SetList rebuilds both collections from a recommended array,
 * AddList appends one entry, and each row's removeList callback deletes the entry from both.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

//자기가 가입 신청한 길드 
public class GuildleftScrollItem : BaseCustomScrollItem {

	public Dictionary<string, LitJson.JsonData> dataPool;
    public List<string> dataKeys;
	public GameObject basePrefab;

	void Awake()
	{
		dataPool = new Dictionary<string, LitJson.JsonData>();
	}

	// 여기서 몇가지 data를 통해 content를 구성한다.
	public override GameObject GetNextContents(int index)
	{
		if(index >= dataPool.Count)
			return null;

		GameObject tCloneObj = Instantiate( HomeUILoadManager.GetUIAsset("GuildListItem"), Vector3.zero, Quaternion.identity) as GameObject;

        GuildListItem rankInfo = tCloneObj.GetComponent<GuildListItem>();
      

        LitJson.JsonData dataList = new LitJson.JsonData();

        // Looks up the entry by the name at this position, so dataKeys and dataPool must stay in
        // step.
        dataPool.TryGetValue(dataKeys[index], out dataList);  
        rankInfo.InitItem(dataList);
        rankInfo.SetRequestState(false);

        rankInfo.removeList = new GuildListItem.RemoveList(RemoveData);

        tCloneObj.name = index.ToString();
		return ( tCloneObj );
	}
	// 현재 데이터의 갯수를 센다.이것을 이용해서 Custom Scroll View의 Content의 크기를 지정한다.
	public override int GetDataCount()
	{
		return dataPool.Count;
	}

    public void SetList(LitJson.JsonData data)
    {
        dataPool.Clear();
        dataKeys.Clear();

        LitJson.JsonData recommended = data["recommended"];

        if (recommended == null)
        {
            Debug.Log("GuildRightScrollItem Set List fail");
            return;
        }

        for (int i=0; i<recommended.Count; i++)
        {
            //_name;
            dataKeys.Add(recommended[i]["_name"].ToString());
            // Dictionary.Add throws if two entries share the same _name.
            dataPool.Add(recommended[i]["_name"].ToString(), recommended[i]);
        }

        customScrollView.DataUpdated();
    }
    //하나만 추가 
    public void AddList(LitJson.JsonData Data)
    {
        //gname;
        string ID = Data["gname"].ToString();
        
        // A guild already present under the same gname is ignored, so moving it from the right
        // list twice adds it only once.
        if(!dataPool.ContainsKey(ID))
        {
            dataKeys.Add(ID);
            dataPool.Add(ID, Data);
            customScrollView.DataUpdated();
        }


    }

    //이제 key는 어차피 Name 이니 Name을 보내면 되겟네^^;; unstoppable....
    void RemoveData(LitJson.JsonData data, GameObject obj)
    {
        //gname
        dataPool.Remove(data["gname"].ToString());
        dataKeys.Remove(data["gname"].ToString());

        Destroy(obj);
    }

}
