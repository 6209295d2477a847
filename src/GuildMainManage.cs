/*
 * Runs the main guild screen. InitGuildInfo hides the search panel and requests
 * "query_guild_info". The response fills the counts, level, name, experience and member list,
 * stores the coin box value, writes the three mark ids to PlayerPrefs and builds the mark. It then
 * calls InitManagementTab, which reads those PlayerPrefs back, so the writes must come first.
 * Other handlers leave the guild, search guilds by name, open the praise popup and toggle the coin
 * box.
 */
using UnityEngine;
using LitJson;
using System.Collections.Generic;

public class GuildMainManage : MonoBehaviour {

	public GuildMemberItem  Items;
	public GuildManagement ManagementScript;
	public UILabel CurrentGuildMemberCount;
	public UILabel MaxGuildmamberCount;
	public UILabel GuildLevel;
	public UILabel GuildName;
	public UILabel GuildAnnouncement;
	public GameObject FindGuildNotFound;
	public UITexture GuildMark;
	public UIProgressBar GuildEXP;
	public GameObject GuildSerchObj;
	public UILabel GuildSearchName;
	public GuildRightScrollItem GuildSearchObjList;
	public GameObject ManagementTabButton;
	public GameObject GuildCoinBox;

	public void InitGuildInfo () {
		// A search panel left open by an earlier FindGuild is hidden before the guild info is
		// requested.
		if (GuildSerchObj.active) {
			GuildSerchObj.SetActive(false);
		}

		NetworkManager nm = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		JsonData data = new JsonData ();
		nm.RequestProtocol2 ("query_guild_info",data,ResponseGuildInfo, FailedGuildInfo, false, false);
	}

	public void OpenCoinBox(){
		if (GuildCoinBox.active) {
			GuildCoinBox.SetActive(false);
		} else {
			GuildCoinBox.SetActive(true);
		}
	}

	void ResponseGuildInfo(JsonData responData){
		Debug.Log (responData.ToJson ());
		JsonData guildData = responData ["guild"];
				
		// A response without "guild" stops here and leaves every label and the member list
		// unchanged.
		if (guildData == null) {
			Debug.Log("guildData null");
			return;
		}
		int MasterUid = (int)guildData["master"];

		MonoSingletonWithCreate<PlayerContext>.GetInstance.GuildCoinBox = (int)guildData ["coin_box"];

		JsonData memberData = guildData ["members"];
		List<JsonData> m_data = new List<JsonData> ();
		// When "members" is missing, m_data stays empty and the count label keeps its old text,
		// but SetList still runs with the empty list. With three members the label reads "3 /".
		if (memberData != null){
			for (int i = 0; i < memberData.Count; i++) {
				m_data.Add(memberData[i]);
			}

			string memberCount = string.Format("{0} /", memberData.Count);
			
			CurrentGuildMemberCount.text = memberCount;
		}
		GuildLevel.text = guildData["glevel"].ToString();
		GuildName.text = guildData["gname"].ToString();
		GuildEXP.value = (int)guildData["gexp"];
		string guildBackId = guildData["gmarkb"].ToString();

		// These three PlayerPrefs keys pass the mark to GuildManagement.InitManagementTab.
		// "gmarkp" and "gmarks" must be present in the response because their values are read
		// directly.
		PlayerPrefs.SetString("MyGuild_MarkBID", guildBackId);
		// 길드 마크 생성
		JsonData patternId = guildData ["gmarkp"]; // pattern 정보

		PlayerPrefs.SetString("MyGuild_MarkPID", patternId.ToString());

		string imageName = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetPatternInfo(patternId.ToString()).ImageName;
		

		JsonData symbolId = guildData ["gmarks"]; // symbol 정보
		PlayerPrefs.SetString("MyGuild_MarkSID", symbolId.ToString());
		string imageNmae = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetSymbolInfo(symbolId.ToString()).ImageName;
		

		
		GuildMark.mainTexture = Singleton<TELRIVIO.GuildMarkGenerator>.GetInstance.MarkGenerate (guildBackId, imageName, imageNmae, true);

		Items.SetList(m_data); 
		// The announcement is passed as string.Empty rather than null, so the management tab
		// clears its announcement label instead of keeping the old text.
		ManagementScript.InitManagementTab(guildData["gdesc"].ToString(), string.Empty);

	
		
		
	}

	void FailedGuildInfo(string errorMsg)
	{
		Debug.Log (errorMsg);
	}
	
	public void TabSelect(GameObject SelectObject){
		SelectObject.SetActive (true);
	}
		
	//길드 탈퇴
	public void LeaveGuilde () {
		NetworkManager nm = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		JsonData data = new JsonData ();
		nm.RequestProtocol2("leave_guild", data, ResponeleaveGuild, FiledleaveGuild, false, false);
	}


	void ResponeleaveGuild(JsonData data){
		Debug.Log(data.ToJson());
		// The guild id is reset to zero before the UI flow is popped.
		MonoSingletonWithCreate<PlayerContext>.GetInstance.GuildID = 0;
		GameObject UI = GameObject.FindGameObjectWithTag ("UIFlow");
		UIFlow Flow = UI.GetComponent<UIFlow>();
		Flow.Pop (false);

	}
	
	void FiledleaveGuild(string msg){
		Debug.Log (msg);
		
	}

	// 길드 이름으로 검색
	public void FindGuild(){
		// Any active toggle in group 1 is switched off before the search panel opens.
		UIToggle ActiveTog = UIToggle.GetActiveToggle (1);
		if (ActiveTog != null) {
			ActiveTog.Set(false);
		}
		GuildSerchObj.SetActive (true);

		NetworkManager nm = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		JsonData data = new JsonData();
		data ["search_string"] = GuildSearchName.text;
		nm.RequestProtocol2("query_searched_guilds", data, responFindGuild, FailFindGuild, true, true);
	}

	void responFindGuild(JsonData data){
		Debug.Log (data.ToJson ());
		JsonData resultData = data ["searched"];
		// A missing "searched" field ends the handler here. An empty array shows the not-found
		// object and is still passed to SetList.
		if (resultData == null) {
						return;
				} else if (resultData.Count == 0) {
					FindGuildNotFound.SetActive(true);
		}
		GuildSearchObjList.SetList(resultData);
	}
	//찬양하기 팝업 오픈 
	public void OpenPraiseInfo(){
		NetworkManager nm = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		JsonData data = new JsonData ();
		nm.RequestProtocol2 ("query_praised_list",data,ResponsePraiseInfo, FailedPraiseInfo, true, true);
	}
	
	void ResponsePraiseInfo(JsonData responData){
		Debug.Log (responData.ToJson ());
		// The praise popup is fetched from PopupContainer and initialised with the whole response
		// before it is opened.
		GameObject UI = PopupContainer.GetPopupUI (UIView.OverlayViewName.praise);
		praisePopup popup = UI.GetComponent<praisePopup> ();
		popup.Init (responData);
		UI.GetComponent<UIView>().OpenUI();
	}
	
	void FailedPraiseInfo(string msg)
	{
		Debug.Log (msg);
	}

	void FailFindGuild(string msg){
		Debug.Log (msg);
		
	}
}
