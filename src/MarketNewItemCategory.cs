/*
 * Runs one treasure-shop category: a free-claim button with a cooldown countdown, plus buy-one and
 * buy-ten buttons with prices. Init reads the two paid prices and works out from MarketManager's
 * record when the free goods can next be claimed. It then either turns the claim button on or
 * starts ActiveTimer, which counts RemainTime down and re-checks availability at zero. The click
 * handlers check the cooldown or the player's currency before Purchase sends a "purchase" request.
 * On Success the reward goes to Master, the returned record is merged into MarketManager, and Init
 * runs again to refresh the view.
 */
using System.Collections;
using UnityEngine;
using LitJson;
using TELRIVIO;
using DarkTonic.MasterAudio;

public class MarketNewItemCategory : MonoBehaviour
{
    public GameObject acquireButtonOn;
    public GameObject acquireButtonOff;
    public UILabel acquireDesc;

    /// <summary>
    /// Goods ID of the free-claim item; itemName1x and itemName10x are the paid goods IDs.
    /// </summary>
    public string itemNameAcquire;

    public string itemName1x;
    public string itemName10x;
    public UISprite currencyType1x;
    public UILabel currencyAmount1x;
    public UISprite currencyType10x;
    public UILabel currencyAmount10x;

    private Coroutine TimerCoroutine;
    public MarketNewUI Master;

    /// <summary>
    /// When set, its id goes into the purchase request as fixed_reward_id.
    /// </summary>
    public MarketFixedReward Fixed;

    /// <summary>
    /// NextTime is when the free goods can next be claimed. RemainTime is the countdown that
    /// ActiveTimer decrements and OnApplicationPause recomputes.
    /// </summary>
    System.DateTime NextTime;
    System.TimeSpan RemainTime;

    public void Init()
    {
        var marketItem = Singleton<MarketInfo>.GetInstance.GetMarketGoods(MarketInfo.MarketType.treasure, itemNameAcquire);

        var defaultInfo = Singleton<MarketInfo>.GetInstance.GetMarketGoods(MarketInfo.MarketType.treasure, itemName1x);
        currencyType1x.spriteName = defaultInfo.price_icon_type;
        currencyAmount1x.text = defaultInfo.price_amount.ToString();

        var lowTempInfo = Singleton<MarketInfo>.GetInstance.GetMarketGoods(MarketInfo.MarketType.treasure, itemName10x);
        currencyType10x.spriteName = lowTempInfo.price_icon_type;
        currencyAmount10x.text = lowTempInfo.price_amount.ToString();

        // Init runs again after each successful purchase, so the old countdown is stopped first to
        // avoid two coroutines writing acquireDesc.
        if (TimerCoroutine != null)
        {
            StopCoroutine(TimerCoroutine);
        }
        var marketManager = MonoSingletonWithCreate<MarketManager>.GetInstance;
        var record = marketManager.GetPurcahseRecord(MarketInfo.MarketType.treasure, itemNameAcquire);
        int count = GetRemainCount(itemNameAcquire);
        NextTime = GetNextTime(itemNameAcquire);
        currencyAmount1x.text = defaultInfo.price_amount.ToString();
        currencyAmount10x.text = lowTempInfo.price_amount.ToString();

        // GetNextTime returns DateTime(0) when there is no record, which always counts as
        // available.
        if (NextTime <= MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime)
        {
            var locale = Singleton<Locale>.GetInstance;
            // For example, buyCount 5 with 2 used shows "<free text> : 3/5".
            acquireDesc.text = string.Format("{0} : {1}/{2}", locale.GetValue("Home_Shop_AvailableFree"), count, marketItem.buyCount);
            acquireButtonOn.SetActive(true);
            acquireButtonOff.SetActive(false);
        }
        else
        {
            acquireButtonOn.SetActive(false);
            acquireButtonOff.SetActive(true);
            RemainTime = NextTime - MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
            TimerCoroutine = StartCoroutine(ActiveTimer());
        }
    }

    /// <summary>
    /// With no record the full buyCount remains; otherwise it is buyCount minus the purchases used.
    /// </summary>
    int GetRemainCount(string itemName)
    {
        var marketManager = MonoSingletonWithCreate<MarketManager>.GetInstance;
        var record = marketManager.GetPurcahseRecord(MarketInfo.MarketType.treasure, itemName);
        MarketInfo.MartketItem item = Singleton<MarketInfo>.GetInstance.GetMarketGoods(MarketInfo.MarketType.treasure, itemName);
        if (record == null)
        {
            return item.buyCount;
        }

        return item.buyCount - record.count;
    }

