using UnityEngine;

/// <summary>
/// The arena lobby's record panel: rating, rank, the defence deck's battle power, wins and the
/// current winning streak, as ArenaUI passes them from arena_status.
/// </summary>
public class ArenaRatingInfoUI : MonoBehaviour
{
	[SerializeField]
	private UILabel ratingLabel;
	[SerializeField]
	private UILabel rankLabel;
	[SerializeField]
	private UILabel battlePowerLabel;
	[SerializeField]
	private UILabel winLabel;
	[SerializeField]
	private UILabel rowWinLabel;

	public void SetUI(string rating, string rank, string totalBattlePower, string win, string rowWin)
	{
		ratingLabel.text = rating;
		rankLabel.text = rank;
		battlePowerLabel.text = totalBattlePower;
		winLabel.text = win;
		rowWinLabel.text = rowWin;
	}
}
