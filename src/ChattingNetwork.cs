/*
 * Holds the socket.io chat connection and the chat history shown by ChattingManager. The
 * constructor registers one handler per server event. Each chat or system handler turns its JSON
 * payload into an NGUI-formatted line, appends it to the normal or system queue, and drops the
 * oldest line once LimitLineCount is reached. It then stores the line as the latest message and
 * calls updatePushLabel. Notices go to CenterTextQueue instead, which the manager polls. The
 * client answers require_auth with its stored session, and authSuccess clears both lists and
 * replays the server history through the same formatting methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using SocketIO;
using System.Linq;
using TELRIVIO;

public class ChattingNetwork : Singleton<ChattingNetwork>
{
	public delegate void UpdatePushLabel();
	public delegate void MoveCenterText(Queue<string> msg);

	/// <summary>
	/// ChattingManager adds its refresh method here in OnEnable; it runs once per line added, not
	/// once per server event.
	/// </summary>
	public UpdatePushLabel	updatePushLabel;
	public MoveCenterText	moveCenterText;

	public SocketIOComponent socketIO;

    //일반 채팅 리스트
    public int LimitLineCount = 30;
    /// <summary>
    /// Normal chat lines, oldest first; SetChat drops the oldest line when the count reaches
    /// LimitLineCount.
    /// </summary>
    private Queue<string> chattingList = new Queue<string>();

    //시스템 채팅 리스트
    private Queue<string> SystemChatList = new Queue<string>();

    // 퀵 자동 채팅 문자열
    private string QuickChatList = string.Empty;

	/// <summary>
	/// Notices waiting for the marquee; ChattingManager holds this same queue object and clears it
	/// when a marquee ends.
	/// </summary>
	public Queue<string> CenterTextQueue = new Queue<string>();

	private static Dictionary<string, int> anw;

	/// <summary>
	/// Uses the scene object named SocketIO when no component is assigned, then binds each event
	/// name to its handler.
	/// </summary>
	public ChattingNetwork()
    {
        if (socketIO == null)
        {
            socketIO = GameObject.Find("SocketIO").GetComponent<SocketIOComponent>();
        }

        socketIO.On("chat", OnChat);
        socketIO.On("notice", OnNotice);
        socketIO.On("server_notice", OnServerNotice);

        // 시스템 메시지 처리
        socketIO.On("system", OnSystem);
        socketIO.On("system_summon", OnSystemSummon);
        socketIO.On("system_promote", OnSystemPromote);
        socketIO.On("system_evolution", OnSystemEvolution);
        socketIO.On("authSuccess", OnAuthSuccess);
        socketIO.On("require_auth", OnRequeireAuth);
	}
    
    /// <summary>
    /// Sends the chat message.
    /// </summary>
    /// <param name="message">Message.</param>
    public void SendChatMessage(string message){
		// Empty text is not sent; otherwise speaker and message go out as one JSON object on the
		// chat event.
		if (message.Length == 0) {
			return;
		}
		JSONObject chatObject = new JSONObject();
		chatObject.AddField("speaker", PlayerContext.GetInstance.UserName);
		chatObject.AddField("message", message);
        socketIO.Emit("chat", chatObject);
	}

    public void OnAuthSuccess(SocketIOEvent e)
    {
        Debug.Log("OnAuthSuccess" + e.data.ToString());
        // Both lists are emptied first, so the history replaces whatever was collected before.
        SystemChatList.Clear();
        chattingList.Clear();
        JSONObject history = e.data.GetField("history");

        // Entries are handled in array order, and types other than the five listed are skipped.
        // Each replayed line also triggers updatePushLabel.
        foreach (JSONObject hist in history.list)
        {
            string type = hist.GetField("type").str;
            switch(type)
            {
                case "chat":
                {
                    SetChat(hist.GetField("msg"));
                }
                    break;
                case "system":
                    {
                        SetSystem(hist.GetField("msg"));
                    }
                    break;
                case "system_summon":
                    {
                        SetSystemSummon(hist.GetField("msg"));
                    }
                    break;
                case "system_promote" :
                {
                    SetSystemPromote(hist.GetField("msg"));
                }
                break;
                case "system_evolution" :
                {
                    SetSystemEvolution(hist.GetField("msg"));
                }
                break;
            }
        }
    }

    public void OnRequeireAuth(SocketIOEvent e)
    {
        JSONObject authObj = new JSONObject();
        // Answers on check_session with the session string saved in PlayerPrefs and the analytics
        // client id as the device hash.
        authObj.AddField("session", PlayerPrefs.GetString("session"));
        authObj.AddField("device_hash", GoogleAnalytics.Client.ClientID);
        socketIO.Emit("check_session", authObj);
    }

    public void OnError(SocketIOEvent e)
    {
        Debug.Log("error" + e.data.ToString());
    }


    public void OnChat(SocketIOEvent e)
    {
		Debug.Log ("OnChet");

		SetChat(e.data);
	}

	public void SetChat(JSONObject data)
	{
		// Speaker and message are escaped so their text is not parsed as NGUI markup; the speaker
		// is wrapped in a color tag.
		string message = string.Format("[8893FFFF]{0}[-] : {1}", NGUIText.EscapeSymbols(data.GetField("speaker").str), NGUIText.EscapeSymbols(data.GetField("message").str));
		// With a limit of 30, the 31st message removes the oldest first, so this path keeps the
		// queue at 30 lines or fewer.
		if(chattingList.Count == LimitLineCount)
		{
			chattingList.Dequeue();
		}
		chattingList.Enqueue(message);
		// Latest line of any kind, returned by GetQuickChatString.
		QuickChatList = message;
		if(updatePushLabel != null)
		{
			updatePushLabel();
		}
	}

	/// <summary>
	/// Appends the text exactly as given, with no escaping or speaker formatting, and leaves
	/// QuickChatList unchanged.
	/// </summary>
	public void AddChat(string text)
	{
		chattingList.Enqueue(text);
		if(updatePushLabel != null)
		{
			updatePushLabel();
		}
	}

    /// <summary>
    /// 전체 채팅 이벤트 발생시
    /// </summary>
    /// <param name="e"></param>
     public void OnNotice(SocketIOEvent e)
     {
		// Only queues the content and fires no refresh, because ChattingManager.Update checks the
		// queue every frame.
		CenterTextQueue.Enqueue(e.data.GetField("content").str);
	}

    public void OnServerNotice(SocketIOEvent e)
    {
        Debug.Log("OnServerNotice" + e.data.ToString());
    }

    /// <summary>
    /// 시스템 메시지 이벤트 발생시
    /// 아이템 드랍, 캐릭터 뽑기 , 승급 , 진화 
    /// </summary>
    /// <param name="e"></param>
    public void OnSystem(SocketIOEvent e)
    {
        SetSystem(e.data);
    }

    public void SetSystem(JSONObject data)
    {
        Debug.Log("OnSystem"+data.ToString());

        string aname = data.GetField("aname").str;
        // The location is resolved once and used for every reward line in the message.
        string location = GetLocationName(data);
        JSONObject reward = data.GetField("reward");

        // Each key of reward is a category, and every entry under it becomes its own system line.
        foreach(string type in reward.keys)
        {
            //재료 관련
            JSONObject values = reward.GetField(type);
            foreach(JSONObject obj in values.list)
            {
            string message = string.Empty;
            string grade = string.Empty;
            string rewardValue = string.Empty;
                    
            if(type.Equals("materials"))
            {
                // Material entries are plain item id strings. Ids whose contents code is 01 are
                // named from equipment data; all others are named from material data.
                rewardValue = obj.str;
                if(ContainerUtil.GetContentsFromItemId(rewardValue) == "01")
                {
                    grade = Locale.GetInstance.GetValue(EquipmentBaseInfo.GetInstance.GetName(rewardValue));
                }
                else
                {
                    grade = Locale.GetInstance.GetValue(MaterialBaseInfo.GetInstance.GetName(rewardValue));
                }
                    message = string.Format("[8893FFFF]{0}[-]님이 [F57933FF]{1}[-]에서 [F57933FF]{2}[-]을 획득했습니다.", NGUIText.EscapeSymbols(aname), location,grade);
            }
            else
            {
                // Every category other than materials is read as a character entry with grade and
                // cbase fields.
                string cb_grade = obj.GetField("grade").ToString();
                rewardValue = obj.GetField("cbase").str;
                grade = Locale.GetInstance.GetValue(IOCharacterBaseInfo.GetInstance.GetName(rewardValue));

                        message = string.Format("[8893FFFF]{0}[-]님이 [F57933FF]{1}[-]에서 [F57933FF]{2}성[-] [F57933FF]{3}[-]을 획득했습니다.", NGUIText.EscapeSymbols(aname), location, cb_grade, grade);
            }
                    // Same cap as the normal list: the oldest system line is dropped when the
                    // queue is full.
                    if (SystemChatList.Count == LimitLineCount)
                    {
                        SystemChatList.Dequeue();
                    }

                    SystemChatList.Enqueue(message);
                    QuickChatList = message;
                    
                    // The listener runs once per reward entry, so a message with three rewards
                    // redraws the label three times.
                    if(updatePushLabel != null)
    	            {
                    updatePushLabel();
    	            }
            }
        }

            

    }
    
    /// <summary>
    /// 시스템 메세지 (소환)
    /// </summary>
    /// <param name="e"></param>
    public void OnSystemSummon(SocketIOEvent e)
    {
        SetSystemSummon(e.data);
    }

    public void SetSystemSummon(JSONObject data){

        Debug.Log("SetSystemSummon" + data.ToString());
        
            //해당 캐릭터 이름 지정
            string aname = data.GetField("aname").str;
            
            JSONObject reward = data.GetField("reward");
            
            #region 소환의 경우 캐릭터만 리워드가 내려옴 그외 처리
            // Only the heroes category is read; other categories in the reward object are ignored.
            string type = "heroes";
            JSONObject values = reward.GetField(type);
            foreach(JSONObject obj in values.list)
            {
                string grade = obj.GetField("grade").ToString();
            
                string rewardValue = obj.GetField("cbase").str;
                string name = Locale.GetInstance.GetValue(IOCharacterBaseInfo.GetInstance.GetName(rewardValue));
             
                string message = string.Format("[8893FFFF]{0}[-]님이 [F57933FF]{1}성[-] [F57933FF]{2}[-]을 획득했습니다.", NGUIText.EscapeSymbols(aname), grade, name);
                
                if (SystemChatList.Count == LimitLineCount)
                {
                    SystemChatList.Dequeue();
                }

                SystemChatList.Enqueue(message);
                QuickChatList = message;
                
                if(updatePushLabel != null)
    	        {
                    updatePushLabel();
    	        }
            }
            #endregion
    }
    
    /// <summary>
    /// 시스템 메세지 (승급)
    /// </summary>
    /// <param name="e"></param>
    public void OnSystemPromote(SocketIOEvent e)
    {
       SetSystemPromote(e.data);
    }

    public void SetSystemPromote(JSONObject data)
    {

        Debug.Log("SetSystemPromote" + data.ToString());
        
            //해당 캐릭터 이름 지정
            string aname = data.GetField("aname").str;

            JSONObject reward = data.GetField("reward");
            
            #region 승급의 경우 캐릭터만 리워드가 내려옴 그외 처리
            string type = "heroes";
            JSONObject values = reward.GetField(type);
            foreach(JSONObject obj in values.list)
            {
                string grade = obj.GetField("promote").ToString();
            
                string rewardValue = obj.GetField("cbase").str;
                string name = Locale.GetInstance.GetValue(IOCharacterBaseInfo.GetInstance.GetName(rewardValue));
                // The promote value picks a locale key with a two-digit suffix, e.g. 3 gives
                // Common_Unit_Promote03. int.Parse throws if the text is not a whole number.
                string promoteLvl = Locale.GetInstance.GetValue("Common_Unit_Promote" + int.Parse(grade).ToString("00"));
             
                string message = string.Format("[8893FFFF]{0}[-]님이 [F57933FF]{1}[-]을 [F57933FF]{2}[-]로 승급했습니다.", NGUIText.EscapeSymbols(aname),  name, promoteLvl);
                
                if (SystemChatList.Count == LimitLineCount)
                {
                    SystemChatList.Dequeue();
                }

                SystemChatList.Enqueue(message);
                QuickChatList = message;
                
                if(updatePushLabel != null)
    	        {
                    updatePushLabel();
    	        }
            }
            #endregion
    }
    
    /// <summary>
    /// 시스템 메세지 (진화)
    /// </summary>
    /// <param name="e"></param>
    public void OnSystemEvolution(SocketIOEvent e)
    {
        SetSystemEvolution(e.data);
    }

    public void SetSystemEvolution(JSONObject data)
    {
        Debug.Log("SetSystemEvolution" + data.ToString());
        
            //해당 캐릭터 이름 지정
            string aname = data.GetField("aname").str;

            JSONObject reward = data.GetField("reward");
            
            #region 진화의 경우 캐릭터만 리워드가 내려옴 그외 처리
            string type = "heroes";
            JSONObject values = reward.GetField(type);
            foreach(JSONObject obj in values.list)
            {
                string grade = obj.GetField("grade").ToString();
            
                string rewardValue = obj.GetField("cbase").str;
                string name = Locale.GetInstance.GetValue(IOCharacterBaseInfo.GetInstance.GetName(rewardValue));
                // Placeholder {2} is the character name and {1} the star grade, so the name comes
                // before the grade in the text.
                string message = string.Format("[8893FFFF]{0}[-]님이 [F57933FF]{2}[-]을 [F57933FF]{1}성[-]으로 진화했습니다.", NGUIText.EscapeSymbols(aname),  grade, name);
                
                if (SystemChatList.Count == LimitLineCount)
                {
                    SystemChatList.Dequeue();
                }

                SystemChatList.Enqueue(message);
                QuickChatList = message;
                
                if(updatePushLabel != null)
    	        {
                    updatePushLabel();
    	        }
            }
            #endregion
    }

    
    /// <summary>
    /// Stage locations use the numeric location as a stage id, and market locations are matched by
    /// name. Any other combination returns an empty string.
    /// </summary>
    private string GetLocationName(JSONObject data)
    {
        JSONObject location = data.GetField("location");
        string location_type = data.GetField("location_type").str;

        string result = string.Empty;

        if(location_type.Equals("stage"))
        {
            // Because stages are checked first, location.str is never read for them.
            string stage = StageBaseInfo.GetInstance.GetName(location.n.ToString());
            result = Locale.GetInstance.GetValue(stage);                
        }
        else if(location.str.Equals("treasure") && location_type.Equals("market"))
        {
            result = Locale.GetInstance.GetValue("Home_Building_TreasureShop");
        }
        else if(location.str.Equals("arena") && location_type.Equals("market"))
        {
            result = Locale.GetInstance.GetValue("Arena_Market_Title");
        }
        else if(location.str.Equals("package") && location_type.Equals("market"))
        {
            // This label is a fixed literal rather than a locale lookup.
            result = "패키지";
        }

        return result;
    }


	public string[] GetNomalChatList()
    {
        // Returns a new array, oldest line first, separate from the live queue.
        return chattingList.ToArray();
    }

	public string[] GetSystemChatList()
    {
        return SystemChatList.ToArray();
    }

    public string GetQuickChatString()
    {
        return QuickChatList;
    }
}
