/*
 * Runs a reward-reveal screen. SetReward stores the reward JSON, resets the category panels and
 * doors, and starts a chain of animation-end callbacks: door shake, doors opening, back-panel
 * glow, then a circle effect. At the end of that chain it shows either one item box or a grid of
 * boxes. Each stage unsubscribes its own handler before the next stage subscribes. The Waiting
 * flag and the UIFlow actions registered here gate input until the boxes can be clicked. Once
 * every box is open, the button switches to acquire, which closes the doors and returns them to
 * their start state through InitDoors.
 */
using UnityEngine;
using System.Collections;
using TELRIVIO;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using LitJson;

public class MarketNewUI : MonoBehaviour {
	[SerializeField]
	private MarketNewItemCategory NormalItemBox;
	[SerializeField]
	private MarketNewItemCategory RareItemBox;
	[SerializeField]
	private MoveAnimation CenterDoorAni;
	[SerializeField]
	private MoveAnimation[] CenterDoorsOpen;
	[SerializeField]
	private MoveAnimation[] CenterDoorsClose;
	[SerializeField]
	private GameObject BackPanelOpen;
	[SerializeField]
	private AlphaAnimation BackPanelOpenEffect;
	[SerializeField]
	private GameObject BackPanelClose;
	[SerializeField]
	private AlphaAnimation BackPanelCloseEffect;
	[SerializeField]
	private GameObject OneItem;
	[SerializeField]
	private GameObject TenItem;
	[SerializeField]
	private MarketNewItemBox[] TenItemBoxes;
	[SerializeField]
	private UISprite AcquireButtonLabel;
	[SerializeField]
	private FxPanel FxPanel;
	[SerializeField]
	private UIFxController controller;
	[SerializeField]
	private float WaitTime;
	[SerializeField]
	private float TenBoxWaitTime;

	/// <summary>
	/// Grid boxes already revealed, in the order they were clicked. It is compared against the
	/// number of active boxes to tell when all are open, and it is cleared whenever a new grid is
	/// filled.
	/// </summary>
	private List<MarketNewItemBox> OpenedBoxes = new List<MarketNewItemBox>();

	/// <summary>
	/// Chooses what onOpen does. It is true while the label shows the open sprite and false once it
	/// shows the acquire sprite.
	/// </summary>
	private bool IsOpenAll = false;

	JsonData RewardData;

	/// <summary>
	/// SetReward sets this to true. It becomes false when the single box is set up, or when the
	/// grid's arrange animation ends. While it is true, onOpenAll returns early and the UIFlow
	/// actions registered in SetReward are not ready.
	/// </summary>
	bool Waiting = false;

	/// <summary>
	/// The running DoOpenAll coroutine. While it is non-null, onOpenAll cannot start a second one;
	/// the coroutine sets it back to null when it finishes.
	/// </summary>
	Coroutine OpenAll = null;

	/// <summary>
	/// Hooks sounds and the page-view log to the view's events, and also runs both once directly.
	/// </summary>
	void Awake() {
		var view = GetComponent<UIView>();
		view.onOpenUI += PlayOpenSound;
		view.onOpenUI += SendGA;
		view.onReViewUI += SendGA;
		view.onRestoreUI += PlayOpenSound;
		view.onCloseUI += PlayCloseSound;
		view.onCacheUI += PlayCloseSound;

		PlayOpenSound();
		SendGA();
	}

