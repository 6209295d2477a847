/*
 * Shows one shop goods entry (title, description, icon and price). For limited or free goods it
 * also shows a remaining-count label and a countdown until the goods can be bought or claimed
 * again. IniItem stores the market type and goods ID, fills the fixed labels, and through
 * SetSpecialGoods calls ResetUI. ResetUI reads the purchase record from MarketManager, works out
 * an expiry time, and then either clears the countdown or starts the ActiveTimer coroutine. The
 * cooltime flag is set by ResetUI and cleared when the timer ends; onClick uses it to decide
 * whether free goods skip the currency check and whether a click on limited goods is ignored.
 */
using System;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using LitJson;
using TELRIVIO;
using DarkTonic.MasterAudio;

public class MarketItemBox : MonoBehaviour 
{
    public UILabel goodsName;
    public UITexture iconTex;
    public UILabel goodsDesc;
    public GameObject limitUIObject;
    public UILabel limitCount;
    public UILabel remainTimeUI;
    public UISprite currencyType;
    public UILabel currencyAmount;
    public GameObject DetailPopupUI;
    /// <summary>
    /// Set by IniItem. ResetUI, ActiveTimer and onClick look the goods and the record up again by
    /// this pair, so IniItem must run before any of them.
    /// </summary>
    private TELRIVIO.MarketInfo.MarketType _marketType;
    private string _goodsID;

    /// <summary>
    /// True while a countdown is running.
    /// </summary>
    private bool cooltime = false;

    //초기화 메서드
    public void IniItem(TELRIVIO.MarketInfo.MarketType marketType,string goodsID)
    {
        this._marketType = marketType;
        this._goodsID = goodsID;
        var marketitem = Singleton<TELRIVIO.MarketInfo>.GetInstance.GetMarketGoods(marketType, goodsID);

        goodsName.text = marketitem.title;
        goodsDesc.text = marketitem.desc;
        IconLoader.ICON iconType = IconLoader.GetIconType(marketitem.iconType);
        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(iconType, marketitem.iconValue, iconTex);
        currencyType.spriteName = marketitem.price_icon_type;
        currencyAmount.text = marketitem.price_amount.ToString();

        SetSpecialGoods(marketitem);
    }

    public void ResetUI()
    {
        // Stops a countdown left from an earlier call, so only one ActiveTimer writes to
        // remainTimeUI.
        this.StopAllCoroutines();
        var item = Singleton<TELRIVIO.MarketInfo>.GetInstance.GetMarketGoods(_marketType, _goodsID);

        // Normal goods have their limit UI hidden by SetSpecialGoods, so no count or timer is
        // needed.
        if (item.sellType == MarketInfo.MarketSellingType.normalItem)
            return;


        var record = MonoSingletonWithCreate<MarketManager>.GetInstance.GetPurcahseRecord(_marketType, _goodsID);   
        // DateTime(0) is earlier than any current time, so goods with no purchase record count as
        // available at once.
        DateTime expire_ts = new DateTime(0);

        // With no record, the full buyCount is shown as remaining.
        int count = item.buyCount;

        if (record != null)
        {
            if (item.sellType == MarketInfo.MarketSellingType.limiteItem)
            {
                // For limited goods the server's expire_ts, in milliseconds since the Unix epoch,
                // decides when stock returns.
                expire_ts = PlayRecords.UnixEpoch.AddMilliseconds(record.expire_ts);
            }
            else
            {
                // While purchases remain, the next one unlocks buyCoolTime minutes after the last
                // purchase. For example, last_updated 10:00 with a cooltime of 30 gives 10:30.
                // Once all purchases are used, the server's expire_ts is used instead.
                if (record.count < item.buyCount)
                {
                    expire_ts = SJTimer.ParseDateTime(record.last_updated).AddMinutes(item.buyCoolTime);
                }
                else
                {
                    expire_ts = PlayRecords.UnixEpoch.AddMilliseconds(record.expire_ts);
                }
            }
            // For example, buyCount 3 with record.count 1 shows "2/3".
            count = item.buyCount - record.count;
        }
        
        limitCount.text = string.Format("{0}/{1}", count, item.buyCount);
        currencyAmount.text = item.price_amount.ToString();

        if (expire_ts <= MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime)
        {
            cooltime = false;
            remainTimeUI.text = string.Empty;
            if (item.sellType == MarketInfo.MarketSellingType.freeItem)
            {
                // Free goods that are available show the localized free text in place of the
                // price.
                currencyAmount.text = Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Home_Shop_Free");
            }
        }
        else
        {
            cooltime = true;
            StartCoroutine(ActiveTimer(expire_ts - MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime));
        }
    }

