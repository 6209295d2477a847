/*
 * Shows a short-lived text popup that hides itself after a set time. The static entry points fetch
 * the shared popup object from PopupContainer and set its text, either directly or from a locale
 * key. Each then sizes the background and click collider to the label plus 20 units of padding,
 * places the popup and resets the countdown. Update counts down in unscaled time and deactivates
 * the object at zero.
 */
using UnityEngine;

public class SimplePopupUI : MonoBehaviour {

	public UIWidget labelWidget;
	public UIWidget backGroundWidget;
	public BoxCollider buttonCollider;
	public SJLabel popupText;
	public float duration;
	/// <summary>
	/// Seconds left before auto-close; reset to duration each time the popup is shown.
	/// </summary>
	private float time;

	void Update()
	{
		// Unscaled time keeps the countdown running even while Time.timeScale is zero.
		time -= Time.unscaledDeltaTime;
		if (time <= 0)
		{
			ClosePopup();
		}
	}

	public static void PopupUIToTempText(string popupText)
	{
		GameObject closeDialog = PopupContainer.GetPopupUI(UIView.OverlayViewName.simple_popup);
		SimplePopupUI popup = closeDialog.GetComponent<SimplePopupUI>();
		popup.gameObject.SetActive(true);
		popup.popupText.SetText(popupText);
		popup.time = popup.duration;
		Vector2 size = popup.labelWidget.localSize;
		// A 100x30 label gives a 120x50 background and collider.
		popup.backGroundWidget.width = (int)size.x + 20;
		popup.backGroundWidget.height =  (int)size.y + 20;
		
		popup.buttonCollider.size = new Vector3(size.x + 20, size.y + 20, 0);		
		// Raw-text popups always appear at the parent's origin, unlike key-based ones.
		popup.transform.localPosition = Vector3.zero;
	}

	public static void PopupUI(string localeKey, Vector3 position)
	{
		GameObject closeDialog = PopupContainer.GetPopupUI(UIView.OverlayViewName.simple_popup);

		SimplePopupUI popup = closeDialog.GetComponent<SimplePopupUI>();
		popup.SetSimplePopup(localeKey, position);
	}

	public static void PopupUI(string localeKey, string[] values, Vector3 position)
	{
		GameObject closeDialog = PopupContainer.GetPopupUI(UIView.OverlayViewName.simple_popup);

		SimplePopupUI popup = closeDialog.GetComponent<SimplePopupUI>();
		popup.SetSimplePopup(localeKey, values, position);
	}
	
	public void SetSimplePopup(string localeKey,Vector3 position)
	{
		time = duration;
		popupText.SetTextByKey(localeKey);	

		gameObject.SetActive (true);
		Vector2 size = labelWidget.localSize;
		backGroundWidget.width = (int)size.x + 20;
		backGroundWidget.height =  (int)size.y + 20;

		buttonCollider.size = new Vector3 (size.x + 20, size.y + 20, 0);
		transform.localPosition = position;
	}
	
	public void SetSimplePopup(string localeKey, string[] values,Vector3 position)
	{
		time = duration;
		popupText.SetTextByKey (localeKey, values);
		gameObject.SetActive (true);
		Vector2 size = labelWidget.localSize;
		backGroundWidget.width = (int)size.x + 20;
		backGroundWidget.height =  (int)size.y + 20;

		buttonCollider.size = new Vector3 (size.x + 20, size.y + 20, 0);
		transform.localPosition = position;
	}

	public void ClosePopup()
	{
		// Deactivating also stops Update, so the countdown pauses until the next show.
		gameObject.SetActive (false);
	}
	
}
