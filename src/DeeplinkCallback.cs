/*
 * Handles deep link strings of the form command?key=value&key=value. It splits the command from
 * the query, puts the pairs into a table and opens the UI that the command names. Unknown commands
 * do nothing. Only the cash market and coupon commands read the table, for the tab and id keys.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class DeeplinkCallback : MonoBehaviour
{
    static Dictionary<string, int> ane;
    public void Callback(string arg)
    {
        // Example: "market_cash?tab=premium" gives command market_cash and table {tab: premium};
        // without a '?', the whole string is the command.
        int index = arg.IndexOf('?');

        bool hasParameter = true;
        if (index == -1) { hasParameter = false; }

        string commend;
        string parameter;
        Dictionary<string, string> paramTable = new Dictionary<string, string>();

        if (hasParameter)
        {
            commend = arg.Substring(0, index);
            parameter = arg.Substring(index + 1);
            string[] paramList = parameter.Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries); 
            for (int i = 0; i < paramList.Length; ++i)
            {
                // Each pair needs both a key and a value: "a=" splits into one part and is
                // skipped, and "a=b=c" keeps only a and b.
                string[] unit = paramList[i].Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (unit.Length < 2)
                    continue;
                // A repeated key makes Dictionary.Add throw ArgumentException, so the command is
                // not run.
                paramTable.Add(unit[0], unit[1]);
            }
        }
        else
        {
           commend = arg;
        }

        // Commands are compared exactly and case-sensitively.
        if (commend == "market_cash")
        {
            OpenCashMarketWithParam(paramTable);
        }
        else if (commend == "market_treasure")
        {
            MonoSingleton<UIFlow>.GetInstance.topUI.OpenTreasureMarket();
        }
        else if (commend == "arena")
        {
            MonoSingleton<UIFlow>.GetInstance.topUI.OpenArena();
        }
        else if (commend == "training")
        {
            MonoSingleton<UIFlow>.GetInstance.topUI.OpenTraining();
        }
        else if (commend == "coupon")
        {
            OpenCouponWithParam(paramTable);
        }
        else if (commend == "option")
        {
            MonoSingleton<UIFlow>.GetInstance.topUI.OpenOptionUI();
        }
    }

    void OpenCashMarketWithParam(Dictionary<string, string> param)
    {
        GameObject cashMarketUi = ViewContainer.GetViewUI(UIView.BaseViewName.market_cash);

        CashMarketUI cashMarketUiBase = cashMarketUi.GetComponent<CashMarketUI>();
        // The first time the view is activated, Unity runs Awake and OnEnable on its components,
        // so CashMarketUI is set up before OpenUI and the tab call below.
        cashMarketUi.SetActive(true);
        cashMarketUi.SetActive(false);
        cashMarketUi.GetComponent<UIView>().OpenUI();

        string tab;
        // With no tab key the package tab opens; an unrecognised tab value selects no tab at all.
        if (param.TryGetValue("tab", out tab))
        {
            switch (tab)
            {
                case "recommend":
                    cashMarketUiBase.OnRecommendTabSelect();
                    break;
                case "premium":
                    cashMarketUiBase.OnPreminumTabSelect();
                    break;
                case "carat":
                    cashMarketUiBase.OnCaratTabSelect();
                    break;
                case "package":
                    cashMarketUiBase.OnPcakgeTabSelect();
                    break;
                default:
                    break;
            }            
        }
        else
        {
            cashMarketUiBase.OnPcakgeTabSelect();
        }
    }

    void OpenCouponWithParam(Dictionary<string, string> param)
    {
        GameObject couponPopup = PopupContainer.GetPopupUI(UIView.OverlayViewName.coupon_popup);

        couponPopup.SetActive(true);
        couponPopup.SetActive(false);
        couponPopup.GetComponent<UIView>().OpenUI();

        string inputData;
        if(param.TryGetValue("id", out inputData))
        {
            // The id is written into the coupon input label found at this path; if the path is
            // missing, the popup opens without it.
            Transform find = couponPopup.transform.Find("uibox/Coupon/inputfeild/Label");
            if (find != null)
            {
                find.gameObject.GetComponent<UILabel>().text = inputData;
            }
        }
    }
}
