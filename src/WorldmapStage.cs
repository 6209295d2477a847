using UnityEngine;
using TELRIVIO;

/// <summary>
/// The world map's "stages" object. Each child is one area node (WorldStage) named after its main
/// area key in StageListInfo, in map order. An area is open when it is the first one or when the
/// last stage of the area before it has been cleared, the rule the map camera zooms by.
/// </summary>
public class WorldmapStage : MonoBehaviour
{
	/// <summary>
	/// Marker kept on the furthest open area; the scenario button centres the camera on it.
	/// </summary>
	public Transform naviPos;

	/// <summary>
	/// Name of the furthest open area node. Reading it also refreshes every node and moves naviPos.
	/// </summary>
	public string LastStageObjName
	{
		get { return UpdateStages().name; }
	}

	void Start()
	{
		UpdateStages();
	}

	public GameObject[] getStages()
	{
		GameObject[] stages = new GameObject[transform.childCount];
		for (int i = 0; i < stages.Length; i++)
		{
			stages[i] = transform.GetChild(i).gameObject;
		}
		return stages;
	}

	/// <summary>
	/// Sets each node's open, cleared and last state from PlayRecords and returns the last open
	/// node, which the first node is when nothing is cleared.
	/// </summary>
	public GameObject UpdateStages()
	{
		GameObject[] stages = getStages();
		PlayRecords playRecords = PlayRecords.GetInstance;

		bool[] opened = new bool[stages.Length];
		bool[] cleared = new bool[stages.Length];
		int last = 0;

		for (int i = 0; i < stages.Length; i++)
		{
			string lastStage = StageListInfo.GetInstance.GetLastStageInStageArea(stages[i].name).ToString();
			cleared[i] = playRecords.GetStageClearCount(lastStage) > 0;
			opened[i] = (i == 0) || cleared[i - 1];
			if (opened[i])
				last = i;
		}

		for (int i = 0; i < stages.Length; i++)
		{
			WorldStage node = stages[i].GetComponent<WorldStage>();
			if (node != null)
				node.SetState(opened[i], cleared[i], i == last);
		}

		if (stages.Length == 0)
			return null;

		naviPos.position = stages[last].transform.position;
		return stages[last];
	}
}
