/*
 * Feeds the scroll view by cloning basePrefab for each index below dataPool.Count and naming the
 * clone after the integer stored at that index.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

public class GuildRankItem : BaseCustomScrollItem {

	public List<int> dataPool;
    public GameObject basePrefab;

	void Awake()
	{
	}

	public override GameObject GetNextContents(int index)
	{
		if(index >= dataPool.Count)
			return null;

		GameObject tCloneObj = Instantiate( basePrefab, Vector3.zero, Quaternion.identity ) as GameObject;

        tCloneObj.name = dataPool[index].ToString();
		return ( tCloneObj );
	}

	public override int GetDataCount()
	{
		return dataPool.Count;
	}
}
