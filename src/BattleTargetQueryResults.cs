using System.Collections.Generic;

/// <summary>
/// What one target query found, in the order the query sorted it. Empty when the query name is
/// unknown.
/// </summary>
public class BattleTargetQueryResults
{
	public List<BattleTargetQueryResult> Items { get; set; }

	public BattleTargetQueryResults()
	{
		Items = new List<BattleTargetQueryResult>();
	}

	/// <summary>
	/// The best match, or null when nothing was found.
	/// </summary>
	public BattleTargetQueryResult First
	{
		get { return Items.Count > 0 ? Items[0] : null; }
	}

	/// <summary>
	/// Bullets pair sources with destinations by index; with fewer results than asked for the
	/// results repeat, so a single source serves every destination. Null when empty.
	/// </summary>
	public BattleTargetQueryResult Get(int i)
	{
		if (Items.Count == 0)
			return null;
		return Items[i % Items.Count];
	}
}
