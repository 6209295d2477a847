/*
 * Keeps one shared target item string, cleared when the stage view closes.
 */
using UnityEngine;

public class TargetItemHolder : Singleton<TargetItemHolder>
{
	public string TargetItem;

	public void RemoveTargetItem ()
	{
		TargetItem = null;
	}
}
