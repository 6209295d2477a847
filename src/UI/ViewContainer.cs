	/*
	 * Creates one instance of each named view UI prefab when it is first asked for, parents it
	 * under this container and caches it by name so later requests return the same object. Every
	 * static call goes through the instance set in Awake. OnResetStart empties the cache and
	 * destroys every child. OnDestroy clears the cache and drops the instance.
	 */
	using UnityEngine;
	using System.Collections.Generic;

	public class ViewContainer : MonoBehaviour
	{
		Dictionary<UIView.BaseViewName, GameObject> viewUIs; // viewUI container(View UI features Dictionary)

		private static ViewContainer _instance = null;

		public static GameObject GetViewUI (UIView.BaseViewName viewUI)
		{
			if (_instance.viewUIs.ContainsKey (viewUI)) {
				return _instance.viewUIs [viewUI];
			} else {
				return _instance.CreateViewUI (viewUI);
			}
		}

		public static void OnResetStart ()
		{
			_instance.viewUIs = new Dictionary<UIView.BaseViewName, GameObject> ();
			// Walks the children from the last index down because DestroyImmediate removes each
			// child at once, and the lower indices stay valid.
			for (int i = _instance.transform.childCount - 1; i >= 0; i--) {
				Transform go = _instance.transform.GetChild (i);
				go.gameObject.SetActive (false);
				DestroyImmediate (go.gameObject);
			}
		}

		public static void OnResetEnd ()
		{

		}

		GameObject CreateViewUI (UIView.BaseViewName viewUI)
		{
			GameObject loadUI = ((GameObject)Instantiate (HomeUILoadManager.GetUIAsset (viewUI.ToString ())));

			// Setting transform.parent keeps the world transform and changes local values, so the
			// prefab's local scale and position are saved here and put back after reparenting.
			Vector3 scale = loadUI.transform.localScale;
			Vector3 lp = loadUI.transform.localPosition;

			// initialize
			loadUI.transform.parent = _instance.transform;
			loadUI.transform.localScale = scale;
			loadUI.transform.localPosition = lp;

			viewUIs.Add (viewUI, loadUI);

			return loadUI;
		}

		void Awake ()
		{
			viewUIs = new Dictionary<UIView.BaseViewName, GameObject> ();
			_instance = this;
		}

		void OnDestroy ()
		{
			viewUIs.Clear ();
			viewUIs = null;

			_instance = null;
		}
	}
#region fileEnd
#endregion
