/*
 * Shows one entry in a chain of invasion bonus rewards, with a localized title and story, and
 * claims it through a server request. SetUI walks the chain: each received bar refreshes the next
 * one, and the first unreceived bar is unlocked and ends the walk. Calling SetUI on the first bar
 * therefore refreshes the whole list.
 */
using UnityEngine;
using LitJson;
using TELRIVIO;

public class InvasionBonus : MonoBehaviour, IInvasionScrollBar {

	[SerializeField]
	private GameObject locked;
	[SerializeField]
	private GameObject received;

	[SerializeField]
	private UILabel    subject;
	[SerializeField]
	private UILabel    story;

	private IInvasionScrollBar nextBar;

	public IInvasionScrollBar NextScrollBar
	{
		get{ return nextBar; }
		set{ nextBar = value; }
	}

	private int number;

	/// <summary>
	/// Bars are numbered from 1, while the manager and the server use 0-based indices, so number 3
	/// maps to index 2.
	/// </summary>
	public int Index
	{
		get{ return number-1; }
	}

	public void SetNumbering(int number)
	{
		this.number = number;
		// "00" pads the number to two digits, so number 3 reads the keys ending in "_03".
		subject.text = Singleton<Locale>.GetInstance.GetValue("Stage_Invasion_RewardDesTile_" + number.ToString("00"));
		story.text = Singleton<Locale>.GetInstance.GetValue("Stage_Invasion_RewardDes_" + number.ToString("00"));
	}

	public void SetUI()
	{
		InvasionManager manager = Singleton<InvasionManager>.GetInstance;

		if(manager.ReceivedBonus(Index))
		{
			RecevedBar();
			if(NextScrollBar != null)
				NextScrollBar.SetUI();
		}
		else
		{
			// An unreceived bar is only unlocked here, so bars after it keep the locked state that
			// InitUI gave them.
			locked.SetActive(false);
		}
	}

	public void RecevedBar()
	{
		locked.SetActive(false);
		received.SetActive(true);
	}

	public void InitUI()
	{
		locked.SetActive(true);
		received.SetActive(false);
	}

	public void onClick()
	{
		// Only a bar that is unlocked and not yet received can send a claim.
		if(locked.activeSelf == true || received.activeSelf == true)
			return;

		ReceiveBonus();
	}

	private void ReceiveBonus()
	{
		NetworkManager networkMgr = MonoSingletonWithCreate<NetworkManager>.GetInstance;

		JsonData data = new JsonData();
		data["bonus_index"] = Index;

		networkMgr.RequestProtocol2("receive_invasion_bonus", data, SuccessReceive, FailReceive, true, true);
	}
	
	private void SuccessReceive(JsonData data)
	{
		InvasionManager manager = Singleton<InvasionManager>.GetInstance;
		JsonData updatedBonusInfo = data["updated_bonus_info"];

		manager.UpdatedBonusInfo(Index, updatedBonusInfo["reward_ts"].ToString());

		GameObject go = PopupContainer.GetPopupUI(UIView.OverlayViewName.reward_list);
		go.GetComponent<UIView>().OpenUI();
		go.GetComponent<RewardList>().SetReward(data["reward"], true, new EventDelegate(this, "EndReward"));

		// Marking the bar received stops further clicks from claiming again, and refreshing the
		// next bar unlocks it.
		received.SetActive(true);

		if(NextScrollBar != null)
		{
			NextScrollBar.SetUI();
		}
	}

	private void FailReceive(string msg)
	{
	}

	private void EndReward()
	{
	}
	
	private void Awake()
	{
		InitUI();
	}
}
