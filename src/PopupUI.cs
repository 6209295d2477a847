/*
 * Shows a single-button message popup and opens it through the UIView on the same GameObject. The
 * SetPopup family fills the text and drives the plain button under commonButtonGO. The SetCurrent
 * variants drive the cost button instead, which shows an amount and a currency sprite. Each setter
 * replaces that button's onClick list with a close delegate first and then appends the caller's
 * delegates, so closing comes first in execution order. The Require helpers compare a
 * PlayerContext balance with a cost and, when it falls short, reuse these setters to offer a way
 * to a purchase view.
 */
using UnityEngine;
using System.Collections.Generic;
using DarkTonic.MasterAudio;


public class PopupUI : MonoBehaviour
{
    /// <summary>
    /// Message label that every setter writes, either through a locale key or as literal text.
    /// </summary>
    public SJLabel popupText;
    /// <summary>
    /// Root of the plain button; each setter switches it against currentButtonGO so only one of the
    /// two buttons shows.
    /// </summary>
    public GameObject commonButtonGO;
    public SJLabel commonButtonText;
    public UIButton commonButton;

    /// <summary>
    /// Root of the cost button, shown only by SetCurrentPopup and SetCurrentDirectPopup.
    /// </summary>
    public GameObject currentButtonGO;
    public UILabel currentButtonText;
    public UISprite currentSprite;
    public UIButton currentButton;

    /// <summary>
    /// The value names are also used as sprite names through type.ToString(); LegoFusion has no
    /// size case, so its sprite keeps whatever width and height were last set.
    /// </summary>
    public enum currentType
    {
        Carat,
        Gold,
        LegoFusion
    }

    /// <summary>
    /// Requires a UIView on the same GameObject, otherwise the subscriptions throw; the direct call
    /// plays the open sound once at Awake, separately from the onOpenUI event.
    /// </summary>
    void Awake()
    {
        UIView uiView = GetComponent<UIView>();
        uiView.onOpenUI += this.PlayOpenSound;
        uiView.onRestoreUI += this.PlayOpenSound;
        uiView.onCloseUI += this.PlayCloseSound;
        uiView.onCacheUI += this.PlayCloseSound;

        PlayOpenSound();
    }

    void PlayOpenSound()
    {
        MasterAudio.PlaySound("Sound_Button_Back");
    }

    /// <summary>
    /// Uses the same sound name as PlayOpenSound, so opening and closing sound the same.
    /// </summary>
    void PlayCloseSound()
    {
        MasterAudio.PlaySound("Sound_Button_Back");
    }

    /// <summary>
    /// Only the common button's list is reset here; currentButton keeps its delegates until the
    /// next SetCurrent call replaces them.
    /// </summary>
    void OnDisable()
    {
        commonButton.onClick = new List<EventDelegate>();
    }

    /// <summary>
    /// btnEvents are appended with AddRange after the close delegate, so a null list throws once
    /// the list already holds the close delegate.
    /// </summary>
    public void SetPopup(string localeKey, string buttonTextKey, List<EventDelegate> btnEvents)
    {
        popupText.SetTextByKey(localeKey);

        commonButtonText.SetTextByKey(buttonTextKey);
        // Assigns a fresh list rather than clearing, so any list object previously assigned to
        // onClick is left untouched.
        commonButton.onClick = new List<EventDelegate>();
        commonButton.onClick.Add(new EventDelegate(this, "ClosePopup"));
        commonButton.onClick.AddRange(btnEvents);
        // The view is opened before the button roots are toggled.
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(true);
        currentButtonGO.SetActive(false);
    }

    public void SetPopup(string localeKey, string buttonTextKey, EventDelegate btnEvent)
    {
        popupText.SetTextByKey(localeKey);

        commonButtonText.SetTextByKey(buttonTextKey);
        commonButton.onClick = new List<EventDelegate>();
        commonButton.onClick.Add(new EventDelegate(this, "ClosePopup"));
        commonButton.onClick.Add(btnEvent);
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(true);
        currentButtonGO.SetActive(false);
    }

