/*
 * Loads the guild search screen. On Awake it sends two requests with the same empty body, one for
 * recommended guilds and one for the guilds the player has applied to. Only the recommended reply
 * is used, and it is passed to the right-hand list. The signup reply and both failures are only
 * logged.
 */
using UnityEngine;
using System.Collections.Generic;
using LitJson;

public class GuildSearchManage : MonoBehaviour {

    public GuildleftScrollItem m_AcceptGuildList;

    public GuildRightScrollItem m_RecommendationGuildList;


    // Use this for initialization
    void Awake ()
    {
        NetworkManager networkMgr = MonoSingletonWithCreate<NetworkManager>.GetInstance;
        LitJson.JsonData reqData = new LitJson.JsonData();
        networkMgr.RequestProtocol2("query_recommended_guilds", reqData, responseGuildList, FailGuildList);
        networkMgr.RequestProtocol2("query_guild_signup", reqData, responseSignupGuildList, FailSignupGuildList);

    }

	void responseGuildList(JsonData responData)
    {
        Debug.Log(responData.ToJson());

        LitJson.JsonData data = responData["recommended"];

        // A reply without a recommended field leaves the list as it was.
        if (data == null)
        {
            Debug.Log("GuildRightScrollItem Set List fail");
            return;
        }
        m_RecommendationGuildList.SetList(data);
      
    }

    void FailGuildList(string msg)
    {
        Debug.Log(msg);
    }

    //요청한 길드
    void responseSignupGuildList(JsonData responData)
    {
        Debug.Log("=====");
        Debug.Log(responData.ToJson());
    }

    void FailSignupGuildList(string msg)
    {
        Debug.Log(msg);

    }
}