    /// <summary>
    /// Hides the limit UI for normal goods. Otherwise it shows the UI, sets the two title labels to
    /// the texts for the sell type, and calls ResetUI to fill in the count and timer.
    /// </summary>
    private void SetSpecialGoods(MarketInfo.MartketItem marketItem)
    {
        if (marketItem.sellType == MarketInfo.MarketSellingType.normalItem)
        {
            limitUIObject.SetActive(false);
            return;
        }       
        limitUIObject.SetActive(true);
        var locale = Singleton<TELRIVIO.Locale>.GetInstance;

        if (marketItem.sellType == MarketInfo.MarketSellingType.limiteItem)
        {
            // The child paths "sellCount/Title" and "nextTime/Title" must exist under
            // limitUIObject.
            var title = limitUIObject.transform.Find("sellCount/Title").GetComponent<UILabel>();
            title.text = locale.GetValue("Home_Shop_PurchaseLimit");
            title = limitUIObject.transform.Find("nextTime/Title").GetComponent<UILabel>();
            title.text = locale.GetValue("Home_Shop_StockCount");
        }
        else if (marketItem.sellType == MarketInfo.MarketSellingType.freeItem)
        {
            var title = limitUIObject.transform.Find("sellCount/Title").GetComponent<UILabel>();
            title.text = locale.GetValue("Home_Shop_AvailableFree");
            title = limitUIObject.transform.Find("nextTime/Title").GetComponent<UILabel>();
            title.text = locale.GetValue("Home_Shop_FreeCount");
        }
        ResetUI();
    }

    /// <summary>
    /// Counts down in two phases. With hours above zero it shows "Xh Ym", waits out the leftover
    /// seconds and milliseconds, then updates once a minute. When hours drops below zero, that loop
    /// breaks with minutes at 59 and seconds at 60, and the per-second loop takes over.
    /// </summary>
    private IEnumerator ActiveTimer(TimeSpan remainTime)
    {       
        int hours = remainTime.Hours;
        int minutes = remainTime.Minutes;
        int seconds = remainTime.Seconds;
        // The fractional second as a float, for example 450 ms gives 0.45.
        float millisecons = remainTime.Milliseconds / 1000f;

        if (hours > 0)
        {
            remainTimeUI.text = string.Format("{0}h {1}m", hours, minutes);
            // Waiting out the odd seconds first makes the following 60-second waits line up with
            // minute changes.
            yield return new WaitForSeconds(seconds + millisecons);
            while (true)
            {
                --minutes;

                if (minutes == -1)
                {
                    --hours;
                    minutes = 59;

                    if (hours == -1)
                    {
                        seconds = 60;
                        break;
                    }
                }

                remainTimeUI.text = string.Format("{0}h {1}m", hours, minutes);
                yield return new WaitForSeconds(60);
            }
        }
        else
        {
            remainTimeUI.text = string.Format("{0}m {1}s", minutes, seconds);
            // Waits out the fraction, so the 1-second ticks below line up with whole seconds.
            yield return new WaitForSeconds(millisecons);
        }

        while (true)
        {
            // Borrows a minute when seconds reaches -1. The loop ends when minutes drops below
            // zero, after "0m 0s" has been shown for one second.
            --seconds;

            if (seconds == -1)
            {
                --minutes;
                seconds = 59;

                if (minutes == -1)
                {
                    break;
                }
            }

            remainTimeUI.text = string.Format("{0}m {1}s", minutes, seconds);
            yield return new WaitForSeconds(1);
        }

        // The countdown is over, so the label is cleared and clicks act as available again.
        remainTimeUI.text = string.Empty;
        cooltime = false;
        //스테이지 전환시 팝업을 껏다가 다시 키면 여기 update메서드가 안돌아가서 강제로 컨텍스트 리셋
        MarketManager.PurchaseRecord record = MonoSingletonWithCreate<MarketManager>.GetInstance.GetPurcahseRecord(_marketType, _goodsID);
        var item = Singleton<TELRIVIO.MarketInfo>.GetInstance.GetMarketGoods(_marketType, _goodsID);
        // GetPurcahseRecord returns the stored record object, so zeroing count here changes what
        // ResetUI and CheckTresureHighLight read until the server sends a new record.
        if (record.count >= item.buyCount) { record.count = 0; }
    }

    //구매버튼 눌러서 상세구입 팝업띄우기까지의 프로세스
    //1. Detail팝업 Active
    //2. 해당 item 정보세팅
    public void onClick()
    {
        MarketInfo Minfo = Singleton<TELRIVIO.MarketInfo>.GetInstance;
        var item = Minfo.GetMarketGoods(_marketType, _goodsID);

        //무료, 한정 관련 예외처리
        bool FreeEvent = false;
        // Free goods out of cooldown are claimed without a currency check. Free goods in cooldown
        // fall through to the normal currency check. Limited goods in cooldown ignore the click.
        if (item.sellType == MarketInfo.MarketSellingType.freeItem)
        {
            if (!cooltime)
            { FreeEvent = true; }
        }
        else if (item.sellType == MarketInfo.MarketSellingType.limiteItem)
        {
            if (cooltime)
            { return; }
        }
        
        //재화체크후 구입 팝업 열어줌
        var context = MonoSingletonWithCreate<PlayerContext>.GetInstance;
        // Any price type other than "Gold" gets the carat popup.
        if (!FreeEvent && !context.IsEnoughCurrency(item.price_icon_type, item.price_amount))
        {
            if (item.price_icon_type == "Gold")
            {
                PopupUI popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
                popup.RequireGoldPopup(item.price_amount);
            }
            else
            {
                PopupUI popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
                popup.RequireCaratPopup(item.price_amount);
            }
            return;
        }
        
        DetailPopupUI.SetActive(true);
        var script = DetailPopupUI.GetComponent<DetailGoodsUI>();
        // Passes this box, so the detail popup receives a reference to it along with the goods
        // key.
        script.SetUI(_marketType, _goodsID,this);
    }
}
