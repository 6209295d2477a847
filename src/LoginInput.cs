/*
 * Fills an NGUI input field with text saved in PlayerPrefs and shows a placeholder sprite only
 * while the field is empty and not focused.
 */
using UnityEngine;

public class LoginInput : MonoBehaviour {

	public string _playerPrefsKey;
	public GameObject _emptySprite;

	void Start () {
		UIInput input = GetComponent<UIInput>();
		if(input == null)
			return;
		
		// Without a key, nothing is restored and the placeholder is not updated here.
		if (string.IsNullOrEmpty(_playerPrefsKey)) return;
		
		// A missing key gives an empty string, which leaves the placeholder visible.
		string inputText = PlayerPrefs.GetString(_playerPrefsKey);
		input.value = inputText;
		IsEmptyInput();
	}

	public void IsEmptyInput()
	{
		if(_emptySprite == null) return;
		UIInput input = GetComponent<UIInput>();
		if(input == null) return;
		
		bool active = string.IsNullOrEmpty(input.value) && !input.isSelected;
		_emptySprite.SetActive(active);
	}
	
	/// <summary>
	/// Runs when NGUI selects or deselects this object, so the placeholder hides on focus and can
	/// come back on blur.
	/// </summary>
	protected virtual void OnSelect(bool isSelected)
	{
		IsEmptyInput();
	}
}
