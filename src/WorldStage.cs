using UnityEngine;

/// <summary>
/// One area node of the world map, under WorldmapStage. Shows whether the area is locked, cleared
/// or the furthest open one.
/// </summary>
public class WorldStage : MonoBehaviour
{
	[SerializeField]
	private GameObject lockedMark;
	[SerializeField]
	private GameObject clearedMark;
	[SerializeField]
	private GameObject lastMark;

	/// <summary>
	/// Called after a record change. A clear here can open the next area, so the whole map is
	/// refreshed, not just this node.
	/// </summary>
	public void UpdateLastStageState()
	{
		transform.parent.GetComponent<WorldmapStage>().UpdateStages();
	}

	public void SetState(bool _opened, bool _cleared, bool _isLast)
	{
		lockedMark.SetActive(!_opened);
		clearedMark.SetActive(_cleared);
		lastMark.SetActive(_isLast);
	}
}
