/*
 * Shows one board cell and locks it when the player's VIP level, or the hero's evolution or
 * promote value, is below the cell's limits. Clicking a locked cell pops up the unlock condition.
 */
using UnityEngine;

public class LegoCell : MonoBehaviour {

	[UnityEngine.SerializeField]
	private UISprite sprite;
	[UnityEngine.SerializeField]
	private UILabel label;

	public IntVector2 coord {get; private set;}

	LegoBoardInfo.Cell cell;
	string cellId;

	bool valid;

	public void SetCell(LegoBoardInfo.Cell _cell, IntVector2 coordinate, string _cellId)
	{
		cell = _cell;
		cellId = _cellId;

		if(cell.Invalid)
		{
			sprite.gameObject.SetActive(false);
		}

		sprite.spriteName = cell.SpriteName;

		coord = coordinate;

		label.gameObject.SetActive(false);

		// Only ids whose first character is '2' get a label, taken from characters 1–2. The label
		// stays hidden until ShowCellPos turns it on.
		if(cellId.Substring(0, 1) == "2")
		{
			label.text = cellId.Substring(1, 2);
		}
		else
		{
			label.text = string.Empty;
		}
	}

	public void Refresh(TELRIVIO.CommonHeroInfo heroInfo)
	{
		// Checks run in order, and the first unmet limit blocks the cell. valid stays false until
		// Refresh has passed all three checks.
		if(cell.VipLimit > MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel)
		{
			sprite.spriteName = "block_cell";
			valid = false;
			return;
		}

		if(cell.EvolutionLimit > heroInfo.evolution)
		{
			sprite.spriteName = "block_cell";
			valid = false;
			return;
		}

		if(cell.PromoteLimit > heroInfo.promote)
		{
			sprite.spriteName= "block_cell";
			valid = false;
			return;
		}
		valid = true;
		sprite.spriteName = cell.SpriteName;
	}

	public void ShowCellPos(bool on)
	{
		label.gameObject.SetActive(on);
	}

	void OnClick()
	{
		if(valid)
			return;
		
		string message = null;
		// Later checks overwrite the message, so when several limits are set the promote text is
		// shown.
		if(cell.VipLimit > 0)
		{
			message = string.Format(Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Hero_Lego_UnLock"), "VIP " + cell.VipLimit.ToString());
		}
		
		if(cell.EvolutionLimit > 0)
		{
			message = string.Format(Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Hero_Lego_UnLock"), cell.EvolutionLimit.ToString() + Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_Unit_Evolution"));
		}
		
		if(cell.PromoteLimit > 0)
		{
			message = string.Format(Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Hero_Lego_UnLock"), 
			                        Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_Unit_Promote" + cell.PromoteLimit.ToString("00")));
		}
		
		if(!string.IsNullOrEmpty(message))
			SimplePopupUI.PopupUIToTempText(message);
	}
}
