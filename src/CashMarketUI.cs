/*
 * Drives the cash shop screen. Awake builds one card for each market item from one of three
 * prefabs, chosen by the item's tab, and places all cards under a grid. Every open, restore or tab
 * change then shows only the current tab's cards, refilled with current data and reordered, and
 * makes the grid reposition. The public tab field carries the selected category between the tab
 * handlers and OpenMarketUI. The screen also fills the VIP level and progress display and attaches
 * a shared description popup to a given card.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class CashMarketUI : MonoBehaviour
{
    [SerializeField]
    private CashMarketItemBox CaratBox;
    [SerializeField]
    private CashMarketItemBox PackageBox;
    [SerializeField]
    private CashMarketItemBox SubscriptBox;
    [SerializeField]
    private TabControllerUI tabUI;
    

    [SerializeField]
    private UIGrid itemGrid;
    [SerializeField]
    private UIScrollView scoll;

    [SerializeField]
    private GameObject descGO;
    [SerializeField]
    private UILabel descLabel;

    [SerializeField]
    private UILabel VipLevel;
    [SerializeField]
    private UILabel RequireVipPoint;
    [SerializeField]
    private UILabel CurrentVipPoint;
    [SerializeField]
    private UIProgressBar vipPoint;


    /// <summary>
    /// This is the list returned by the item store in Awake, and its order sets card order on the
    /// non-recommended tabs.
    /// </summary>
    private List<TELRIVIO.CashMarketItems.MarketItem> itemsInfos;

    /// <summary>
    /// Holds the cards created in Awake, one for each entry in itemsInfos; SettingGoods replaces it
    /// with sorted copies.
    /// </summary>
    private List<CashMarketItemBox> ItemObjects;

    /// <summary>
    /// The selected category starts as recomended, which is what the first OpenMarketUI call in
    /// Awake shows.
    /// </summary>
    public TELRIVIO.CashMarketItems.MarketItem.GoodsType tab = TELRIVIO.CashMarketItems.MarketItem.GoodsType.recomended;

    public void OpenMarketUI()
    {
        SetVipInfo();
        SettingGoods(tab);
    }

    public void OnCaratTabSelect()
    {
        tab = TELRIVIO.CashMarketItems.MarketItem.GoodsType.carat;
        // tabUIs indexes do not follow the enum order; for example, carat is enum value 0 but tab
        // index 2, so each handler pairs them by hand.
        tabUI.ChanageTab(tabUI.tabUIs[2]);
        OpenMarketUI();
    }

    public void OnPreminumTabSelect()
    {
        tab = TELRIVIO.CashMarketItems.MarketItem.GoodsType.premium;
        tabUI.ChanageTab(tabUI.tabUIs[3]);
        OpenMarketUI();
    }

    public void OnPcakgeTabSelect()
    {
        tab = TELRIVIO.CashMarketItems.MarketItem.GoodsType.package;
        tabUI.ChanageTab(tabUI.tabUIs[1]);
        OpenMarketUI();
    }

    public void OnRecommendTabSelect()
    {
        tab = TELRIVIO.CashMarketItems.MarketItem.GoodsType.recomended;
        tabUI.ChanageTab(tabUI.tabUIs[0]);
        OpenMarketUI();
    }

    void SettingGoods(TELRIVIO.CashMarketItems.MarketItem.GoodsType goodtype)
    {
        // Recommended cards are sorted by descending position in the recommended id list, and ids
        // missing from it get -1 and go last. Each match is then moved to first sibling in turn.
        // For example, with recommended [7,4] the sort gives 4, then 7; moving 4 and then 7 to the
        // front leaves 7 above 4 in the grid. The sale-date check is not applied on this tab.
        if(goodtype == TELRIVIO.CashMarketItems.MarketItem.GoodsType.recomended)
        {
            for(int i=0;i<ItemObjects.Count;i++)
            {
                ItemObjects = ItemObjects.OrderByDescending(it => Singleton<TELRIVIO.CashMarketItems>.GetInstance.recommended.IndexOf(it.marketItem.id)).ToList();
            }

             for(int i=0;i<ItemObjects.Count;i++)
             {
                if(Singleton<TELRIVIO.CashMarketItems>.GetInstance.recommended.Contains(ItemObjects[i].marketItem.id))
                {
                    ItemObjects[i].transform.SetAsFirstSibling();
                    // Each shown card is refilled from the store's current item so purchase counts
                    // and limits are current.
                    ItemObjects[i].SetGoodsItem(Singleton<TELRIVIO.CashMarketItems>.GetInstance.FindMarketItem(ItemObjects[i].marketItem.id));
                    ItemObjects[i].gameObject.SetActive(true);
                }
                else 
                {
                    ItemObjects[i].gameObject.SetActive(false);
                }
             }
        }
        else 
        {
            for(int i=0;i<ItemObjects.Count;i++)
            {
                // Sorting by descending index in itemsInfos and then moving each match to first
                // sibling leaves the shown cards in itemsInfos order.
                ItemObjects = ItemObjects.OrderByDescending(it => itemsInfos.IndexOf(it.marketItem)).ToList();
            }

            for(int i=0;i<ItemObjects.Count;i++)
            {
                // A card shows only if its item belongs to the selected tab and is inside its sale
                // window.
                if(ItemObjects[i].marketItem.tab_index == goodtype && ItemObjects[i].marketItem.CheckSellbydate())
                {
                    ItemObjects[i].SetGoodsItem(Singleton<TELRIVIO.CashMarketItems>.GetInstance.FindMarketItem(ItemObjects[i].marketItem.id));
                    ItemObjects[i].transform.SetAsFirstSibling();
                    ItemObjects[i].gameObject.SetActive(true);
                }
                else 
                {
                    ItemObjects[i].gameObject.SetActive(false);
                }
            }
        }

       // The grid is flagged to reposition, and once it does, the scroll view position is reset.
       itemGrid.onReposition = scoll.ResetPosition;
       itemGrid.repositionNow = true;
    }

    void Awake()
    {
        itemsInfos = Singleton<TELRIVIO.CashMarketItems>.GetInstance.GetMarketItems();
        ItemObjects = new List<CashMarketItemBox>();

        for(int i=0;i<itemsInfos.Count;i++ )
        {
            CashMarketItemBox obj = null;
            switch(itemsInfos[i].tab_index)
            {
                case TELRIVIO.CashMarketItems.MarketItem.GoodsType.carat:
                    obj = Instantiate<CashMarketItemBox>(CaratBox);
                    break;
                case TELRIVIO.CashMarketItems.MarketItem.GoodsType.package:
                    obj = Instantiate<CashMarketItemBox>(PackageBox);
                    break;
                case TELRIVIO.CashMarketItems.MarketItem.GoodsType.premium:
                    obj = Instantiate<CashMarketItemBox>(SubscriptBox);
                    break;
            }
            // Each card goes under the grid at unit scale and starts hidden; SettingGoods decides
            // later which cards to show.
            obj.transform.parent = itemGrid.transform;
            obj.transform.localScale = Vector3.one;
            obj.gameObject.SetActive(false);
            obj.SetGoodsItem(itemsInfos[i]);
            ItemObjects.Add(obj);
        }

        // OpenMarketUI and the page-view log are added to the open event, and the log also runs on
        // re-view. Assigning onRestoreUI replaces any earlier restore handler with OpenMarketUI
        // alone.
        GetComponent<UIView>().onOpenUI += OpenMarketUI;
        GetComponent<UIView>().onOpenUI += SendGA;
		GetComponent<UIView>().onReViewUI += SendGA;
        GetComponent<UIView>().onRestoreUI = OpenMarketUI;
        OpenMarketUI();
        SendGA();
    }
	private void SendGA(){
		Singleton<GoogleAnalyticsLog>.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.cashmarket);
	}
    public void OpenDescription(string desc, Transform parent)
    {
        descGO.SetActive(true);
        descGO.transform.SetParent(parent);
        descGO.transform.localScale = Vector3.one;
        // The popup is reparented onto the given card and placed at a fixed local offset from it.
        descGO.transform.localPosition = new Vector3(175,-5);
        descLabel.text = desc;
    }

    public void CloseDescription()
    {
        descGO.SetActive(false);
    }

    public void SetVipInfo()
    {
        VipLevel.text = MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel.ToString();
        // At or above the top VIP level the bar is full and shows "max". Otherwise it shows points
        // toward the next level's exp; for example, 300 of 500 shows "300/500", 200 required and a
        // bar at 0.6.
        if(MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel >= Singleton<TELRIVIO.VIPLevelInfo>.GetInstance.GetMaxVIPLevel())
        {
            vipPoint.value = 1;
            CurrentVipPoint.text = "max";
            RequireVipPoint.text = "0";
        }
        else 
        {
            var pExp = MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPPoint;
            var nExp = Singleton<TELRIVIO.VIPLevelInfo>.GetInstance.GetExp(MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel + 1);
            RequireVipPoint.text = (nExp -pExp).ToString();
            CurrentVipPoint.text = pExp.ToString() + "/" + nExp.ToString();
            vipPoint.value = (float)(pExp) /(float)(nExp); 
        
        }
       
    }

    public void OpenVIPBenfit()
    {
        var popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.vip_benefit);
        popup.GetComponent<UIView>().OpenUI();
    }

    void OnDestroy()
    {
        ItemObjects = null;
    }
}
