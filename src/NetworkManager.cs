/*
 * Sends game requests to the HTTP game server and applies the shared parts of each reply to client
 * state. RequestProtocol2 starts the WaitForRequest coroutine. The coroutine waits for network
 * reachability, then waits until no request with the same protocol name is in flight. It then
 * marks the name in ProtocolBlock and posts through m_network, and onFinal clears the mark and the
 * loading UI. Successful replies, except login and check_attend, are scanned for current, record
 * and quest fields before the caller's callback runs. Errors, maintenance and required updates
 * lead to popups or restart notices, and Update sends keep_alive after 120 idle seconds once a
 * session exists.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using LitJson;

public class NetworkManager : MonoSingletonWithCreate<NetworkManager>
{
	public delegate void Response(JsonData data);
	public delegate void FailMsg(string failMsg);

	#region public member variables

	#endregion

	#region private member variables
	TELRIVIO.GameNetwork m_network = new TELRIVIO.GameNetwork(ServerAddress.BoracayServerIP);
	/// <summary>
	/// Filled from a Java static field on Android during Awake; it stays empty on other platforms
	/// and is sent with login requests.
	/// </summary>
	string XignCodeCookie = string.Empty;

	// check Key Constants
	static readonly string KEY_MATERIALS = "materials";
	static readonly string KEY_HEROES = "heroes";
	static readonly string KEY_GOLD = "gold";
	static readonly string KEY_CARAT = "carat";
	static readonly string KEY_MEDAL = "medal";
	static readonly string KEY_STAMINA = "stamina";
	static readonly string KEY_SKILL_POINT = "skill_point";
	static readonly string KEY_VIP_LEVEL = "vip_level";
	static readonly string KEY_VIP_POINT = "vip_point";

	/// <summary>
	/// Seconds of unreachable network before WaitForRequest gives up or asks the user to retry.
	/// </summary>
	const float internetConnectWaitTime = 10.0f; 
	/// <summary>
	/// Set by RetryInternetConnect from the offline popup; WaitForRequest polls it once per frame.
	/// </summary>
	bool retry = false;

	//keep_alive
	float lastRequestTime;

	//protocol process checker
	List<string> ProtocolBlock = new List<string>();
	#endregion

	#region public properties
	public string sessionKey
	{
		get { return m_network.Session; }
		private set { m_network.Session = value; }
	}

	public string ServerUrl
	{
		get { return m_network.ServerIP; }
		// Null is ignored; otherwise a trailing slash is ensured, so "host:8888" is stored as
		// "host:8888/".
		set
		{
			if (value == null) return;
			m_network.ServerIP = value;
			if (m_network.ServerIP.EndsWith("/") == false)
			{
				m_network.ServerIP = string.Format("{0}/", m_network.ServerIP);
			}
		}
	}

	public string ChatServerUrl { get; set; }



	/// <summary>
	/// On Android, reads the cookie from a static field of a Java class; an empty value is only
	/// logged, not retried.
	/// </summary>
	void InitXigncode3(){
		if (Application.platform == RuntimePlatform.Android) {
			using (var actClass = new AndroidJavaClass ("com.evreto.guillotine.IAStartClient")) {
				XignCodeCookie = actClass.GetStatic<string> ("m_strXignCodeCookie");
				if (XignCodeCookie.Length == 0) {
					Debug.LogError ("Xigncode3 Cookie Error" + XignCodeCookie);
				}
			}
		}
	}

	public string GetXignCode{
		get{
			return XignCodeCookie;
		}
	}

	void KeepAlive() {

		// Runs only in the home scene. It shows no loading UI, has no callbacks and uses
		// non-critical priority, so after ten offline seconds it ends quietly without a popup.
		if (Application.loadedLevelName == "home") {
			JsonData requestData = new JsonData ();
			StartCoroutine (WaitForRequest ("keep_alive", requestData, false, null, null, false));
		}
	}


	#endregion

	#region public methods
	public void RequestProtocol2(string protocol, JsonData requestData, Response response, FailMsg failHandle = null, bool loadingUI = true, bool priority = true)
	{
		StartCoroutine(WaitForRequest(protocol, requestData, loadingUI, response, failHandle, priority));
	}


	public IEnumerator WaitForRequest(	string protocol, 
	                                  	JsonData sendData, 
	                                 	bool loading,
	                                 	Response successCallback = null,
	                                  	FailMsg failCallback = null,
	                                  	bool criticalPriority = true)
	{
		if(loading)
			MonoSingleton<PopupGenerator>.GetInstance.ShowUiLoading();

		float delayTime = 0;
		// Example with loading and critical priority: just past 10 s offline, the overlay is
		// dropped, code 999 opens the retry popup and the coroutine waits for retry. delayTime is
		// not reset, so if the network is still down the popup opens again on the next frame.
		while(Application.internetReachability == NetworkReachability.NotReachable)
		{
			if(delayTime > internetConnectWaitTime)
			{
				if(loading)
					MonoSingleton<PopupGenerator>.GetInstance.DropUiLoading(0, false);

				if(!criticalPriority)
					yield break;

				retry = false;
				HandleErrorMsg(999, null);

				while(!retry)
					yield return null;

				if(loading)
					MonoSingleton<PopupGenerator>.GetInstance.ShowUiLoading();
			}

			delayTime += Time.unscaledDeltaTime;
			yield return null;
		}
		// This counts as activity for the keep-alive timer even though the request may still wait
		// on ProtocolBlock.
		lastRequestTime = Time.realtimeSinceStartup;

		// Requests are serialized by protocol name: a second request with the same name waits here
		// until onFinal of the first one removes the name.
		while(true)
		{
			if(ProtocolBlock.FindIndex(ptc => protocol == ptc) == -1)
				break;
			
			yield return null;
		}

		lock(ProtocolBlock)
		{
			ProtocolBlock.Add(protocol);
		}



		// The shared state updates run only when a success callback is given, so a request without
		// one, such as keep_alive, skips them as well.
		TELRIVIO.GameNetwork.OnSuccess onSuccess = data =>
		{
			if(successCallback != null)
			{
				// login 또는 check_attend 가 아닌경우 체크
				if( protocol != "login" && protocol != "check_attend" )
				{
					if(ExJsonData.HasField(data, KEY_CURRENT))
					{
						CurrentSetting(ExJsonData.GetField(data, KEY_CURRENT));
					}
					if(ExJsonData.HasField(data, KEY_STAGE_CLEAR_RECORD))
					{
						MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdatePlayRecord(ExJsonData.GetField(data, KEY_STAGE_CLEAR_RECORD));
					}
					if(ExJsonData.HasField(data, KEY_TYPE_CLEAR_RECORD))
					{
						MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateStageTypeClearCount(ExJsonData.GetField(data, KEY_TYPE_CLEAR_RECORD));
					}
					if (ExJsonData.HasField(data, KEY_ACC_PLAY_RECORD))
					{
						MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateAccountPlayRecords(ExJsonData.GetField(data, KEY_ACC_PLAY_RECORD));
					}
					if(ExJsonData.HasField(data, KEY_QUEST))
					{
						MonoSingletonWithCreate<TELRIVIO.QuestManager>.GetInstance.UpdateQuest(ExJsonData.GetField(data, KEY_QUEST));
						TELRIVIO.Singleton<TELRIVIO.HighLightManager>.GetInstance.CheckDailyQuest();
						TELRIVIO.Singleton<TELRIVIO.HighLightManager>.GetInstance.CheckMainQuest();
					}
					if (ExJsonData.HasField(data, KEY_EVENT_QUEST))
					{
						MonoSingletonWithCreate<PlayerContext>.GetInstance.SetEventQuest(ExJsonData.GetField(data, KEY_EVENT_QUEST));
					}
				}
				successCallback(data);
			}
			
		};

		// The msg field of the failure payload is cast to string and handed on; without a fail
		// callback the failure is dropped.
		TELRIVIO.GameNetwork.OnFailure onFailure = data =>
		{
			if(failCallback != null)
				failCallback((string)data["msg"]);		
		};

		// This is the only place that removes the protocol from ProtocolBlock, so every posted
		// request relies on it to release its name.
		Action onFinal = () => 
		{
			lock(ProtocolBlock)
			{
				ProtocolBlock.Remove(protocol);
			}

			if(loading)
				MonoSingleton<PopupGenerator>.GetInstance.DropUiLoading(0, false);
		};

		// Resends by starting a fresh coroutine with the same arguments; like any request, it
		// waits while the name is still in ProtocolBlock.
		TELRIVIO.GameNetwork.OnRetry onRetry = () =>
		{
			Debug.LogError("response failed from server, retry");
			RequestProtocol2(protocol, sendData, successCallback, failCallback, loading, criticalPriority);
		};

		// HandleErrorMsg, OnMaintenance and OnNeedUpdate are handed to m_network as the handlers
		// for error, maintenance and update-required outcomes.
		m_network.PostMessage(protocol, sendData, onSuccess, onFailure, HandleErrorMsg, OnMaintenance, OnNeedUpdate, onFinal, onRetry);
	}

	#region Handle Callback From Server
	const string KEY_CURRENT = "current";
	const string KEY_STAGE_CLEAR_RECORD = "stage_clear_records";
	const string KEY_TYPE_CLEAR_RECORD = "stage_type_clear_records";
	const string KEY_ACC_PLAY_RECORD = "account_play_record";
	const string KEY_QUEST = "quest";
	const string KEY_EVENT_QUEST = "event_quest";

	/// <summary>
	/// Applies a current snapshot: each field present overwrites the matching client state, and
	/// absent fields leave it unchanged.
	/// </summary>
	public void CurrentSetting(JsonData data)
	{
		PlayerContext player = MonoSingletonWithCreate<PlayerContext>.GetInstance;
		TELRIVIO.MaterialManager materialManager = TELRIVIO.Singleton<TELRIVIO.MaterialManager>.GetInstance;

		if (ExJsonData.HasField(data, KEY_HEROES))
		{
			TELRIVIO.HeroManager hero = TELRIVIO.Singleton<TELRIVIO.HeroManager>.GetInstance;

			JsonData heroesData = ExJsonData.GetField(data, KEY_HEROES);
			for (int i = 0; i < heroesData.Count; i++)
			{
				JsonData userHeroData = heroesData[i];
				TELRIVIO.BaseHeroInfo info = hero.DataToBaseHeroInfo(userHeroData);

				// Each hero in the snapshot moves from the unacquired to the acquired list. Its
				// soulStoneTable key is computed from baseHeroInfo before and after
				// HeroDataChange, so the entry ends up under the id that matches the updated data.
				TELRIVIO.CommonHeroInfo newBaseHeroInfo = hero.GetUnacqruiedHeroById(info.heroId);
				hero.unacquiredHeroes.Remove(newBaseHeroInfo);
				hero.acquiredHeroes.Add(newBaseHeroInfo);

				hero.soulStoneTable.Remove(materialManager.GetRequiredEvolMaterialId(newBaseHeroInfo.baseHeroInfo).ToString());
				newBaseHeroInfo.HeroDataChange(info, TELRIVIO.CommonHeroInfo.HeroStatus.acquired);
				hero.soulStoneTable.Add(materialManager.GetRequiredEvolMaterialId(newBaseHeroInfo.baseHeroInfo).ToString(), newBaseHeroInfo);

				TELRIVIO.Singleton<TELRIVIO.HighLightManager>.GetInstance.OnSummonHero(newBaseHeroInfo);
			}
		}

		if (ExJsonData.HasField(data, KEY_MATERIALS)) {
			JsonData materialsData = ExJsonData.GetField (data, KEY_MATERIALS);
			//make material table

			materialManager.LoadMaterialData (materialsData);

			for (int i = 0; i < materialsData.Count; i++) {
				JsonData materialData = materialsData [i];
				string id = ExJsonData.GetField (materialData, "base").ToString ();

				int amount = (int)ExJsonData.GetField(materialData, "amount");

				// Only positive amounts notify. The content type from the id picks the target:
				// "00" goes to the hero manager, and "01" to "03" go to the highlight manager.
				if(amount > 0)
				{
					string type = ContainerUtil.GetContentsFromItemId(id);
					switch (type){
					case "00":	// soulStone
						TELRIVIO.Singleton<TELRIVIO.HeroManager>.GetInstance.OnAcquiredSoulStone(id);
						break;
					case "01":	// elementStone
						TELRIVIO.Singleton<TELRIVIO.HighLightManager>.GetInstance.OnAcqruiedMaterial(id);
						break;
					case "02":	// chargeStone
						TELRIVIO.Singleton<TELRIVIO.HighLightManager>.GetInstance.OnAcqruiedMaterial(id);
						break;
					case "03":	// elementMaterial
						TELRIVIO.Singleton<TELRIVIO.HighLightManager>.GetInstance.OnAcqruiedMaterial(id);
						break;
					default:
						break;
					}
				}
			}
		}

		if (ExJsonData.HasField (data, KEY_GOLD)) {
			player.Gold = (int)ExJsonData.GetField (data, KEY_GOLD);
		}

		if (ExJsonData.HasField (data, KEY_CARAT)) {
			player.Carat = (int)ExJsonData.GetField (data, KEY_CARAT);
		}

		if (ExJsonData.HasField (data, KEY_MEDAL)) {
			player.ArenaMedal = (int)ExJsonData.GetField (data, KEY_MEDAL);
		}
		if (ExJsonData.HasField(data, KEY_VIP_LEVEL))
		{
			player.VIPLevel = (int)ExJsonData.GetField(data, KEY_VIP_LEVEL);
		}
		if (ExJsonData.HasField(data, KEY_VIP_POINT))
		{
			player.VIPPoint = (int)ExJsonData.GetField(data, KEY_VIP_POINT);
		}

		if (ExJsonData.HasField(data, KEY_STAMINA))
		{
			// last_updated is parsed from its string form and stored in UTC as the stamina base
			// time; amount is read separately.
			player.staminaBaseTime = DateTime.Parse(ExJsonData.GetField(ExJsonData.GetField(data, KEY_STAMINA), "last_updated").ToString()).ToUniversalTime();
			player.Stamina = (int)ExJsonData.GetField(ExJsonData.GetField(data, KEY_STAMINA), "amount");
		}

		if (ExJsonData.HasField(data, KEY_SKILL_POINT))
		{
			player.skillPointBaseTime = DateTime.Parse(ExJsonData.GetField(ExJsonData.GetField(data, KEY_SKILL_POINT), "last_updated").ToString()).ToUniversalTime();
			player.SkillPoint = (int)ExJsonData.GetField(ExJsonData.GetField(data, KEY_SKILL_POINT), "amount");
		}
	}

	/// <summary>
	/// The message branches do nothing; every call sends the same login request with the stored aid
	/// and the anti-cheat cookie.
	/// </summary>
	public void ReloginGame(string message){
		JsonData loginInfo = new JsonData ();
		int aid = PlayerPrefs.GetInt("aid");
		loginInfo["aid"] = aid;
		loginInfo["xigncode_cookie"] = MonoSingletonWithCreate<NetworkManager>.GetInstance.GetXignCode;

		if (message == "invalid session") {
		} else if (message == "invalid device_hash") {
			//device_hash 오류 
		}
		// Uses the static login handler with no fail callback, so loading UI and critical priority
		// take their defaults.
		MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("login", loginInfo, new Response(Opening.StaticResponseLogin), null);
	}

	public void QuitApplication(){		
		Application.Quit();
	}

	public void RetryInternetConnect(){
		retry = true;
	}

	#endregion

	#endregion

	#region private methods
	void Awake()
	{
		InitializeSingleton(()=>
		                    {
			InitXigncode3();					
		});
	}

	
	void OnApplicationPause(bool value)
	{
		// No keep-alive without a session. On resume (value false) the timer restarts and a
		// keep-alive is sent at once.
		if(String.IsNullOrEmpty(sessionKey)) return;

		if(!value){
			lastRequestTime = Time.realtimeSinceStartup;
			KeepAlive();
		}
	}
	void Update () {
		if(String.IsNullOrEmpty(sessionKey)) return;

		// A zero lastRequestTime means no request yet. For example, after a request at 30 s of
		// real time, keep-alive fires on the first frame past 150 s. Outside the home scene
		// KeepAlive sends nothing and leaves the timer as it is, so it is called again each frame.
		if(lastRequestTime != 0 && lastRequestTime + 120.0f < Time.realtimeSinceStartup)
		{
			KeepAlive();
		}
	}

	/// <summary>
	/// Picks the popup text key from message ("session" gives the long-time reaccess text). In the
	/// home scene, the confirm button calls the method chosen by code: 0 relogs in, 1 quits, 999
	/// retries, and other codes get no action. Elsewhere the platform layer shows a restart notice
	/// instead.
	/// </summary>
	public void HandleErrorMsg(int code, string message = null)
	{
		string popup = string.Empty;
		if(message == "session")
		{
			popup = "PopUp_Error_LongTimeReAccess";
		}else if(message == "device_hase")
		{
				//device_hash 오류 
			popup = "PopUp_Error_LongTimeReAccess";
		}else
		{
			popup = "PopUp_Error_ReAccess";
		}

		// The offline path passes 999, so its popup binds the delegate for RetryInternetConnect.
		if (Application.loadedLevelName == "home") {
			EventDelegate eventDel = null;
			switch (code) {
			case 0: //session 만료 
				eventDel = new EventDelegate(this, "ReloginGame");
				break;
			case 1:
				eventDel = new EventDelegate(this, "QuitApplication");
				break;
			case 999:
				eventDel = new EventDelegate(this, "RetryInternetConnect");
				break;
			default:
				break;
			}

			MonoSingleton<PopupGenerator>.GetInstance.SetPopup(popup, "Common_Button_Confirm", eventDel);
		} else {
			PlatformNative.GetPlatformNative().RestartAppNotice(TELRIVIO.Singleton<TELRIVIO.Locale>.GetInstance.GetValue(popup));

		}
	}

	void OnMaintenance(JsonData data)
	{

		if(Application.loadedLevelName == "loading")
		{
			// These paths must match the loading scene hierarchy; Find returns null if an object
			// is missing.
			UILabel popuplabel = GameObject.Find("UI Root/DownloadingProcUI/Texture/ProgressLabel").GetComponent<UILabel>();
			string result = String.Format(TELRIVIO.Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Popup_Need_Maintenance"), data["start"].ToString(), data["end"].ToString());
			popuplabel.text = result;
			var proc = GameObject.Find("UI Root/DownloadingProcUI").GetComponent<UIButton>();
			proc.onClick.Clear();
			// The button is cleared first, so a click only rechecks maintenance.
			proc.onClick.Add(new EventDelegate(CheckMaintenance));
		}else
		{
			PlatformNative.GetPlatformNative().RestartAppNotice(TELRIVIO.Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Popup_Restart_Game_Maintenance"));
		}
	}

	void CheckMaintenance(){
		var network = MonoSingletonWithCreate<NetworkManager>.GetInstance;
		JsonData sendData = new JsonData();
		// Passes loading false so no overlay covers the maintenance text.
		network.RequestProtocol2("check_server_maintenance",sendData, new Response(ResponseCheckMaintenance), new FailMsg(FailedCheckMaintenance), false);
	}

	void ResponseCheckMaintenance(JsonData data)
	{
		if (data["status"].ToString() == "succeeded")
		{
			var proc = GameObject.Find("UI Root/DownloadingProcUI");

			var button = proc.GetComponent<UIButton>();
			button.onClick.Clear();

			// Turning enabled off and then on makes Unity call the component's OnDisable and
			// OnEnable again.
			var assets = proc.GetComponent<DownloadAssets>();			
			assets.enabled = false;
			assets.enabled = true;
		} 
	}

	void FailedCheckMaintenance(string str)
	{
		UnityEngine.Debug.LogError(str);
	}

	void OnNeedUpdate(JsonData data)
	{
		if (Application.loadedLevelName == "loading") {
			UILabel popuplabel = GameObject.Find ("UI Root/DownloadingProcUI/Texture/ProgressLabel").GetComponent<UILabel>();
			string result = TELRIVIO.Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Popup_Need_Update");
			popuplabel.text = result;
			// Both branches open the store page after a two-second wait.
			StartCoroutine(ShowNeedUpdatePopUp());
		} else {
					SimplePopupUI.PopupUI("Popup_Need_Update", Vector3.zero);
					StartCoroutine(ShowNeedUpdatePopUp());
		}
	}

	#region share method 
	IEnumerator ShowNeedUpdatePopUp()
	{
		// WaitForSeconds counts scaled time, so a zero time scale holds the redirect.
		yield return new WaitForSeconds(2.0f);
		Application.OpenURL(ServerAddress.MarketURL);
	}
	#endregion


	/// <summary>
	/// Returns true if any listed protocol is currently in flight in ProtocolBlock; an empty list
	/// gives false.
	/// </summary>
	public bool CheckProtocolProcessing(List<string> protocols)
	{
		for(int i = 0; i < protocols.Count; i++)
		{
			if(ProtocolBlock.FindIndex(ptc => ptc == protocols[i]) != -1)
				return true;
		}

		return false;
	}

	#endregion
}
