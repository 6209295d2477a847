using UnityEngine;
using System;

/// <summary>
/// The chat message field under ChattingInfo. On submit the text is filtered and raised as a
/// channel or a whisper message, by the mode of that ChattingInfo, and the player's own line is
/// added to the text list, since the server does not echo it back.
/// </summary>
[RequireComponent(typeof(UIInput))]
public class ChatTextInput : MonoBehaviour
{
	public delegate void GetChatText(string msg);
	public delegate void GetChatTextWhispher(string toUser, string msg);

	public event GetChatText SendChannelChatting;
	public event GetChatTextWhispher SendWhispherChatting;

	public Func<string, string> Filtering;

	public string userNickname;

	private UIInput mInput;
	private ChattingInfo chatInfo;

	void Awake()
	{
		mInput = GetComponent<UIInput>();
		chatInfo = NGUITools.FindInParents<ChattingInfo>(gameObject);
	}

	void OnDestroy()
	{
		SendChannelChatting = null;
		SendWhispherChatting = null;
		Filtering = null;
		chatInfo = null;
		mInput = null;
	}

	/// <summary>
	/// Input that is empty after symbols are stripped is ignored. Guild mode has no sender, so its
	/// text is dropped.
	/// </summary>
	public void OnSubmit()
	{
		string text = NGUIText.StripSymbols(mInput.value);
		if (string.IsNullOrEmpty(text))
			return;

		if (Filtering != null)
			text = Filtering(text);

		ChattingTextList textList = chatInfo.GetComponentInChildren<ChattingTextList>();

		if (chatInfo.chatType == ChatType.Channel)
		{
			if (SendChannelChatting != null) SendChannelChatting(text);
			textList.AddChatlog(SetChattingMsg(userNickname, text), ChattingTextList.ChatViewType.UserChat);
		}
		else if (chatInfo.chatType == ChatType.Whisper)
		{
			if (SendWhispherChatting != null) SendWhispherChatting(chatInfo.toUserName, text);
			textList.AddChatlog(SetChattingMsg(userNickname, text), ChattingTextList.ChatViewType.Whisper);
		}

		mInput.value = string.Empty;
	}

	/// <summary>
	/// A user's line as the chat shows it, e.g. "kim : hello", the same form as incoming whispers.
	/// </summary>
	public static string SetChattingMsg(string from, string msg)
	{
		return from + " : " + msg;
	}

	/// <summary>
	/// Wraps text in NGUI colour markup; Color.red gives "[ff0000]text[-]".
	/// </summary>
	public static string ColorString(string text, Color color)
	{
		return "[" + ColorByte(color.r) + ColorByte(color.g) + ColorByte(color.b) + "]" + text + "[-]";
	}

	static string ColorByte(float value)
	{
		return Mathf.RoundToInt(Mathf.Clamp01(value) * 255f).ToString("x2");
	}
}
