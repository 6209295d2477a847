/*
 * Handles submission on a UIInput that edits the current chat target: non-empty text is passed to
 * the linked ChattingInfo as the new subject, after which the field is reset to a per-mode default
 * value and deselected.
 */
using UnityEngine;

[RequireComponent(typeof(UIInput))]
public class ChatTypeInput : MonoBehaviour
{
	private UIInput mInput;
	private ChattingInfo chatInfo;
	private string t;

	public void SetChattingInfo(ChattingInfo _chatInfo)
	{
		chatInfo = _chatInfo;
	}
	
	void Awake ()
	{
		mInput = GetComponent<UIInput>();
	}
	
	void Start ()
	{
		mInput.label.maxLineCount = 1;
		
		// 기본으로 일반 채팅모드 
		SetDafaultLabel (ChatType.Channel);
	}

	void OnDestroy()
	{
		chatInfo = null;
		mInput = null;
	}
	
	public void OnSubmit ()
	{
		string txt = NGUIText.StripSymbols(mInput.value);
		if (!string.IsNullOrEmpty(txt))
		{
			chatInfo.SetChattingSubject(txt);
			SetDafaultLabel(chatInfo.chatType);
			mInput.isSelected = false;
		}
	}
	
	public void OnChange ()
	{
	}
	
	/// <summary>
	/// Only Channel and Whisper have a default; any other type leaves the input value unchanged.
	/// </summary>
	public void SetDafaultLabel (ChatType chatType)
	{
		if(chatType == ChatType.Channel)
		{
			mInput.value = "Chat_BG_Btn_ChangeChannel";
		}
		else if(chatType == ChatType.Whisper)
		{
			mInput.value = "Chat_BG_Btn_ChangeWhisper";
		}
		else
		{
		}
	}
}