    /// <summary>
    /// Same as the single-delegate SetPopup, but the button closes through DirectClosePopup, which
    /// pops UIFlow instead of closing only this view.
    /// </summary>
    public void SetDirectPopupPopup(string localeKey, string buttonTextKey, EventDelegate btnEvent)
    {
        popupText.SetTextByKey(localeKey);

        commonButtonText.SetTextByKey(buttonTextKey);
        commonButton.onClick = new List<EventDelegate>();
        commonButton.onClick.Add(new EventDelegate(this, "DirectClosePopup"));
        commonButton.onClick.Add(btnEvent);
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(true);
        currentButtonGO.SetActive(false);
    }

    /// <summary>
    /// With no caller action the button only closes the popup.
    /// </summary>
    public void SetPopup(string localeKey, string buttonTextKey)
    {
        popupText.SetTextByKey(localeKey);

        commonButtonText.SetTextByKey(buttonTextKey);
        List<EventDelegate> temp = new List<EventDelegate>();
        temp.Add(new EventDelegate(this, "ClosePopup"));
        commonButton.onClick = temp;
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(true);
        currentButtonGO.SetActive(false);
    }

    /// <summary>
    /// Each flag chooses between a locale lookup and literal text for its own label; for example
    /// (msg, "Common_Button_Confirm", false, true) shows msg verbatim and localises the button
    /// caption.
    /// </summary>
    public void SetPopup(string text1, string text2, bool text1IsKey, bool text2IsKey)
    {
        if (text1IsKey)
            popupText.SetTextByKey(text1);
        else
            popupText.SetText(text1);

        if (text2IsKey)
            commonButtonText.SetTextByKey(text2);
        else
            commonButtonText.SetText(text2);

        List<EventDelegate> temp = new List<EventDelegate>();
        temp.Add(new EventDelegate(this, "ClosePopup"));
        commonButton.onClick = temp;

        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(true);
        currentButtonGO.SetActive(false);
    }

    public void SetPopup(string text1, string text2, EventDelegate btnEvent, bool text1IsKey, bool text2IsKey)
    {
        if (text1IsKey)
            popupText.SetTextByKey(text1);
        else
            popupText.SetText(text1);

        if (text2IsKey)
            commonButtonText.SetTextByKey(text2);
        else
            commonButtonText.SetText(text2);

        commonButton.onClick = new List<EventDelegate>();
        commonButton.onClick.Add(new EventDelegate(this, "ClosePopup"));
        commonButton.onClick.Add(btnEvent);

        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(true);
        currentButtonGO.SetActive(false);
    }

    /// <summary>
    /// The first argument is shown as literal text despite its name; only the button caption is
    /// localised.
    /// </summary>
    public void SetPopupByRawstring(string localeKey, string buttonTextKey)
    {
        popupText.SetText(localeKey);

        commonButtonText.SetTextByKey(buttonTextKey);
        List<EventDelegate> temp = new List<EventDelegate>();
        temp.Add(new EventDelegate(this, "ClosePopup"));
        commonButton.onClick = temp;
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(true);
        currentButtonGO.SetActive(false);
    }

    /// <summary>
    /// The close delegate goes into the new list before assignment and btnEvent is appended
    /// afterwards, giving the same order as the other overloads.
    /// </summary>
    public void SetPopupByRawstring(string popupMsg, string buttonTextKey, EventDelegate btnEvent)
    {
        popupText.SetText(popupMsg);

        commonButtonText.SetTextByKey(buttonTextKey);
        var temp = new List<EventDelegate>();
        temp.Add(new EventDelegate(this, "ClosePopup"));
        commonButton.onClick = temp;
        commonButton.onClick.Add(btnEvent);
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(true);
        currentButtonGO.SetActive(false);
    }

    /// <summary>
    /// values fill the placeholders of the localised message through SetTextByKey(key, values).
    /// </summary>
    public void SetPopup(string localeKey, string[] values, string buttonTextKey, List<EventDelegate> btnEvents)
    {
        popupText.SetTextByKey(localeKey, values);

        commonButtonText.SetTextByKey(buttonTextKey);
        commonButton.onClick = new List<EventDelegate>();
        commonButton.onClick.Add(new EventDelegate(this, "ClosePopup"));
        commonButton.onClick.AddRange(btnEvents);
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(true);
        currentButtonGO.SetActive(false);
    }

    public void SetPopup(string localeKey, string[] values, string buttonTextKey, EventDelegate btnEvent)
    {
        popupText.SetTextByKey(localeKey, values);

        commonButtonText.SetTextByKey(buttonTextKey);
        commonButton.onClick = new List<EventDelegate>();
        commonButton.onClick.Add(new EventDelegate(this, "ClosePopup"));
        commonButton.onClick.Add(btnEvent);
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(true);
        currentButtonGO.SetActive(false);
    }

