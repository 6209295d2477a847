/*
 * Fills one subscription shop card, combining the market item with the player's subscription
 * record to show the days left and whether buying is allowed now. SetGoodsItem stores the item and
 * looks up the record by subscription_id. It then chooses between two sets of title layouts: one
 * shown beside the remaining-days display, and one for when no record or no end time exists. Icon,
 * description and price handling then match the package card, and OnDisable clears the icon
 * texture.
 */
using UnityEngine;

public class CashMarketItemSubscript : CashMarketItemBox
{
    [SerializeField]
    private UITexture itemTex;
    [SerializeField]
    private GameObject remainDayGO;
    [SerializeField]
    private UILabel remainDays;

    [SerializeField]
    private UILabel titleWithoutSub;
    [SerializeField]
    private UILabel titleWithSub;
    [SerializeField]
    private UILabel subTitle;

    [SerializeField]
    private UILabel titleWithoutSub_NoReamin;
    [SerializeField]
    private UILabel titleWithSub_NoRemain;
    [SerializeField]
    private UILabel subTitle_NoRemain;
    [SerializeField]
    private UILabel detail;
    [SerializeField]
    private UILabel costWithDiscount;
    [SerializeField]
    private UILabel costWithoutDiscount;
    [SerializeField]
    private UILabel costBeforeDiscount;
    [SerializeField]
    private UIButton descBtn;
    [SerializeField]
    private GameObject purchaseLabelWithoutLimit; 
    [SerializeField]
    private GameObject purchaseAvailable;
    [SerializeField]
    private GameObject purchaseUnavailable;

    public override void SetGoodsItem(TELRIVIO.CashMarketItems.MarketItem item)
    {
        marketItem = item;
        descBtn.gameObject.SetActive(false);
        // GetSubscriptionInfo returns null when no record has this id, and that null takes the
        // same path as a record without an end time.
        var be = Singleton<TELRIVIO.CashMarketItems>.GetInstance.GetSubscriptionInfo(item.subscription_id);
        // An end time of zero ticks is the default stored when the server sent no etime, so it
        // counts as no active subscription.
        if(be!=null && be.etime != new System.DateTime(0))
        {
            remainDayGO.SetActive(true);
            // Days left are floored from the gap between the end time and the shared timer's
            // current time. For example, 2.7 days shows 2, and a past end time gives a negative
            // number.
            int remain = Mathf.FloorToInt((float)(be.etime - MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime).TotalDays);
            remainDays.text = remain.ToString() + Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_Unit_Day");

            // Buying is offered only when the remaining days are extend_day or fewer. For example,
            // with extend_day 3, 5 days left shows the unavailable state and 3 days left shows the
            // available one.
            if(remain <= be.extend_day)
            {
                purchaseAvailable.SetActive(true);
                purchaseUnavailable.SetActive(false);
            }
            else 
            {
                purchaseAvailable.SetActive(false);
                purchaseUnavailable.SetActive(true);
            }

            // Here an empty sub_title counts as absent, unlike on the package card. Each branch
            // turns off the other three title groups so that only one layout is visible.
            if (!string.IsNullOrEmpty(item.sub_title))
            {
                titleWithSub.transform.parent.gameObject.SetActive(true);
                titleWithoutSub.transform.parent.gameObject.SetActive(false);
                titleWithoutSub_NoReamin.transform.parent.gameObject.SetActive(false);
                titleWithSub_NoRemain.transform.parent.gameObject.SetActive(false);
                titleWithSub.text = marketItem.name;
                subTitle.text = marketItem.sub_title;
            }
            else
            {
                titleWithSub.transform.parent.gameObject.SetActive(false);
                titleWithoutSub.transform.parent.gameObject.SetActive(true);
                titleWithoutSub_NoReamin.transform.parent.gameObject.SetActive(false);
                titleWithSub_NoRemain.transform.parent.gameObject.SetActive(false);
                titleWithoutSub.text = marketItem.name;
            }
        }
        else 
        {
            // Without an active end time the card can always be bought, and the days display is
            // hidden.
            remainDayGO.SetActive(false);
            purchaseAvailable.SetActive(true);
            purchaseUnavailable.SetActive(false);

            if (!string.IsNullOrEmpty(item.sub_title))
            {
                titleWithSub.transform.parent.gameObject.SetActive(false);
                titleWithoutSub.transform.parent.gameObject.SetActive(false);
                titleWithoutSub_NoReamin.transform.parent.gameObject.SetActive(false);
                titleWithSub_NoRemain.transform.parent.gameObject.SetActive(true);
                titleWithSub_NoRemain.text = marketItem.name;
                subTitle_NoRemain.text = marketItem.sub_title;
            }
            else
            {
                titleWithSub.transform.parent.gameObject.SetActive(false);
                titleWithoutSub.transform.parent.gameObject.SetActive(false);
                titleWithoutSub_NoReamin.transform.parent.gameObject.SetActive(true);
                titleWithSub_NoRemain.transform.parent.gameObject.SetActive(false);
                titleWithoutSub_NoReamin.text = marketItem.name;
            }
        }

        if (!string.IsNullOrEmpty(marketItem.image_value))
        {
            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MARKET, marketItem.image_value, itemTex);
        }
        else
        {
            itemTex.mainTexture = null;
        }

        if (!string.IsNullOrEmpty(marketItem.description))
        {
            detail.transform.parent.gameObject.SetActive(true);
            detail.text = marketItem.description;
        }
        else
        {
            detail.transform.parent.gameObject.SetActive(false);
        }

        if(marketItem.price == marketItem.discount_price)
        {
            costWithoutDiscount.transform.parent.gameObject.SetActive(true);
            costWithDiscount.transform.parent.gameObject.SetActive(false);
            costWithoutDiscount.text = "￦ " + marketItem.discount_price.ToString("n0");
        }
        else 
        {
            costWithoutDiscount.transform.parent.gameObject.SetActive(false);
            costWithDiscount.transform.parent.gameObject.SetActive(true);

            costWithDiscount.text = "￦ " + marketItem.discount_price.ToString("n0");
            costBeforeDiscount.text = "￦ " + marketItem.price.ToString("n0");
        }
       
        // Subscription cards have no purchase cap shown, so the unlimited label is always on.
        purchaseLabelWithoutLimit.SetActive(true);
    }
    
    /// <summary>
    /// A hidden card drops its icon texture.
    /// </summary>
    void OnDisable()
    {
        itemTex.mainTexture = null;
    }

    
}
