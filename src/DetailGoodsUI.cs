/*
 * Shows a purchase confirmation for a regular market item, copying the icon and price text from
 * the card that opened it. On confirm it sends a purchase request with the stored market type and
 * product id. On success it shows the reward popup, and when the response carries a
 * purchase_record it records the purchase and refreshes the card; success and failure both close
 * the panel.
 */
using UnityEngine;

public class DetailGoodsUI : MonoBehaviour
{
	public UILabel goodsNameLabel;
	public UITexture iconTex;
	public UILabel goodsDescLabel;
	public UISprite priceTypeSprite;
	public UILabel priceValueLabel;

	TELRIVIO.MarketInfo.MarketType _marketType;
	string ID;

	MarketItemBox _box;

	public void SetUI(TELRIVIO.MarketInfo.MarketType marketType, string goodsID, MarketItemBox box)
	{
		GetComponent<UIPanel>().depth = 11;
		_box = box;
		_marketType = marketType;
		ID = goodsID;
		TELRIVIO.MarketInfo.MartketItem item = Singleton<TELRIVIO.MarketInfo>.GetInstance.GetMarketGoods(marketType, goodsID);
		goodsNameLabel.text = item.title;
		goodsDescLabel.text = item.desc;
		iconTex.mainTexture = box.iconTex.mainTexture;
		priceTypeSprite.spriteName = item.price_icon_type;
		priceValueLabel.text = box.currencyAmount.text;
	}

	public void CloseUI()
	{
		_box = null;
		gameObject.SetActive(false);
	}

	public void Purchase()
	{
		LitJson.JsonData req = new LitJson.JsonData();
		req["market_type"] = _marketType.ToString();
		req["product_id"] = ID;
		NetworkManager nm = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		nm.RequestProtocol2("purchase", req, Success, Fail, true, true);
	}

	void Success(LitJson.JsonData response)
	{
        DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Button_Buy_Item");

		var popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.reward_popup);
		popup.GetComponent<UIView>().OpenUI();
		popup.GetComponent<RewardPopup>().SetReward(response["reward"]);
        if(response["purchase_record"] != null)
        {
            MonoSingletonWithCreate<MarketManager>.GetInstance.Purchase(response["purchase_record"]);
            // CloseUI clears _box, so the card must be refreshed before the close below.
            _box.ResetUI();
        }
        CloseUI();
	}

	void Fail(string msg)
	{
		print(msg);
		CloseUI();
	}

    void OnDisable()
    {
        iconTex.mainTexture = null;
    }
}
