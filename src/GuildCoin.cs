/*
 * Maps each coin box button to a donation amount and sends a guild coin donation when one is
 * clicked. Awake pairs buttons with amounts from the guild table by index. CoinButtonClick looks
 * up the clicked button and sends its amount, and the response stores the player's new guild coin
 * and coin box values.
 */
using Json = LitJson.JsonData;

using UnityEngine;
using System.Collections.Generic;

public class GuildCoin : MonoBehaviour
{
    public GameObject[] m_CoinBoxButtons;
    private Dictionary<GameObject, int> m_CoinBoxPoint;

    int Point;

    void Awake()
    {
        m_CoinBoxPoint = new Dictionary<GameObject, int>();
        m_CoinBoxPoint.Clear();

        List<int> GuildCoinBox = Singleton<TELRIVIO.IOGuildBaseInfo>.GetInstance.GetGuildConinDonation();

        for (int i = 0; i < m_CoinBoxButtons.Length; i++)
        {
            // Button i gets amount i, so the table list needs at least as many entries as there
            // are buttons.
            m_CoinBoxPoint.Add(m_CoinBoxButtons[i], GuildCoinBox[i]);
        }
    }

    public void CoinButtonClick(GameObject go)
    {
        // An unknown button leaves Point at 0, which is then sent as the amount.
        m_CoinBoxPoint.TryGetValue(go, out Point);

        var nm = MonoSingletonWithCreate<NetworkManager>.GetInstance;

        var param = new Json();

        param["amount"] = Point;

        nm.RequestProtocol2("donate_guild_coin", param, responceDonateCoin, failedDonateCoin, false, false);
    }

    void responceDonateCoin(Json data)
    {
        Debug.Log(data.ToJson());

        // The server's values replace the player's totals directly.
        MonoSingletonWithCreate<PlayerContext>.GetInstance.GuildCoin = (int)data["gcoin"];
        MonoSingletonWithCreate<PlayerContext>.GetInstance.GuildCoinBox = (int)data["coin_box"];
    }

    void failedDonateCoin(string msg)
    {
        Debug.Log(msg);
    }
}
