/*
 * Shows or hides one area marker on the world map from stage clear records; InitArea stores the
 * area's name and index and draws it, and UpdateArea redraws it later. The first area, with no
 * PrevAreaObject, is shown in red only when it is the current stage area. Every later area is
 * hidden once its own last stage is cleared. Otherwise it is shown black, or red with its line
 * when the previous area's last stage is cleared.
 */
using UnityEngine;

public class WorldMapAreaObject : MonoBehaviour
{

	private string AreaName;
	private int AreaIndex;
	public GameObject AreaObject;
	public GameObject PrevAreaObject;
	public UISprite ObjTexture;

	public GameObject ObjLine;

	private TELRIVIO.StageListInfo stageListInfo = null;

	private PlayRecords playRecord = null;

	private int[] StageList;

	public void InitArea(string areaName, int areaIndex)
	{
		stageListInfo = TELRIVIO.StageListInfo.GetInstance;
		playRecord = PlayRecords.GetInstance;
		AreaName = areaName;
		AreaIndex = areaIndex;

		playRecord = PlayRecords.GetInstance;
		UpdateArea();
	}

	public void UpdateArea()
	{
		if(ObjLine != null)
		{
			ObjLine.SetActive(false);
		}
		
		gameObject.SetActive (true);
		
		StageList = stageListInfo.GetMainStageIDList (AreaName);
		string key = stageListInfo.GetLastStageInStageArea (AreaName).ToString ();
		
		string targetKey = string.Empty;
		if (PrevAreaObject == null) 
		{
			if (stageListInfo.GetStageAreaIndex () != AreaIndex) 
			{
				ObjTexture.gameObject.SetActive(false);
			}
			else 
			{
				ObjTexture.gameObject.SetActive(true);
				
				if(ObjLine != null)
				{
					ObjLine.SetActive(true);
				}
				
				ObjTexture.color = new Color (1, 0, 0, 1);
			}
		}
		else 
		{
			// The previous area object's name is used as its area name for the lookup.
			targetKey = stageListInfo.GetLastStageInStageArea (PrevAreaObject.name).ToString ();
			
			if (playRecord.GetStageClearCount (key) > 0) 
			{
				ObjTexture.gameObject.SetActive(false);
			}
			else {

				ObjTexture.color = new Color (0, 0, 0, 1);
				ObjTexture.gameObject.SetActive(true);
				
				if(playRecord.GetStageClearCount (targetKey) > 0)
				{

					if(ObjLine != null)
					{
						ObjLine.SetActive(true);
					}

					ObjTexture.color = new Color (1, 0, 0, 1);
				}
			}
		}
	}
}
