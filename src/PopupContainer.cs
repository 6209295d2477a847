/*
 * Keeps one instantiated popup per overlay name under this object's transform, creating each on
 * first request through the static GetPopupUI and reusing it after that. Awake registers the
 * instance that the static methods go through. A reset runs OnResetStart, which destroys every
 * child and empties the cache. OnResetEnd then reruns Start, which makes a player with no name
 * pick one before it opens the attendance popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

[RequireComponent(typeof(UIPanel))]
public class NewUIPanel : MonoBehaviour
{
	UIPanel panel;

	public UIView pivotView;

	public void SetPanelDepth(int depth)
	{
		if (panel == null) 	panel = GetComponent<UIPanel> ();
		panel.depth = depth;
	}
}

public class PopupContainer : MonoBehaviour 
{
	static PopupContainer _instance;

	Dictionary<UIView.OverlayViewName, GameObject> popupUIs;

	public static GameObject GetPopupUI(UIView.OverlayViewName popupUI)
	{
		if(_instance.popupUIs.ContainsKey(popupUI))
		{
			return _instance.popupUIs[popupUI];
		}

		return _instance.CreatePopupUI (popupUI);
	}

	public static void OnResetStart()
	{
		_instance.popupUIs = new Dictionary<UIView.OverlayViewName, GameObject>();

		// DestroyImmediate removes the child at once, so index 0 names a new child on each pass
		// and the loop ends when none are left. A deferred Destroy would leave childCount
		// unchanged within this frame.
		while(_instance.transform.childCount != 0 )
		{
			GameObject child = _instance.transform.GetChild(0).gameObject;
			child.SetActive(false);
			UnityEngine.Object.DestroyImmediate(child);

		}

		foreach(Transform child in _instance.transform)
		{
			
		}
	}

	public static void OnResetEnd()
	{
		_instance.StartCoroutine(_instance.Start());
	}

	GameObject CreatePopupUI(UIView.OverlayViewName popupUI)
	{
		GameObject newPopup = GameObject.Instantiate(HomeUILoadManager.GetUIAsset(popupUI.ToString())) as GameObject;

		// Setting transform.parent keeps the world position, so the prefab's local scale and
		// position are saved first and written back afterwards.
		Vector3 scale = newPopup.transform.localScale;
		Vector3 pos = newPopup.transform.localPosition;

		newPopup.transform.parent = _instance.transform;
		newPopup.transform.localScale = scale;
		newPopup.transform.localPosition = pos;

		popupUIs.Add (popupUI, newPopup);


		return newPopup;
	}

	void Awake()
	{		
		popupUIs = new Dictionary<UIView.OverlayViewName, GameObject>();
		_instance = this;
	}

	public IEnumerator Start()
	{
		if(string.IsNullOrEmpty(PlayerContext.GetInstance.UserName))
		{
			GameObject ui = HomeUILoadManager.GetUIAsset("nickname");

			var tt = ui.transform.Find("Label");
			UILabel lb = tt.GetComponent<UILabel>();
			lb.text = string.Empty;

			UIInput cc = tt.GetComponent<UIInput>();
			cc.validation = UIInput.Validation.None;

			GameObject worldmap = HomeUILoadManager.GetUIAsset("world");
			worldmap.GetComponent<WorldMapCameraController>().enabled = false;
			ui.GetComponent<NicknameManager>().OpenUI(() => worldmap.GetComponent<WorldMapCameraController>().enabled = true);

			// Polls once per frame until the nickname UI has set a name, then reports the player
			// level.
			while(string.IsNullOrEmpty(PlayerContext.GetInstance.UserName))
			{
				yield return null;
			}

			TapjoyUnity.Tapjoy.SetUserLevel(PlayerContext.GetInstance.Level);
			ToastAnalyticsManager.SetUserLevel(PlayerContext.GetInstance.Level);
		}

		AttendanceUI ui_attend = GetPopupUI(UIView.OverlayViewName.check_attend).GetComponent<AttendanceUI>();
		ui_attend.Init(false);
	}

	void OnDestroy()
	{
		popupUIs.Clear();
		popupUIs = null;
		_instance = null;
	}
}
