/*
 * One row in the mail list. SetMailItem copies the id, expiry, title and sender from MailUI by
 * index. OnClick branches on the read state: an unread mail first sends read_mail and opens the
 * window only when the server succeeds, while a read mail opens the window at once. Both paths
 * report the row through clickEvent so the list can track which one is selected.
 */
using UnityEngine;
using LitJson;
using TELRIVIO;

public class MailItem : MonoBehaviour {
	[SerializeField] UILabel mailTitleLabel;
	[SerializeField] UILabel senderLabel;
	[SerializeField] UILabel sendDateLabel;
	[SerializeField] UISprite mailIcon;
	[SerializeField] UISprite mailFrame;
	
	public GameObject mailwindow;
	public MailUI mailUI;

	public string eTime;


	System.Action<MailItem> clickEvent;
	
	int mailIndex;
	int mid;
	
	/// <summary>
	/// mailUI must already be assigned. The icon changes only for mail that has been read; an
	/// unread row keeps the prefab's icon.
	/// </summary>
	public void SetMailItem(int mailIndex, System.Action<MailItem> readMailEvent) {
		this.mailIndex = mailIndex;
		
		var info = mailUI.GetMailInfo(mailIndex);
		mid = info.id;
		eTime = info.etime;

		if (info.newMail == false) mailIcon.spriteName = "ReN Mail Check";
		mailTitleLabel.text = info.title;
		senderLabel.text = info.sender_name;
		
		UpdateDate();
		
		clickEvent = readMailEvent;
	}
	
	/// <summary>
	/// Remaining time is the expiry minus SJTimer's current time. For example, 1 day 3 h 20 min
	/// shows as "&lt;RemainTime&gt;: 1&lt;Day&gt; 3&lt;Hour&gt; 20&lt;Minute&gt;". Past the expiry
	/// the parts come out negative.
	/// </summary>
	public void UpdateDate() {
		var endTime = SJTimer.ParseDateTime(eTime);
		var time = endTime - MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime;
		
		sendDateLabel.text = string.Format(
			"{0}: {1}{4} {2}{5} {3}{6}",
			Singleton<Locale>.GetInstance.GetValue("Common_Unit_RemainTime"),
			time.Days.ToString(), time.Hours.ToString(), time.Minutes.ToString(),
			Singleton<Locale>.GetInstance.GetValue("Common_Unit_Day"),
			Singleton<Locale>.GetInstance.GetValue("Common_Unit_Hour"),
			Singleton<Locale>.GetInstance.GetValue("Common_Unit_Minute"));
	}
	
	/// <summary>
	/// Called after deletions so the stored index matches the row's new position; mid stays the
	/// same.
	/// </summary>
	public void ResetMailIndex(int index) {
		mailIndex = index;
	}
	
	/// <summary>
	/// For unread mail, clickEvent fires immediately, but the window opens only in SuccessRead, so
	/// on failure the row is selected and nothing opens.
	/// </summary>
	public void OnClick() {

		//if you haven't read this mail yet
		if(mailUI.GetMailInfo(mailIndex).newMail)
		{
			var data = new JsonData();
			data["mid"] = mid;
			
			var req = MonoSingletonWithCreate<NetworkManager>.GetInstance;
			req.RequestProtocol2("read_mail",data, SuccessRead, FailRead, true, true);

			clickEvent(this);
		}
		else
		{
			//if you already read this mail
			mailwindow.GetComponent<ReceivedMailWindow>().OpenUI(mailIndex);
			ReadingMail();
			clickEvent(this);
		}
	}

	
	public void LoseSelectedState() {
	}

	void SuccessRead(JsonData data)
	{
		mailIcon.spriteName = "ReN Mail Check";
		mailwindow.GetComponent<ReceivedMailWindow>().OpenUI(mailIndex);
		ReadingMail();

	}

	void ReadingMail()
	{
	}
	
	void FailRead(string msg)
	{
	}

	void OnDestroy()
	{
	}
}
