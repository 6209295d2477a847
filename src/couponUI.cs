/*
 * Sends the entered coupon code, upper-cased, to the server's use_coupon protocol and clears the
 * input at once. On success it closes its own view and opens the reward list with the response's
 * reward field. On failure it maps known server messages to locale keys and shows them in an error
 * popup.
 */
using UnityEngine;

public class couponUI : MonoBehaviour
{
	void OnEnable ()
	{
		Singleton<GoogleAnalyticsLog>.GetInstance.EnterPageView (GoogleAnalyticsLog.PageView.coupon);
	}

	public void SendCouponCode (UILabel code)
	{
		var requestJson = new LitJson.JsonData ();
		// Example: "ab12cd" is sent as "AB12CD".
		requestJson ["coupon_code"] = code.text.ToUpper();
		MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2 ("use_coupon", requestJson, responseOK, Fail, true, true);
		// The field is cleared as soon as the request is sent, before any response arrives.
		code.text = string.Empty;
	}

	public void responseOK (LitJson.JsonData responData)
	{
		this.gameObject.GetComponent<UIView> ().CloseUI();
		GameObject popupui = PopupContainer.GetPopupUI (UIView.OverlayViewName.reward_list);
		popupui.GetComponent<UIView> ().OpenUI();
		LitJson.JsonData reward = LitJson.ExJsonData.GetField(responData, "reward");
		popupui.GetComponent<RewardList> ().SetReward(reward, true, null);
	}

	public void Fail (string msg)
	{
		Debug.Log(msg);
		string errorString = null;
		switch(msg)
		{
			case "no exist code":
				errorString = "Coupon_Use_ErrorNumber";
			break;

			case "exceed number of usage":
				errorString = "Coupon_Use_SoldOut";
			break;

			case "already used same type coupon":
				errorString = "Coupon_Use_UsedCoupon";
			break;

			case "expire coupon usage time":
				errorString = "Coupon_Use_PeriodOut";
			break;

			// Any message other than the four listed gets the generic failure key.
			default:
				errorString = "Coupon_Use_FailedCoupon";
			break;
		}
		GameObject popupui = PopupContainer.GetPopupUI (UIView.OverlayViewName.popup_ui);
		popupui.GetComponent<PopupUI> ().SetPopup(errorString,"Common_Button_Confirm");
	}
}
#region fileEnd
#endregion
