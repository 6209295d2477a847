/*
 * Shows a one-button popup. Each SetPopup overload sets the message and button label, rebuilds the
 * button's click list so ClosePopup runs first and the caller's callbacks after it, then activates
 * the button and the popup. ClosePopup only hides the object, so the popup is reopened by calling
 * SetPopup again.
 */
using UnityEngine;
using System.Collections.Generic;

public class PopupEmergency : MonoBehaviour {
    
    public SJLabel popupText;

    public GameObject commonButtonGO;
    public SJLabel commonButtonText;
    public UIButton commonButton;

	//------------------------------------------------------------------------
	public void SetPopup(string localeKey, string buttonTextKey, List<EventDelegate> btnEvents) {
        popupText.SetTextByKey(localeKey);

        commonButtonText.SetTextByKey(buttonTextKey);
        // The list is replaced rather than appended to, so callbacks from an earlier showing don't
        // pile up on the button.
        commonButton.onClick = new List<EventDelegate>();
        // This binds ClosePopup by its method name, so renaming that method stops the button from
        // closing the popup.
        commonButton.onClick.Add( new EventDelegate(this, "ClosePopup") );
        commonButton.onClick.AddRange(btnEvents);

        commonButtonGO.SetActive(true);

        gameObject.SetActive(true);
	}
	public void SetPopup(string localeKey, string buttonTextKey, EventDelegate btnEvent) {
        popupText.SetTextByKey(localeKey);

        commonButtonText.SetTextByKey(buttonTextKey);
        commonButton.onClick = new List<EventDelegate>();
        commonButton.onClick.Add( new EventDelegate(this, "ClosePopup") );
        commonButton.onClick.Add( btnEvent);

        commonButtonGO.SetActive(true);

        gameObject.SetActive(true);
	}
	public void ClosePopup() {
        gameObject.SetActive(false);
	}

    //------------------------------------------------------------------------
    public void SetPopup(PopUpInfo info) {
        // When msgIsKey is false, msgKey holds literal text that is shown as-is.
        if(info.msgIsKey) {
            popupText.SetTextByKey(info.msgKey);
        } else {
            popupText.SetText(info.msgKey);
        }

        if(info.btnIsKey) {
            commonButtonText.SetTextByKey(info.btnKey);
        } else {
            commonButtonText.SetText(info.btnKey);
        }

        // 팝업 콜백 대해서
        commonButton.onClick = new List<EventDelegate>();

        // 팝업 닫기
        commonButton.onClick.Add( new EventDelegate(this, "ClosePopup") );

        // 기존 콜백 있으면 추가
        if(info.btnEvent != null) {
            // If both btnEvent and btnEvents are set, the single callback runs before the ones in
            // the list.
            commonButton.onClick.Add(info.btnEvent);
        }
        
        // 리스트 콜백 있으면 추가
        if(info.btnEvents != null) {
            commonButton.onClick.AddRange(info.btnEvents);
        }

        commonButtonGO.SetActive(true);

        gameObject.SetActive(true);
    }
}
