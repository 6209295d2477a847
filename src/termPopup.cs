/*
 * Shows two terms texts on first run and hides itself once the PlayerPrefs key READ_TERM exists.
 * Each text loads from a folder for the current language and falls back to the ko folder. Once
 * both are closed, in either order, it hides the back panel, tells Opening to go on and saves the
 * key.
 */
using UnityEngine;

public class termPopup : MonoBehaviour {
	public GameObject personalInfoTermGo;
	public GameObject userTermGo;
	public UILabel personalInfoLabel;
	public UILabel userTermLabel;
	public GameObject BackPanel;
	public MoveAnimation ClosePerAni;
	public MoveAnimation CloseUserAni;

	private string personalInfo;
	private string userTerm;
	private bool isClosePersonal;
	private bool isClostUser;

	public Opening Opening;

	void Awake () {
		// Only the key's presence is checked. When it exists, both flags are set so IsEndTermPopup
		// reports true.
		if(PlayerPrefs.HasKey("READ_TERM")){
			this.gameObject.SetActive(false);
			isClosePersonal = true;
			isClostUser = true;
		} else {
			TextAsset personalText = Resources.Load<TextAsset>(string.Format("Text/{0}/Terms01", Singleton<TELRIVIO.SJLocalizer>.GetInstance.GetLanguage()));
			if(personalText == null)
			{
				personalText = Resources.Load<TextAsset>("Text/ko/Terms01");
			}
			personalInfo = personalText.ToString();

			TextAsset userText = Resources.Load<TextAsset>(string.Format("Text/{0}/Terms02", Singleton<TELRIVIO.SJLocalizer>.GetInstance.GetLanguage()));
			if(userText == null)
			{
				userText = Resources.Load<TextAsset>("Text/ko/Terms02");
			}
			userTerm = userText.ToString();

			personalInfoLabel.text = personalInfo;
			userTermLabel.text = userTerm;

			isClosePersonal = false;
			isClostUser = false;
		}
	}

	public void ClosePersonalInfo(){
		ClosePerAni.StartAnimation();
		isClosePersonal = true;
		EndTermPopup();
	}

	public void CloseUser(){
		CloseUserAni.StartAnimation();
		isClostUser = true;
		EndTermPopup();
	}

	public bool IsEndTermPopup(){
		if(isClostUser && isClosePersonal){
			return true;
		} else {
			return false;
		}
	}

	private void EndTermPopup(){
		// Only the second of the two closes passes this check, whichever text is closed first.
		if(isClostUser && isClosePersonal){
			BackPanel.SetActive(false);
			Opening.GoToNext(this.gameObject);
			PlayerPrefs.SetString("READ_TERM", "complate");
		}
	}
}
