/*
 * Runs the guild management tab. InitManagementTab rebuilds the mark from the three ids that
 * GuildMainManage saved in PlayerPrefs, shows the generator's own-guild texture, and then updates
 * the description and announcement. The toggle handlers fetch pending signup requests or send
 * "modify_guild". ModifyGuildDesc also sends "modify_guild", with the edited description, and
 * shares the auto-signup callbacks.
 */
using UnityEngine;
using LitJson;

public class GuildManagement : MonoBehaviour {

	public GuildRequestMemberItem RequestMenmberList;
	public UITexture MarkBack;
	public UILabel GuildDesc;
	public UILabel GuildAnnouncement;
	public GameObject MailPopup;
	public GameObject TransGuildMarkPopup;
	
	/// <summary>
	/// A null argument keeps the label's current text; any other value, including an empty string,
	/// replaces it.
	/// </summary>
	public void InitManagementTab(string Desc = null, string Announcement = null){

		string guildBackId = PlayerPrefs.GetString("MyGuild_MarkBID");
		string patternId = PlayerPrefs.GetString("MyGuild_MarkPID");
		string symbolId = PlayerPrefs.GetString("MyGuild_MarkSID");
		
		string imageName = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetPatternInfo(patternId).ImageName;
		
		
		string imageNmae = Singleton<TELRIVIO.IOGuildMarkInfo>.GetInstance.GetSymbolInfo(symbolId).ImageName;
		
		
		Singleton<TELRIVIO.GuildMarkGenerator>.GetInstance.MarkGenerate (guildBackId, imageName, imageNmae, true);
		
		MarkBack.mainTexture = Singleton<TELRIVIO.GuildMarkGenerator>.GetInstance.GetMyGuildMark();

		if (Desc != null) {
			GuildDesc.text = Desc;
		}

		if (Announcement != null) {
			GuildAnnouncement.text = Announcement;
		}
	}

	public void OnStart(){
		// UIToggle.current is the toggle raising this event. Returning when its value is false
		// means the signup list is requested only when the tab is switched on.
		if (!UIToggle.current.value) {
			return;
		}

		NetworkManager nm = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		JsonData data = new JsonData();
		nm.RequestProtocol2 ("query_guild_signup",data,ResponsesignupList, FailedsignupList, false, false);


	}

	void ResponsesignupList(JsonData data){
		Debug.Log (data.ToJson ());
		JsonData itemData = data ["signup_requests"];
		
		if (itemData == null) {
			return;
		}
		RequestMenmberList.SetList (itemData);
	}
	
	void FailedsignupList(string msg)
	{
		Debug.Log (msg);
	}


	public void TransGuildMark () {
		TransGuildMarkPopup.SetActive (true);
	}

	public void SendMail () {
		MailPopup.SetActive (true);
	}

	public void OnClickAutoSignup () {
		if (UIToggle.current.value) {
			NetworkManager nm =  MonoSingletonWithCreate<NetworkManager>.GetInstance;
			JsonData data = new JsonData ();
			nm.RequestProtocol2 ("modify_guild", data, ResponseAutoSignup, FaildAutoSignup, false, false);
		}
	}


	void ResponseAutoSignup(JsonData data){
		Debug.Log (data.ToJson ());
	}

		
		void FaildAutoSignup(string msg){
			Debug.Log (msg);	
		}

	public void ModifyGuildDesc () {
		NetworkManager nm = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		JsonData data = new JsonData ();
		// The text comes from UIInput.current, the input raising the current event, so this method
		// has to run from an input event.
		data ["gdesc"] = UIInput.current.label.text;
		nm.RequestProtocol2 ("modify_guild", data, ResponseAutoSignup, FaildAutoSignup, false, false);
	}
}
