/*
 * Drives one tile in the arena medal shop. SetItemBox reads the item definition and this player's
 * purchase record to fill in the title, icon, price and remaining count. It also works out the
 * next daily limit reset from the item's "hour/minute" reset time. ResetBox runs when the market
 * reopens and restores the count once server time has passed that moment. onClick either sends a
 * purchase request or, when no stock remains, starts the paid reset flow. The server callbacks
 * update itemCount and the label, and SetBtn swaps the buttons to match, so itemCount, updatedTime
 * and _itemID are the state every path shares.
 */
using System;
using UnityEngine;
using DarkTonic.MasterAudio;
using LitJson;
using TELRIVIO;

public class ArenaMarketItemBox : MonoBehaviour {
	
    [SerializeField]
    private UILabel			titleLabel;
    [SerializeField]
    private UITexture		itemImage;
    [SerializeField]
    private UILabel			priceLabel;
    [SerializeField]
    private UILabel			limitedCountLabel;
    [SerializeField]
	private GameObject	OnBtn;
    [SerializeField]
	private GameObject	OffBtn;

	/// <summary>
	/// Remaining purchases in the current period: buyCount minus recorded purchases, then lowered
	/// by one for each successful buy; zero or less shows the off button.
	/// </summary>
	private int itemCount;
	private int itemPrice;
	/// <summary>
	/// Next moment the purchase limit resets; it is moved one day ahead each time it is reached or
	/// passed.
	/// </summary>
	private System.DateTime updatedTime;
	
	/// <summary>
	/// Set by SetItemBox; ResetBox and both network requests use it, so SetItemBox must run before
	/// them.
	/// </summary>
	private string _itemID = string.Empty;
	
	 
	public void SetItemBox( string itemID )
	{
		_itemID = itemID;
		
		MarketInfo.MartketItem item = Singleton<MarketInfo>.GetInstance.GetMarketGoods( MarketInfo.MarketType.arena, itemID );

		titleLabel.text = item.title; 
        IconLoader.ICON type = IconLoader.GetIconType(item.iconType);
		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(type, item.iconValue,itemImage);

		itemPrice = item.price_amount;
		priceLabel.text = itemPrice.ToString();
	
		MarketManager marketManager = MonoSingletonWithCreate<MarketManager>.GetInstance;

		// resetTime is read as "hour/minute", e.g. "5/30" gives 5 and 30; a value without '/'
		// makes time[1] throw, and a non-numeric part makes Convert throw.
		string[] time = item.resetTime.Split('/');

		var serverTime = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
		// Builds today's reset time on the server date, seconds fixed at zero.
		updatedTime = new System.DateTime(serverTime.Year, serverTime.Month, serverTime.Day, System.Convert.ToInt32(time[ 0 ]), System.Convert.ToInt32(time[ 1 ]), 0);
		MarketManager.PurchaseRecord record = marketManager.GetPurcahseRecord( MarketInfo.MarketType.arena, itemID );
		// If today's reset has already happened, the next one is tomorrow: server 10:00 with reset
		// "5/0" gives tomorrow 05:00, server 03:00 gives today 05:00.
		if (serverTime >= updatedTime)
		{
			updatedTime = updatedTime.AddDays(1);
		}

		// Example: buyCount 3 with a record count of 1 leaves 2; no record means nothing bought
		// yet, so the full buyCount stays.
		itemCount = item.buyCount;
		if( record != null )
		{
			itemCount = itemCount - record.count;
		}

		limitedCountLabel.text = string.Format( Singleton<Locale>.GetInstance.GetValue("Arena_Market_Remain"), itemCount );
		SetBtn();
	}

	public void ResetBox()
	{
		// Acts only after updatedTime has passed; it clears the stored purchase record too, so a
		// later SetItemBox also starts from the full buyCount.
		var serverTime = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
		if (serverTime >= updatedTime)
		{
			MarketInfo.MartketItem item = Singleton<MarketInfo>.GetInstance.GetMarketGoods( MarketInfo.MarketType.arena, _itemID );
			MonoSingletonWithCreate<MarketManager>.GetInstance.ResetPurcahseRecord( MarketInfo.MarketType.arena, _itemID );
			itemCount = item.buyCount;
			limitedCountLabel.text = string.Format( Singleton<Locale>.GetInstance.GetValue("Arena_Market_Remain"), itemCount );
			// Advances by a single day from the stored moment, not from the current server time.
			updatedTime = updatedTime.AddDays( 1 );
			SetBtn();
		}
	}

	/// <summary>
	/// With stock left, checks the ArenaMedal balance before asking the server; with none left, the
	/// click becomes a request to buy a reset instead.
	/// </summary>
	public void onClick()
	{
		if( itemCount > 0 )
		{
			PlayerContext player = MonoSingletonWithCreate<PlayerContext>.GetInstance;
			if ( player.IsEnoughCurrency( "ArenaMedal", itemPrice ) ) {
				RequestBuy( );
			} else {
                PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_ArenaMedal", "Common_Button_Confirm");
			}
		}
		else
		{
			ResetCount();
		}
	}
        
