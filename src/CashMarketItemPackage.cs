/*
 * Fills one package-type shop card from a market item, choosing which title, price, bonus and
 * purchase-limit layouts to show and loading the item's icon. SetGoodsItem stores the item in the
 * inherited marketItem field and then sets both objects in each pair of layouts, turning one on
 * and the other off. Because every pair is set on each call, the same card can be refilled with
 * fresh data. OnDisable clears the texture so a hidden card keeps no icon.
 */
using UnityEngine;

public class CashMarketItemPackage : CashMarketItemBox
{
    [SerializeField]
    private UITexture itemTex;
    [SerializeField]
    private UILabel titleWithoutSub;
    [SerializeField]
    private UILabel titleWithSub;
    [SerializeField]
    private UILabel subTitle;
    [SerializeField]
    private UILabel detail;
    [SerializeField]
    private GameObject initBonus;
    [SerializeField]
    private UILabel costWithDiscount;
    [SerializeField]
    private UILabel costWithoutDiscount;
    [SerializeField]
    private UILabel costBeforeDiscount;
    [SerializeField]
    private UIButton descBtn;
    [SerializeField]
    private GameObject purchaseLabelWithLimit; 
    [SerializeField]
    private GameObject purchaseLabelWithoutLimit; 
    [SerializeField]
    private SJLabel purchaseLabelLimit; 
    [SerializeField]
    private GameObject purchaseAvailable;
    [SerializeField]
    private GameObject purchaseUnavailable;

    public override void SetGoodsItem(TELRIVIO.CashMarketItems.MarketItem item)
    {
        marketItem = item;
        // The description button is hidden for package cards on every fill.
        descBtn.gameObject.SetActive(false);
        // Only a null sub_title picks the single-line title; an empty string still selects the
        // two-line layout with a blank subtitle.
        if (item.sub_title != null)
        {
            titleWithSub.transform.parent.gameObject.SetActive(true);
            titleWithoutSub.transform.parent.gameObject.SetActive(false);
            titleWithSub.text = marketItem.name;
            subTitle.text = marketItem.sub_title;
        }
        else
        {
            titleWithSub.transform.parent.gameObject.SetActive(false);
            titleWithoutSub.transform.parent.gameObject.SetActive(true);
            titleWithoutSub.text = marketItem.name;
        }

        if (!string.IsNullOrEmpty(marketItem.image_value))
        {
            // The shared loader puts the named icon into itemTex; with no image name, the texture
            // left from an earlier fill is cleared instead.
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

        // Equal prices show one price; otherwise the discounted price appears next to the
        // original. For example, price 5000 and discount_price 3300 show 3,300 and 5,000, since
        // "n0" adds group separators and no decimals.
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
        
        // The first-purchase bonus badge shows only while the item offers one and its
        // purchase_count is 0 or less.
        if(marketItem.initial_bonus && marketItem.purchase_count <= 0)
        {
            initBonus.SetActive(true);
        }
        else 
        {
            initBonus.SetActive(false);
        }

        // A positive purchase_limit caps purchases, and the remaining count is the limit minus
        // purchases made. For example, limit 3 with 1 bought shows 2, and 0 or below switches to
        // the unavailable state. A limit of 0 or less is shown as unlimited and always available.
        if(marketItem.purchase_limit > 0)
        {
            purchaseLabelWithLimit.SetActive(true);
            purchaseLabelWithoutLimit.SetActive(false);
            purchaseLabelLimit.SetTextByKey("CashShop_Common_Remain", (marketItem.purchase_limit - marketItem.purchase_count).ToString());
            if(marketItem.purchase_limit - marketItem.purchase_count <= 0)
            {
                purchaseAvailable.SetActive(false);
                purchaseUnavailable.SetActive(true);    
            }
            else 
            {
                purchaseAvailable.SetActive(true);
                purchaseUnavailable.SetActive(false);
            }
        }
        else 
        {
            purchaseLabelWithLimit.SetActive(false);
            purchaseLabelWithoutLimit.SetActive(true);
            purchaseAvailable.SetActive(true);
            purchaseUnavailable.SetActive(false);
        }
    }
    
    /// <summary>
    /// A card that is disabled drops its icon texture.
    /// </summary>
    void OnDisable()
    {
        itemTex.mainTexture = null;
    }
}
