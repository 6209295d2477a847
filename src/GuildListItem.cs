/*
 * Shows one guild in a list. InitItem keeps the row's JSON and fills the labels and mark layers,
 * loading the pattern and symbol icons only when their ids are present. The button's action
 * depends on the request state: when it is set, the button sends "signup_guild" and on success
 * passes the row data to moveLeftList; otherwise it passes the data and this object to removeList.
 * Either delegate is skipped when it is unassigned.
 */
using UnityEngine;
using LitJson;

public class GuildListItem : MonoBehaviour {

	public UILabel m_GuildName;
	public UILabel m_GuildDesc;
	public UILabel m_GuildMemberCount;
	public UILabel m_GuildMemberMaxCount;
	public UILabel m_ButtonText;


	public delegate void RemoveList(JsonData data, GameObject obj);
	public delegate void MoveLeftList(JsonData data);

	public UITexture m_MarkBackGround;
	public UITexture m_MarkPattern;
	public UITexture m_MarkSymbol;

	private JsonData m_ItemData;



	public GuildListItem.MoveLeftList moveLeftList;
	public GuildListItem.RemoveList removeList;

	private bool m_IsRequest;
	

	public JsonData ItemData
	{
		get{
			return m_ItemData;
		}
	}


	public void InitItem(JsonData data){
		m_ItemData = data;
		m_GuildName.text = data["gname"].ToString();
		m_GuildDesc.text = data["master"].ToString();
		m_GuildMemberCount.text = data["members"].ToString();
		// Only the background tint is taken from the mark info; the background texture stays as it
		// was assigned in the scene.
		m_MarkBackGround.color = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetBackInfo (data["gmarkb"].ToString ()).color;
		m_MarkBackGround.alpha = 1;

		JsonData patternId = data ["gmarkp"]; // pattern 정보
		if (patternId != null){
			string imageName = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetPatternInfo(patternId.ToString()).ImageName;
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon (IconLoader.ICON.GUILD, imageName, m_MarkPattern);
		}
		JsonData symbolId = data ["gmarks"]; // symbol 정보
		if (symbolId != null){
			string imageNmae = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetSymbolInfo(symbolId.ToString()).ImageName;
			MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon (IconLoader.ICON.GUILD, imageNmae, m_MarkSymbol);
		}
	}

	/// <summary>
	/// Passing true selects the label paired with sending a signup request in OnClickButton; false
	/// selects the label paired with removing the row.
	/// </summary>
	public void SetRequestState (bool bState) {
		m_IsRequest = bState;
		if (m_IsRequest) {
			m_ButtonText.text = "가입";
		} else {
			m_ButtonText.text = "취소";
		}
	}

	public void OnClickButton () {
		if (m_IsRequest) {
			JsonData data = new JsonData ();
			NetworkManager nm = MonoSingletonWithCreate<NetworkManager>.GetInstance;
			data ["gname"] = m_ItemData ["gname"].ToString ();
			nm.RequestProtocol2 ("signup_guild", data, SignupOK, FailSignup, false, false);
		} else {
			if (removeList != null){
				removeList(m_ItemData, gameObject);
			}
		}
	}

	void SignupOK (JsonData data){
		if (moveLeftList != null){
			moveLeftList(m_ItemData);
		}
	}

	void FailSignup (string msg) {
		Debug.Log (msg);
	}

	public void OpenGuildInfo () {
	}
}
