/*
 * Drives the on-screen chat window. It switches between hidden, normal and push views, fills the
 * push label from the lists held by ChattingNetwork, and scrolls server notices across a center
 * bar. OnEnable subscribes UpdatePushLabel to the network's refresh delegate and shares the
 * network's notice queue. New messages then redraw the label, and Update polls for waiting
 * notices. UpdatePushLabel also restarts a countdown that the AutoActive coroutine reads every
 * frame: it shows the normal view while time remains and hides it when time runs out. Outgoing
 * text passes through ValidateChatting before it is sent.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

public class ChattingManager : MonoBehaviour
{
    public enum UIMode
    {
        Hide,
        Nomal,
        Push
    }

	/// <summary>
	/// Only System changes which list UpdatePushLabel reads; Nomal and Guild both show the normal
	/// chat list.
	/// </summary>
	public enum ChatMode
	{
		Nomal,
		System,
		Guild
	}

	public GameObject	ChattingNomalGo;
	public GameObject	ChattingPushGo;
	
	public UILabel		PushLabel;
	public UIInput 		currentChatLabel;
	public UILabel		NomalLabel;

	public int			LimitLineCount = 60;

    /// <summary>
    /// Marquee speed in local units per second, because MoveCenterText multiplies it by
    /// Time.deltaTime each frame.
    /// </summary>
    public float		MoveSpeed = 0.005f;
    public float		ActiveTime = 5;

	public UIPanel		chatMainPanel;

	public GameObject	CenterBar;
	public UISprite		CenterBarImg;
	public UILabel		CenterText;
    
    public UIMode uiMode {get;set;}

    /// <summary>
    /// Remaining visible time. AutoActive counts it down in unscaled time, so it keeps running
    /// while Time.timeScale is zero.
    /// </summary>
    private float		activeDuration;
	private ChatMode	chatMode;
	private bool		isMoveingCenter;

    /// <summary>
    /// Visible height of the chat panel; a taller PushLabel is scrolled so its last lines stay in
    /// view.
    /// </summary>
    private int			chatPanelSize = 525;

    public UIPanel [] panels;
    public bool BlockChatting = false;
    
    private Queue<string> CenterTextQueue = new Queue<string>();

    private ChattingNetwork chatNat
    {
        get
        {
            return ChattingNetwork.GetInstance;
        }
    }

    protected float lineHeight
    {
        get
        {
            // Height of one push-label line, or 25 when PushLabel is not assigned.
            return PushLabel != null ? PushLabel.fontSize + PushLabel.effectiveSpacingY : 25;
        }
    }

    //////////////////////////////
    /// Start
    //////////////////////////////
	void Start ()
	{
		// 채팅창 초기화
        PushLabel.text = string.Empty;
	}
     
    //////////////////////////////
    /// OnEnable
    //////////////////////////////
    void OnEnable ()
	{
        chatNat.updatePushLabel += UpdatePushLabel;
		// This assigns the same queue object, not a copy, so notices enqueued by
		// ChattingNetwork.OnNotice are seen by Update here.
		CenterTextQueue = chatNat.CenterTextQueue;

        SetHideMode();

        // 채팅창 페이드 관련
        activeDuration = 0;
        StartCoroutine(AutoActive());
	}

    //////////////////////////////
    /// OnDisable
    //////////////////////////////
    void OnDisable ()
	{
        if ( chatNat != null )
        {
            chatNat.updatePushLabel -= UpdatePushLabel;
        }

		// The stop by name matches because Update starts the coroutine with the same string.
		// Resetting the flag lets Update start a new marquee after the component is enabled again.
		StopCoroutine("MoveCenterText");
		isMoveingCenter = false;
		if(CenterBar != null)
		{
			CenterBar.SetActive(false);
		}
	}

    void Update()
    {
		// MoveCenterText sets isMoveingCenter before its first yield, so the next frame does not
		// start a second marquee.
		if(CenterTextQueue.Count <= 0 || isMoveingCenter)
		{
			return;
		}
		CenterBar.SetActive(true);
		StartCoroutine ("MoveCenterText");
    }

    public void SetPanelDepth(int depth)
    {
        // Gives the panels consecutive depths in array order, e.g. depth 10 with three panels
        // gives 10, 11 and 12.
        for(int i=0; i<panels.Length; i++)
        {
            panels[i].depth = depth + i;
        }
    }
    
    //////////////////////////////
    /// SetHideMode
    //////////////////////////////
    public void SetHideMode ()
    {
        ChattingNomalGo.SetActive(false);
        ChattingPushGo.SetActive(false);

        uiMode = UIMode.Hide;
    }

    //////////////////////////////
    /// SetPushMode
    //////////////////////////////
    public void SetPushMode ()
    {
        ChattingNomalGo.SetActive(false);
        ChattingPushGo.SetActive(true);

        uiMode = UIMode.Push;
        // UpdatePushLabel may set the countdown to ActiveTime; zeroing it afterwards clears that.
        UpdatePushLabel();
        activeDuration = 0;
    }

    //////////////////////////////
    /// SetNomalMode
    //////////////////////////////
    public void SetNomalMode ()
    {
        ChattingNomalGo.SetActive(true);
        ChattingPushGo.SetActive(false);

        uiMode = UIMode.Nomal;
    }

    /// <summary>
    /// Sends the chat message.
    /// </summary>
    /// <param name="message">Message.</param>
    public void SendChatMessage(UILabel message){
		if (message.text.Length == 0) {
			return;
		}
		// Text is filtered before sending, then both the input's label text and its value are
		// cleared.
		chatNat.SendChatMessage(ValidateChatting(message.text));
		currentChatLabel.label.text = string.Empty;
		currentChatLabel.value = string.Empty;
        
	}
    /// <summary>
    /// 채팅창 페이드 관련 코루틴
    /// </summary>
    IEnumerator AutoActive()
    {
        while(true)
        {
            // While the market_newtreasure view is open, the chat stays hidden and the countdown
            // does not advance.
            if (ViewContainer.GetViewUI(UIView.BaseViewName.market_newtreasure).activeInHierarchy)
            {
                SetHideMode();
                yield return null;
                continue;
            }

            // Only Nomal and Hide are switched here; Push mode is left as it is, though the
            // countdown still runs.
            if (activeDuration <= 0)
            {
                if (uiMode == UIMode.Nomal)
                {
                    SetHideMode();
                }
            }
            else
            {
                if (uiMode == UIMode.Hide)
                {
                    if(!BlockChatting)
                    {
                        SetNomalMode();
                    }
                }

                activeDuration -= Time.unscaledDeltaTime;
            }

            yield return null;
        }
    }

	void InitActiveDuration()
	{
        activeDuration = ActiveTime;
	}

    //////////////////////////////
    /// UpdatePushLabel
    //////////////////////////////
    void UpdatePushLabel ()
    {
        string resultMsg = string.Empty;
        string[] updateMsgs = chatNat.GetNomalChatList();  // 일반채팅 버전

		if (chatMode == ChatMode.System) 
		{
			updateMsgs = chatNat.GetSystemChatList();
		}

        // Joins the messages with newlines and no trailing newline, e.g. a, b, c gives a\nb\nc. An
        // empty list leaves PushLabel empty and NomalLabel untouched.
        for(int i = 0; i < updateMsgs.Length; i++)
        {
            string beforeResultMsg = resultMsg;
            string afterResultMsg = string.Empty;
            if (i + 1 < updateMsgs.Length)
            {
                afterResultMsg = string.Format("{0}\n", updateMsgs[i]);
            }
            else
            {
                afterResultMsg = updateMsgs[i];
            }
            resultMsg = string.Format("{0}{1}", beforeResultMsg, afterResultMsg);
            NomalLabel.text = chatNat.GetQuickChatString();
        }
        
        PushLabel.text = resultMsg;

        // 메세지 추가후 clipping offset 계산
        if (PushLabel.localSize.y > chatPanelSize)
        {
            // Raises the panel and lowers its clip offset by the same amount, keeping the bottom
            // of the label visible. For example, a 600-high label gives position y 80 and clip
            // offset y -80.
            chatMainPanel.gameObject.transform.localPosition = new Vector3(0,PushLabel.localSize.y - chatPanelSize + 5,0);
            chatMainPanel.clipOffset = new Vector2(0,chatPanelSize - PushLabel.localSize.y - 5);
        }
        else
        {
            chatMainPanel.gameObject.transform.localPosition = Vector3.zero;
            chatMainPanel.clipOffset = Vector2.zero;
        }

        // The countdown restarts only when the displayed list has messages.
        if (updateMsgs.Length > 0)
        {
            InitActiveDuration();
        }
    }

	IEnumerator MoveCenterText()
	{
		isMoveingCenter = true;
		// The text starts just past the right edge, at half the bar width plus the text width, and
		// moveLimit is the mirror point on the left. A 400-wide bar and 200-wide text start at x
		// 300 and finish below -300.
		float textPos = CenterBarImg.width * 0.5f + CenterText.width;
		float moveLimit = -1f * textPos;
		CenterText.gameObject.transform.localPosition = new Vector3(textPos, 0, 0);
		CenterText.text = CenterTextQueue.Peek();
		int TextSize = CenterTextQueue.Count;
		int count = 0;
		// The loop ends after five passes with no new notice. A swap resets count to 0 before the
		// increment, so the new notice scrolls four more times.
		while(count < 5)
		{
			CenterText.gameObject.transform.Translate(-MoveSpeed * Time.deltaTime, 0, 0);
			textPos = CenterText.gameObject.transform.localPosition.x;
			// 이동 끝 지점 확인, x < -텍스트크기 - 바 크기 * 0.5f

			if(textPos < moveLimit)
			{
				// 테스트 대기열 크기가 달라졌다면 큐에서 글자 제거
				if(TextSize != CenterTextQueue.Count)
				{
					// TextSize is never updated, so a notice is dropped on every pass that ends
					// while the count differs from the starting size.
					CenterTextQueue.Dequeue();
					CenterText.text = CenterTextQueue.Peek();
					count = 0;
				}

				CenterText.gameObject.transform.localPosition = new Vector3(CenterBarImg.width * 0.5f + CenterText.width, 0, 0);
				count++;
			}
			yield return new WaitForEndOfFrame();
		}
		isMoveingCenter = false;
		CenterBar.SetActive(false);
		// Once the marquee ends, every notice is cleared, including any still waiting.
		CenterTextQueue.Clear();
	}

	public void SetNomalChatMode(UIToggle currentToggle)
	{
		// Turning the toggle off keeps the current mode but still redraws the label.
		if (currentToggle.value) 
		{
			chatMode = ChatMode.Nomal;
		}
		UpdatePushLabel ();
	}

	public void SetSystemChatMode(UIToggle currentToggle)
	{
		if (currentToggle.value) 
		{
			chatMode = ChatMode.System;
		}
		UpdatePushLabel ();
	}

	string slangFilterStr = string.Empty;


	/// <summary>
	/// Strips spaces, then tests every slang line against the all-lowercase and all-uppercase
	/// forms; any hit replaces the whole message with eight asterisks. For example, A b C is tested
	/// as abc and ABC.
	/// </summary>
	string ValidateChatting(string value)
	{
		string result = value;

		string temp = string.Empty;
		for(int i = 0; i < value.Length; i++)
		{
			if(!value[i].ToString().Equals(" "))
				temp = string.Format("{0}{1}", temp, value[i].ToString());
		}

		string lowerTemp = temp.ToLower();
		string upperTemp = temp.ToUpper();

		// The list is read once and cached. If the file is missing, the message is returned
		// unchanged and the read is tried again on the next call.
		if(string.IsNullOrEmpty(slangFilterStr))
		{
			string filePath = AssetBundleManager.GetDataLoadPath("ChatSlangFilter", "txt");
			if (!File.Exists(filePath))
				return result;

			byte[] filterData = File.ReadAllBytes(filePath);
			// Unless the Data bundle type is local, the bytes are decrypted before being read as
			// UTF-8.
			if(!AssetBundleManager.IsAssetBundleTypeLocal("Data")) filterData = Cryptography.Decrypt(filterData);
			slangFilterStr = System.Text.Encoding.UTF8.GetString(filterData);
		}

		StringReader reader = new StringReader(slangFilterStr);

		try
		{
			string line = reader.ReadLine();
			while (line != null)
			{
				int lowerIdx = lowerTemp.IndexOf(line);
				int upperIdx = upperTemp.IndexOf(line);

				// Empty lines are skipped because IndexOf with an empty string returns 0.
				if(line.Length > 0 && (lowerIdx != -1 || upperIdx != -1))
				{
					result = "********";
					return result;
				}

				line = reader.ReadLine();
			}
		}
		finally
		{
			if(reader != null) reader.Dispose();
		}

		return result;
	}

}
