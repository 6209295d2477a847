/*
 * Opens the guild search and guild create screens. Each prefab is instantiated as a child on first
 * use and that instance is reused afterward, with OpenUI called every time.
 */
using UnityEngine;

//길드호출을 위함

public class GuildStart : MonoBehaviour
{

    public GameObject m_GuildSearch;

    public GameObject m_GuildCreate;

    GameObject guildSearch;
    GameObject guildCreate;


    public void OpenGuildSearch()
    {
        if (guildSearch == null) guildSearch = NGUITools.AddChild(gameObject, m_GuildSearch);
        guildSearch.GetComponent<UIView>().OpenUI();
    }

    public void OpenGuildCreate()
    {
        if (guildCreate == null) guildCreate = NGUITools.AddChild(gameObject, m_GuildCreate);
        guildCreate.GetComponent<UIView>().OpenUI();
    }


}
