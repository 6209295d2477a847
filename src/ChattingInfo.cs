/*
 * Holds the chat panel's current mode and the channel, whisper and guild target names, and fans
 * mode changes out to child components. Setting chatType raises a private event that, in the order
 * wired in Awake, swaps the text list's log, resets the type input and refreshes the subject
 * label. Init and SetEventDelegate connect outside callbacks; SetChattingSubject stores a newly
 * entered target for the active mode.
 */
using UnityEngine;
using System;

public class ChattingInfo : MonoBehaviour
{
	private delegate void ChangeChetType (ChatType chatType);
	private event ChangeChetType ChangeChatMode;
	public delegate void SetChannel(string channel);
	public event SetChannel SetChannelName;
	
	public string channelName;
	public string toUserName;
	public string guildName;
	public OpenChattingURLOnClick OpenInfo;
	
	private ChatType _chatType;
	public ChatType chatType
	{
		get	{ return _chatType; }
		set { _chatType = value; ChangeChatMode(_chatType); }
	}

	public UILabel chatSubject;
	
	void Awake()
	{
		var text = this.GetComponentInChildren<ChattingTextList>();
		ChangeChatMode += new ChangeChetType(text.SetChattingMode);
		
		var input = this.GetComponentInChildren<ChatTypeInput>();
		ChangeChatMode += new ChangeChetType(input.SetDafaultLabel);
		ChangeChatMode += new ChangeChetType(ChanageType);
		input.SetChattingInfo(this);

	}

	void OnDestroy()
	{
		ChangeChatMode = null;
	}
	
	/// <summary>
	/// Assigns rather than adds the channel callback, so each call replaces the one from an earlier
	/// call.
	/// </summary>
	public void Init(string playerName, string channel, SetChannel changeChannel)
	{
		ChatTextInput input = this.GetComponentInChildren<ChatTextInput>();
		input.userNickname = playerName;
		this.channelName = channel;
		this.chatSubject.text = channelName;
		this.SetChannelName = changeChannel;
	}

	/// <summary>
	/// Delegates are added with +=, so calling this twice subscribes each handler twice.
	/// </summary>
	public void SetEventDelegate(ChatTextInput.GetChatText normalChat, ChatTextInput.GetChatTextWhispher whispherChat, Func<string, string> chatFilter, System.Action<string> showDataInfo = null)
	{
		ChatTextInput input = this.GetComponentInChildren<ChatTextInput>();
		input.SendChannelChatting += normalChat;
		input.SendWhispherChatting += whispherChat;
		input.Filtering = chatFilter;
		if(showDataInfo != null)
		{
			OpenInfo.clickEvent += showDataInfo;
		}
	}

	private void ChanageType (ChatType chatType)
	{
		if(chatType == ChatType.Channel)
		{
			chatSubject.text = channelName;
		}
		else if(chatType == ChatType.Whisper)
		{
			chatSubject.text = toUserName;
		}
		else if(chatType == ChatType.Guild)
		{
			chatSubject.text = guildName;
		}
	}
	
	private void SetChatTarget (string text)
	{
		chatSubject.text = text;
	}
	
	/// <summary>
	/// Only Channel mode reports the change outward; whisper and guild names are kept locally, and
	/// every mode shows the text on the subject label.
	/// </summary>
	public void SetChattingSubject (string text)
	{
		if(_chatType == ChatType.Channel)
		{
			channelName = text;
			if(SetChannelName != null) SetChannelName(channelName);
		}
		else if(_chatType == ChatType.Whisper)
		{
			toUserName = text;
		}
		else if(_chatType == ChatType.Guild)
		{
			guildName = text;
		}
		
		SetChatTarget(text);
	}
}