    /// <summary>
    /// Follows the same rule as MarketItemBox.ResetUI. While purchases remain, the next claim comes
    /// buyCoolTime minutes after last_updated. Once all are used, it comes at the server's
    /// expire_ts in milliseconds since the Unix epoch.
    /// </summary>
    System.DateTime GetNextTime(string itemName)
    {
        var marketManager = MonoSingletonWithCreate<MarketManager>.GetInstance;
        var record = marketManager.GetPurcahseRecord(MarketInfo.MarketType.treasure, itemName);
        MarketInfo.MartketItem item = Singleton<MarketInfo>.GetInstance.GetMarketGoods(MarketInfo.MarketType.treasure, itemName);

        if (record == null)
        {
            return new System.DateTime(0);
        }

        if (record.count < item.buyCount)
        {
            return SJTimer.ParseDateTime(record.last_updated).AddMinutes(item.buyCoolTime);
        }

        return PlayRecords.UnixEpoch.AddMilliseconds(record.expire_ts);
    }

    /// <summary>
    /// The step size shrinks as time runs out. With days left it shows days and hours and steps an
    /// hour; with hours left it shows hours and minutes and steps a minute; otherwise it steps a
    /// second. For example, 2h 30m 15s shows "2h 30m", waits 60 s and becomes 2h 29m 15s.
    /// </summary>
    IEnumerator ActiveTimer()
    {
        while (true)
        {
            if (RemainTime.TotalSeconds <= 0)
            {
                break;
            }

            if (RemainTime.Days > 0)
            {
                acquireDesc.text = string.Format("{0}{1} {2}{3}", RemainTime.Days, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Day"), RemainTime.Hours, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Hour"));
                yield return new WaitForSeconds((float)System.TimeSpan.FromHours(1).TotalSeconds);
                RemainTime = RemainTime.Subtract(System.TimeSpan.FromHours(1));
            }
            else if (RemainTime.Hours > 0)
            {
                acquireDesc.text = string.Format("{0}{1} {2}{3}", RemainTime.Hours, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Hour"), RemainTime.Minutes, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Minute"));
                yield return new WaitForSeconds((float)System.TimeSpan.FromMinutes(1).TotalSeconds);
                RemainTime = RemainTime.Subtract(System.TimeSpan.FromMinutes(1));
            }
            else if (RemainTime.Minutes > 0)
            {
                acquireDesc.text = string.Format("{0}{1} {2}{3}", RemainTime.Minutes, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Minute"), RemainTime.Seconds, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Second"));
                yield return new WaitForSeconds((float)System.TimeSpan.FromSeconds(1).TotalSeconds);
                RemainTime = RemainTime.Subtract(System.TimeSpan.FromSeconds(1));
            }
            else
            {
                acquireDesc.text = string.Format("{0}{1}", RemainTime.Seconds, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Second"));
                yield return new WaitForSeconds((float)System.TimeSpan.FromSeconds(1).TotalSeconds);
                RemainTime = RemainTime.Subtract(System.TimeSpan.FromSeconds(1));
            }
        }

        // Availability is recomputed from the current record. If the time is still ahead, the
        // button stays off and no new timer is started here.
        var marketItemAc = Singleton<MarketInfo>.GetInstance.GetMarketGoods(MarketInfo.MarketType.treasure, itemNameAcquire);
        var locale = Singleton<Locale>.GetInstance;
        int count = GetRemainCount(itemNameAcquire);
        System.DateTime nextTime = GetNextTime(itemNameAcquire);
        if (nextTime <= MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime)
        {
            acquireDesc.text = string.Format("{0} : {1}/{2}", locale.GetValue("Home_Shop_AvailableFree"), count, marketItemAc.buyCount);
            acquireButtonOn.SetActive(true);
            acquireButtonOff.SetActive(false);
        }
        else
        {
            acquireButtonOn.SetActive(false);
            acquireButtonOff.SetActive(true);
        }
    }


    /// <summary>
    /// Rebuilds RemainTime from NextTime and the current time, so time that passed while the app
    /// was paused is taken off. Unity calls this on both pause and resume, and any running
    /// ActiveTimer continues from the corrected value.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        RemainTime = NextTime - MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
        // When the time has already passed, the label is left as it is.
        if (RemainTime.TotalSeconds <= 0)
        {
            return;
        }

        if (RemainTime.Days > 0)
        {
            acquireDesc.text = string.Format("{0}{1} {2}{3}", RemainTime.Days, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Day"), RemainTime.Hours, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Hour"));
        }
        else if (RemainTime.Hours > 0)
        {
            acquireDesc.text = string.Format("{0}{1} {2}{3}", RemainTime.Hours, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Hour"), RemainTime.Minutes, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Minute"));
        }
        else if (RemainTime.Minutes > 0)
        {
            acquireDesc.text = string.Format("{0}{1} {2}{3}", RemainTime.Minutes, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Minute"), RemainTime.Seconds, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Second"));
        }
        else
        {
            acquireDesc.text = string.Format("{0}{1}", RemainTime.Seconds, Singleton<Locale>.GetInstance.GetValue("Common_Unit_Second"));
        }
    }

    private void Purchase(MarketInfo.MarketType marketType, string itemName)
    {
        // The request names the market by its enum name and the goods by ID.
        JsonData data = new JsonData();
        data["market_type"] = marketType.ToString();
        data["product_id"] = itemName;

        if (Fixed != null)
        {
            data["fixed_reward_id"] = Fixed.id;
        }

        NetworkManager networkManager = MonoSingletonWithCreate<NetworkManager>.GetInstance;
        networkManager.RequestProtocol2("purchase", data, Success, Fail, true, true);
    }

    private void Success(JsonData response)
    {
        MasterAudio.PlaySound("Sound_Button_Buy_Item");
        Master.SetReward(response["reward"]);
        // The response may have no purchase_record; then the local records are left unchanged.
        if (response["purchase_record"] != null)
        {
            MonoSingletonWithCreate<MarketManager>.GetInstance.Purchase(response["purchase_record"]);
        }
        // Re-running Init refreshes prices, the count and the countdown from the updated records.
        Init();
    }

    private void Fail(string msg)
    {
        // A failed request is only logged, and the view is not changed.
        Debug.Log(msg);
    }

    public void onClickAcquire()
    {
        System.DateTime nextTime = GetNextTime(itemNameAcquire);

        // Clicks before the free goods become available are ignored.
        if (nextTime > MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime)
        {
            return;
        }

        Purchase(MarketInfo.MarketType.treasure, itemNameAcquire);
    }

    public void onClickBuyOne()
    {
        var playerContext = MonoSingletonWithCreate<PlayerContext>.GetInstance;
        var marketItem = Singleton<MarketInfo>.GetInstance.GetMarketGoods(MarketInfo.MarketType.treasure, itemName1x);
        // If the player cannot pay, a popup for the missing currency is shown instead: "Gold" gets
        // the gold popup and any other type gets the carat popup.
        if (!playerContext.IsEnoughCurrency(marketItem.price_icon_type, marketItem.price_amount))
        {
            if (marketItem.price_icon_type == "Gold")
            {
                PopupUI popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
                popup.RequireGoldPopup(marketItem.price_amount);
            }
            else
            {
                PopupUI popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
                popup.RequireCaratPopup(marketItem.price_amount);
            }
            return;
        }

        // Records a log event for the single purchase before the request is sent.
        Singleton<GoogleAnalyticsLog>.GetInstance.Treasureshop01(marketItem);

        Purchase(MarketInfo.MarketType.treasure, itemName1x);
    }

    /// <summary>
    /// Same flow as onClickBuyOne, but for the itemName10x goods.
    /// </summary>
    public void onClickBuyTen()
    {
        var playerContext = MonoSingletonWithCreate<PlayerContext>.GetInstance;
        var marketItem = Singleton<MarketInfo>.GetInstance.GetMarketGoods(MarketInfo.MarketType.treasure, itemName10x);
        if (!playerContext.IsEnoughCurrency(marketItem.price_icon_type, marketItem.price_amount))
        {
            if (marketItem.price_icon_type == "Gold")
            {
                PopupUI popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
                popup.RequireGoldPopup(marketItem.price_amount);
            }
            else
            {
                PopupUI popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
                popup.RequireCaratPopup(marketItem.price_amount);
            }
            return;
        }

        Singleton<GoogleAnalyticsLog>.GetInstance.Treasureshop10(marketItem);

        Purchase(MarketInfo.MarketType.treasure, itemName10x);
    }
}
