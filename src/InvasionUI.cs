/*
 * Runs the invasion screen: it builds a chain of twelve scroll bars, fetches invasion data from
 * the server when the stored data has expired, and refreshes the bars from the InvasionManager
 * singleton. A successful open or reset reinitializes every bar and then calls SetUI on the first
 * one, which walks the NextScrollBar links by itself. Awake stores the instance in a static field
 * so the static EndBattle can reach it. The static OpenUI opens the view and triggers OpenInvasion
 * through SendMessage, and the gold label follows PlayerContext's gold change event.
 */
using UnityEngine;
using System.Collections.Generic;

public class InvasionUI : MonoBehaviour 
{
	[SerializeField] private UIScrollView scrollView = null;
	[SerializeField] private GameObject   wanted     = null;
	[SerializeField] private GameObject   bonus      = null;
	[SerializeField] private Transform    scrollbarParent = null;
	[SerializeField] private UILabel      userGold   = null;

	private List<IInvasionScrollBar> wantedList   = new List<IInvasionScrollBar>();
	private List<IInvasionScrollBar> bonusList    = new List<IInvasionScrollBar>();

	/// <summary>
	/// Holds every bar, wanted and bonus, in creation order; index 0 is the head of the
	/// NextScrollBar chain.
	/// </summary>
	private List<IInvasionScrollBar> scrollbarList= new List<IInvasionScrollBar>();

	static private InvasionUI _this
	{
		get; set;
	}

	void Awake()
	{
		int         gold = MonoSingletonWithCreate<PlayerContext>.GetInstance.Gold;

		wanted.SetActive(false);
		bonus.SetActive(false);

		// Fills the label now; the subscription below handles later changes.
		ChangeGold();
		MonoSingletonWithCreate<PlayerContext>.GetInstance.onGoldChange += this.ChangeGold;

		CreateScrollbar();

		UIView thisView = this.GetComponent<UIView>();
		thisView.onOpenUI += this.SendGA;
        thisView.onOpenUI += this.PlayOpenSound;
		thisView.onReViewUI += this.SendGA;
        thisView.onCloseUI += this.PlayCloseSound;

		// Set last, so EndBattle only works after Awake has run on this instance.
		_this = this;
	}

