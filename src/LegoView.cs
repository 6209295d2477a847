/*
 * Hosts the board, promote and fusion tabs over one shared brick list. Each Open…Tab call first
 * goes through OpenTabCheck. If the tab being left has unconfirmed changes, OpenTabCheck shows a
 * confirm popup and defers the switch. Otherwise TabSelect lets the old tab clean up and then
 * activates the new one.
 */
using UnityEngine;
using LitJson;
using TELRIVIO;

public class LegoView : MonoBehaviour {

	public LegoBrickList brickList;
	public LegoBoard boardTab;
	public LegoEnhance promoteTab;
	public LegoFusion fusionTab;

	public enum LegoTab
	{
		board,
		promote,
		fusion
	}

	public LegoTab legoTab;

	public GameObject[] onTabSelected;

	public CommonHeroInfo heroInfo;

	/// <summary>
	/// The board opens immediately only when the current tab is already board or has no unconfirmed
	/// changes; otherwise it waits for confirmation.
	/// </summary>
	public void SetView(CommonHeroInfo _heroInfo)
	{
		heroInfo = _heroInfo;

		OpenBoardTab();
	}

	public void OpenBoardTab()
	{
		if(OpenTabCheck(LegoTab.board))
			TabSelect(LegoTab.board);
	}

	public void OpenPromoteTab()
	{
		if(OpenTabCheck(LegoTab.promote))
			TabSelect(LegoTab.promote);
	}

	public void OpenFusionTab()
	{
		if(OpenTabCheck(LegoTab.fusion))
			TabSelect(LegoTab.fusion);
	}

	/// <summary>
	/// The first switch runs while legoTab still holds the tab being left, so it is that tab that
	/// gets OnChangeView; leaving board also refreshes the brick list. SetTab then re-applies the
	/// list's current tab after the switch.
	/// </summary>
	void TabSelect(LegoTab tab)
	{
		switch(legoTab)
		{
		case LegoTab.promote:
			promoteTab.OnChangeView();
			break;
		case LegoTab.fusion:
			fusionTab.OnChangeView();
			break;
		case LegoTab.board:
			boardTab.OnChangeView();
			brickList.Refresh();
			break;
		}

		legoTab = tab;
		brickList.SetTab(brickList.currTab,true);

		TabSelected(legoTab);

		switch(tab)
		{
		case LegoTab.board:
			boardTab.gameObject.SetActive(true);
			promoteTab.gameObject.SetActive(false);
			fusionTab.gameObject.SetActive(false);

			boardTab.OpenLegoBaord(heroInfo);

			break;
		case LegoTab.promote:
			boardTab.gameObject.SetActive(false);
			promoteTab.gameObject.SetActive(true);
			fusionTab.gameObject.SetActive(false);
			break;
		case LegoTab.fusion:
			boardTab.gameObject.SetActive(false);
			promoteTab.gameObject.SetActive(false);
			fusionTab.gameObject.SetActive(true);
			break;
		}
	}

	/// <summary>
	/// Entries are matched by enum order (board 0, promote 1, fusion 2), so only that index is
	/// active and any entry past 2 is always inactive.
	/// </summary>
	void TabSelected(LegoTab tab)
	{
		for(int i=0;i<onTabSelected.Length;++i)
		{
			if(i == (int)tab)
			{
				onTabSelected[i].SetActive(true);
			}
			else
			{
				onTabSelected[i].SetActive(false);
			}
		}
	}


	/// <summary>
	/// Asking for the tab already open returns true, so TabSelect runs again. The confirm popup
	/// calls TabSelect by name with the target as its first parameter, so renaming the method or
	/// its parameter breaks the confirmed switch.
	/// </summary>
	bool OpenTabCheck(LegoTab tab)
	{
		if(legoTab != tab)
		{
			switch(legoTab)
			{
			case LegoTab.board:
				if(boardTab.modified)
				{
					EventDelegate del = new EventDelegate(this,"TabSelect");
					del.parameters[0].value = tab;
					PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Lego_BoardNotConfirmed","Common_Button_Confirm",del);
					return false;
				}
				break;
			case LegoTab.promote:
				if(promoteTab.modified)
				{
					EventDelegate del = new EventDelegate(this,"TabSelect");
					del.parameters[0].value = tab;
					PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Lego_PromoteNotConfirmed","Common_Button_Confirm",del);
					return false;
				}
				break;
			case LegoTab.fusion:
				if(fusionTab.modified)
				{
					EventDelegate del = new EventDelegate(this,"TabSelect");
					del.parameters[0].value = tab;
					PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Lego_FusionNotConfirmed","Common_Button_Confirm",del);
					return false;
				}
				break;
			}
		}

		return true;
	}
}
