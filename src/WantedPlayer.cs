/*
 * Shows one wanted-player slot of the invasion screen and drives its search and battle buttons. A
 * bar starts locked from InitUI. SetUI() reads the InvasionManager slot at Index and, if that slot
 * is cleared, asks the next bar in the chain to update too, so one call on the first bar reveals
 * every bar up to the first uncleared one. With no slot data the bar becomes searchable. A click
 * then requests a new slot from the server, or opens the deck screen when an opponent is shown.
 */
using UnityEngine;

public class WantedPlayer : MonoBehaviour , IInvasionScrollBar
{
    /// <summary>
    /// number starts at 1 from SetNumbering, so the first wanted bar has Index 0.
    /// </summary>
    public int Index { get { return number - 1;} }
	public IInvasionScrollBar NextScrollBar
	{
		set { nexScrollBar = value; }
		get { return nexScrollBar; }
	}

	[SerializeField] private UILabel             subject     = null;

	[SerializeField] private GameObject lockedMark     = null;
	[SerializeField] private GameObject unknownMark    = null;

	[SerializeField] private UITexture accountHeroIcon = null;
	[SerializeField] private UILabel   accountLevelUI  = null;
	[SerializeField] private UILabel   accountNameUI   = null;
	
	[SerializeField] private GameObject clearMark      = null;

	[SerializeField] private UILabel   totalBattlePower= null;
	
	[SerializeField] private InvasionReward reward01   = null;
	[SerializeField] private InvasionReward reward02   = null;
	[SerializeField] private InvasionReward reward03   = null;
	[SerializeField] private InvasionReward recoverGold   = null;

	[SerializeField] private WantedPlayerHero[] heros  = null;
	
	[SerializeField] private UILabel   battleCharge    = null;

	[SerializeField] private GameObject searchBtn      = null;
	[SerializeField] private GameObject enterBtn       = null;

    	private int     number                             = 0;
	private IInvasionScrollBar  nexScrollBar           = null;

	/// <summary>
	/// Only unknown_readytosearch and wanted respond to clicks.
	/// </summary>
	private enum WantedState {clear, wanted, unknown_readytosearch, unknown_locked}
	WantedState 	state = WantedState.unknown_locked;

	public void SetNumbering(int number)
	{
		this.number = number;
		// Builds a two-digit locale key, e.g. number 3 gives "Stage_Invasion_Wanted03".
		subject.text = Singleton<TELRIVIO.Locale>.GetInstance.GetValue(string.Format("Stage_Invasion_Wanted{0:00}", number));	
	}

    	public void SetUI()
	{
        InvasionManager IM = Singleton<InvasionManager>.GetInstance;

        // invaderList is read by position, so its order must match slot order; SetInvasion sorts
        // it by slot, and a search appends to it.
        if (IM.invaderList.Count > Index)
        {
            this.SetUI (IM.invaderList[Index]);

            if(IM.invaderList[Index].isClear && NextScrollBar != null)
            {
                NextScrollBar.SetUI();
            }
        }
        else
        {
            SetUI(null);
        }
	}

