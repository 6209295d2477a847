/*
 * Shows one pending guild join request. SetUserInfo fills the labels and icon and remembers the
 * applicant id and the row's list index. OnAccept and OnNotAccess both send respond_guild_signup
 * for that applicant with a different accept flag. They share one success callback, so either
 * answer removes the row through deleteItem.
 */
using LitJson;
using UnityEngine;

public class GuildRequestMember : MonoBehaviour
{
    public UILabel m_UserName;
    public UILabel m_UserLevel;
    public UILabel m_LastConnectTime;
    public UITexture m_BaseHeroIcon;

    private int m_aid = 0;
    private int m_nIndex = 0;

    /// <summary>
    /// Set by the owning list so a row can ask to be removed; it receives the index given to
    /// SetUserInfo and the row's own GameObject.
    /// </summary>
    public delegate void DeleteItem(int nIndex, GameObject obj);
    public DeleteItem deleteItem = null;

    public void SetUserInfo(int nIndex, int aid, int baseHeroID, string strName, string strLevel, string requested)
    {
        m_aid = aid;
        m_nIndex = nIndex;   //삭제하기 위해
        m_UserName.text = strName;
        m_UserLevel.text = strLevel;
        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(baseHeroID.ToString()), m_BaseHeroIcon);

        //time
        System.TimeSpan lastTime = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime - System.DateTime.Parse(requested);

        string strTime="";
        // Only the largest whole unit is shown: 1 day 5 hours shows days, and 3 hours 40 minutes
        // shows 3 hours. A gap under a minute, or a request time ahead of the clock, leaves every
        // component at zero or below and falls to the last branch.
        if (lastTime.Days > 0)
        { strTime = string.Format("{0} {1}", lastTime.Days, "일 전"); }
        else if (lastTime.Hours > 0)
        { strTime = string.Format("{0} {1}", lastTime.Hours, "시간 전"); }
        else if (lastTime.Minutes > 0)
        { strTime = string.Format("{0} {1}", lastTime.Minutes, "분 전"); }
        else
        { strTime = string.Format("1분 미만"); }



        m_LastConnectTime.text = strTime;    //"분 전,시간 전,일 전"
        

    }

    public void OnAccept()
    {
        NetworkManager networkMgr = MonoSingletonWithCreate<NetworkManager>.GetInstance;
        LitJson.JsonData reqData = new LitJson.JsonData();
        reqData["applicant"] = m_aid;
        reqData["accept"] = true;

        networkMgr.RequestProtocol2("respond_guild_signup", reqData,
                            ResponAccept, FailedAccept);
    }

    public void OnNotAccess()
    {
        NetworkManager networkMgr = MonoSingletonWithCreate<NetworkManager>.GetInstance;
        LitJson.JsonData reqData = new LitJson.JsonData();
        reqData["applicant"] = m_aid;
        reqData["accept"] = false;

        networkMgr.RequestProtocol2("respond_guild_signup", reqData,
                            ResponAccept, FailedAccept, false, false);
    }

    void ResponAccept(JsonData data)
    {
        Debug.Log(data.ToJson());

        if (deleteItem != null)
        {
            deleteItem(m_nIndex, gameObject);
        }
    }

    void FailedAccept(string msg)
    {
        Debug.Log(msg);
    }

}
