/*
 * Keeps one chat WebSocket connection and routes its messages to the chat UI. Login opens the
 * socket, or reopens it when the chat server URL has changed. It then waits for the handshake and
 * sends a login message with the session key and the saved channel. Incoming JSON messages are
 * dispatched by their "type" field to four handler slots that the chat UI fills through
 * SetEventInChattingUI. OnClosed, OnError and the app pause/resume hooks reconnect through Login
 * until isKeepConnect is cleared by a session-expiry message or by an "AppEnd" close.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BestHTTP.WebSocket;
using LitJson;
using UnityEngine;

public class Chat : MonoSingletonWithCreate<Chat>
{
    /// <summary>
    /// PlayerPrefs key for the channel last chosen through EnterChannel. SetSession reads it at
    /// every login.
    /// </summary>
    private string channelNameKey = "chatChannel";
    /// <summary>
    /// Text of the last notice that ShowNoticeMsg accepted. If the next notice has exactly the same
    /// text, it is dropped.
    /// </summary>
    private string preMsg = string.Empty;

    /// <summary>
    /// URL the current socket was opened with. Login compares it with NetworkManager's current chat
    /// URL to decide whether to reopen the socket.
    /// </summary>
    private string connectedAddress;

    /// <summary>
    /// Cleared by a "session expired" system message or by a normal close whose message is "session
    /// expired" or "AppEnd". While it is false, closes and app resumes do not reconnect. Login sets
    /// it back to true.
    /// </summary>
    private bool isKeepConnect = true;

    /// <summary>
    /// Channel sent in the last login message. EnterChannel changes only the saved preference, so
    /// this field updates at the next SetSession.
    /// </summary>
    private string channel;

    /// <summary>
    /// Null when there is no connection. Send silently drops messages while it is null, and Login
    /// waits on it becoming null after asking a socket to close.
    /// </summary>
    private WebSocket webSocket;
    
    private static Chat _this;

    public string chattingChannel
    {
        get { return channel; }
    }

    public delegate void ReceiveMsg(string msg, ChattingTextList.ChatViewType viewType);

    /// <summary>
    /// Each event holds only what SetEventInChattingUI last assigned. While one is null, incoming
    /// messages of that type are discarded, except notices, which are held until a handler appears.
    /// </summary>
    private event ReceiveMsg ReceiveChat;//chatting message
    private event ReceiveMsg ReceiveNotice;//notice
    private event ReceiveMsg ReceiveWhisper;//whisper
    private event ReceiveMsg ReceiveHonor;//honor

    #region Interface
    /// <summary>
    /// Starts the Login coroutine. If a socket already exists for the same URL, Login reuses it and
    /// only waits for it to be open before logging in.
    /// </summary>
    public void RequstLogin()
    {
        StartCoroutine(Login());
    }

    public void SendMsgToChannel(string msg)
    {
        JsonData sendData = new JsonData();
        sendData.AddField("type", "channel");
        sendData.AddField("text", msg);
        Send(sendData);
    }

    public void SendMsgToUser(string toUser, string msg)
    {
        JsonData sendData = new JsonData();
        sendData.AddField("type", "whisper");
        sendData.AddField("to", toUser);
        sendData.AddField("text", msg);
        Send(sendData);
    }

    /// <summary>
    /// The channel is saved before sending, so the choice persists even when there is no socket.
    /// The next login will then send it.
    /// </summary>
    public void EnterChannel(string channelName)
    {
        JsonData sendData = new JsonData();
        sendData.AddField("type", "channel");
        sendData.AddField("channel", channelName);
        PlayerPrefs.SetString(channelNameKey, channelName);
        Send(sendData);
    }
    #endregion

    public void Init()
    {
        ClearDelegateMethod();
    }

    /// <summary>
    /// Plain assignment replaces any handlers set earlier instead of adding to them.
    /// </summary>
    public void SetEventInChattingUI(ReceiveMsg channel, ReceiveMsg notice, ReceiveMsg whisper, ReceiveMsg honor)
    {
        ReceiveChat = channel;
        ReceiveNotice = notice;
        ReceiveWhisper = whisper;
        ReceiveHonor = honor;
    }

    private void ClearDelegateMethod()
    {
        ReceiveChat = null;
        ReceiveNotice = null;
        ReceiveWhisper = null;
        ReceiveHonor = null;
    }

    private void Send(JsonData send)
    {
        if (webSocket != null)
        {
            webSocket.Send(send.Print());
        }
    }

    /// <summary>
    /// The field is cleared straight after requesting the close, so Send and Login treat the
    /// connection as gone without waiting for OnClosed.
    /// </summary>
    private void CloseSocket(UInt16 code, string msg)
    {
        if (webSocket != null)
        {
            webSocket.Close(code, msg);
            webSocket = null;
        }
    }


    private void OnOpen(WebSocket ws)
    { //nothing
    }

    /// <summary>
    /// Code 1000 is the WebSocket normal-closure code. Only a normal close with "session expired"
    /// or "AppEnd" ends reconnection. Any other close, such as Login's own 1000 "Bye" or an
    /// abnormal code, reconnects while isKeepConnect is set. StopAllCoroutines also cancels a
    /// pending Login and any ReservedNoticeMsg waits.
    /// </summary>
    private void OnClosed(WebSocket ws, UInt16 code, string message)//session time out, app end, sleep
    {
        webSocket = null;
        StopAllCoroutines();
        if (code == 1000) { //normal socket close
            if (message == "session expired" || message == "AppEnd")
            {
                isKeepConnect = false;
                return;
            }
                    
        }
        
        if(isKeepConnect) { 
            ConnectSocket();
        }
    }

    private void OnError(WebSocket ws, System.Exception ex)
    {
        // 101 is the HTTP Switching Protocols status that completes a WebSocket handshake. With no
        // response, or any other status, the handshake failed, so the socket is dropped and a new
        // Login starts. An error after a successful handshake changes nothing here.
        if (ws.InternalRequest.Response == null || ws.InternalRequest.Response.StatusCode != 101)
        {
            webSocket = null;
            StopAllCoroutines();
            ConnectSocket();
        }
    }

    private void OnMessageReceived(WebSocket ws, string message)
    {
        JsonData readData = new JsonData(message);
        string dataMsg = null;

        IOSystemChat ioChat = IOSystemChat.GetInstance;
        switch (readData.GetField("type").ToString())
        {
            case "channel":
                if (ReceiveChat != null)
                {
                    // The server echoes the user's own channel messages back; those are skipped
                    // here.
                    if(readData.GetField("from").ToString() != PlayerContext.GetInstance.UserName)
                    {
                        // A "channel" field marks an entry announcement built from "user" and
                        // "channel", shown as System. Otherwise it is a user message: its text is
                        // filtered and prefixed with the sender.
                        if (readData.HasField("channel"))
                        {
                            dataMsg = ioChat.EnterChannelString(readData.GetField("user").ToString(), readData.GetField("channel").ToString());
                            ReceiveChat(dataMsg, ChattingTextList.ChatViewType.System);
                        }
                        else
                        {
                            dataMsg = TextFiltering.AbusoingFilter(readData.GetField("text").ToString());
                            dataMsg = ChatTextInput.SetChattingMsg(readData.GetField("from").ToString(), dataMsg);
                            ReceiveChat(dataMsg, ChattingTextList.ChatViewType.UserChat);
                        }
                        // Both kinds of channel message are also pushed to the ShowNotice overlay
                        // when one exists.
                        SetShowNotice(dataMsg);
                    }
                    
                }
                break;

            case "whisper":
                if (ReceiveWhisper != null)
                {
                    dataMsg = TextFiltering.AbusoingFilter(readData.GetField("text").ToString());
                    // For example, from "A" with text "hi" gives "A : hi".
                    dataMsg = readData.GetField("from").ToString()+" : "+dataMsg;
                    ReceiveWhisper(dataMsg, ChattingTextList.ChatViewType.Whisper);
                    SetShowNotice(dataMsg);
                }
                break;

            case "notice":
                string noticeMsg = readData.GetField("text").ToString();

                // Notices are not lost when no UI is subscribed yet: a coroutine keeps the text
                // until ReceiveNotice is set.
                if (ReceiveNotice != null)
                {
                    ShowNoticeMsg(noticeMsg);
                }
                else
                {
                    StartCoroutine(ReservedNoticeMsg(noticeMsg));
                }
                break;

            case "honor":
                if (ReceiveHonor != null)
                {
                    dataMsg = readData.GetField("text").ToString();
                    ReceiveHonor(dataMsg, ChattingTextList.ChatViewType.UserInfo);
                    SetShowNotice(dataMsg);
                }
                break;
            case "system":
                string msg = readData.GetField("text").ToString();
                if(msg == "session expired")
                {
                    // The flag is cleared before closing. The resulting 1000 "session expired"
                    // close then hits OnClosed's stopping case and does not reconnect.
                    isKeepConnect = false;
                    CloseSocket(1000, "session expired");
                }
                break;
            default:
                SetShowNotice(dataMsg);
                break;
        }
    }

    private void SetShowNotice(string msg)
    {
        // The ShowNotice overlay is optional; without an instance the text goes only to the chat
        // handlers.
        if (MonoSingleton<ShowNotice>.GetInstance != null)
        {
            MonoSingleton<ShowNotice>.GetInstance.SetNotice(msg);
        }
    }

    /// <summary>
    /// Checks once per frame. If OnClosed or OnError runs StopAllCoroutines first, the held notice
    /// is dropped.
    /// </summary>
    private IEnumerator ReservedNoticeMsg(string noticeMsg)
    {
        while (ReceiveNotice == null)
        {
            yield return null;
        }

        ShowNoticeMsg(noticeMsg);
    }

    private void ShowNoticeMsg(string notice)
    {
        if (preMsg == notice)
        {
            return;
        }
        preMsg = notice;

        // The verbatim @"\n" matches a literal backslash followed by n, so escaped line breaks in
        // server text split too. For example, "A\nB" (backslash-n) followed by CRLF and then "C"
        // gives ["A", "B", "C"]; empty pieces are removed.
        string[] delimeter = { @"\n", "\n", "\r\n" };
        string[] dataMsgT = notice.Split(delimeter, StringSplitOptions.RemoveEmptyEntries);

        foreach (string noticeMsg in dataMsgT)
        {
            var chatText = ChatTextInput.ColorString(noticeMsg, Color.red);
            ReceiveNotice(chatText, ChattingTextList.ChatViewType.Notice);
        }

        // The whole split array also goes to OperatingNotice when that singleton exists.
        OperatingNotice operatingNotice = MonoSingleton<OperatingNotice>.GetInstance;
        if (operatingNotice != null)
        {
            operatingNotice.SetNoticeMsg(dataMsgT);
        }
    }

    private string FromAcquire(string acqPos)
    {
        string fromStr = string.Empty;

        if (acqPos == "market")
        {
            fromStr = "";
        }
        else if (acqPos == "stage_reward")
        {
            fromStr = "스테이지 보상";
        }
        else if (acqPos == "synthesis")
        {
            fromStr = "영웅 합성";
        }

        return fromStr;
    }

    /// <summary>
    /// The URL is recorded first for Login's later comparison. The handlers are attached before
    /// Open so no event from the handshake is missed.
    /// </summary>
    private void InitSocket()
    {
        connectedAddress = NetworkManager.GetInstance.ChatServerUrl;

        webSocket = new WebSocket(new Uri(NetworkManager.GetInstance.ChatServerUrl));
        webSocket.OnOpen += OnOpen;
        webSocket.OnMessage += OnMessageReceived;
        webSocket.OnClosed += OnClosed;
        webSocket.OnError += OnError;

        webSocket.Open();
    }

    private void ConnectSocket()
    {
        StartCoroutine(Login());
    }

    private IEnumerator Login()
    {
        if (webSocket != null)
        {
            if (connectedAddress != NetworkManager.GetInstance.ChatServerUrl)
            {
                // Waits until OnClosed clears the field. OnClosed also calls StopAllCoroutines
                // and, while isKeepConnect is set, starts a fresh Login, which then finds no
                // socket and takes the else branch.
                webSocket.Close(1000, "Bye");
                while (webSocket != null)
                {
                    yield return null;
                }
                InitSocket();
            }
        }
        else
        {
            InitSocket();
        }

        // Set again here so closes from this point on trigger reconnection, even after an earlier
        // expiry.
        isKeepConnect = true;
        // Polls every frame until the handshake completes. SetSession must not send before the
        // socket is open.
        while (!webSocket.IsOpen)
        {
            yield return null;
        }
        SetSession();
    }

    /// <summary>
    /// Builds the login message with the session key and a channel: the saved one, or "1" when none
    /// is saved. EnterChannel then sends the channel again and saves it, so after the first login
    /// "1" is stored.
    /// </summary>
    private void SetSession()
    {
        JsonData dataObj = new JsonData();
        dataObj.AddField("type", "login");
        dataObj.AddField("session", NetworkManager.GetInstance.sessionKey);
        if (PlayerPrefs.HasKey(channelNameKey))
        {
            channel = PlayerPrefs.GetString(channelNameKey);
            dataObj.AddField("channel", channel);
        }
        else
        {
            channel = "1";
            dataObj.AddField("channel", channel);
        }

        if (webSocket != null)
        {
            webSocket.Send(dataObj.Print());
            EnterChannel(channel);
        }
    }




    #region OverridedCycle
    void Awake()
    {
        InitializeSingleton();
    }

    void Update()
    {
    }

    void OnDestroy()
    {
        // "AppEnd" is one of the close messages OnClosed treats as final.
        CloseSocket(1000, "AppEnd");
    }
   
    /// <summary>
    /// Pausing closes with 1001 (going away) and resuming starts Login. Both are skipped once
    /// isKeepConnect is false, for example after a session expiry.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (!isKeepConnect)
        {
            return;
        }

        if (pauseStatus)
        {
            CloseSocket(1001, "Sleep");
        }
        else
        {
            ConnectSocket();
        }
    }
    #endregion
}
