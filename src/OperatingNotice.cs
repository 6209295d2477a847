/*
 * Queues notice strings in a singleton. SetNoticeMsg appends messages in array order, and DequeMsg
 * removes the oldest one. Update calls ShowNoticeMsg every frame.
 */
using System.Collections.Generic;
using UnityEngine;

public class OperatingNotice : MonoSingleton<OperatingNotice> {

	private float showTime;
	private Queue<string> noticeMsg = new Queue<string>();

	private void Awake() {
		InitializeSingleton(null);		
	}
	
	public void LoadUI()
	{
	}
	
	public void SetNoticeMsg(string[] notice)
	{
		foreach(string msg in notice)
			noticeMsg.Enqueue(msg);
	}
	
	/// <summary>
	/// Queue.Dequeue throws InvalidOperationException when the queue is empty.
	/// </summary>
	public void DequeMsg()
	{
		noticeMsg.Dequeue();
	}
	
	private void CreateUI(GameObject loadedUI)
	{
		GameObject ui = NGUITools.AddChild(gameObject, loadedUI);
		NGUITools.SetLayer(ui, ui.layer);
	}

	private void Update()
	{
		ShowNoticeMsg();		
	}
	
	private void ShowNoticeMsg()
	{
    }
}
