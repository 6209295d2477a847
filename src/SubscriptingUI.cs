/*
 * Handles a daily subscription reward button. On enable it asks the server for the subscription
 * state, which is stored on PlayerContext as none, available or unavailable. A click acts on the
 * stored state: offer the premium cash shop, claim the reward, or tell the player to come back.
 * While the state is unavailable, Timer waits until the next midnight and asks again.
 */
using UnityEngine;
using System.Collections;
using LitJson;

public class SubscriptingUI : MonoBehaviour
{
	public void SubscriptingClick()
	{
		switch (MonoSingletonWithCreate<PlayerContext>.GetInstance.subscriptings)
		{
		case PlayerContext.SubScriptState.none:
			GameObject popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
			// EventDelegate binds OpenCashMarket by name, so renaming that method breaks the
			// popup's confirm action.
			EventDelegate callback = new EventDelegate(this, "OpenCashMarket");
			popup.GetComponent<PopupUI>().SetDirectPopupPopup("CashShop_Subscription_Buy", "Common_Button_Confirm", callback);
			
			break;
		case PlayerContext.SubScriptState.available:
			MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("subscription_reward", new LitJson.JsonData(), ResponseSubscripting, OnFailed);
			
			break;
		case PlayerContext.SubScriptState.unavailable:
			GameObject popup1 = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui);
			popup1.GetComponent<PopupUI>().SetPopup("CashShop_Subscription_ComeOnNextDay", "Common_Button_Confirm");
			popup1.GetComponent<UIView>().OpenUI();
			break;
		}
	}

	private void ResponseSubscripting(LitJson.JsonData data)
	{
		// Marks the reward as claimed before showing it, so a second click goes to the come-back
		// popup.
		MonoSingletonWithCreate<PlayerContext>.GetInstance.subscriptings = PlayerContext.SubScriptState.unavailable;
		var rewards = data.GetField("reward");
		GameObject popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.reward_list);
		popup.GetComponent<UIView>().OpenUI();
		popup.GetComponent<RewardList>().SetReward(rewards);
	}

	private void RequestSubscriptable()
	{
		MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("check_subscriptings", new LitJson.JsonData(), ResponseSubscriptable, OnFailed, false);
	}
	private void ResponseSubscriptable(LitJson.JsonData data)
	{
		// A missing field means no subscription; true maps to available and false to unavailable.
		MonoSingletonWithCreate<PlayerContext>.GetInstance.subscriptings = data.HasField("subscriptings") ? (bool)data.GetField("subscriptings") ? PlayerContext.SubScriptState.available : PlayerContext.SubScriptState.unavailable : PlayerContext.SubScriptState.none;
	}
	private void OnFailed(string msg)
	{
		Debug.LogError(msg);
	}


	/// <summary>
	/// Waits the seconds left until midnight on the clock shifted by timezone, which is taken as
	/// minutes: at 21:30:00 that is 24 h - 21.5 h = 9000 s.
	/// </summary>
	IEnumerator Timer()
	{
		System.DateTime currentTime = MonoSingletonWithCreate<SJTimer>.GetInstance.currentTime.AddMinutes(MonoSingletonWithCreate<SJTimer>.GetInstance.timezone);
		System.TimeSpan remain = System.TimeSpan.FromSeconds((System.TimeSpan.FromHours(24) - new System.TimeSpan(currentTime.Hour, currentTime.Minute, currentTime.Second)).TotalSeconds);

		yield return new WaitForSeconds((float)remain.TotalSeconds);

		RequestSubscriptable();
	}

	private void OpenCashMarket()
	{
		GameObject cashMarket = ViewContainer.GetViewUI(UIView.BaseViewName.market_cash);
		
		if(!cashMarket.activeInHierarchy)
		{
			cashMarket.SetActive(true);
			cashMarket.SetActive(false);

			CashMarketUI marketUI = cashMarket.GetComponent<CashMarketUI>();
			cashMarket.GetComponent<UIView>().OpenUI();
			marketUI.OnPreminumTabSelect();
		}
	}

	private void OnEnable()
	{
		RequestSubscriptable();

		// Reads the state already stored, and the timer runs only until OnDisable stops it.
		if(MonoSingletonWithCreate<PlayerContext>.GetInstance.subscriptings == PlayerContext.SubScriptState.unavailable)
			StartCoroutine(Timer());
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}
}
