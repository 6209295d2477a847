/*
 * Loads and owns four shared popup instances: a loading spinner, a quest-complete banner template,
 * a level-up panel and an emergency popup. Each is fetched from an asset bundle under UI, placed
 * under the center anchor and kept inactive until shown. The spinner is reference-counted by depth
 * keys, so overlapping loads keep it visible until the last one drops. Completed quests are shown
 * as clones of the banner template; their openings are staggered, and they all close once a shared
 * timer runs out.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// Describes an emergency popup for PopupEmergency.SetPopup: message and button keys, one button
/// callback or a list of them, plus the msgIsKey and btnIsKey flags.
/// </summary>
public class PopUpInfo{
	public string msgKey{
		get;
		set;
	}

	public string btnKey{
		get;
		set;
	}

	public EventDelegate btnEvent{
		get;
		set;
	}
	
	public List<EventDelegate> btnEvents{
		get;
		set;
	}
	
	public bool msgIsKey;
	
	public bool btnIsKey;
}

public class PopupGenerator : MonoSingleton<PopupGenerator> {

	public delegate IEnumerator Callback(BasePopup popup);

	public const int LOGIN_DEPTH_LOADING = 100;
	public const string PREFAB_SIMPLE_SPINNER = "simplespinner";
	public const string PREFAB_QUEST_COMPLETE = "quest_complete";
	public const string PREFAB_LEVEL_UP = "LevelUp";
	public const string PREFAB_POPUP = "popup_emergency";

	public Camera _camera;
	
	public UIAnchor _anchorCenter;

	private GameObject _simpleSpinner;
	
	private GameObject _questComplete;

	private GameObject _levelUp;

	private GameObject _popup;

	private bool _quitAppication;

	/// <summary>
	/// Depths currently asking for the spinner; only the keys matter, and the stored value is
	/// always true.
	/// </summary>
	private Dictionary<int, bool> _dicSpinnerDepth = new Dictionary<int, bool>();
	
	private List<BasePopup> _delayPopups = new List<BasePopup>();

	private bool m_enableEscapeButton = true;
	
	
	public bool IsLoadedLoadingPrefab()
	{
		return _simpleSpinner != null;
	}
	
	public bool IsShowLoading()
	{
		
		if(IsLoadedLoadingPrefab() == false) return false;
		
		return _simpleSpinner.activeSelf;
	}
	
	
	
	public void ShowUiLoading(int depth = 0)
	{
		if( _simpleSpinner == null ) return;
		
		// A depth already registered is not counted twice. So Show(0), Show(0), Drop(0) hides the
		// spinner, while Show(0), Show(5), Drop(0) keeps it up until Drop(5).
		if( _dicSpinnerDepth.ContainsKey( depth ) == false )
		{
			_dicSpinnerDepth.Add( depth, true );
			
			_simpleSpinner.SetActive( true );
		}
		
		
	}

	public void DropUiLoading(int depth = 0, bool forced = false)
	{
		if( _simpleSpinner == null ) return;
		
		if( forced )
		{
			_dicSpinnerDepth.Clear();
		}
		
		if( _dicSpinnerDepth.ContainsKey( depth ) )
		{
			_dicSpinnerDepth.Remove( depth );
		}
		
		if( _dicSpinnerDepth.Count == 0 )
		{
			_simpleSpinner.SetActive( false );	
		}
	}
	
	private void SetPopupLayer(GameObject popup)
	{
		int popupLayer = LayerMask.NameToLayer("Popup");
		NGUITools.SetLayer(popup, popupLayer);
	}
	
	private void MakeModalPopup(GameObject popup)
	{
		BoxCollider box = popup.AddComponent<BoxCollider>();
			
		box.center = new Vector3(0, 0, 1);
		box.size = new Vector3(1280, 800, 0);
	}

	
	public System.Collections.IEnumerator AttachAddon(BasePopup popup, string path)
	{
		// An empty path skips loading; otherwise the addon comes from UI/Mainmenu/<path>, and the
		// loader component is disposed when the using block ends.
		if(string.IsNullOrEmpty(path) ) yield break;
		
		using (AssetBundleLoader ab = gameObject.AddComponent<AssetBundleLoaderFromResources>())
		{
			ab.Load(string.Format("UI/Mainmenu/{0}", path));
			while (!ab.done)
				yield return 0;
			
			GameObject loadedAsset = ab.assetBundle.LoadAllAssets()[0] as GameObject;
			if (null != loadedAsset)
			{
				GameObject addon = NGUITools.AddChild(popup.gameObject, loadedAsset);
				NGUITools.SetLayer(addon, LayerMask.NameToLayer("Popup"));
				
				popup.Addon = addon;
			}
		}
		yield return 0;
	}
	
	/// <summary>
	/// Queues popups so only one is active at a time. The first is shown at once and later ones
	/// start inactive. The previous tail's _onNextActivatePopup is replaced so that it removes the
	/// head of the queue and activates this popup.
	/// </summary>
	private void MakeDelayPopup(BasePopup popup)
	{
		if( _delayPopups.Count > 0 )
		{
			_delayPopups[_delayPopups.Count-1]._onNextActivatePopup = delegate{
				_delayPopups.RemoveAt( 0 );
				popup.gameObject.SetActive( true );
			};	
		}
		
		popup._onNextActivatePopup = delegate{
			_delayPopups.RemoveAt( 0 );	
		};
		popup.gameObject.SetActive( _delayPopups.Count <= 0 );
		_delayPopups.Add( popup );
	}

	
	private GameObject AddPopup(UIAnchor.Side side, GameObject prefPopup)
	{
		switch (side)
		{
			// 센터로 붙는 경우 UI가 넘쳐보이는데 왜 그런지는 모르겠다.
			// 따라서 별도로 설정을 하도록 하이어라키 구조를 짯다.
		case UIAnchor.Side.Center:
			return NGUITools.AddChild(_anchorCenter.gameObject, prefPopup);
		default:
			return Instantiate(prefPopup) as GameObject;
		}
	}
	
	
	/// <summary>
	/// Starts the four loads side by side. The spinner may not exist yet when the others call
	/// ShowUiLoading, and in that case the call does nothing.
	/// </summary>
	public void Initialize()
	{
		StartCoroutine(LoadAsset(PREFAB_SIMPLE_SPINNER));
	
		StartCoroutine(LoadAsset(PREFAB_QUEST_COMPLETE));

		StartCoroutine(LoadAsset(PREFAB_LEVEL_UP));

		StartCoroutine(LoadAsset(PREFAB_POPUP));
	}

	public void OnResetStart()
	{
		if( _simpleSpinner != null )
		{
			_simpleSpinner.SetActive( false );
			DestroyImmediate( _simpleSpinner );	
		}
		
		if( _questComplete != null )
		{
			_questComplete.SetActive(false);
			DestroyImmediate(_questComplete);
		}

		if( _levelUp != null )
		{
			_levelUp.SetActive(false);
			DestroyImmediate(_levelUp);
		}

		if( _popup != null )
		{
			_popup.SetActive(false);
			DestroyImmediate(_popup);
		}
	}

	public void OnResetEnd()
	{
		StartCoroutine( LoadAsset( PREFAB_SIMPLE_SPINNER, false) );
		
		StartCoroutine( LoadAsset(PREFAB_QUEST_COMPLETE, false) );

		StartCoroutine( LoadAsset(PREFAB_LEVEL_UP, false) );

		StartCoroutine( LoadAsset(PREFAB_POPUP, false) );
	}
	
	public void EnableEscapeButton(bool enable)
	{
		m_enableEscapeButton = enable;
	}
	
	public void EnableQuitApplication(bool enable)
	{
		_quitAppication = enable;
	}
	
	void Awake()
	{
		
		// Once the singleton is set up, the popup camera's orthographic size is resized. The
		// UICamera submit keys are also set to KeyCode.None so that no key press submits a button.
		InitializeSingleton(   () => {
			Singleton<CameraManager>.GetInstance.ResizeCameraOrthographicSize(_camera);
			UICamera uiCamera = _camera.GetComponent<UICamera>();
			if (uiCamera != null) {
				uiCamera.submitKey0 = KeyCode.None;
				uiCamera.submitKey1 = KeyCode.None;
			}
		}  );
	}

	private IEnumerator LoadAsset(string assetName, bool loading = true)
	{
		if (loading)
			ShowUiLoading(0); // loadAsset 이 처음으로 불리는 곳에서 dialog on해줌.

		GameObject loadedAsset = null;
		using (AssetBundleLoader ab = gameObject.AddComponent<AssetBundleLoaderFromResources>())
		{
			// Bundle paths use the lower-cased name, so "LevelUp" loads UI/levelup, while the
			// switch below matches the original constant.
			ab.Load(string.Format("UI/{0}", assetName.ToLower()));
			while (!ab.done)
				yield return 0;

			loadedAsset = ab.assetBundle.LoadAllAssets()[0] as GameObject;
			NGUITools.SetLayer(loadedAsset, LayerMask.NameToLayer("Popup"));
		}
		
		// Each known prefab becomes one child of the center anchor and starts inactive; an unknown
		// name is loaded but not kept.
		switch(assetName)
		{
		case PREFAB_SIMPLE_SPINNER:
			_simpleSpinner = AddPopup(UIAnchor.Side.Center, loadedAsset);
			_simpleSpinner.SetActive(false);
			break;
		
		case PREFAB_QUEST_COMPLETE:
			_questComplete = AddPopup(UIAnchor.Side.Center, loadedAsset);
			_questComplete.SetActive(false);
			break;
		
		case PREFAB_LEVEL_UP:
			_levelUp = AddPopup(UIAnchor.Side.Center, loadedAsset);
			_levelUp.SetActive(false);
			break;

		case PREFAB_POPUP:
			_popup = AddPopup(UIAnchor.Side.Center, loadedAsset);
			_popup.SetActive(false);
			break;
		}
		
		if (loading)
			DropUiLoading(0);

		yield return null;
	}

	/// <summary>
	/// questTimer is the running close-timer coroutine or null. questWaitTime counts down the
	/// seconds before closing, questDelay spaces out banner openings, and quests lists the live
	/// banner clones in arrival order.
	/// </summary>
	private Coroutine questTimer;
	private float questWaitTime = 2f;
	private float questDelay = 1f;
	private List<GameObject> quests = new List<GameObject>();

	public void ShowQuest (TELRIVIO.QuestInfo info) {
		StartCoroutine (RegisterQuest (info));
	}

	/// <summary>
	/// 퀘스트 등록
	/// </summary>
	/// <returns>The quest.</returns>
	/// <param name="info">퀘스트 정보</param>
	private IEnumerator RegisterQuest (TELRIVIO.QuestInfo info) {		
		if(_questComplete == null) {
			yield return StartCoroutine (LoadAsset(PREFAB_QUEST_COMPLETE, false) );
		}

		// Each quest gets a clone of the template under the same parent, with the same scale and
		// position, so the template itself stays hidden and reusable.
		GameObject go = Instantiate (_questComplete, Vector3.zero, Quaternion.identity) as GameObject;
		quests.Add (go);
		go.transform.SetParent(_questComplete.transform.parent);
		go.transform.localScale = _questComplete.transform.localScale;
		go.transform.localPosition = _questComplete.transform.localPosition;
		CompletedQuestUI quest = go.GetComponent<CompletedQuestUI> ();
		quest.SetCompletedQuest (info);
		// Later banners draw above earlier ones: the third one registered gets depth 4 and waits
		// (3 - 1) * 1 = 2 seconds before its open animation.
		quest.SetDepth (quests.Count+1);
		go.SetActive(true);

		yield return new WaitForSeconds ((quests.Count-1) * questDelay);

		StartCoroutine (quest.openAni.Animation());

		// Every new banner restarts the 2-second countdown, and only one timer coroutine runs at a
		// time.
		questWaitTime = 2f;
		if (questTimer == null) {
			questTimer = StartCoroutine (QuestTimer ());
		}
	}

	/// <summary>
	/// 퀘스트 해제
	/// </summary>
	/// <returns>The quest.</returns>
	/// <param name="go">퀘스트 게임오브젝트</param>
	private IEnumerator ReleaseQuest (GameObject go) {		
		CompletedQuestUI quest = go.GetComponent<CompletedQuestUI> ();
		// The close animation finishes before the quest is moved from completed to watched in
		// PlayerPrefs.
		yield return StartCoroutine (quest.closeAni.Animation());
		quest.SetWatchedPref ();
	}

	/// <summary>
	/// 퀘스트 타이머
	/// </summary>
	/// <returns>The timer.</returns>
	private IEnumerator QuestTimer() {
		while (questWaitTime > 0f) {
			questWaitTime -= Time.deltaTime;
			yield return null;
		}

		
		// Banners close from the newest back to the oldest, half a second apart. The loop re-reads
		// quests.Count, so banners added meanwhile are also closed before all clones are destroyed
		// and the state resets.
		List<GameObject> closed = new List<GameObject> ();
		while (closed.Count < quests.Count) {
			GameObject next = quests.FindLast (q => !closed.Contains (q));
			closed.Add (next);
			yield return StartCoroutine (ReleaseQuest (next));
			yield return new WaitForSeconds (0.5f);
		}

		quests.ForEach (delegate (GameObject go) {
			Destroy (go);
		});
		quests.Clear ();

		questWaitTime = 2f;
		questTimer = null;
	}

	public void ShowLvUp()
	{
		if(_levelUp !=null)
		{
			_levelUp.SetActive(true);
		}
	}

	/// <summary>
	/// Reads _levelUp directly, so the level-up prefab must already be loaded.
	/// </summary>
	public bool showingLvUp{
		get{ 
			return _levelUp.activeInHierarchy;
		}
	}

	/// <summary>
	/// Each SetPopup overload passes its arguments to the PopupEmergency on the loaded emergency
	/// popup and then activates it, so _popup must already exist.
	/// </summary>
	public void SetPopup(string localeKey,string buttonTextKey,List<EventDelegate> btnEvents)
	{
		_popup.GetComponent<PopupEmergency>().SetPopup(localeKey, buttonTextKey, btnEvents);
		_popup.SetActive(true);
	}

	public void SetPopup(string localeKey,string buttonTextKey,EventDelegate btnEvent)
	{
		_popup.GetComponent<PopupEmergency>().SetPopup(localeKey, buttonTextKey, btnEvent);
		_popup.SetActive(true);
	}
	
	public void SetPopup(PopUpInfo info)
	{
		_popup.GetComponent<PopupEmergency>().SetPopup(info);
		_popup.SetActive(true);
	}
}
