using UnityEngine;

/// <summary>
/// One row of the arena ranking list: rank, president hero icon, name, guild, rating and battle
/// power of a Ranker from arena_status.
/// </summary>
public class ArenaRankerItem : MonoBehaviour {
	[SerializeField] UILabel rankLabel;
	[SerializeField] HeroIconBox heroIcon;
	[SerializeField] UILabel nameLabel;
	[SerializeField] UILabel guildLabel;
	[SerializeField] UILabel ratingLabel;
	[SerializeField] UILabel battlePowerLabel;

	public void SetRanker(ArenaUI.Ranker ranker) {
		rankLabel.text = ranker.ranking.ToString();
		heroIcon.SetHeroIcon(ranker.iconID, ranker.cpromote);
		nameLabel.text = ranker.userName;
		guildLabel.text = ranker.guildName;
		ratingLabel.text = ranker.arenaScore.ToString();
		battlePowerLabel.text = ranker.battle_power;
	}
}
