/*
 * A UITextList that keeps three separate chat logs, channel, whisper and guild, and points its
 * displayed paragraph list at whichever one matches the current chat mode. AddChatlog routes each
 * message by its view type into one or more logs, each capped at paragraphHistory entries, then
 * rebuilds the display. The logs are static, so every instance shares them and their contents
 * outlive any single list.
 */
using UnityEngine;


public class ChattingTextList : UITextList
{
	public enum ChatViewType
	{
		Notice,
		Tip,
		UserInfo,
		UserChat,
		Whisper,
		System,
	}

	static BetterList<UITextList.Paragraph> channelChattinglog = new BetterList<UITextList.Paragraph>();
	static BetterList<UITextList.Paragraph> whispherChattinglog = new BetterList<UITextList.Paragraph>();
	static BetterList<UITextList.Paragraph> guildChattinglog = new BetterList<UITextList.Paragraph>();

	void Start()
	{
		if (textLabel == null) textLabel = GetComponentInChildren<UILabel>();
		if (scrollBar != null) EventDelegate.Add(scrollBar.onChange, OnScrollBar);

		textLabel.overflowMethod = UILabel.Overflow.ClampContent;
		textLabel.pivot = UIWidget.Pivot.BottomLeft;
		scrollValue = 1f;
	}

	/// <summary>
	/// Rebuilds whenever the label is resized, since the line layout depends on the label size.
	/// </summary>
	void Update()
	{
		if (isValid)
		{
			if (textLabel.width != mLastWidth || textLabel.height != mLastHeight)
			{
				mLastWidth = textLabel.width;
				mLastHeight = textLabel.height;
				Rebuild();
			}
		}
	}

	void OnScrollBar()
	{
		mScroll = UIProgressBar.current.value;
		UpdateVisibleText();
	}

	/// <summary>
	/// Assigns the shared static list itself, not a copy, so later AddChatlog calls on that log
	/// show up on the next Rebuild.
	/// </summary>
	public void SetChattingMode(ChatType chatType)
	{
		if(chatType == ChatType.Channel)
		{
			this.mParagraphs =  channelChattinglog;
		}
		else if(chatType == ChatType.Whisper)
		{
			this.mParagraphs = whispherChattinglog;
		}
		else if(chatType == ChatType.Guild)
		{
			this.mParagraphs = guildChattinglog;
		}
		
		Rebuild();
		// 로그 사이즈가 항상 변하니까 스크롤 위치 항상 변경 
		if(scrollBar != null) scrollBar.value = 1;
	}

	public void AddChatlog(string text, ChatViewType viewType)
	{
		switch(viewType)
		{
		// Notices go to all three logs; System messages go only to the guild log.
		case ChatViewType.Notice:
			AddChannelChatting(text);
			AddWhisperChatting(text);
			AddGuildChatting(text);
			break;
		case ChatViewType.Tip:
			AddChannelChatting(text);
			break;
		case ChatViewType.UserInfo:
			AddChannelChatting(text);
			break;
		case ChatViewType.UserChat:
			AddChannelChatting(text);
			break;
		case ChatViewType.Whisper:
			AddWhisperChatting(text);
			break;
		case ChatViewType.System:
			AddGuildChatting(text);
			break;
		}
		
		Rebuild();
	}

	/// <summary>
	/// Once the log holds paragraphHistory entries, the oldest paragraph object is removed and
	/// reused for the new text, so with a history of 50 the log stays at 50 and each add drops the
	/// first entry.
	/// </summary>
	void AddChannelChatting(string text)
	{
		UITextList.Paragraph tempChat = null;
		if(channelChattinglog.size < paragraphHistory)
		{
			tempChat = new UITextList.Paragraph();
		}
		else
		{
			tempChat = channelChattinglog[0];
			channelChattinglog.RemoveAt(0);
		}
		
		tempChat .text = text;
		channelChattinglog.Add(tempChat);
	}

	void AddWhisperChatting(string text)
	{
		UITextList.Paragraph tempWhisper = null;
		if (whispherChattinglog.size < paragraphHistory)
		{
			tempWhisper = new UITextList.Paragraph();
		}
		else
		{
			tempWhisper = whispherChattinglog[0];
			whispherChattinglog.RemoveAt(0);
		}
		
		tempWhisper.text = text;
		whispherChattinglog.Add(tempWhisper);
	}

	void AddGuildChatting(string text)
	{
		UITextList.Paragraph tempGuili = null;
		if (guildChattinglog.size < paragraphHistory)
		{
			tempGuili = new UITextList.Paragraph();
		}
		else
		{
			tempGuili = guildChattinglog[0];
			guildChattinglog.RemoveAt(0);
		}
		
		tempGuili.text = text;
		guildChattinglog.Add(tempGuili);
	}
}
