/*
 * Displays one guild member row and lets the player praise that member. The NickName and Level
 * setters store the value and also write it to their label, so those labels must be assigned
 * before either property is set. PraiseMember sends the stored AID to the server, and its two
 * callbacks answer with the simple popup, using one string on success and another on failure.
 */
using UnityEngine;

public class GuildMemberInfo : MonoBehaviour {

    public UILabel m_NickName;
    public UILabel m_Level;
    public UILabel m_ContributeLabel;
    public UILabel m_DonationLabel;
    public UILabel m_AccessDayLabel;

    public UITexture m_BaseHero;

    private string strNickName = "";
    private int nLevel = 0;

    /// <summary>
    /// Account id sent as praised_member by PraiseMember; the member list sets it when it builds
    /// the row.
    /// </summary>
    public int AID { get; set; }

    public string NickName
    {
        get { return strNickName; }
        set { strNickName = value;
           m_NickName.text = strNickName;
        }
    }

    public int Level
    {
        get { return nLevel; }
        set {   nLevel = value;
                m_Level.text = nLevel.ToString();
        }
    }

    public void SetBaseHero(string HeroID)
    {
        // Resolves the hero id to an icon name through IOCharacterBaseInfo, then loads that icon
        // as a character icon into m_BaseHero.
        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(HeroID), m_BaseHero);
    }

    public void PraiseMember()
    {
        NetworkManager networkMgr = MonoSingletonWithCreate<NetworkManager>.GetInstance;
        LitJson.JsonData reqData = new LitJson.JsonData();
        reqData["praised_member"] = AID;
        networkMgr.RequestProtocol2("praise_member", reqData, responPraiseMember, failedPraiseMember,true, true);
    }

    void responPraiseMember(LitJson.JsonData data)
    {
        GameObject simplePopupUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.simple_popup);
        SimplePopupUI popupUI = simplePopupUI.GetComponent<SimplePopupUI>();
        popupUI.SetSimplePopup("Common_POP_Desc_guild_praiseOK", Vector3.zero);
    }

    void failedPraiseMember(string msg)
    {
        GameObject simplePopupUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.simple_popup);
        SimplePopupUI popupUI = simplePopupUI.GetComponent<SimplePopupUI>();
        popupUI.SetSimplePopup("Common_POP_Desc_guild_praise", Vector3.zero);
    }

}
