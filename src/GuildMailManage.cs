/*
 * Shows the guild post cost, read from guild base info when the object awakes. CloseMailBox hides
 * the object itself, and SendMail sends a request with an empty JSON body.
 */
using UnityEngine;
using LitJson;

public class GuildMailManage : MonoBehaviour {

	public UILabel m_MailContents;
	public UILabel m_SendMailCost;
	void Awake(){
		m_SendMailCost.text = Singleton<TELRIVIO.IOGuildBaseInfo>.GetInstance.GetGuildPostCost().ToString();
	}

	public void CloseMailBox(){
		gameObject.SetActive(false);
	}

	public void SendMail(){
		JsonData data = new JsonData();
		NetworkManager nm = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		nm.RequestProtocol2 ("",data,ResponSendMail, FaildSendMail, false, false);
	}

	void ResponSendMail(JsonData data){

	}

	void FaildSendMail(string msg){

	}
}
