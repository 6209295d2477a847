/*
 * Drives a guild creation form. The three Open... methods show one shared mark picker in
 * background, pattern or symbol mode. The picker reports a choice back through the Set...Mark
 * methods, which copy the picked texture and tint into both a preview and a main display and
 * remember the chosen id. CreateGuild packs the name, the description and any chosen mark ids into
 * a "create_guild" request; on success the player's guild id is stored and the UI flow is flushed.
 * CheckGuildID sends only the name to "verify_gname".
 */
using UnityEngine;
using LitJson;

public class GuildCreate : MonoBehaviour {
	public UILabel m_GuildName;
	public UILabel m_GuildDesc;
	public GameObject m_GuildMarkPopup;

	public UITexture m_BackgroundTex;
	public UITexture m_PatternTex;
	public UITexture m_SymbolTex;

	public UITexture m_MainBackgroundTex;
	public UITexture m_MainPatternTex;
	public UITexture m_MainSymbolTex;

	string GuildMarkBack;
	string GuildMarkPettern;
	string GuildMarkSymbol;

	GuildMarkPopup m_MarkPopupScript;

	/// <summary>
	/// The popup script is cached here, so m_GuildMarkPopup must be assigned before this object
	/// awakes; every Open... method depends on this cache.
	/// </summary>
	void Awake(){
		m_MarkPopupScript = m_GuildMarkPopup.GetComponent<GuildMarkPopup>();
	}

	public void OpenMarkBackgroundPopup(){
		m_GuildMarkPopup.SetActive(true);
		m_MarkPopupScript.SelectBG();
	}

	public void OpenMarkPatternPopup(){
		m_GuildMarkPopup.SetActive(true);
		m_MarkPopupScript.SelectPattern();
	}

	public void OpenMarkSymbolPopup(){
		m_GuildMarkPopup.SetActive(true);
		m_MarkPopupScript.SelectSymbol();
	}

	/// <summary>
	/// Setting alpha after color replaces whatever alpha the copied color carried, so both the
	/// preview and the main mark are drawn fully opaque. The picker is closed only after the id is
	/// stored.
	/// </summary>
	public void SetBackgroundMark(UITexture texture, string Id){
		m_BackgroundTex.mainTexture = texture.mainTexture;
		m_BackgroundTex.color = texture.color;
		m_BackgroundTex.alpha = 1.0f;
		m_MainBackgroundTex.mainTexture = texture.mainTexture;
		m_MainBackgroundTex.color = texture.color;
		m_MainBackgroundTex.alpha = 1.0f;
		GuildMarkBack = Id;
		m_GuildMarkPopup.SetActive(false);
	}

	public void SetPetternMark(UITexture texture, string Id){
		m_PatternTex.mainTexture = texture.mainTexture;
		m_PatternTex.color = texture.color;
		m_PatternTex.alpha = 1.0f;
		m_MainPatternTex.mainTexture = texture.mainTexture;
		m_MainPatternTex.color = texture.color;
		m_MainPatternTex.alpha = 1.0f;
		GuildMarkPettern = Id;
		m_GuildMarkPopup.SetActive(false);
	}

	public void SetSymbolMark(UITexture texture, string Id){
		m_SymbolTex.mainTexture = texture.mainTexture;
		m_SymbolTex.color = texture.color;
		m_SymbolTex.alpha = 1.0f;
		m_MainSymbolTex.mainTexture = texture.mainTexture;
		m_MainSymbolTex.color = texture.color;
		m_MainSymbolTex.alpha = 1.0f;
		GuildMarkSymbol = Id;
		m_GuildMarkPopup.SetActive(false);
	}

	//길드 생성
	public void CreateGuild(){

		string gName = m_GuildName.text.ToString();
		string gDesc = m_GuildDesc.text.ToString();

		NetworkManager nm = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		JsonData Data = new JsonData();

		Data["gname"] =  m_GuildName.text;
		Data["gdesc"] =  m_GuildDesc.text;

		JsonData guildMark = new JsonData();

		// Each mark part is added only when the player has picked it, but "gmark" is attached in
		// every case and holds just the parts that were chosen.
		if (GuildMarkBack != null){
			guildMark ["Background"] = GuildMarkBack;
		}

		if (GuildMarkPettern != null){
			guildMark["Pattern"] = GuildMarkPettern;
		}

		if (GuildMarkSymbol != null){
			guildMark["Symbol"] = GuildMarkSymbol;
		}

		Data ["gmark"] = guildMark;
		
		nm.RequestProtocol2 ("create_guild",Data,ResponseCreateGuild,OnFailedCreateGuild, false, true);
	}
	
	void ResponseCreateGuild(JsonData data){
		Debug.Log ("gkgkgk");
		
		Debug.Log (data.ToJson());
		// The response must contain guild.gid as an integer. LitJson's explicit int cast throws
		// when the value holds another type.
		MonoSingletonWithCreate<PlayerContext>.GetInstance.GuildID = (int)data["guild"]["gid"];
		GameObject UI = GameObject.FindGameObjectWithTag ("UIFlow");
		UIFlow Flow = UI.GetComponent<UIFlow>();
		Flow.Flush ();
	}      

	void OnFailedCreateGuild(string msg)
	{
		Debug.Log (msg);
	}

	public void CheckGuildID(){
		NetworkManager nm = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		JsonData Data = new JsonData();
		Data["gname"] =  m_GuildName.text;
		nm.RequestProtocol2 ("verify_gname",Data,ResponseGuildIDCheck,OnFailGuildIdChack, false, true);

	}

	void ResponseGuildIDCheck(JsonData data){
		Debug.Log ("gkgkgk");
	}      
	
	void OnFailGuildIdChack(string msg)
	{
		Debug.Log (msg);
	}

	//마크선택창 닫기
	public void ClosePopup(){
		m_GuildMarkPopup.SetActive (false);
	}
}
