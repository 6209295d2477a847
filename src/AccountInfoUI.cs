/*
 * Fills a popup with the player's account level and experience, VIP level and points, nickname and
 * representative hero icon, taking the values from shared singletons each time the object is
 * enabled. Awake ties popup sounds and an analytics page view to the events of the sibling UIView.
 * Public methods serve as button handlers: they refresh the hero icon, open the option or
 * icon-change overlays through PopupContainer, or hide this object.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;


public class AccountInfoUI : MonoBehaviour
{
    [SerializeField]
    private HeroIconBox heroIconBox;
    [SerializeField]
    private UILabel accountLv;
    [SerializeField]
    private UILabel accountExp;
    [SerializeField]
    private UILabel vipLv;
    [SerializeField]
    private UILabel vipPoint;
    [SerializeField]
    private UILabel maxHeroLv;
    [SerializeField]
    private UILabel nickName;
    [SerializeField]
    private UILabel guildName;

    private PlayerContext playerContext
    { get { return MonoSingletonWithCreate<PlayerContext>.GetInstance; } }

    private TELRIVIO.ExperienceInfo expInfo
    { get { return Singleton<TELRIVIO.ExperienceInfo>.GetInstance; } }

    private TELRIVIO.VIPLevelInfo vipLevelInfo
    { get { return Singleton<TELRIVIO.VIPLevelInfo>.GetInstance; } }


    /// <summary>
    /// Opening and re-viewing each log a page view, restoring only replays the sound, and closing
    /// or caching plays the close sound; both calls below also run once directly when the component
    /// first wakes.
    /// </summary>
    void Awake()
    {
        UIView view = GetComponent<UIView>();
        view.onOpenUI += PlayOpenSound;
        view.onOpenUI += SendGA;
        view.onReViewUI += SendGA;
        view.onRestoreUI += PlayOpenSound;
        view.onCloseUI += PlayCloseSound;
        view.onCacheUI += PlayCloseSound;

        PlayOpenSound();
        SendGA();
    }

    void SendGA()
    {
        Singleton<GoogleAnalyticsLog>.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.account);
    }

    void PlayOpenSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Popup01");
    }

    void PlayCloseSound()
    {
        DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Popup01");
    }

    /// <summary>
    /// Runs on every activation, so hiding the object and showing it again re-reads the current
    /// player values.
    /// </summary>
    void OnEnable()
    {
        accountLv.text
            = playerContext.Level.ToString();

        int needAccountExp = expInfo.GetAccoutExp(playerContext.Level.ToString());
        // A negative requirement from GetAccoutExp marks the last level and shows "Max";
        // otherwise, for example, Exp 120 with a requirement of 300 shows "120/300".
        if (needAccountExp < 0)
            accountExp.text = "Max";
        else
            accountExp.text
                = playerContext.Exp.ToString() + "/" +
                  expInfo.GetAccoutExp(playerContext.Level.ToString()).ToString();

        vipLv.text
            = playerContext.VIPLevel.ToString();

        // At or above the top VIP level only the points are shown; below it the target is the next
        // level's value, so VIPLevel 3 shows points over GetExp(4).
        if (playerContext.VIPLevel >= vipLevelInfo.GetMaxVIPLevel())
            vipPoint.text
                = playerContext.VIPPoint.ToString();
        else
            vipPoint.text
                = playerContext.VIPPoint.ToString() + "/" + vipLevelInfo.GetExp(playerContext.VIPLevel + 1).ToString();


        maxHeroLv.text
            = playerContext.Level.ToString();

        nickName.text
            = playerContext.UserName;

        // Shows the acquired hero whose id is stored in PresedentCharacter, using the basic icon
        // options.
        CommonHeroInfo heroInfo = Singleton<HeroManager>.GetInstance.GetAcquiredHeroById(MonoSingletonWithCreate<PlayerContext>.GetInstance.PresedentCharacter);
        heroIconBox.SetHeroIcon(heroInfo, new List<HeroIconBox.IconBoxOption> { HeroIconBox.IconBoxOption.basic});
    }

    /// <summary>
    /// Repeats only the icon step of OnEnable, so the icon can change without rewriting the labels.
    /// </summary>
    public void OnPresedentHeroChange()
    {
        CommonHeroInfo heroInfo = Singleton<HeroManager>.GetInstance.GetAcquiredHeroById(MonoSingletonWithCreate<PlayerContext>.GetInstance.PresedentCharacter);
        heroIconBox.SetHeroIcon(heroInfo, new List<HeroIconBox.IconBoxOption> { HeroIconBox.IconBoxOption.basic });
    }



    public void OpenOptionUI()
    {
        GameObject optionObject = PopupContainer.GetPopupUI(UIView.OverlayViewName.option_ui);
        optionObject.GetComponent<UIView>().OpenUI();
    }

    public void OpenIconChange()
    {
        GameObject HerolistObj = PopupContainer.GetPopupUI(UIView.OverlayViewName.iconchange);
        HerolistObj.GetComponent<UIView>().OpenUI();
    }

    public void ClosePopup()
    {
        // Deactivation means the next activation runs OnEnable again.
        gameObject.SetActive(false);
    }




}