    public void SetPopup(string localeKey, string[] values, string buttonTextKey)
    {
        popupText.SetTextByKey(localeKey, values);

        commonButtonText.SetTextByKey(buttonTextKey);
        List<EventDelegate> temp = new List<EventDelegate>();
        temp.Add(new EventDelegate(this, "ClosePopup"));
        commonButton.onClick = temp;
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(true);
        currentButtonGO.SetActive(false);
    }

    /// <summary>
    /// needAmount is shown as plain integer text, e.g. 150 becomes "150"; a null btnEvents leaves
    /// the button with only the close delegate.
    /// </summary>
    public void SetCurrentPopup(string localeKey, int needAmount, currentType type, List<EventDelegate> btnEvents)
    {
        popupText.SetTextByKey(localeKey);
        currentButtonText.text = needAmount.ToString();
        currentSprite.spriteName = type.ToString();
        // Carat is sized 27x43 and Gold 45x45; LegoFusion falls through, so a Carat popup followed
        // by a LegoFusion one keeps 27x43.
        switch (type)
        {
            case currentType.Carat:
                currentSprite.width = 27;
                currentSprite.height = 43;
                break;
            case currentType.Gold:
                currentSprite.width = 45;
                currentSprite.height = 45;
                break;
        }
        currentButton.onClick = new List<EventDelegate>();
        currentButton.onClick.Add(new EventDelegate(this, "ClosePopup"));
        if (btnEvents != null)
        {
            currentButton.onClick.AddRange(btnEvents);
        }
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(false);
        currentButtonGO.SetActive(true);
    }

    /// <summary>
    /// Unlike the SetPopup overloads, a null delegate is skipped rather than added.
    /// </summary>
    public void SetCurrentPopup(string localeKey, string[] values, int needAmount, currentType type, EventDelegate btnEvents)
    {
        popupText.SetTextByKey(localeKey, values);
        currentButtonText.text = needAmount.ToString();
        currentSprite.spriteName = type.ToString();
        switch (type)
        {
            case currentType.Carat:
                currentSprite.width = 27;
                currentSprite.height = 43;
                break;
            case currentType.Gold:
                currentSprite.width = 45;
                currentSprite.height = 45;
                break;
        }
        currentButton.onClick = new List<EventDelegate>();
        currentButton.onClick.Add(new EventDelegate(this, "ClosePopup"));
        if (btnEvents != null)
        {
            currentButton.onClick.Add(btnEvents);
        }
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(false);
        currentButtonGO.SetActive(true);
    }

    public void SetCurrentPopup(string localeKey, int needAmount, currentType type, EventDelegate btnEvents)
    {
        popupText.SetTextByKey(localeKey);
        currentButtonText.text = needAmount.ToString();
        currentSprite.spriteName = type.ToString();
        switch (type)
        {
            case currentType.Carat:
                currentSprite.width = 27;
                currentSprite.height = 43;
                break;
            case currentType.Gold:
                currentSprite.width = 45;
                currentSprite.height = 45;
                break;
        }
        currentButton.onClick = new List<EventDelegate>();
        currentButton.onClick.Add(new EventDelegate(this, "ClosePopup"));
        if (btnEvents != null)
        {
            currentButton.onClick.Add(btnEvents);
        }
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(false);
        currentButtonGO.SetActive(true);
    }

    /// <summary>
    /// Cost-button version of the direct close: the first delegate pops UIFlow instead of closing
    /// this view.
    /// </summary>
    public void SetCurrentDirectPopup(string localeKey, int needAmount, currentType type, EventDelegate btnEvents)
    {
        popupText.SetTextByKey(localeKey);
        currentButtonText.text = needAmount.ToString();
        currentSprite.spriteName = type.ToString();
        switch (type)
        {
            case currentType.Carat:
                currentSprite.width = 27;
                currentSprite.height = 43;
                break;
            case currentType.Gold:
                currentSprite.width = 45;
                currentSprite.height = 45;
                break;
        }
        currentButton.onClick = new List<EventDelegate>();
        currentButton.onClick.Add(new EventDelegate(this, "DirectClosePopup"));
        if (btnEvents != null)
        {
            currentButton.onClick.Add(btnEvents);
        }
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(false);
        currentButtonGO.SetActive(true);
    }

