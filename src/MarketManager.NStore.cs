/*
 * Handles one purchase as a chain of steps. BillingStart asks the server for a payload with
 * issue_payload, and the whole response goes to the activity's launchPurchaseFlow. BillingEnd
 * sends the store's purchase info to verify_payload and then asks the activity to query inventory.
 * Delivery sends a receipt to confirm_payload, and ResponseDeliveryEnd applies the returned market
 * and subscription data. Fields and PlayerPrefs carry values from one step to the next, and every
 * server failure goes to OnFailed.
 */
using UnityEngine;
using System;
using LitJson;
using TELRIVIO;

public class NStoreIABHelper : IABHelper
{
	string InGameproductID;
	int MarketType;
	/// <summary>
	/// BillingEnd sets this from the store response, and ResponseDeliveryEnd reads it to skip the
	/// success popup.
	/// </summary>
	bool isRequestMode;
    public override void Initialize() 
    {
        if (Application.platform != RuntimePlatform.Android) {
			return;
		}
        
        using (AndroidJavaClass jc=  new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                activity.Call("onCreateBillingService");
            }
        }
    }

    public override void BillingStart(int marketType, string productId, GameObject rewardPopupUI) 
    {
        JsonData request = new JsonData ();

        request ["cash_market_info_id"] = marketType;
        request ["product_id"] = productId;
		InGameproductID = productId;

		// Saved in PlayerPrefs so that Delivery can read it even in a later session; Delivery
		// falls back to -1 when the key is missing.
		PlayerPrefs.SetInt ("LAST_MARKETTYPE", marketType);


        MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2 ("issue_payload", request,
            ResponseBillingStart, OnFailed, true, true);
    }

    private void ResponseBillingStart(JsonData data) 
    {
        JsonData packetDataList = new JsonData();
        packetDataList["store_product_id"] = data["store_product_id"].ToString() ;
		packetDataList["payload"] = (int)data["payload"] ;
        // The native purchase flow receives the full issue_payload response as a JSON string.
        this.LaunchPurchaseFlow(data.ToJson()) ;
       
    }

    public override void LaunchPurchaseFlow(string data) 
    {

        if (Application.platform != RuntimePlatform.Android) {
			return;
		}
        
        using (AndroidJavaClass jc=  new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                activity.Call("launchPurchaseFlow", data);
            }
        }
    }

    public override void BillingEnd(string response) 
    {
        JsonData request = new JsonData ();

        JsonData result = JsonMapper.ToObject<JsonData>(response);

		// Only the key's presence counts; its value is never read.
		isRequestMode = result.HasField ("isReQueryMode");

        // info is turned into text and parsed a second time before its fields are read.
        JsonData info = JsonMapper.ToObject(result.GetField("info").ToString());

        var productId = info.GetField("productCode").ToString();
        var Payload =  info.GetField("developerPayload").ToString();
		// Convert.ToInt32 throws if developerPayload is not an integer string, and then no
		// verify_payload request is sent.
		request["payload"] =  Convert.ToInt32( Payload );

        request["product_id"] = productId;
        MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("verify_payload", request,
            ResponseBillingEnd, OnFailed, true, true);
    }

    private void ResponseBillingEnd(JsonData data) 
    {
        // After verify_payload succeeds, the activity is asked to query inventory; no confirm
        // request is sent from here.
        this.QueryInventory() ;

    }

    public override void QueryInventory()
    {
        if (Application.platform != RuntimePlatform.Android) {
			return;
		}
        
        using (AndroidJavaClass jc=  new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                activity.Call("queryInventoryAsync");
            }
        }
    }

    public override void reQueryInventory()
    {
        if (Application.platform != RuntimePlatform.Android) {
			return;
		}
        
        using (AndroidJavaClass jc=  new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            using (AndroidJavaObject activity = jc.GetStatic<AndroidJavaObject>("currentActivity"))
            {
                activity.Call("reQueryInventoryAsync");
            }
        }
    }

    public override void Delivery(string receipts)
    {
        JsonData request = new JsonData();

        JsonData result = JsonMapper.ToObject<JsonData>(receipts);

        // Only the first receipt in the array is confirmed.
        JsonData info = JsonMapper.ToObject(result[0].GetField("info").ToString());

        var Payload = info.GetField("developerPayload").ToString();
        var paymentSeq = info.GetField("paymentSeq").ToString();
        request["payload"] = Convert.ToInt32(Payload);

        request["payment_seq"] = paymentSeq;

		// Read back from PlayerPrefs, or -1 if BillingStart never stored it.
		MarketType = PlayerPrefs.HasKey ("LAST_MARKETTYPE")?PlayerPrefs.GetInt ("LAST_MARKETTYPE"):-1;
		request ["cash_market_info_id"] = MarketType;

        MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("confirm_payload", request,
		            ResponseDeliveryEnd, OnFailed, true, true);

        // Tracking runs as soon as confirm_payload is sent, without waiting for its response, and
        // only when FindMarketItem returns an item for MarketType.
        CashMarketItems.MarketItem marketItem = Singleton<CashMarketItems>.GetInstance.FindMarketItem(MarketType);
        if (marketItem != null)
        {
            TapjoyManager.GetInstance.TrackPurchase(InGameproductID, "KRW", marketItem.price);
            ToastAnalyticsManager.GetInstance.TrackPurchase(InGameproductID, "KRW", marketItem.price);
        }   

    }

    public void ResponseDeliveryEnd(JsonData data) 
    {
        Singleton<CashMarketItems>.GetInstance.UpdateMarketItemData(data.GetField("cash_market_item"));

		// Each entry is applied in array order; a response without the key leaves subscription
		// data untouched.
		if (data.HasField("subscription_infos")) {
			for(int i=0; i<data.GetField("subscription_infos").Count; i++)
			{
				Singleton<CashMarketItems>.GetInstance.UpdateSubscriptionData (data["subscription_infos"][i]);
			}
		}


		// A missing "subscriptings" gives none, true gives available and false gives
		// unavailable, as in SubscriptingUI.
		MonoSingletonWithCreate<PlayerContext>.GetInstance.subscriptings = data.HasField ("subscriptings") ? (bool)data.GetField ("subscriptings") ? PlayerContext.SubScriptState.available : PlayerContext.SubScriptState.unavailable : PlayerContext.SubScriptState.none;

		// A purchase finished in requery mode updates data silently, with no success popup and no
		// reopening of the cash market.
		if (!isRequestMode)
		{
			var popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
			popup.GetComponent<PopupUI>().SetPopup("CashShop_GoodsLimit_Success", "Common_Button_Confirm");

			var MarketView = ViewContainer.GetViewUI(UIView.BaseViewName.market_cash);
			var CashMarketUI = MarketView.GetComponent<CashMarketUI>();

			CashMarketUI.OpenMarketUI();
		}
    }

    /// <summary>
    /// All three server requests share this handler; the message text is ignored and the same
    /// failure popup is shown.
    /// </summary>
    private void OnFailed(string msg)
    {
		GameObject popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
		popup.GetComponent<PopupUI>().SetPopup("CashShop_GoodsLimit_Fail", "Common_Button_Confirm");
    }
}
