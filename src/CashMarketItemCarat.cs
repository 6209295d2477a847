/*
 * Fills one cash-shop tile from a CashMarketItems.MarketItem. It picks the layout with or without
 * a subtitle, loads the icon and shows or hides the description. It shows a single price or a
 * discounted price next to the original, and adds the first-purchase bonus badge and the
 * remaining-purchase counter. Purchase gating itself is inherited from CashMarketItemBox.
 */
using UnityEngine;
using LitJson;
using TELRIVIO;

public class CashMarketItemCarat : CashMarketItemBox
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

    public override void SetGoodsItem( CashMarketItems.MarketItem item) {
        marketItem = item;
        // The description button is always hidden for this tile type.
        descBtn.gameObject.SetActive(false);

        // name and sub title
        if (item.sub_title != null) {
            titleWithSub.transform.parent.gameObject.SetActive(true);
            titleWithoutSub.transform.parent.gameObject.SetActive(false);
            titleWithSub.text = marketItem.name;
            subTitle.text = marketItem.sub_title;
        } else {
            titleWithSub.transform.parent.gameObject.SetActive(false);
            titleWithoutSub.transform.parent.gameObject.SetActive(true);
            titleWithoutSub.text = marketItem.name;
        }

        // icon texture
        if (string.IsNullOrEmpty(marketItem.image_value) == false) {
            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MARKET, marketItem.image_value, itemTex);
        } else {
            itemTex.mainTexture = null;
        }

        // description
        if (string.IsNullOrEmpty(marketItem.description) == false) {
            detail.transform.parent.gameObject.SetActive(true);
            detail.text = marketItem.description;
        } else {
            detail.transform.parent.gameObject.SetActive(false);
        }

        // price
        if (marketItem.price == marketItem.discount_price) {
            costWithoutDiscount.transform.parent.gameObject.SetActive(true);
            costWithDiscount.transform.parent.gameObject.SetActive(false);
            costWithoutDiscount.text = "￦ " + marketItem.discount_price.ToString("n0");
        } else {
            costWithoutDiscount.transform.parent.gameObject.SetActive(false);
            costWithDiscount.transform.parent.gameObject.SetActive(true);
            costWithDiscount.text = "￦ " + marketItem.discount_price.ToString("n0");
            costBeforeDiscount.text = "￦ " + marketItem.price.ToString("n0");
        }

        // first bonus
        if (marketItem.initial_bonus == true && marketItem.purchase_count <= 0) {
            initBonus.SetActive(true);
        } else {
            initBonus.SetActive(false);
        }

        // purchase limit count label
        if (marketItem.purchase_limit > 0) {
            purchaseLabelWithLimit.SetActive(true);
            purchaseLabelWithoutLimit.SetActive(false);
            purchaseLabelLimit.SetTextByKey("CashShop_Common_Remain", new string[] { (marketItem.purchase_limit - marketItem.purchase_count).ToString( ) });
            if (marketItem.purchase_limit - marketItem.purchase_count <= 0) {
                purchaseAvailable.SetActive(false);
                purchaseUnavailable.SetActive(true);
            } else {
                purchaseAvailable.SetActive(true);
                purchaseUnavailable.SetActive(false);
            }
        } else {
            purchaseLabelWithLimit.SetActive(false);
            purchaseLabelWithoutLimit.SetActive(true);
            purchaseAvailable.SetActive(true);
            purchaseUnavailable.SetActive(false);
        }
    }

    /// <summary>
    /// Drops the icon texture whenever the tile is disabled.
    /// </summary>
    private void OnDisable() {
        itemTex.mainTexture = null;
    }


}
