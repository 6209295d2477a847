using System.Collections.Generic;

/// <summary>
/// Helpers on item ids and lists. An item id reads "1", a two-digit tier, a two-digit contents
/// code, then the rest, e.g. equipment 10101121 is tier "01", contents "01"; material 10104001 is
/// contents "04".
/// </summary>
public static class ContainerUtil
{
	/// <summary>
	/// "00" jewel/gold/exp/heart, "01"/"02" equipment, "03" other, "04" material.
	/// </summary>
	public static string GetContentsFromItemId(string itemId)
	{
		return itemId.Substring(3, 2);
	}

	public static string GetTierFromItemId(string itemId)
	{
		return itemId.Substring(1, 2);
	}

	/// <summary>
	/// Shuffles the list in place (Fisher-Yates).
	/// </summary>
	public static void Shuffle<T>(List<T> list)
	{
		for (int i = list.Count - 1; i > 0; i--)
		{
			int j = UnityEngine.Random.Range(0, i + 1);
			T tmp = list[i];
			list[i] = list[j];
			list[j] = tmp;
		}
	}
}
