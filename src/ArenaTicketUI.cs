using UnityEngine;

/// <summary>
/// The arena lobby's free entry tickets. ArenaUI passes the free entries left, which goes negative
/// once paid extra entries have been made; those show as no tickets left.
/// </summary>
public class ArenaTicketUI : MonoBehaviour
{
	[SerializeField]
	private UILabel countLabel;

	public void SetUI(int remainingTickets)
	{
		countLabel.text = Mathf.Max(0, remainingTickets).ToString();
	}
}
