/*
 * Keeps one Socket.IO connection for the guild war scene. Start connects and registers handlers,
 * and Update sends an auth message each time the socket is seen connected. The server's list of
 * cell owners is passed to the tile controller. Other code sends and listens through SendSocket
 * and SocketOn, which wrap Emit and On on the same component. Expired closes the socket and sets a
 * flag that makes OnGUI draw a message box.
 */
using UnityEngine;
using SocketIO;

public class GuildNetworkManager : MonoSingletonWithCreate<GuildNetworkManager>
{
	public delegate void InitOwner (JSONObject data);
	#region public member variables
	public SocketIOComponent socketIO;
	public GuildWarTileController guildWarController;
	public InitOwner initOwner;
	#endregion

	#region private member variables
	
	int TileID = -1;
	bool bSendAuth;
	/// <summary>
	/// Set only by Expired; while it is true, OnGUI draws the message box on every GUI pass.
	/// </summary>
	bool bFuckingUser;
	
	bool bBattleStart;

	string bid;
	#endregion
	
	#region public methods
	#endregion
	
	#region private methods	
	void Awake()
	{
		InitializeSingleton();
	}
	
	// Use this for initialization
	void Start () {
		bSendAuth = false;
		bFuckingUser = false;
		// Handlers are registered right after Connect, but auth is not sent here; Update waits
		// until the socket reports IsConnected.
		socketIO.Connect();
		
		socketIO.On("current_cell_owner", CellOwner);
		socketIO.On("current_cell_owners", SetOwnerInit);
		
		
	}
	
	// Update is called once per frame
	void Update () {
		// Auth is sent once per connection; the flag is reset while disconnected, so a reconnect after
		// a drop re-authenticates.
		if(!bSendAuth && socketIO.socket.IsConnected)
		{
			SendAuth();
			bSendAuth = true;
		}
		else if(bSendAuth && !socketIO.socket.IsConnected)
		{
			bSendAuth = false;
		}
	}

	void OnGUI()
	{
		if(bFuckingUser)
			GUI.Box(new Rect((Screen.width/2)-25,(Screen.height/2)-10, 170, 70), "너 다른기기로 접속했자나!");
	}
	
	void OnDisable()
	{
		socketIO.Close();
	}
	#endregion

	public void SendAuth()
	{
		Debug.Log("send Auth");
		JSONObject data = new JSONObject();
		// With no stored session the auth payload is an empty JSON object.
		if(PlayerPrefs.HasKey("session")) 
		{
			data.AddField("session", PlayerPrefs.GetString("session"));
		}
		socketIO.Emit("auth", data, OnAuth);
	}

	public void OnAuth(JSONObject data)
	{
		Debug.Log("Auth OK" + data.ToString());
	}

	public void EnterUser(SocketIO.SocketIOEvent e)
	{
		Debug.Log("EnterUser!");
		Debug.Log(e.data.ToString());		
	}
	
	public void LeaveUser(SocketIO.SocketIOEvent e)
	{
		Debug.Log("Leave");
	}

	public void Expired(SocketIOEvent e)
	{
		Debug.Log("Expired" + e.data.ToString());
		socketIO.Close();
		bFuckingUser = true;
	}

	public void CellOwner(SocketIOEvent e)
	{
	}

	public void SetOwnerInit(SocketIOEvent e)
	{
		// The whole event payload goes to the tile controller unparsed.
		guildWarController.DataSetting (e.data);
	}

	public void SocketOpen(SocketIOEvent e)
	{
		Debug.Log(e.data.ToString());
	}

	public void SocketOn(string responProtocol, System.Action<SocketIOEvent> callback )
	{
		socketIO.On(responProtocol, callback);
	}

	public void SendSocket(string protocol, JSONObject responData, System.Action<JSONObject> callback)
	{
		Debug.Log (protocol);

		socketIO.Emit(protocol, responData, callback);		
	}

	/// <summary>
	/// Pairs the one-shot acknowledgement of Emit with a lasting handler for a separate server
	/// event named by responProtocol.
	/// </summary>
	public void SendSocket(string protocol, JSONObject responData, System.Action<JSONObject> Oncecallback, string responProtocol, System.Action<SocketIOEvent> callback)
	{
		socketIO.Emit(protocol, responData, Oncecallback);
		SocketOn (responProtocol, callback);
	}
}