    public void SetCurrentDirectPopup(string localeKey, string[] values, int needAmount, currentType type, EventDelegate btnEvents)
    {
        popupText.SetTextByKey(localeKey, values);
        currentButtonText.text = needAmount.ToString();
        currentSprite.spriteName = type.ToString();
        switch (type)
        {
            case currentType.Carat:
                currentSprite.width = 27;
                currentSprite.height = 43;
                break;
            case currentType.Gold:
                currentSprite.width = 45;
                currentSprite.height = 45;
                break;
        }
        currentButton.onClick = new List<EventDelegate>();
        currentButton.onClick.Add(new EventDelegate(this, "DirectClosePopup"));
        if (btnEvents != null)
        {
            currentButton.onClick.Add(btnEvents);
        }
        GetComponent<UIView>().OpenUI();

        commonButtonGO.SetActive(false);
        currentButtonGO.SetActive(true);
    }

    /// <summary>
    /// Closes through UIView, which raises onCloseUI and so plays the close sound subscribed in
    /// Awake.
    /// </summary>
    public void ClosePopup()
    {
        GetComponent<UIView>().CloseUI();
    }

    /// <summary>
    /// Pops the top entry of the UIFlow stack rather than calling CloseUI on this view.
    /// </summary>
    public void DirectClosePopup()
    {
        UIFlow.GetInstance.Pop(true);
    }

    /// <summary>
    /// Returns true and shows the popup only when gold is below the cost; gold 80 with cost 100
    /// gives true, while gold 100 gives false and shows nothing.
    /// </summary>
    public bool RequireGoldPopup(int requireGold)
    {
        if (PlayerContext.GetInstance.Gold < requireGold)
        {
            GameObject go = PopupContainer.GetPopupUI(UIView.OverlayViewName.buy_popup_gold);

            // The purchase popup is fetched from PopupContainer now, and its OpenUI is bound by
            // name to run after this popup's close delegate.
            EventDelegate openUI = new EventDelegate(go.GetComponent<UIView>(), "OpenUI");

            SetPopup("Popup_Need_Gold", "Common_Button_Confirm", openUI);

            GetComponent<UIView>().OpenUI();

            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Same check against Carat, but confirming pops UIFlow and then runs SetCashTabAsCarat instead
    /// of opening an overlay.
    /// </summary>
    public bool RequireCaratPopup(int requireCarat)
    {
        if (PlayerContext.GetInstance.Carat < requireCarat)
        {
            EventDelegate openUI = new EventDelegate(this, "SetCashTabAsCarat");

            SetDirectPopupPopup("Popup_Need_Carat", "Common_Button_Confirm", openUI);

            GetComponent<UIView>().OpenUI();

            return true;
        }
        else
            return false;
    }

    /// <summary>
    /// Acts only when the market view is inactive in the hierarchy; activating and then
    /// deactivating it makes Unity run its Awake and OnEnable before OpenUI and OnCaratTabSelect,
    /// with tab already set to carat.
    /// </summary>
    private void SetCashTabAsCarat()
    {
        var go = ViewContainer.GetViewUI(UIView.BaseViewName.market_cash);

        if (!go.activeInHierarchy)
        {
            var marketUI = go.GetComponent<CashMarketUI>();
            marketUI.tab = TELRIVIO.CashMarketItems.MarketItem.GoodsType.carat;
            go.SetActive(true);
            go.SetActive(false);
            go.GetComponent<UIView>().OpenUI();
            marketUI.OnCaratTabSelect();
        }
    }

    /// <summary>
    /// Same pattern as RequireGoldPopup, comparing Stamina and offering the stamina purchase popup.
    /// </summary>
    public bool RequireStaminaPopup(int requireStamaina)
    {
        if (PlayerContext.GetInstance.Stamina < requireStamaina)
        {
            GameObject go = PopupContainer.GetPopupUI(UIView.OverlayViewName.buy_popup_stamina);

            EventDelegate openUI = new EventDelegate(go.GetComponent<UIView>(), "OpenUI");

            SetPopup("Popup_Need_MainStamina", "Common_Button_Confirm", openUI);

            GetComponent<UIView>().OpenUI();

            return true;
        }
        else
            return false;
    }
}
