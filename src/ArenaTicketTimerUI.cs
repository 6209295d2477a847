using UnityEngine;
using System;

/// <summary>
/// Countdown to the end of the arena standby time, read against the server clock (SJTimer). When
/// the time is up, or when there is none (empty), the callback runs once and the countdown hides.
/// </summary>
public class ArenaTicketTimerUI : MonoBehaviour
{
	[SerializeField]
	private GameObject timerObj;
	[SerializeField]
	private UILabel timeLabel;

	private DateTime endTime;
	private Action onTimeOver;
	private bool counting;

	/// <summary>
	/// standbyTime is a server time stamp, e.g. "2016-05-01 12:30:00"; a new call replaces the
	/// running countdown and its callback.
	/// </summary>
	public void SetTimer(string standbyTime, Action _onTimeOver)
	{
		onTimeOver = _onTimeOver;

		if (SJTimer.IsExpireTime(standbyTime))
		{
			TimeOver();
			return;
		}

		endTime = SJTimer.ParseDateTime(standbyTime);
		counting = true;
		timerObj.SetActive(true);
		UpdateLabel(endTime - MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime);
	}

	void Update()
	{
		if (!counting)
			return;

		TimeSpan remain = endTime - MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
		if (remain.TotalSeconds <= 0)
		{
			TimeOver();
			return;
		}

		UpdateLabel(remain);
	}

	void UpdateLabel(TimeSpan remain)
	{
		// Whole seconds, e.g. 1:05:09 left shows "01:05:09".
		timeLabel.text = string.Format("{0:00}:{1:00}:{2:00}", (int)remain.TotalHours, remain.Minutes, remain.Seconds);
	}

	void TimeOver()
	{
		counting = false;
		timerObj.SetActive(false);

		Action callback = onTimeOver;
		onTimeOver = null;
		if (callback != null)
			callback();
	}
}