	private void SendGA() {
		Singleton<GoogleAnalyticsLog>.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.tresuremarket);
	}

	private void PlayOpenSound() {
		MasterAudio.PlaySound("Sound_Button_Back");
	}

	private void PlayCloseSound() {
		MasterAudio.PlaySound("Sound_Button_Back");
	}

	/// <summary>
	/// Chat is blocked only while this component is enabled; OnDisable lifts the block.
	/// </summary>
	void OnEnable() {
		var topChat = TopViewContainer.GetTopViewUI(UIView.TopViewName.chatting);
		topChat.GetComponent<ChattingManager>().BlockChatting = true;
	}

	void OnDisable() {
		var topChat = TopViewContainer.GetTopViewUI(UIView.TopViewName.chatting);
		topChat.GetComponent<ChattingManager>().BlockChatting = false;
	}

	public void Init() {
		NormalItemBox.Init();
		RareItemBox.Init();

		InitDoors();
	}

	/// <summary>
	/// Resets the doors: the opening halves are rewound and shown, the closing halves are rewound
	/// and hidden, and both back panels are hidden.
	/// </summary>
	void InitDoors() {
		CenterDoorAni.SetStart();
		for (int i = 0; i < CenterDoorsOpen.Length; i++) {
			CenterDoorsOpen[i].SetStart();
			CenterDoorsOpen[i].gameObject.SetActive(true);
		}
		for (int i = 0; i < CenterDoorsClose.Length; i++) {
			CenterDoorsClose[i].SetStart();
			CenterDoorsClose[i].gameObject.SetActive(false);
		}
		BackPanelOpenEffect.SetStart();
		BackPanelOpen.SetActive(false);
		BackPanelClose.SetActive(false);
	}

	/// <summary>
	/// Third stage: hides the opened halves and starts the back-panel glow.
	/// </summary>
	void OnCenterDoorOpened() {
		for (int i = 0; i < CenterDoorsOpen.Length; i++) {
			CenterDoorsOpen[i].gameObject.SetActive(false);
		}
		// The handler was attached only to element 0 in OnCenterDoorShaked, so it runs once per
		// opening rather than once per door half.
		CenterDoorsOpen[0].OnEndAnimation -= OnCenterDoorOpened;
		BackPanelOpenEffect.gameObject.SetActive(true);
		BackPanelOpenEffect.StartAnimation();
		BackPanelOpenEffect.OnEndAnimation += OnBackPanelOpenEffectFinished;
	}

	/// <summary>
	/// Second stage: after the centre door's shake, starts every opening half.
	/// </summary>
	void OnCenterDoorShaked() {
		MasterAudio.PlaySound("UI_making_box");
		CenterDoorAni.OnEndAnimation -= OnCenterDoorShaked;
		for (int i = 0; i < CenterDoorsOpen.Length; i++) {
			CenterDoorsOpen[i].gameObject.SetActive(true);
			CenterDoorsOpen[i].StartAnimation();
		}
		CenterDoorsOpen[0].OnEndAnimation += OnCenterDoorOpened;
	}

	/// <summary>
	/// First stage of the opening chain, started from SetReward.
	/// </summary>
	void OpenDoors() {
		BackPanelOpen.SetActive(true);
		CenterDoorAni.StartAnimation();
		CenterDoorAni.OnEndAnimation += OnCenterDoorShaked;
	}

	/// <summary>
	/// Swaps the opening halves for the closing ones. Element 0's end event calls
	/// OnCenterDoorClosed, which resets everything through InitDoors.
	/// </summary>
	void CloseDoors() {
		BackPanelOpen.SetActive(false);
		BackPanelClose.SetActive(true);
		for (int i = 0; i < CenterDoorsOpen.Length; i++) {
			CenterDoorsOpen[i].gameObject.SetActive(false);
		}
		for (int i = 0; i < CenterDoorsClose.Length; i++) {
			CenterDoorsClose[i].gameObject.SetActive(true);
			CenterDoorsClose[i].StartAnimation();
			if (i == 0) {
				CenterDoorsClose[i].OnEndAnimation += OnCenterDoorClosed;
			}
		}
	}

	void OnCenterDoorClosed() {
		InitDoors();
	}

	void OnBackPanelOpenEffectFinished() {
		BackPanelOpenEffect.OnEndAnimation -= OnBackPanelOpenEffectFinished;

		// The effect is loaded through a callback. It is placed at the panel's centre at 1.5 times
		// scale, and its end event leads to OnCircleOpenEffectFinished.
		FxPanel.GetUIFx("ui_item_get_00", loaded => {
			loaded.gameObject.SetActive(true);
			loaded.transform.SetParent(FxPanel.transform, false);
			loaded.transform.localPosition = Vector3.zero;
			loaded.transform.localScale = Vector3.one * 1.5f;
			loaded.Init();

			loaded.Play(controller, CharacterFxControlListenOption.All, false, true);
			loaded.onCharacterFxEnd += OnCircleOpenEffectFinished;
		});
	}

	void OnCircleOpenEffectFinished(CharacterFxInst inst) {
		inst.onCharacterFxEnd -= OnCircleOpenEffectFinished;

		// Either field may be absent, so both are null-checked below.
		var materials = RewardData.GetField("materials");
		var heroes = RewardData.GetField("heroes");

		// The single path needs exactly one entry across materials and heroes together.
		if (IsSingleReward) {
			var itemBox = OneItem.GetComponent<MarketNewItemBox>();

			if (materials != null && materials.Count == 1) {
				itemBox.SetRewardData(materials[0], RewardPopup.RewardType.material, WaitTime);
			} else if (heroes != null && heroes.Count == 1) {
				itemBox.SetRewardData(heroes[0], RewardPopup.RewardType.hero, WaitTime);
			}

			OneItem.SetActive(true);

			MasterAudio.PlaySound("UI_get_box");

			BackPanelOpenEffect.gameObject.SetActive(false);
			BackPanelCloseEffect.SetStart();
			BackPanelCloseEffect.gameObject.SetActive(true);
			BackPanelCloseEffect.OnEndAnimation += OnBackPanelCloseEffectFinished;

			itemBox.onMarketNewItemBoxClick += OnSingleMarketNewItemBoxClick;
			Waiting = false;
		} else {
			// Materials and then heroes are pooled and shuffled, so the two types are mixed across
			// the boxes. Each reward is placed by index into TenItemBoxes, so the reward count
			// must not exceed that array's length.
			var rewardDataAndTypeLists = new List<KeyValuePair<JsonData, RewardPopup.RewardType>>();
			if (materials != null && materials.Count > 0) {
				for (int i = 0; i < materials.Count; i++) {
					rewardDataAndTypeLists.Add(new KeyValuePair<JsonData, RewardPopup.RewardType>(materials[i], RewardPopup.RewardType.material));
				}
			}
			if (heroes != null && heroes.Count > 0) {
				for (int i = 0; i < heroes.Count; i++) {
					rewardDataAndTypeLists.Add(new KeyValuePair<JsonData, RewardPopup.RewardType>(heroes[i], RewardPopup.RewardType.hero));
				}
			}
			if (rewardDataAndTypeLists.Count > 0) {
				ContainerUtil.Shuffle(rewardDataAndTypeLists);
			}

			// All boxes are hidden, then the first N are shown; with 7 rewards, boxes 0 to 6 are
			// active and the rest stay hidden. Boxes stay locked in the waiting state until
			// WaitItemBoxesArrange ends.
			for (int i = 0; i < TenItemBoxes.Length; i++) {
				TenItemBoxes[i].gameObject.SetActive(false);
			}

			for (int i = 0; i < rewardDataAndTypeLists.Count; i++) {
				TenItemBoxes[i].gameObject.SetActive(true);
				TenItemBoxes[i].SetWaiting(true);
				TenItemBoxes[i].SetRewardData(rewardDataAndTypeLists[i].Key, rewardDataAndTypeLists[i].Value, WaitTime);
			}

			// Clearing here keeps a previous grid's clicks from counting toward the new one.
			OpenedBoxes.Clear();

			TenItem.SetActive(true);

			SetAcquireButtonOpenAll();

			// The arrange animation and the sound sequence run side by side.
			StartCoroutine(WaitItemBoxesArrange(TenItem.GetComponent<Animator>()));
			StartCoroutine(PlaySounds());
		}

		// The circle effect instance goes back to the pool once its result has been handled.
		MonoSingleton<BattlePool>.GetInstance.DestroyCharacterFx(inst);
	}

	/// <summary>
	/// Plays one box sound per active box, 0.23 s apart; with 10 boxes the last sound starts after
	/// 9 gaps, about 2.07 s.
	/// </summary>
	IEnumerator PlaySounds() {
		int count = 0;
		for (int i = 0; i < TenItemBoxes.Length; i++) {
			if (TenItemBoxes[i].gameObject.activeSelf) {
				count++;
			}
		}

		for (int i = 0; i < count; i++) {
			MasterAudio.PlaySound("UI_get_box");
			yield return new WaitForSeconds(0.23f);
		}
	}

	/// <summary>
	/// Exactly one reward overall. For example, one material with heroes null gives true; one
	/// material plus one hero gives false; both empty gives false.
	/// </summary>
	bool IsSingleReward {
		get {
			var materials = RewardData.GetField("materials");
			var heroes = RewardData.GetField("heroes");
			return ((materials == null || materials.Count == 0) && (heroes != null && heroes.Count == 1))
					|| ((materials != null && materials.Count == 1) && (heroes == null || heroes.Count == 0));
		}
	}

	/// <summary>
	/// Polls the grid animator until normalizedTime passes 1, which means the first pass of the
	/// state has finished. Then it stops the animator, unlocks the active boxes, attaches their
	/// click handler, clears Waiting and plays the back-panel close effect.
	/// </summary>
	IEnumerator WaitItemBoxesArrange(Animator animator) {
		animator.enabled = true;

		var info = animator.GetCurrentAnimatorStateInfo(0);
		while (info.normalizedTime <= 1.0f) {
			info = animator.GetCurrentAnimatorStateInfo(0);
			yield return null;
		}

		animator.enabled = false;

		for (int i = 0; i < TenItemBoxes.Length; i++) {
			if (!TenItemBoxes[i].gameObject.activeSelf) {
				continue;
			}

			TenItemBoxes[i].SetWaiting(false);

			TenItemBoxes[i].onMarketNewItemBoxClick += OnMultipleMarketNewItemBoxClick;
		}

		Waiting = false;

		BackPanelOpenEffect.gameObject.SetActive(false);
		BackPanelCloseEffect.SetStart();
		BackPanelCloseEffect.gameObject.SetActive(true);
		BackPanelCloseEffect.OnEndAnimation += OnBackPanelCloseEffectFinished;
	}

	void OnBackPanelCloseEffectFinished() {
		BackPanelCloseEffect.OnEndAnimation -= OnBackPanelCloseEffectFinished;

		BackPanelCloseEffect.gameObject.SetActive(false);
	}

	/// <summary>
	/// Entry point for a new reward. The UIFlow action it registers becomes ready only when Waiting
	/// is false: for a single reward it clicks the one box, otherwise it calls onOpenAll.
	/// </summary>
	public void SetReward(JsonData data) {
		RewardData = data;

		Init();

		OpenDoors();
		SetAcquireButtonOff();

		Waiting = true;

		if (IsSingleReward) {
			MonoSingleton<UIFlow>.GetInstance.RegisterAction(gameObject, () => {
				var box = OneItem.GetComponent<MarketNewItemBox>();
				box.onClick();
			}, () => {
				return !Waiting;
			});
		} else {
			MonoSingleton<UIFlow>.GetInstance.RegisterAction(gameObject, () => {
				onOpenAll();
			}, () => {
				return !Waiting;
			});
		}
	}

	/// <summary>
	/// Runs once per single reward, because the handler removes itself.
	/// </summary>
	void OnSingleMarketNewItemBoxClick(MarketNewItemBox box) {
		box.onMarketNewItemBoxClick -= OnSingleMarketNewItemBoxClick;

		SetAcquireButton();
	}

	/// <summary>
	/// Each box reports only once. When the count of opened boxes reaches the active count, any
	/// pending UIFlow action is popped and the acquire button is set up.
	/// </summary>
	void OnMultipleMarketNewItemBoxClick(MarketNewItemBox box) {
		box.onMarketNewItemBoxClick -= OnMultipleMarketNewItemBoxClick;

		OpenedBoxes.Add(box);
		int active = 0;
		for (int i = 0; i < TenItemBoxes.Length; i++) {
			if (TenItemBoxes[i].gameObject.activeSelf) {
				active ++;
			}
		}
		if (OpenedBoxes.Count == active) {
			if (MonoSingleton<UIFlow>.GetInstance.ViewStackTop.HasActionUnit) {
				MonoSingleton<UIFlow>.GetInstance.Pop(false);
			}

			SetAcquireButton();
		}
	}

	void SetAcquireButtonOff() {
		AcquireButtonLabel.gameObject.SetActive(false);
	}

	/// <summary>
	/// Replaces any pending action with an acquire action that is always ready. The width and
	/// height match the acquire sprite.
	/// </summary>
	void SetAcquireButton() {
		if (MonoSingleton<UIFlow>.GetInstance.ViewStackTop.HasActionUnit) {
			MonoSingleton<UIFlow>.GetInstance.Pop(false);
		}

		IsOpenAll = false;
		AcquireButtonLabel.gameObject.SetActive(true);
		AcquireButtonLabel.spriteName = "ReN TM Font Acquisition 01";
		AcquireButtonLabel.width = 46;
		AcquireButtonLabel.height = 28;

		MonoSingleton<UIFlow>.GetInstance.RegisterAction(gameObject, () => {
			onAcquire();
		}, () => {
			return true;
		});
	}

	void SetAcquireButtonOpenAll() {
		IsOpenAll = true;
		AcquireButtonLabel.gameObject.SetActive(true);
		AcquireButtonLabel.spriteName = "ReN TM Font Open";
		AcquireButtonLabel.width = 110;
		AcquireButtonLabel.height = 28;
	}

	/// <summary>
	/// Button handler: it either opens all boxes or collects the rewards, depending on the current
	/// label.
	/// </summary>
	public void onOpen() {
		if (IsOpenAll) {
			onOpenAll();
		} else {
			onAcquire();
		}
	}

	/// <summary>
	/// Closes the doors and hides both reward layouts.
	/// </summary>
	public void onAcquire() {
		MasterAudio.PlaySound("Sound_Button_Back");

		if (MonoSingleton<UIFlow>.GetInstance.ViewStackTop.HasActionUnit) {
			MonoSingleton<UIFlow>.GetInstance.Pop(false);
		}

		CloseDoors();

		OneItem.SetActive(false);
		TenItem.SetActive(false);

		StartCoroutine(SetAcquireButtonOffInNextFrame());
	}

	/// <summary>
	/// Hides the label after two frames instead of at once.
	/// </summary>
	IEnumerator SetAcquireButtonOffInNextFrame() {
		yield return null;
		yield return null;

		SetAcquireButtonOff();
	}

	/// <summary>
	/// Returns early while boxes are still arriving or a run is already going. The action it
	/// registers does nothing, but it becomes ready only once every active box is opened.
	/// </summary>
	public void onOpenAll() {
		if (OpenAll != null || Waiting) {
			return;
		}
		
		if (MonoSingleton<UIFlow>.GetInstance.ViewStackTop.HasActionUnit) {
			MonoSingleton<UIFlow>.GetInstance.Pop(false);
		}
		MonoSingleton<UIFlow>.GetInstance.RegisterAction(gameObject, () => {
			return;
		}, () => {
			int active = 0;
			for (int i = 0; i < TenItemBoxes.Length; i++) {
				if (TenItemBoxes[i].gameObject.activeSelf) {
					active ++;
				}
			}
			return OpenedBoxes.Count == active;
		});

		OpenAll = StartCoroutine(DoOpenAll());
	}

	/// <summary>
	/// Clicks each active box that is not yet opened, one at a time. It waits until that box's
	/// click handler adds it to OpenedBoxes, then pauses TenBoxWaitTime. Boxes the player opens by
	/// hand during the run are skipped when the loop reaches them.
	/// </summary>
	IEnumerator DoOpenAll() {
		for (int i = 0; i < TenItemBoxes.Length; i++) {
			if (TenItemBoxes[i].gameObject.activeSelf && OpenedBoxes.FindIndex(item => item == TenItemBoxes[i]) == -1) {
				TenItemBoxes[i].onClick();
				while (OpenedBoxes.FindIndex(item => item == TenItemBoxes[i]) == -1) {
					yield return null;
				}

				yield return new WaitForSeconds(TenBoxWaitTime);
			}
		}

		OpenAll = null;
	}
}
