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
    }

    public void OpenGuildCreate()
    {
    }


}