    	private void SetUI(InvasionManager.InvaderSlot invader)
	{
		// The locked mark is dropped on every SetUI, with or without data.
		lockedMark.SetActive(false);

		if(invader != null)
		{
			unknownMark.SetActive(false);

			if(invader.isClear)
			{
				state = WantedPlayer.WantedState.clear;
				clearMark.SetActive(true);
			}
			else
			{
				state = WantedPlayer.WantedState.wanted;
				clearMark.SetActive(false);

				searchBtn.SetActive(false);
				enterBtn.SetActive(true);
			}

			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(invader.cbase.ToString()), accountHeroIcon);
			accountLevelUI.text = invader.aLevel.ToString();
			accountNameUI.text  = invader.aName;

			reward01.SetMaterial(invader.reward01.baseID, invader.reward01.rewardCount);
			reward02.SetMaterial(invader.reward02.baseID, invader.reward02.rewardCount);
			reward03.SetGold(invader.rewardGold);

			// Each loss adds LoseLostGold to the shown amount, e.g. two losses show twice that
			// value; with no losses the cell stays hidden from InitUI.
			if(invader.loseCount > 0)
			{
				recoverGold.gameObject.SetActive(true);
				recoverGold.SetGold(Singleton<StageInvasionInfo>.GetInstance.LoseLostGold * invader.loseCount);
			}

			int total = 0;
			// Expects five heroes in the slot and five hero widgets; the sum of their battle
			// powers fills the total label.
			for(int index = 0 ; index < 5 ; ++index)
			{
				heros[index].SetUI(invader.heros[index].baseHeroInfo);
                heros[index].RemainInfo(invader.heros[index].remaininfo.hpRate, invader.heros[index].remaininfo.mpRate);
				total += invader.heros[index].baseHeroInfo.battlePower;
			}
			totalBattlePower.text = total.ToString();
		}
		else
		{
			state = WantedState.unknown_readytosearch;
			unknownMark.SetActive(true);
		}
	}

    	public void ResetHeroRemainInfo()
	{
		InvasionManager IM = Singleton<InvasionManager>.GetInstance;
        for(int index = 0 ; index < 5 ; ++index)
		{
            InvasionManager.InvaderSlot slot = IM.invaderList[Index];
            if (index < IM.invaderList[Index].heros.Count)         // for test(server issue)
                heros[index].RemainInfo(slot.heros[index].remaininfo.hpRate, slot.heros[index].remaininfo.mpRate);
        }
	}

	public void onClick()
	{
		if(state == WantedState.unknown_readytosearch)
		{
			SearchPlayer();
		}
		else if(state == WantedState.wanted)
		{
			GoBattleDeck();
		}
	}

	private void SearchPlayer()
	{
		NetworkManager NM = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		LitJson.JsonData send = new LitJson.JsonData();
		// The slot is sent as the zero-based Index.
		send["slot"] = Index;
		NM.RequestProtocol2("search_invasion_slot", send, this.SuccessSearch, this.FailSearch, true, true);
	}

    	private void SuccessSearch(LitJson.JsonData data)
    	{
    		LitJson.JsonData slotInfo = data["searched_slot_info"];
    		// The returned slot is appended to invaderList before it is shown.
    		InvasionManager.InvaderSlot invader  = Singleton<InvasionManager>.GetInstance.SeachInvaderSlot(slotInfo);
    		SetUI(invader);
    	}
	
    	private void FailSearch(string failMsg) {}
	public void GoBattleDeck()
	{
		GameObject battleDeck = ViewContainer.GetViewUI(UIView.BaseViewName.deck_setting);
		// Passes the zero-based slot index to the deck screen.
		battleDeck.GetComponent<DeckSettingUI>().OpenInInvasionUI(Index);
    }

	/// <summary>
	/// Puts the bar back in the locked state, with hidden rewards, question marks and only the
	/// search button visible.
	/// </summary>
	public void InitUI()
	{
		Debug.Log(this.gameObject.name);
		state = WantedState.unknown_locked;

		accountHeroIcon.mainTexture = null;
		accountLevelUI.text = "?";
		accountNameUI.text = "?";
		totalBattlePower.text = string.Empty;
		clearMark.SetActive(false);
		lockedMark.SetActive(true);
		unknownMark.SetActive(true);

		reward01.InitItem();
		reward02.InitItem();
		reward03.InitItem();

		recoverGold.gameObject.SetActive(false);

		searchBtn.SetActive(true);
		enterBtn.SetActive(false);
		
		// The entry cost comes from StageInvasionInfo, not from the slot data.
		battleCharge.text = Singleton<StageInvasionInfo>.GetInstance.BattleEnterGold.ToString();

		foreach(WantedPlayerHero slot in heros)
		{
			slot.Init();
		}
	}

	void Awake()
	{
		InitUI();
	}
}
