/*
 * Provides the base class for cash-shop tiles. A subclass fills its own UI in SetGoodsItem, while
 * this class keeps marketItem and decides whether a purchase may start. OnPurchaseClick refuses
 * while an in-app billing protocol is running. Purchase then checks the purchase limit, the
 * cooltime and the VIP level in that order before calling IABManager.BillingStart.
 */
using System.Collections.Generic;
using UnityEngine;
using TELRIVIO;

public abstract class CashMarketItemBox : MonoBehaviour
{
    public CashMarketItems.MarketItem marketItem;
    public abstract void SetGoodsItem( CashMarketItems.MarketItem item );

    /// <summary>
    /// True while now is before last_updated plus cooltime hours, e.g. cooltime 24 with
    /// last_updated at 10:00 stays on until 10:00 the next day; zero or negative cooltime never
    /// blocks.
    /// </summary>
    public bool cooltimeOn {
        get {
            if (marketItem.cooltime > 0) {
                var until = marketItem.last_updated;
                until = until.AddHours(marketItem.cooltime);
                if (MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime < until) {
                    return true;
                }
            }
            return false;
        }
    }
    /// <summary>
    /// A negative purchase_limit means unlimited. The comparison is strict, so limit 1 with count 1
    /// is not yet exceeded.
    /// </summary>
    public bool countExceed {
        get {
            if (marketItem.purchase_limit < 0) {
                return false;
            }
            return marketItem.purchase_count > marketItem.purchase_limit;
        }
    }

    /// <summary>
    /// Names of the billing protocols; a purchase is refused while any of them is still being
    /// processed.
    /// </summary>
    private static List<string> iabProtocols = new List<string>() {
        "issue_payload", "verify_payload", "confirm_payload",
    };
    public virtual void ResetUI() { }
    public virtual void OnPurchaseClick() {
        var networkMgr = MonoSingletonWithCreate<NetworkManager>.GetInstance;
        if (networkMgr.CheckProtocolProcessing(iabProtocols) == false) {
            Purchase();
        } else {
            Debug.LogWarning("under purchase flow");
        }
	}
    private void OnDestroy() {
        marketItem = null;
    }
    /// <summary>
    /// The first failing check shows its popup and returns; only an item passing all three reaches
    /// billing.
    /// </summary>
    private void Purchase() {
        if (countExceed) {
            var popupGo = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
            popupGo.GetComponent<PopupUI>().SetPopup("CashShop_GoodsLimit_BuyCount", "Common_Button_Confirm");
            return;
        }
        if (cooltimeOn == true) {
            var popupGo = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
            popupGo.GetComponent<PopupUI>().SetPopup("CashShop_GoodsLimit_Subscription", "Common_Button_Confirm");
            return;
        }
        if (marketItem.required_vip_level > MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel) {
            var popupGo = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
            popupGo.GetComponent<PopupUI>().SetPopup("CashShop_GoodsLimit_NeedVip", new string[] { marketItem.required_vip_level.ToString( ) }, "Common_Button_Confirm");
            return;
        }
        MonoSingleton<IABManager>.GetInstance.BillingStart(marketItem.id, marketItem.product_id, null);
    }

}
