/*
 * Loads home-screen UI prefabs from per-name bundles into a pool keyed by lower-case name. It then
 * instantiates the top bar, the stage UI, the world map and, for players with no user name, the
 * nickname screen, and hands them to the UIFlow object. A static reference lets GetUIAsset serve
 * pooled prefabs from anywhere. A reset calls OnResetStart to destroy the instances and empty the
 * pool, then OnResetEnd to run LoadingUI again.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;

public class HomeUILoadManager : MonoBehaviour {
	public Transform UIRoot;
	public Transform ViewRoot;
	public Transform PopupRoot;
	public Transform WorldRoot;
	public GameObject uiFlow;
	
	private static HomeUILoadManager _this;
	private List<string> uiList = new List<string>();
	private SortedDictionary<string, GameObject> uipool = new SortedDictionary<string, GameObject>();

	private GameObject topUI;
	private GameObject homeUI;
	private GameObject worldmap;
	private GameObject nickName;
	

	/// <summary>
	/// Keys are lower-cased, so "Dialogue" and "dialogue" share one entry. A failed load stores
	/// null, and later calls return that null without trying again.
	/// </summary>
	public static GameObject GetUIAsset(string uiName)
	{
		var lowerUIName = uiName.ToLower();

		if(_this == null )
			_this = FindObjectOfType<HomeUILoadManager>();

		if (!_this.uipool.ContainsKey(lowerUIName))
		{
			_this.uipool.Add(lowerUIName, _this.LoadUI(uiName));
		}

		GameObject ui;
		if (_this.uipool.TryGetValue( lowerUIName, out ui)) {
			return ui;
		}

		return null;
	}

	/// <summary>
	/// Must run before OnResetEnd. It replaces uiList and uipool so the next LoadingUI can Add
	/// every key without duplicates. It keeps the training hero card and dialogue prefabs,
	/// deactivated, in the fresh pool; they are left out of the new uiList so they are not added
	/// twice.
	/// </summary>
	public static void OnResetStart()
	{
		if (_this.topUI != null)
		{
			DestroyImmediate(_this.topUI);
			_this.topUI = null;
		}

		if (_this.homeUI != null)
		{
			DestroyImmediate(_this.homeUI);
			_this.homeUI = null;
		}

		if (_this.worldmap != null)
		{
			DestroyImmediate(_this.worldmap);
			_this.worldmap = null;
		}

		if (_this.nickName != null) { 
			DestroyImmediate(_this.nickName);
			_this.nickName = null;
		}

		GameObject traninghero = null;
		_this.uipool.TryGetValue("trainingherocard", out traninghero);
		GameObject dialogue = null;
		_this.uipool.TryGetValue("dialogue", out dialogue);

		_this.uiList = new List<string>();
		_this.uipool = new SortedDictionary<string, GameObject>();

		var baseViewlist = Enum.GetNames(typeof(UIView.BaseViewName));
		_this.uiList.AddRange(baseViewlist);

		var overviewlist = Enum.GetNames(typeof(UIView.OverlayViewName));
		_this.uiList.AddRange(overviewlist);

		var topviewlist = Enum.GetNames(typeof(UIView.TopViewName));
		_this.uiList.AddRange(topviewlist);
		
		if (traninghero != null)
		{
			_this.uipool.Add("trainingherocard", traninghero);
			traninghero.SetActive(false);
		}

		if (dialogue != null)
		{
			_this.uipool.Add("dialogue", dialogue);
			dialogue.SetActive(false);
		}
	}

	public static void OnResetEnd()
	{
		_this.StartCoroutine(_this.LoadingUI());
	}

	private void Awake()
	{
		var baseViewlist = Enum.GetNames(typeof(UIView.BaseViewName));
		uiList.AddRange(baseViewlist);

		var overviewlist = Enum.GetNames(typeof(UIView.OverlayViewName));
		uiList.AddRange(overviewlist);

		var topviewlist = Enum.GetNames(typeof(UIView.TopViewName));
		uiList.AddRange(topviewlist);

		uiList.Add("TrainingHeroCard");
		uiList.Add("dialogue");

		StartCoroutine(LoadingUI());
	}

	public IEnumerator LoadingUI()
	{
		var time = Time.realtimeSinceStartup;
		
		// SortedDictionary.Add throws on an existing key. This is why a reset starts from an empty
		// pool and a uiList without the two kept entries.
		foreach (var uiName in uiList)
		{
			uipool.Add(uiName.ToLower(), LoadUI(uiName));
		}

		Debug.Log(Time.realtimeSinceStartup - time);
		
		topUI =null;
		CreateUI("topUI", UIRoot, (ui) =>
		{
			this.topUI = ui;
			uiFlow.GetComponent<UIFlow>().topUI = ui.GetComponent<HomeTopUI>();
			ui.SetActive(false);
		});
		
		homeUI =null;
		CreateUI("homeUI", UIRoot, (ui) =>
		{
			this.homeUI = ui;
			uiFlow.GetComponent<UIFlow>().stageUI = ui;
			ui.SetActive(false);
		});
		
		worldmap = null;
		// CreateUI gives the world map no parent. SetParent then keeps its world position under
		// WorldRoot, and the map is pooled under "world".
		CreateUI("world", null, (ui) =>
		{
			this.worldmap = ui;
			ui.transform.SetParent(WorldRoot);
			uiFlow.GetComponent<UIFlow>().worldmap = ui;
			this.worldmap = ui;
			ui.SetActive(false);
			uipool.Add("world", ui);
		});

		nickName = null;
		if (string.IsNullOrEmpty(MonoSingletonWithCreate<PlayerContext>.GetInstance.UserName))
		{
			CreateUI("nickname", UIRoot, (ui) =>
		    {
			    this.nickName = ui;
				ui.SetActive(false);
				uipool.Add("nickname", ui);
		    });
		}

		Debug.Log(Time.realtimeSinceStartup - time);

	    StartCoroutine(MonoSingleton<TapjoyManager>.GetInstance.ShowAppLaunchPlacement());

		// Activation waits until the callbacks have stored both the top bar and the world map. The
		// stage UI and nickname screen stay inactive.
		while (topUI == null || worldmap == null)
		{
			yield return null;
		}

		topUI.SetActive(true);
		worldmap.SetActive(true);
		uiFlow.SetActive(true);
	}

	/// <summary>
	/// Adds a loader component and loads the bundle named "UI/" plus the lower-case name, then
	/// takes the asset by the name as given. For example, "TrainingHeroCard" comes from
	/// "UI/trainingherocard". The using block disposes the loader, and null is returned when
	/// loading fails.
	/// </summary>
	private GameObject LoadUI(string path)
	{
		GameObject rootUI = null;

		using (var loader = gameObject.AddComponent<AssetBundleLoaderFromResources>())
		{
			loader.Load("UI/" + string.Format("{0}", path.ToLower()));
			if (!loader.loadfail)
			{
				rootUI = loader.assetBundle.LoadAsset(path) as GameObject;
			}
		}

		
		return rootUI;
	}

	private void CreateUI(string path, Transform parent, Action<GameObject> endAction)
	{
		var ui = Instantiate(LoadUI(path)) as GameObject;

		// Assigning transform.parent keeps world placement. The prefab's local scale and position
		// are therefore saved first and restored, so they apply under the new parent.
		if (parent != null)
		{
			var scale = ui.transform.localScale;
			var pos = ui.transform.localPosition;

			ui.transform.parent = parent;
			ui.transform.localScale = scale;
			ui.transform.localPosition = pos;
		}

		if (endAction != null)
			endAction(ui);
	}

	/// <summary>
	/// Clearing the static reference makes the next GetUIAsset look up a manager again with
	/// FindObjectOfType.
	/// </summary>
	private void OnDestroy()
	{
		uipool.Clear();
		uipool = null;

		_this = null;
	}
}