	void OnDestroy()
	{
		// PlayerContext may already be gone on shutdown, when GetInstance gives null.
		if (MonoSingletonWithCreate<PlayerContext>.HasInstance)
			MonoSingletonWithCreate<PlayerContext>.GetInstance.onGoldChange -= this.ChangeGold;
	}
	private void SendGA()
	{
		Singleton<GoogleAnalyticsLog>.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.snapshotpvp);
	}
    void PlayOpenSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Popup01", 1f);
    }
    void PlayCloseSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Popup01", 1f);
    }

	/// <summary>
	/// slotIndex indexes wantedList, which holds only wanted bars in creation order, so slot 0 maps
	/// to the first wanted bar.
	/// </summary>
	static public void EndBattle(int slotIndex)
	{
		_this.wantedList[slotIndex].SetUI();
	}

	static public void OpenUI()
	{
		GameObject invasionUI = ViewContainer.GetViewUI(UIView.BaseViewName.invasion);

		UIView view = invasionUI.GetComponent<UIView>();
		view.OpenUI();

		// SendMessage calls OpenInvasion by name on the view object's components, so renaming that
		// method breaks this call.
		invasionUI.SendMessage("OpenInvasion");
	}

	private void CreateScrollbar()
	{
		IInvasionScrollBar firstScroll = null;
		// Every fourth bar is a bonus bar. Wanted numbering skips the bonus positions: numbers 1,
		// 2, 3 and 5 give 1, 2, 3 and 4, and 9 gives 9-2=7, so wanted bars are numbered 1 to 9 and
		// bonus bars 4, 8 and 12 get 1, 2 and 3.
		for(int number = 1 ; number <= 12 ; ++number)
		{
			int index = 0;
			GameObject createObject = null;
			IInvasionScrollBar scroll = null;

			if(number%4 > 0)
			{
				createObject = Instantiate(wanted) as GameObject;
				index = number - (number/4);
				scroll = createObject.GetComponent<IInvasionScrollBar>();
				wantedList.Add(scroll);
			}
			else
			{
				createObject = Instantiate(bonus) as GameObject;
				index = number/4;
				scroll = createObject.GetComponent<IInvasionScrollBar>();
				bonusList.Add(scroll);
			}
			scroll.SetNumbering(index);
			scrollbarList.Add(scroll);

			if(firstScroll != null)
			{
				// Links the previous bar to this one, so the chain runs through wanted and bonus
				// bars in display order.
				firstScroll.NextScrollBar = scroll;
			}
			
			firstScroll = scroll;

			createObject.SetActive(true);
			createObject.transform.SetParent(scrollbarParent, false);
		}
		
		scrollbarParent.GetComponent<UIGrid>().Reposition();
	}

	public void OpenInvasion()
	{
		InvasionManager IM = Singleton<InvasionManager>.GetInstance;

		// When the data has not expired, nothing is requested and the bars keep what they already
		// show.
		if(IM.updated)
		{
			NetworkManager manager = MonoSingletonWithCreate<NetworkManager>.GetInstance;
			manager.RequestProtocol2("open_invasion", new LitJson.JsonData(), this.OpenSuccess, this.OpenFail, true /* for Block */, true /* Show UI */);
			return;
		}
	}
	
	private void OpenSuccess(LitJson.JsonData data)
	{
		InvasionManager IM = Singleton<InvasionManager>.GetInstance;

		IM.SetInvasion(data);

		// Blanks every bar before the first SetUI, so bars the cascade does not reach stay in
		// their locked state.
		scrollbarList.ForEach( bar => {
   			bar.InitUI();
		});

		scrollbarList[0].SetUI();
	}

	private void OpenFail(string msg)
	{

	}
	public void ShowRule()
	{
		GameObject invasionUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.invasion_rule);
        UIView view = invasionUI.GetComponent<UIView>();
		view.OpenUI();
	}

	public void ResetInvasion()
	{
		int resetCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.GetResetCount("invasion");
        TELRIVIO.VIPInvasionResetInfo vip_info = Singleton<TELRIVIO.VIPInvasionResetInfo>.GetInstance;
		// Looks up the VIP level needed for the next reset; the code treats -1 as the reset limit
		// having been reached.
		int viplevel   = vip_info.GetViplevel (resetCount + 1);

		if(viplevel == -1)
		{
			GameObject popupUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
			PopupUI popUI = popupUI.GetComponent<PopupUI>();
			popUI.SetPopup("Stage_Invasion_VIPResetLimit", "Common_Button_Confirm");
			return;
		}

		if(viplevel>MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel)
		{
			GameObject popupUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
			PopupUI popUI = popupUI.GetComponent<PopupUI>();
            popUI.SetPopup("Stage_Invasion_VIPLevel", new string[]{viplevel.ToString()},  "Common_Button_Confirm");
			return;
		}

		InvasionManager IM = Singleton<InvasionManager>.GetInstance;
		NetworkManager  NM = MonoSingletonWithCreate<NetworkManager>.GetInstance;

		// Expired data is reopened instead of reset, so the reset request only goes out against
		// current data.
		if(IM.updated)
		{
			NM.RequestProtocol2("open_invasion", new LitJson.JsonData(), this.OpenSuccess, this.OpenFail, true /* for Block */, true /* Show UI */);
		}
		else
		{
			NM.RequestProtocol2("reset_invasion", new LitJson.JsonData(), this.SuccessReset, this.FailReset, true /* for Block */, true /* Show UI */);
		}
	}

	private void SuccessReset(LitJson.JsonData data)
	{
		if(LitJson.ExJsonData.HasField(data, "reset_limit"))
		{
			MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateResetLimit(LitJson.ExJsonData.GetField(data, "reset_limit"));
		}
		
		InvasionManager IM = Singleton<InvasionManager>.GetInstance;

		// Clearing invaderList makes the first bar's SetUI find no slot, so it shows the
		// searchable unknown state.
		IM.InitData();

		scrollbarList.ForEach( bar => {
			bar.InitUI();
		});
		
		scrollbarList[0].SetUI();

        
		scrollView.ResetPosition();
		// Also drops the deck saved for invasion battles.
		DeckSettingUI.DeleteSavedDeckHeros(DeckSettingUI.DeckType.Invasion.ToString());
	}
	
	private void FailReset(string msg)
	{
		
	}
	
	private void ChangeGold()
	{
		userGold.text = MonoSingletonWithCreate<PlayerContext>.GetInstance.Gold.ToString();
	}
}
