/*
 * Drives a guild mark editor popup with three layers: background, pattern and symbol. Showing the
 * popup fills the icon list with backgrounds. When the popup is not tied to guild creation, it
 * also loads the saved mark ids from PlayerPrefs and previews them. Icon and preset picks either
 * go to GuildCreateScript or are previewed here and held as pending ids, along with their gold and
 * carat costs. ModifyGuildMark sends the pending ids; on success the server's ids are written to
 * PlayerPrefs and the management tab is refreshed, and on failure the pending ids are reloaded
 * from PlayerPrefs.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;

public class GuildMarkPopup: MonoBehaviour 
{
    /// <summary>
    /// Selects which layer the icon list shows; ManagmentSelectIcon reads it back from ScrollScript
    /// to decide which layer a click changes, and PRESET has no case there.
    /// </summary>
    public enum MarkMakingType
    {
        BACKGROUND = 0,
        PATTERN = 1,
        SYMBOL = 2,
        PRESET = 3,
    }

    public GuildManagement ManagementScript;
    public GuildMarkIconItem ScrollScript;
    /// <summary>
    /// When set, picks are forwarded to guild creation and the popup's own preview and PlayerPrefs
    /// loading are skipped; when null, the popup edits the existing guild's mark.
    /// </summary>
    public GuildCreate GuildCreateScript;
    public UITexture m_Back;
    public UITexture m_Pattern;
    public UITexture m_Symbol;

    public UILabel m_GoldCost;
    public UILabel m_CaratCost;

    /// <summary>
    /// Pending mark ids, null until InitData, an icon pick or a preset sets them; ModifyGuildMark
    /// sends these values.
    /// </summary>
    private string m_strMarkBackId;
    private string m_strMarkPatternId;
    private string m_strMarkSymbolId;


    List<TELRIVIO.IOGuildMarkInfo.BackgroundInfo> BackData;
    List<TELRIVIO.IOGuildMarkInfo.PatternInfo> PatteurnData;
    List<TELRIVIO.IOGuildMarkInfo.SymbolInfo> SymbolData;

    /// <summary>
    /// Shown costs: a pattern pick replaces the gold value, a symbol pick replaces the carat value,
    /// and a background pick changes neither.
    /// </summary>
    int m_nGoldCost;
    int m_nCaratCost;


    MarkMakingType m_MakingType;


    /// <summary>
    /// Awake runs once, before the first OnEnable, so costs start at zero only on the first opening
    /// and later openings keep the last values.
    /// </summary>
    void Awake()
    { 
        m_nGoldCost = 0;
        m_nCaratCost = 0;

        if(m_GoldCost != null)
        {
            m_GoldCost.text = m_nGoldCost.ToString();
        }
        
        if(m_CaratCost != null)
        {
            m_CaratCost.text = m_nCaratCost.ToString();
        }
        

    }

    /// <summary>
    /// Every time the popup is shown it starts on the background list.
    /// </summary>
    void OnEnable()
    {
        InitData(MarkMakingType.BACKGROUND);        
    }


    /// <summary>
    /// Points the list at Type and refreshes it; only when GuildCreateScript is null does it reload
    /// the saved ids from PlayerPrefs, which overwrites any pending picks.
    /// </summary>
    public void InitData( MarkMakingType Type )
    {

        ScrollScript.SetList(Type);
        ScrollScript.DataUpdate();

        TELRIVIO.GuildMarkGenerator createTexture = Singleton<TELRIVIO.GuildMarkGenerator>.GetInstance;

        if (GuildCreateScript == null)
        {
            m_strMarkBackId = PlayerPrefs.GetString("MyGuild_MarkBID");
            m_strMarkPatternId = PlayerPrefs.GetString("MyGuild_MarkPID");
            m_strMarkSymbolId = PlayerPrefs.GetString("MyGuild_MarkSID");

            Color color = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetBackInfo(m_strMarkBackId).color;
            // Alpha is forced to 1 so the preview is opaque whatever alpha the stored color has.
            color.a = 1f;
            m_Back.color = color;

            string strPattern = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetPatternInfo(m_strMarkPatternId).ImageName;
            string strSymbol = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetSymbolInfo(m_strMarkSymbolId).ImageName;
            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.GUILD, strPattern, m_Pattern);
            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.GUILD, strSymbol, m_Symbol);
        }

    }

    /// <summary>
    /// Receives the id and texture of a clicked icon; the target layer comes from the list's
    /// current type, not from a parameter.
    /// </summary>
    public void ManagmentSelectIcon(string id , UITexture tex)
    {
        Debug.Log("Managementselecticon");
        MarkMakingType type = ScrollScript.GetMarkType();

        switch(type)
        {
            case MarkMakingType.BACKGROUND: 
            {
                if(GuildCreateScript != null)
                {
                    GuildCreateScript.SetBackgroundMark(tex , id);
                }                
                else
                {
                    // Copies both texture and tint from the clicked icon, then forces full
                    // opacity.
                    m_Back.mainTexture = tex.mainTexture;
                    m_Back.color = tex.color;
                    m_Back.alpha = 1f;
                    m_strMarkBackId = id;
                }
            }
            break;
            case MarkMakingType.PATTERN:
            {
                if(GuildCreateScript != null)
                {
                    GuildCreateScript.SetPetternMark(tex , id);
                }
                else
                {
                    m_Pattern.mainTexture = tex.mainTexture;
                    TELRIVIO.IOGuildMarkInfo.PatternInfo info = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetPatternInfo(id);
                    // The cost is replaced, not added: picking a pattern with nGold 500 and then
                    // one with nGold 200 shows 200.
                    m_nGoldCost = info.nGold;
                    m_strMarkPatternId = id;
                }
            }
            break;
            case MarkMakingType.SYMBOL: 
            {
                if(GuildCreateScript != null)
                {
                    GuildCreateScript.SetSymbolMark(tex , id);
                }
                else
                {
                    m_Symbol.mainTexture = tex.mainTexture;
                    TELRIVIO.IOGuildMarkInfo.SymbolInfo info = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetSymbolInfo(id);
                    m_nCaratCost = info.nCarat;
                    m_strMarkSymbolId = id;
                }
            }
            break;
        }

        // Runs in create mode as well, where the costs are unchanged and the labels just show
        // their previous values.
        if(m_GoldCost != null)
        {
            m_GoldCost.text = m_nGoldCost.ToString();
            m_CaratCost.text = m_nCaratCost.ToString();
        }
    }


    /// <summary>
    /// Applies a whole preset the same way InitData shows saved ids, but takes the ids from
    /// markinfo; costs are left as they are.
    /// </summary>
    public void ManagementSelectPreset( TELRIVIO.IOGuildMarkInfo.GuildMarkInfo markinfo )
    {
        Debug.Log("ManagementSelecPreset");

        Color color = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetBackInfo(markinfo.BackID).color;
        color.a = 1f;
        m_Back.color = color;

        string strPattern = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetPatternInfo(markinfo.PatternID).ImageName;
        string strSymbol = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetSymbolInfo(markinfo.SymbolID).ImageName;
        
        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.GUILD, strPattern, m_Pattern);
        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.GUILD, strSymbol, m_Symbol);

        m_strMarkBackId = markinfo.BackID;
        m_strMarkPatternId = markinfo.PatternID;
        m_strMarkSymbolId = markinfo.SymbolID;
    }

    /// <summary>
    /// Builds {"gmark": {"Background", "Pattern", "Symbol"}}; Pattern and Symbol fall back to the
    /// saved PlayerPrefs ids when null, while Background is added only when its id is non-null.
    /// </summary>
    public void ModifyGuildMark()
    {
        //Network로 보낸다.

        NetworkManager network = MonoSingletonWithCreate<NetworkManager>.GetInstance;

        JsonData jdata = new JsonData();
        JsonData gmarkdata = new JsonData();

        if(m_strMarkBackId != null)
        {
            gmarkdata["Background"] = m_strMarkBackId;
        }

        if(m_strMarkPatternId != null)
        {
            gmarkdata["Pattern"] = m_strMarkPatternId;    
        }
        else
        {
            gmarkdata["Pattern"] = PlayerPrefs.GetString("MyGuild_MarkPID");
        }

        if(m_strMarkSymbolId != null)
        {
            gmarkdata["Symbol"] = m_strMarkSymbolId;
        }
        else
        {
            gmarkdata["Symbol"] = PlayerPrefs.GetString("MyGuild_MarkSID");
        }
        

        jdata["gmark"] = gmarkdata;

        Debug.Log(jdata.ToJson());

        network.RequestProtocol2("modify_guild", jdata, ResponseModifyMark, OnFailedModifyMark, false, true);
    }

    /// <summary>
    /// On success the returned gmarkb, gmarkp and gmarks become the saved ids that InitData and the
    /// ModifyGuildMark fallbacks read; a null guild returns early, leaving the popup open and
    /// PlayerPrefs unchanged.
    /// </summary>
    void ResponseModifyMark(JsonData data)
    {
        Debug.Log(data.ToJson());

        JsonData guild = data["guild"];

        if(guild == null)
            return;

        PlayerPrefs.SetString("MyGuild_MarkBID" , guild["gmarkb"].ToString());
        PlayerPrefs.SetString("MyGuild_MarkPID" , guild["gmarkp"].ToString());
        PlayerPrefs.SetString("MyGuild_MarkSID" , guild["gmarks"].ToString());

        ManagementScript.InitManagementTab();

        gameObject.SetActive(false);
    }


    /// <summary>
    /// Discards the pending picks by reloading the saved ids; the preview textures keep showing the
    /// picks.
    /// </summary>
    void OnFailedModifyMark(string msg)
    {
        Debug.Log(msg);

        m_strMarkBackId = PlayerPrefs.GetString("MyGuild_MarkBID");
        m_strMarkPatternId = PlayerPrefs.GetString("MyGuild_MarkPID");
        m_strMarkSymbolId = PlayerPrefs.GetString("MyGuild_MarkSID");
    }

    public void ClosePopup()
    {
        gameObject.SetActive(false);        
    }


    /// <summary>
    /// Switching lists keeps the pending ids; the type set here decides how the next icon click is
    /// handled.
    /// </summary>
    public void SelectBG()
    {
        ScrollScript.SetList(MarkMakingType.BACKGROUND);
        ScrollScript.DataUpdate();
    }

    public void SelectPattern()
    {
        ScrollScript.SetList(MarkMakingType.PATTERN);
        ScrollScript.DataUpdate();
    }

    public void SelectSymbol()
    {
        ScrollScript.SetList(MarkMakingType.SYMBOL);
        ScrollScript.DataUpdate();
    }

    /// <summary>
    /// Sends an empty request; ResponPresetInfo passes the result to the list.
    /// </summary>
    public void SelectPreset()
    {
        NetworkManager Network = MonoSingletonWithCreate<NetworkManager>.GetInstance;

        JsonData jdata = new JsonData();
        Network.RequestProtocol2("get_guild_edit_info", jdata, ResponPresetInfo, FailedPresetInfo, true , false);
    }

    void ResponPresetInfo( JsonData responData )
    {
        List<JsonData> m_PresetData = new List<JsonData>();
        m_PresetData.Clear();
        // When last_5marks is null, an empty list is passed to SetPresetList.
        JsonData last5marks = responData["last_5marks"];

       if(last5marks != null)
       {
           for(int i = 0 ; i < last5marks.Count ; i++)
           {
               m_PresetData.Add(last5marks[i]);
           }
       }

       ScrollScript.SetPresetList(m_PresetData);
    }

    void FailedPresetInfo( string msg )
    {
        Debug.Log(msg);
    }

}
