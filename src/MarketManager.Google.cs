using UnityEngine;
using System;
using LitJson;
using TELRIVIO;
using GoogleIAB;

/// <summary>
/// Google Play flow, the server steps of NStore: issue_payload on the server, then the store's
/// purchase flow with the issued payload. BillingEnd sends verify_payload for a paid purchase and
/// then queries the store inventory. Delivery sends confirm_payload for the first purchase found
/// there, and the purchase is consumed in the store only once the server has confirmed it, so an
/// unconfirmed one is delivered again by the next inventory query. The store answers this helper
/// directly, as IABManager forwards its native answers here.
/// </summary>
public class GoogleIABHelper : IABHelper
{
	string InGameproductID;
	int MarketType;
	bool isRequestMode;
	string purchaseToken;

	public override void BillingStart(int marketType, string productId, GameObject rewardPopupUI)
	{
		JsonData request = new JsonData ();

		request ["cash_market_info_id"] = marketType;
		request ["product_id"] = productId;
		InGameproductID = productId;
		isRequestMode = false;

		// Persisted because Delivery also runs for purchases left over from an earlier run, and
		// reads the market id back from PlayerPrefs. If the key is absent, Delivery sends -1.
		PlayerPrefs.SetInt ("LAST_MARKETTYPE", marketType);

		MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2 ("issue_payload", request,
			ResponseBillingStart, OnFailed, true, true);
	}

	private void ResponseBillingStart(JsonData data)
	{
		// The whole issue_payload response goes to the store's purchase flow as JSON.
		this.LaunchPurchaseFlow(data.ToJson());
	}

	public override void LaunchPurchaseFlow(string data)
	{
		GooglePlayBilling.LaunchPurchaseFlow(data, BillingEnd);
	}

	/// <summary>
	/// A purchase the store did not complete (not paid, cancelled) shows the fail popup and sends
	/// nothing to the server.
	/// </summary>
	public override void BillingEnd(string response)
	{
		JsonData result = JsonMapper.ToObject(response);

		if ((int)result["response_code"] != GooglePlayBilling.RESULT_OK)
		{
			OnFailed(result["message"].ToString());
			return;
		}

		JsonData purchase = result["purchase"];

		JsonData request = new JsonData ();
		// developerPayload holds the server-issued payload as text, e.g. "123" becomes 123.
		request["payload"] = Convert.ToInt32(purchase["developerPayload"].ToString());
		request["product_id"] = purchase["productId"].ToString();

		MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("verify_payload", request,
			ResponseBillingEnd, OnFailed, true, true);
	}

	private void ResponseBillingEnd(JsonData data)
	{
		// A verified purchase is not confirmed here. It goes on through a store inventory query.
		this.QueryInventory();
	}

	public override void QueryInventory()
	{
		GooglePlayBilling.QueryInventory(Delivery);
	}

	/// <summary>
	/// The query at home start: purchases paid but never confirmed are delivered without the
	/// success popup.
	/// </summary>
	public override void reQueryInventory()
	{
		isRequestMode = true;
		QueryInventory();
	}

	/// <summary>
	/// An empty inventory has nothing to deliver.
	/// </summary>
	public override void Delivery(string receipts)
	{
		JsonData result = JsonMapper.ToObject(receipts);
		if (result.Count == 0)
			return;

		JsonData purchase = result[0];
		purchaseToken = purchase["purchaseToken"].ToString();

		JsonData request = new JsonData();
		request["payload"] = Convert.ToInt32(purchase["developerPayload"].ToString());
		request["payment_seq"] = purchase["orderId"].ToString();

		MarketType = PlayerPrefs.HasKey ("LAST_MARKETTYPE")?PlayerPrefs.GetInt ("LAST_MARKETTYPE"):-1;
		request ["cash_market_info_id"] = MarketType;

		MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("confirm_payload", request,
					ResponseDeliveryEnd, OnFailed, true, true);

		// Analytics is sent as soon as confirm_payload is requested, as in NStore.
		CashMarketItems.MarketItem marketItem = Singleton<CashMarketItems>.GetInstance.FindMarketItem(MarketType);
		if (marketItem != null)
		{
			TapjoyManager.GetInstance.TrackPurchase(InGameproductID, "KRW", marketItem.price);
			ToastAnalyticsManager.GetInstance.TrackPurchase(InGameproductID, "KRW", marketItem.price);
		}
	}

	public void ResponseDeliveryEnd(JsonData data)
	{
		GooglePlayBilling.Consume(purchaseToken);

		Singleton<CashMarketItems>.GetInstance.UpdateMarketItemData(data.GetField("cash_market_item"));

		if (data.HasField("subscription_infos")) {
			for(int i=0; i<data.GetField("subscription_infos").Count; i++)
			{
				Singleton<CashMarketItems>.GetInstance.UpdateSubscriptionData (data["subscription_infos"][i]);
			}
		}

		// A missing "subscriptings" gives none (no subscription), true gives available (a reward can
		// be claimed today) and false gives unavailable, as SubscriptingUI reads the same field.
		MonoSingletonWithCreate<PlayerContext>.GetInstance.subscriptings = data.HasField ("subscriptings") ? (bool)data.GetField ("subscriptings") ? PlayerContext.SubScriptState.available : PlayerContext.SubScriptState.unavailable : PlayerContext.SubScriptState.none;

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
	/// Every failure in this flow shows the same fail popup; msg is not shown.
	/// </summary>
	private void OnFailed(string msg)
	{
		GameObject popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
		popup.GetComponent<PopupUI>().SetPopup("CashShop_GoodsLimit_Fail", "Common_Button_Confirm");
	}
}
