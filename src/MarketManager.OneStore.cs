/*
 * Handles one purchase as a chain of steps. BillingStart sends issue_payload. ResponseBillingStart
 * keeps the payload and passes the response to launchPurchaseFlow on the activity cached by
 * Initialize. BillingEnd checks the store's result code and sends txid and receipt to
 * verify_payload, responBillingEnd then sends confirm_payload, and ResponseDeliveryEnd applies the
 * returned data. Product id, market type, payload, txid and receipt stay in fields between steps,
 * so a new BillingStart before the last step overwrites them.
 */
using UnityEngine;
using LitJson;
using System;
using TELRIVIO;

public class TStoreIABHelper : IABHelper
{
	AndroidJavaObject AndroidPlugin;
	string strLabelQuery;
	string strLabelPayment;
	GameObject Popup;
	int MarketType;
	string InGameproductID;
	int payLoad;
	string txid;
	string signData;
    public override void Initialize() 
    {
        if (Application.platform != RuntimePlatform.Android) {
			return;
		}
        
        using (AndroidJavaClass jc=  new AndroidJavaClass("com.unity3d.player.UnityPlayer"))
        {
            // The activity stays in a field rather than a using block because ResponseBillingStart
            // later calls launchPurchaseFlow through it; off Android it stays null.
            AndroidPlugin = jc.GetStatic<AndroidJavaObject>("currentActivity");
            
            if (AndroidPlugin != null)
            {                        
                AndroidPlugin.Call("onCreateBillingService");
            }
        }
    }

    public override void BillingStart(int marketType, string productId, GameObject rewardPopupUI) 
    {
        Debug.Log("====================BillingStart ");
        JsonData request = new JsonData ();

        request ["cash_market_info_id"] = marketType;
        request ["product_id"] = productId;

		InGameproductID = productId;
		// Kept only in memory for responBillingEnd and ResponseDeliveryEnd.
		MarketType = marketType;

		Popup = rewardPopupUI;

        MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2 ("issue_payload", request,
            ResponseBillingStart, OnFailed, true, true);
    }

    private void ResponseBillingStart(JsonData data) 
    {
        Debug.Log("========"+data.ToJson());
        var strProductId        = (data.HasField("store_product_id") ? (string)data.GetField("store_product_id").ToString() : null );
		var strStoreProductId   = (data.HasField("store_product_id") ? (string)data.GetField("store_product_id").ToString() : null );
        // The payload is stored before the check below, so it changes even when the purchase flow
        // is not launched.
        payLoad                 =  (int)data.GetField("payload");
        // Both values read the same field, so this returns only when store_product_id is missing.
        if(strProductId == null || strStoreProductId ==null ) return;

        // Initialize must have run on Android first, since AndroidPlugin is set only there.
        AndroidPlugin.Call("launchPurchaseFlow", data.ToJson());

        return ;
    }

    public override void BillingEnd(string response) 
    {
      
        JsonData packetDataList = new JsonData();

        Debug.Log(response);

        JsonData root = JsonMapper.ToObject(response);
        JsonData result = root["result"];

        // Only the code string 0000 counts as success. Any other code shows the store's message in
        // a popup, and nothing is sent to the server.
        if((string)result.GetField("code").ToString()=="0000"){ 

            txid    = (string)(result.GetField("txid").ToString());
            signData = (string)(result.GetField("receipt").ToString());

            // The payload comes from the issue_payload response kept by ResponseBillingStart, and
            // the product id comes from the first entry of the result's product array.
            packetDataList["payload"] = payLoad;
            packetDataList["product_id"] = (string) result.GetField("product")[0]["id"].ToString(); 
            packetDataList["txid"] = txid;
            packetDataList["signData"] = signData;

            MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("verify_payload", packetDataList,
                                                                                        responBillingEnd, OnFailed, true, true);
        }
	    else
	    {
           
            String resultMessage = (string)result.GetField("message").ToString(); 
			GameObject popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
			popup.GetComponent<PopupUI>().SetPopup(resultMessage, "Common_Button_Confirm", false, true);
        }
    }

	/// <summary>
	/// Builds confirm_payload only from stored fields; the verify_payload response itself is not
	/// read.
	/// </summary>
	public void responBillingEnd(JsonData data){

        JsonData packetDataList = new JsonData();
        packetDataList["txid"] = txid;
        packetDataList["signdata"] = signData;
	    packetDataList["payment_seq"] = InGameproductID;
        packetDataList["payload"] = payLoad;
	    packetDataList["product_id"]= InGameproductID;
        packetDataList["cash_market_info_id"]= MarketType;
        MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("confirm_payload", packetDataList,
		            ResponseDeliveryEnd, OnFailed, true, true);
	}
	
	public void ResponseDeliveryEnd(JsonData data)
	{
		
        // Tracking runs before any server data is applied, and only when FindMarketItem returns an
        // item for the stored market type.
        CashMarketItems.MarketItem marketItem = Singleton<CashMarketItems>.GetInstance.FindMarketItem(MarketType);
        if (marketItem != null)
        {
            TapjoyManager.GetInstance.TrackPurchase(InGameproductID, "KRW", marketItem.discount_price);
            ToastAnalyticsManager.GetInstance.TrackPurchase(InGameproductID, "KRW", marketItem.price);
        }   

		if(data.HasField("subscription_infos")){
			for(int i=0; i<data.GetField("subscription_infos").Count; i++)
			{
				Singleton<CashMarketItems>.GetInstance.UpdateSubscriptionData (data["subscription_infos"][i]);
			}
		}

        Singleton<CashMarketItems>.GetInstance.UpdateMarketItemData(data.GetField("cash_market_item"));
		// A missing "subscriptings" gives none, true gives available and false gives
		// unavailable, as in SubscriptingUI.
		MonoSingletonWithCreate<PlayerContext>.GetInstance.subscriptings = data.HasField ("subscriptings") ? (bool)data.GetField ("subscriptings") ? PlayerContext.SubScriptState.available : PlayerContext.SubScriptState.unavailable : PlayerContext.SubScriptState.none;

		// The success popup and market reopening happen on every confirmed purchase; there is no
		// requery check here.
		var popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
		popup.GetComponent<PopupUI>().SetPopup("CashShop_GoodsLimit_Success", "Common_Button_Confirm");

		var MarketView = ViewContainer.GetViewUI(UIView.BaseViewName.market_cash);
		var CashMarketUI = MarketView.GetComponent<CashMarketUI>();
		CashMarketUI.OpenMarketUI();

	}
	
	 /// <summary>
	 /// Shared by issue_payload, verify_payload and confirm_payload; the message text is ignored.
	 /// </summary>
	 private void OnFailed(string msg)
	 {
		GameObject popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
		popup.GetComponent<PopupUI>().SetPopup("CashShop_GoodsLimit_Fail", "Common_Button_Confirm");
     }


	
	/// <summary>
	/// Releases the activity reference that Initialize cached, and does nothing off Android or when
	/// none was cached.
	/// </summary>
	void Destroy () 
	{
        if (Application.platform != RuntimePlatform.Android) {
			return;
		}
		
		if (AndroidPlugin != null)
		{          
			AndroidPlugin.Dispose();
		}
		
	}

    public override void Delivery(string receipts)
    {
    }

    /// <summary>
    /// QueryInventory is not overridden here, so only this requery call reaches the activity.
    /// </summary>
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
	
	public int CallCommandRequest()
	{
		return 0;
	}
}
