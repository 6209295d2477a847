namespace TELRIVIO
{
	/// <summary>
	/// Kinds of highlight badges. The names are used as keys (type.ToString(), plus an id for
	/// per-hero cards), and a "_" in a name links it under the name before the last "_".
	/// </summary>
	public enum HighLightType
	{
		battleResult = 0,
		battleResult_hero,
		battleResult_hero_card,
		battleResult_sidemenu,
		battleResult_sidemenu_dailyQuest,
		battleResult_sidemenu_mainQuest,
		mail,
		treasureShop,
		conditiondungeon,
		arena,
		subscript,
		arenaReward,
		golddungeon,
		expdungeon
	}
}