	/// <summary>
	/// The reset counter is stored under "arena:" plus the item id, and the next reset is number
	/// count+1. That number gives both the VIP level required and the medal price. A level of -1
	/// means no further reset exists. The checks run in order: reset available, VIP level, medal
	/// balance. Only when all pass is a confirmation popup shown.
	/// </summary>
	void ResetCount()
	{
		PlayerContext player = MonoSingletonWithCreate<PlayerContext>.GetInstance;
		int vipLevel = player.VIPLevel;

		int resetedCount = MonoSingletonWithCreate<PlayRecords>.GetInstance.GetResetCount( "arena:" + _itemID);
		int resetLimitVipLevel = Singleton<VIPArenaOverEntranceInfo>.GetInstance.GetVipLevel(resetedCount + 1);

		if( resetLimitVipLevel == -1 )
		{ 
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Arena_Market_LimitReset", "Common_Button_Confirm");
		}
		else if( vipLevel < resetLimitVipLevel )
		{
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Arena_Market_NeedVIPLevel", new string[] { resetLimitVipLevel.ToString() }, "Common_Button_Confirm");
		}
		else
		{
			int resetPrice = Singleton<VIPArenaOverEntranceInfo>.GetInstance.GetPrice( resetedCount + 1 );
			if ( resetPrice > MonoSingletonWithCreate<PlayerContext>.GetInstance.ArenaMedal) {

                PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Popup_Need_ArenaMedal", "Common_Button_Confirm");
			}
			else
			{
				// NGUI's EventDelegate finds the target method by its name string, so renaming
				// ResetPurchaseCount would leave the confirm button calling nothing.
				EventDelegate eventDelegate = new EventDelegate(this, "ResetPurchaseCount");
				PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Arena_Market_Reset", new string[] { resetPrice.ToString() }, "Common_Button_Confirm", eventDelegate);
			}
		}
	}

    /// <summary>
    /// Asks the server to buy this item from the arena market; Success or Fail is called back with
    /// the response.
    /// </summary>
    private void RequestBuy() {
        var param = new JsonData();
        param["market_type"] = "arena";
        param["product_id"] = _itemID;
        var networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;
        networkManager.RequestProtocol2("purchase", param, Success, Fail, true, true);
    }
	
    /// <summary>
    /// Shows the reward, then hands any purchase_record to MarketManager so a later SetItemBox sees
    /// it. The local count drops by exactly one instead of being recomputed.
    /// </summary>
    private void Success(JsonData response) {
        MasterAudio.PlaySound("Sound_Button_Buy_Item");
        GameObject ui = PopupContainer.GetPopupUI(UIView.OverlayViewName.reward_popup);
        ui.GetComponent<UIView>().OpenUI();
        ui.GetComponent<RewardPopup>().SetReward(response[ "reward" ]);
        if (response["purchase_record"] != null) {
            MonoSingletonWithCreate<MarketManager>.GetInstance.Purchase(response["purchase_record"]);
        }
		
		itemCount = itemCount - 1;
		limitedCountLabel.text =  string.Format( Singleton<Locale>.GetInstance.GetValue("Arena_Market_Remain"), itemCount );
		SetBtn();
    }

    private void Fail(string msg) {
		if(msg == "not enough medal")
        {
        }
    }

    /// <summary>
    /// Reached only through the confirmation popup built in ResetCount.
    /// </summary>
    private void ResetPurchaseCount() {
        var param = new JsonData();
        param["market_type"] = "arena";
        param["product_id"] = _itemID;

        var networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;
        networkManager.RequestProtocol2("reset_purchase", param, ResetSuccess, ResetFail, true, true);
    }

    /// <summary>
    /// Restores the full buyCount and stores the server's reset_limit in PlayRecords, so the next
    /// ResetCount reads the increased reset counter.
    /// </summary>
    private void ResetSuccess(JsonData data)
    {
		MarketInfo.MartketItem item = Singleton<MarketInfo>.GetInstance.GetMarketGoods( MarketInfo.MarketType.arena, _itemID );
		itemCount = item.buyCount;
		limitedCountLabel.text = string.Format( Singleton<Locale>.GetInstance.GetValue("Arena_Market_Remain"), itemCount );

        MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateResetLimit(data["reset_limit"]);
		SetBtn();
    }

	/// <summary>
	/// The server message is shown as raw text, not looked up as a locale key.
	/// </summary>
	void ResetFail( string failMsg ) {
        PopupUI popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
        popup.SetPopupByRawstring(failMsg, "Common_Button_Confirm");
    }
	
	/// <summary>
	/// Exactly one of the two buttons is active at a time, chosen by whether itemCount is above
	/// zero.
	/// </summary>
	private void SetBtn()
	{
		if(itemCount > 0)
		{
			OnBtn.SetActive(true);
			OffBtn.SetActive(false);
		}
		else
		{
			OnBtn.SetActive(false);
			OffBtn.SetActive(true);
		}
	}
	
}
