/*
 * Pairs the main stage areas, in list order, with the AreaMarking objects at Awake, and redraws
 * all of them through UpdateWorldMapGround.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class WorldMapGround : MonoBehaviour
{
	public WorldMapAreaObject[] AreaMarking;

	private TELRIVIO.StageListInfo stageListInfo = null;

	void Awake()
	{
		stageListInfo = TELRIVIO.StageListInfo.GetInstance;
	
		List<string> areaList = stageListInfo.GetMainStageAreaList();

		List<string> mainAreaList = new List<string> ();

		for(int i=0; i<areaList.Count; i++)
		{
			string[] subString = areaList[i].Split(new char[]{'_'});

			// Keeps a name only if it contains an underscore and the last character before its
			// first underscore is a digit of 3 or less; a non-digit there makes Convert throw.
			if(Convert.ToInt32(subString[0][subString[0].Length-1].ToString())<= 3 && areaList[i].Contains("_"))
			{
				mainAreaList.Add(areaList[i]);
			}
		}

		for (int i = 0; i< mainAreaList.Count; i++) 
		{
			AreaMarking[i].InitArea(mainAreaList[i], i);
		}
	}
	
	public void UpdateWorldMapGround()
	{
		for (int i = 0; i < AreaMarking.Length; i++) 
		{
			AreaMarking[i].UpdateArea ();
		}
	}
}
