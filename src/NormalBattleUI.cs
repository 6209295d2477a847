/*
 * Runs the in-battle HUD for normal stages. Initialize wires the pause, continue and exit buttons,
 * lays out the phase track and splits the reward materials across phases and monster slots. During
 * battle, each phase start refreshes the hero thumbnails and moves the phase icon, each enemy
 * death spawns reward boxes from that split, and each won phase counts up gold. Ending waits until
 * every box animation has finished. ShowResult posts the battle result, waits for the network
 * callbacks to set its flags, and then opens one of three result panels chosen by the stage id
 * prefix.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LitJson;
using TELRIVIO;

public class NormalBattleUI : BattleUIInterface
{
	[SerializeField]
	private GameObject upperUI;

	[SerializeField]
	private MoveAnimation upperOpenAni;

	[SerializeField]
	private MoveAnimation upperCloseAni;

	[SerializeField]
	private GameObject lowerUI;

	[SerializeField]
	private MoveAnimation lowerOpenAni;

	[SerializeField]
	private MoveAnimation lowerCloseAni;

	[SerializeField]
	private CharacterInfoUI[] thumbnails;

	[SerializeField]
	private BattleLoading loading;

	[SerializeField]
	private UIButton optionBtn;

	[SerializeField]
	private UIButton continueBtn;

	[SerializeField]
	private UIButton exitBtn;

	[SerializeField]
	private GameObject pauseWindow;

	[SerializeField]
	private Transform boxParent;

	[SerializeField]
	private GameObject normalBox;

	[SerializeField]
	private GameObject rareBox;

	[SerializeField]
	private GameObject highLightNoramlBox;

	[SerializeField]
	private GameObject highLightRareBox;

	[SerializeField]
	private GameObject highlightreward;

	[SerializeField]
	private UILabel rewardLabel;

	[SerializeField]
	private UILabel goldLabel;

	[SerializeField]
	private UILabel timerLabel;

	[SerializeField]
	private UILabel speedLabel;

	[SerializeField]
	private GameObject[] phaseObjects;

	[SerializeField]
	private GameObject[] phaseLines;

	[SerializeField]
	private UIGrid phaseGrid;

	[SerializeField]
	private UIGrid phaseLineGrid;

	[SerializeField]
	private Transform phaseIcon;
	
	[SerializeField]
	private UISprite phaseGage;

	[SerializeField]
	private SJLabel StageNameLabel;

	[SerializeField]
	private GameObject StageName;

	[SerializeField]
	private NormalBattleResult resultUI;

	[SerializeField]
	private GoldBattleResult goldResultUI;

	[SerializeField]
	private ScholarBattleResult scholarResultUI;

	// PhaseMove 移動時間
	[SerializeField]
	private float PhaseMoveDuration = 1.0f;

	public string mStageID;
	private NormalBattleStateMachine NBSM;

	/// <summary>
	/// Set by ShowResult and cleared by either network callback; ShowResult polls it each frame.
	/// </summary>
	private bool waitResponse = false;
	private bool requestSucced = false;
	/// <summary>
	/// Kept from Initialize; the reward split is built from the copy passed as a parameter, not
	/// from this field.
	/// </summary>
	private JsonData mExtraData;

	/// <summary>
	/// Game speed saved when the pause window opens, restored when it closes.
	/// </summary>
	private float defaultGameSpeed;
	/// <summary>
	/// Base time from InitTimer; UpdateTimer adds elapsed time to it or subtracts it.
	/// </summary>
	private TimeSpan intiTime;
	private JsonData responseData;
	/// <summary>
	/// Enemy phase index, then formation slot, then the material ids that monster drops. Built by
	/// InitReward and read by OnDie.
	/// </summary>
	private Dictionary<int, Dictionary<int, List<string>>> matDic;
	/// <summary>
	/// Boxes still animating, grouped by the defender that dropped them. Ending polls it until it
	/// is empty.
	/// </summary>
	private Dictionary<BattleCharacter, List<GameObject>> boxDic;
	/// <summary>
	/// Current width of the phase gauge, kept as a float so fractional steps add up between frames.
	/// </summary>
	private float gageSize;

	public enum BoxType
	{
		normal,
		rare,
		highlightNormal,
		highlightRare,
	}

	public override void Initialize(string stageID, List<List<CommonHeroInfo>> playerData, List<List<CommonHeroInfo>> enemyData, BattleStateInterface battleState, LitJson.JsonData extraData)
	{
		// Flags from a previous battle are cleared before ShowResult can read them.
		waitResponse = false;
		requestSucced = false;

		base.Initialize(stageID, playerData, enemyData, battleState, extraData);

		mStageID = stageID;
		NBSM = battleState.GetComponent<NormalBattleStateMachine>();
		mExtraData = extraData;

		// EventDelegate finds SetPauseWindow by name, so the method keeps this exact name and its
		// single bool parameter.
		EventDelegate evOption = new EventDelegate(this, "SetPauseWindow");
		evOption.parameters[0].value = true;
		optionBtn.onClick = new List<EventDelegate>() { evOption };

		EventDelegate evContinue = new EventDelegate(this, "SetPauseWindow");
		evContinue.parameters[0].value = false;
		continueBtn.onClick = new List<EventDelegate>() { evContinue };

		EventDelegate evforceEnd = new EventDelegate(NBSM, "ChangeStateFromBM");
		evforceEnd.parameters[0].value = NormalBattleStateMachine.BattleState.ForceEnd;
		evforceEnd.parameters[1].value = MonsterLove.StateMachine.StateTransition.Overwrite;
		EventDelegate evGiveUp = new EventDelegate(battleState, "GiveUp");

		// The exit button runs these in list order: close the pause window and restore speed, give
		// up, then force the state machine into ForceEnd.
		exitBtn.onClick = new List<EventDelegate>() { evContinue, evGiveUp, evforceEnd };

		InitPhaseObject(enemyData.Count);

		// Shows the raw speed value; ChangeGameSpeed later uses the "X0.0" format instead.
		speedLabel.text = MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.CurrentGameSpeed.ToString();

		// If extra data, its reward or its materials are missing, the split still runs with an
		// empty list, so the box and gold counters show zero.
		if (extraData == null)
		{
			InitReward(new List<string>());
			return;
		}
		if (!extraData.HasField("reward"))
		{
			InitReward(new List<string>());
			return;
		}
		if (!extraData.GetField("reward").HasField("materials"))
		{
			InitReward(new List<string>());
			return;
		}

		JsonData materials = extraData.GetField("reward").GetField("materials");
		List<string> matIds = new List<string>();

		// Each entry is expanded into count copies of its mbase id. For example, entries A with
		// count 2 and B with count 1 give A, A, B.
		for (int i = 0; i < materials.Count; i++)
		{
			for (int j = 0; j < (int)materials[i].GetField("count"); j++)
			{
				matIds.Add(materials[i].GetField("mbase").ToString());
			}
		}

		System.Random rnd = new System.Random();
		// Sorting by a random key shuffles the ids, so which monster drops which material changes
		// from battle to battle.
		matIds = matIds.OrderBy(item => rnd.Next()).ToList();

		InitReward(matIds);
	}

	private void SetPauseWindow(bool on)
	{
		if (on)
		{
			defaultGameSpeed = MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed;
			MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed = 0;
		}
		else
		{
			// If speed was already 0 when the window opened and the battle is running, closing the
			// window restores CurrentGameSpeed rather than leaving the battle frozen at 0.
			if (defaultGameSpeed == 0 && NBSM.IsStateOf(NormalBattleStateMachine.BattleState.UnderBattle))
			{
				MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed = MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.CurrentGameSpeed;
			}
			else
			{
				MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.GameSpeed = defaultGameSpeed;
			}
		}
		pauseWindow.SetActive(on);
	}

	public void ChangeGameSpeed()
	{
		float currentSpeed = MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.ChangeGameSpeed();
		speedLabel.text = "X" + currentSpeed.ToString("0.0");
	}

	public override void ShowLoading()
	{
		loading.gameObject.SetActive(true);
	}

	public override void DropLoading()
	{
		loading.gameObject.SetActive(false);
	}

	public override void InitTimer(float initSec)
	{
		intiTime = TimeSpan.FromSeconds(initSec);
		// Only the Minutes and Seconds parts are shown, so 75 s shows "1:15" and 3700 s shows
		// "1:40".
		timerLabel.text = string.Format("{0}:{1}", intiTime.Minutes.ToString(), intiTime.Seconds.ToString("00"));
	}

	public override void UpdateTimer(float totalSec, bool countDown)
	{
		if (countDown)
		{
			// Counting down from a 90 s base, 30 s elapsed shows "1:00".
			TimeSpan timeSpan = intiTime - TimeSpan.FromSeconds(totalSec);
			timerLabel.text = string.Format("{0}:{1}", timeSpan.Minutes.ToString(), timeSpan.Seconds.ToString("00"));
		}
		else
		{
			TimeSpan timeSpan = intiTime + TimeSpan.FromSeconds(totalSec);
			timerLabel.text = string.Format("{0}:{1}", timeSpan.Minutes.ToString(), timeSpan.Seconds.ToString("00"));
		}


	}

	public override IEnumerator Opening(float speed)
	{
		// The stage name is shown first. Then the lower panel's animation starts without waiting,
		// and Opening finishes when the upper panel's animation finishes.
		yield return StartCoroutine(ShowStageName());

		upperUI.SetActive(true);
		lowerUI.SetActive(true);

		StartCoroutine(lowerOpenAni.Animation());
		yield return StartCoroutine(upperOpenAni.Animation());
	}

	public override void InitBattleUI(List<BattleCharacter> player, List<BattleCharacter> enemy)
	{
	}

	public override IEnumerator OnPhaseStart(int playerPhase, int enemyPhase)
	{
		// Slots past the player formation's size are given null.
		for (int i = 0; i < thumbnails.Length; i++)
		{
			if (i < MonoSingletonBreakable<BattleManager>.GetInstance.PlayerTeam.Formation.Count)
			{
				thumbnails[i].InitCharacterUI(MonoSingletonBreakable<BattleManager>.GetInstance.PlayerTeam.Formation[i]);
			}
			else
			{
				thumbnails[i].InitCharacterUI(null);
			}
		}

		// The phase icon moves alongside the base phase-start routine instead of holding it up.
		StartCoroutine(PhaseAni(enemyPhase));

		yield return StartCoroutine(base.OnPhaseStart(playerPhase, enemyPhase));
	}

	public override IEnumerator OnPhaseEndWithWin(int currentEnemyPhase)
	{
		// Gold is granted for the enemy phase that was just cleared.
		GoldAcquired(currentEnemyPhase);
		yield return null;
	}

	public override IEnumerator OnPhaseEndWithLose(int currentPlayerPhase)
	{
		yield return null;
	}

	public override IEnumerator Ending(float speed)
	{
		// Every BoxAnimation removes its defender from boxDic once it ends, so this waits for
		// every reward box to land before the HUD closes.
		while (boxDic.Count != 0)
		{
			yield return null;
		}

		foreach (KeyValuePair<BattleCharacter, DamageBarUI> db in bcToDamageBar)
		{
			db.Value.ResetBuffs();
			db.Value.OnPhaseEnd();
		}
		bcToDamageBar.Clear();

		StartCoroutine(lowerCloseAni.Animation());
		yield return StartCoroutine(upperCloseAni.Animation());
		upperUI.SetActive(false);
		lowerUI.SetActive(false);
	}

	public override IEnumerator OnDie(BattleCharacter defender, float delay)
	{
		yield return StartCoroutine(base.OnDie(defender, delay));
		// The wait uses the battle's time-scale manager, so it stretches or stops with game speed.
		yield return StartCoroutine(MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.WaitForSeconds(delay));

		if (MonoSingletonBreakable<BattleManager>.HasInstance && defender.Team == MonoSingletonBreakable<BattleManager>.GetInstance.EnemyTeam)
		{
			// The defender's slot in the formation is the key into that phase's material split.
			int formationIndex = defender.Team.Formation.IndexOf(defender);
			List<string> matList = null;

			Dictionary<int, List<string>> matPerPhase;
			if (matDic.TryGetValue(NBSM.mEnemyPhase, out matPerPhase))
			{
				matPerPhase.TryGetValue(formationIndex, out matList);
			}

			if (matList != null)
			{
				// One box is spawned for each material in the slot. A material equal to the
				// holder's target item gets the highlighted variant.
				for (int i = 0; i < matList.Count; i++)
				{
					if ((Singleton<TargetItemHolder>.GetInstance.TargetItem != null) && (Singleton<TargetItemHolder>.GetInstance.TargetItem == matList[i]))
					{
						if (isNormalBox(matList[i]))
						{
							StartCoroutine(BoxAnimation(defender, BoxType.highlightNormal));
						}
						else
						{
							StartCoroutine(BoxAnimation(defender, BoxType.highlightRare));
						}
					}
					else
					{
						if (isNormalBox(matList[i]))
						{
							StartCoroutine(BoxAnimation(defender, BoxType.normal));
						}
						else
						{
							StartCoroutine(BoxAnimation(defender, BoxType.rare));
						}
					}
				}
			}
		}
	}

	public override IEnumerator ShowResult(LitJson.JsonData data, Action onFinish)
	{
		waitResponse = true;

		JsonData request = new JsonData();
		request["stage"] = int.Parse(mStageID);
		request["battle_result"] = data["battle_result"];
		if (data.HasField("clear_rank"))
		{
			request["clear_rank"] = data["clear_rank"];
		}
		else
		{
			request["clear_rank"] = 0;
		}
		// Dead count is read now, before the server responds.
		request["dead_count"] = MonoSingletonBreakable<BattleManager>.GetInstance.PlayerTeam.GetDeadCount;

		// Experience and level are captured before the request, because ResponseBattleResult
		// overwrites them with the server's values.
		int preExp = MonoSingletonWithCreate<PlayerContext>.GetInstance.Exp;
		int preLevel = MonoSingletonWithCreate<PlayerContext>.GetInstance.Level;

		// Stage ids starting with "4" use the scholar panel and those starting with "301" use the
		// gold panel; any other id uses the normal panel. For example, "30105" picks gold and
		// "41002" picks scholar. The "4" test comes first.
		if (mStageID.Substring(0, 1) == "4")
		{
			scholarResultUI.BeforeResultProtocoll(mStageID);
		}
		else if (mStageID.Substring(0, 3) == "301")
		{
			goldResultUI.BeforeResultProtocoll(mStageID);
		}
		else
		{
			resultUI.BeforeResultProtocoll(mStageID);
		}
		MonoSingletonWithCreate<NetworkManager>.GetInstance.RequestProtocol2("battle_result", request, ResponseBattleResult, OnFailed, true, true);

		// Either ResponseBattleResult or OnFailed clears waitResponse, so the loop ends on success
		// or failure.
		while (waitResponse)
		{
			yield return null;
		}

		// Without a server response there is no result data to show, so the flow moves on.
		if (!requestSucced)
		{
			if (onFinish != null)
			{
				onFinish();
			}
			yield break;
		}

		// The result panel waits until any level-up popup is gone.
		while (MonoSingleton<PopupGenerator>.GetInstance.showingLvUp)
		{
			yield return null;
		}

		if (mStageID.Substring(0, 1) == "4")
		{
			scholarResultUI.gameObject.SetActive(true);
		}
		else if (mStageID.Substring(0, 3) == "301")
		{
			goldResultUI.gameObject.SetActive(true);
		}
		else
		{
			resultUI.gameObject.SetActive(true);
		}

		// A battle_result of 1 counts as a win; any other value shows the loss screen.
		if ((int)data["battle_result"] == 1)
		{
			if (mStageID.Substring(0, 1) == "4")
			{
				scholarResultUI.OnWin(mStageID, responseData, preExp, preLevel, onFinish);
			}
			else if (mStageID.Substring(0, 3) == "301")
			{
				goldResultUI.OnWin(mStageID, responseData, preExp, preLevel, onFinish);
			}
			else
			{
				resultUI.OnWin(mStageID, responseData, preExp, preLevel, onFinish);
			}
		}
		else
		{
			if (mStageID.Substring(0, 1) == "4")
			{
				scholarResultUI.OnLose(mStageID, onFinish);
			}
			else if (mStageID.Substring(0, 3) == "301")
			{
				goldResultUI.OnLose(mStageID, onFinish);
			}
			else
			{
				resultUI.OnLose(mStageID, onFinish);
			}
		}
	}

	private void ResponseBattleResult(JsonData data)
	{
		// responseData is stored before the flags are set, so ShowResult reads it only after
		// waitResponse is cleared.
		responseData = data;
		requestSucced = true;
		waitResponse = false;

		// Entrance and completion limits may arrive for the stage, for the stage type, or both;
		// each one present is applied.
		if (data.HasField("stage_limit"))
		{
			if (data.GetField("stage_limit").HasField("entrance"))
			{
				MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateEntaranceLimit(data.GetField("stage_limit").GetField("entrance"));
			}
			if (data.GetField("stage_limit").HasField("complete"))
			{
				MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateCompleteLimit(data.GetField("stage_limit").GetField("complete"));
			}
		}
		if (data.HasField("stage_type_limit"))
		{
			if (data.GetField("stage_type_limit").HasField("entrance"))
			{
				MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateEntaranceLimit(data.GetField("stage_type_limit").GetField("entrance"));
			}
			if (data.GetField("stage_type_limit").HasField("complete"))
			{
				MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateCompleteLimit(data.GetField("stage_type_limit").GetField("complete"));
			}
		}

		if (data.HasField("account_lv"))
		{
			MonoSingletonWithCreate<PlayerContext>.GetInstance.Level = (int)data.GetField("account_lv");
		}

		if (data.HasField("account_exp"))
		{
			MonoSingletonWithCreate<PlayerContext>.GetInstance.Exp = (int)data.GetField("account_exp");
		}

		if (data.HasField("reward") && data["reward"].HasField("gold"))
		{
			JsonData gold = data["reward"]["gold"];

			if (gold != null)
			{
				Singleton<GoogleAnalyticsLog>.GetInstance.EarnGoldInStage(mStageID, (int)gold);
			}
		}

		// The last stage is recorded whether any of the fields above were present or not.
		MonoSingletonWithCreate<PlayRecords>.GetInstance.UpdateLastStage(mStageID);
	}

	private void OnFailed(string msg)
	{
		requestSucced = false;
		waitResponse = false;
		Debug.Log(msg);
	}

	public void GoldAcquired(int enemyPhase)
	{
		try
		{
			// Reads this phase's Gold from the stage table's Sector list, indexed from zero. Any
			// failure here, such as a missing field or an index out of range, skips the animation
			// without an error.
			int reward = (int)Singleton<StageBaseInfo>.GetInstance.GetJsonData().GetField(mStageID).GetField("Sector")[enemyPhase].GetField("Gold");
			StartCoroutine(GoldUpAni(reward));
		}
		catch
		{ }
	}

	IEnumerator GoldUpAni(int amount)
	{
		// The label text must parse as an integer; InitReward sets it to "0".
		int startAmount = int.Parse(goldLabel.text);
		float elapse = 0;
		while (elapse < 1.0f)
		{
			elapse += Time.deltaTime;
			// The count rises over about one second of scaled time. From 100 adding 50, it shows
			// 125 at elapse 0.5.
			goldLabel.text = (startAmount + Mathf.FloorToInt(amount * elapse)).ToString();
			yield return null;
		}
		// The last frame can overshoot past elapse 1, so the exact total is written at the end.
		goldLabel.text = (startAmount + amount).ToString();
	}

	private void InitReward(List<string> matIds)
	{
		boxDic = new Dictionary<BattleCharacter, List<GameObject>>();

		matDic = new Dictionary<int, Dictionary<int, List<string>>>();

		// One matDic entry is made per sector before the null check, so OnDie lookups for any
		// phase find a dictionary.
		int phaseCount = Singleton<StageBaseInfo>.GetInstance.GetJsonData().GetField(mStageID).GetField("Sector").Count;

		for (int i = 0; i < phaseCount; i++)
		{
			matDic.Add(i, new Dictionary<int, List<string>>());
		}

		// With a null list, both the box and gold counters are hidden.
		if (matIds == null)
		{
			boxParent.gameObject.SetActive(false);
			goldLabel.transform.parent.gameObject.SetActive(false);
			return;
		}
		boxParent.gameObject.SetActive(true);
		goldLabel.transform.parent.gameObject.SetActive(true);

		highlightreward.SetActive(false);

		rewardLabel.text = "0";
		goldLabel.text = "0";

		List<int> matPatition = new List<int>();

		// Each phase's share is weighted by the first value of its enemy status change.
		List<float> statusChanges = new List<float>();
		for (int i = 0; i < phaseCount; i++)
		{
			statusChanges.Add(Singleton<StageBaseInfo>.GetInstance.GetEnemyStatusChange(mStageID, i)[0]);
		}

		float statusChangesSum = 0;
		statusChanges.ForEach((s) =>
			{
				statusChangesSum += s;
			});

		int amountSum = 0;
		// Every phase except the last gets the floor of its share, and the last takes the rest, so
		// the total equals matIds.Count. For example, weights 1, 1, 2 with 10 items give 2, 2 and
		// 6.
		for (int i = 0; i < phaseCount - 1; i++)
		{
			matPatition.Add(Mathf.FloorToInt((statusChanges[i] / statusChangesSum) * matIds.Count));
			amountSum += matPatition[i];
		}
		matPatition.Add(matIds.Count - amountSum);

		int matIndex = 0;

		for (int k = 0; k < phaseCount; k++)
		{
			int monsterCount = Singleton<StageBaseInfo>.GetInstance.GetJsonData().GetField(mStageID).GetField("Sector")[k].GetField("Monster").Count;

			for (int i = 0; i < matPatition[k]; i++)
			{
				// Range with int bounds excludes the upper bound, so place runs from 0 to
				// monsterCount-1. A slot may get several materials or none.
				int place = UnityEngine.Random.Range(0, monsterCount);

				if (!matDic[k].ContainsKey(place))
				{
					matDic[k].Add(place, new List<string>());
				}

				// matIndex walks the shuffled list once, in order, across all phases.
				matDic[k][place].Add(matIds[matIndex]);
				matIndex++;
			}
		}
	}

	IEnumerator BoxAnimation(BattleCharacter defender, BoxType boxType)
	{
		GameObject go = IntantiateReward(defender, boxType);

		// The box is registered before it animates, so Ending sees it as pending.
		if (!boxDic.ContainsKey(defender))
		{
			boxDic.Add(defender, new List<GameObject>());
		}
		boxDic[defender].Add(go);

		go.SetActive(true);
		// The box's position among that defender's active boxes is passed so that boxes from the
		// same death can be told apart.
		yield return StartCoroutine(go.GetComponent<RewardBox>().StartAnimation(defender, boxDic[defender].Count - 1, normalBox.transform));

		if (boxType == BoxType.highlightNormal || boxType == BoxType.highlightRare)
		{
			highlightreward.SetActive(true);
		}

		boxDic[defender].Remove(go);
		// The key is removed once its list is empty so that boxDic.Count can reach zero.
		if (boxDic[defender].Count == 0)
		{
			boxDic.Remove(defender);
		}
		go.SetActive(false);

		// The counter goes up only after the box's animation ends.
		rewardLabel.text = (int.Parse(rewardLabel.text) + 1).ToString();

		GameObject.Destroy(go);
	}



	private bool isNormalBox(string id)
	{
		// Characters 3 to 4 equal to "03" always give a normal box. Only "01" goes on to check the
		// digit at 5 (rare) against the digit at 2 (grade).
		string str = id.Substring(3, 2);

		if (str == "03")
		{
			return true;
		}

		if (str == "01")
		{
			int rare = int.Parse(id.Substring(5, 1));
			int grade = int.Parse(id.Substring(2, 1));
			// Rare values 1 to 3 give a normal box when grade is 3 or less; values 4 to 6 allow
			// grade up to 5. Any other value gives a rare box. For example, rare 5 with grade 4 is
			// normal.
			switch (rare)
			{
				case 1:
					if (grade <= 3)
					{
						return true;
					}
					return false;

				case 2:
					if (grade <= 3)
					{
						return true;
					}
					return false;

				case 3:
					if (grade <= 3)
					{
						return true;
					}
					return false;

				case 4:
					if (grade <= 5)
					{
						return true;
					}
					return false;

				case 5:
					if (grade <= 5)
					{
						return true;
					}
					return false;

				case 6:
					if (grade <= 5)
					{
						return true;
					}
					return false;
			}
		}
		return false;
	}

	private GameObject IntantiateReward(BattleCharacter bc, BoxType boxType)
	{
		GameObject go = null;
		switch (boxType)
		{
			case BoxType.normal:
				go = Instantiate(normalBox, Vector3.zero, Quaternion.identity) as GameObject;
				break;

			case BoxType.rare:
				go = Instantiate(rareBox, Vector3.zero, Quaternion.identity) as GameObject;
				break;

			case BoxType.highlightNormal:
				go = Instantiate(highLightNoramlBox, Vector3.zero, Quaternion.identity) as GameObject;
				break;

			case BoxType.highlightRare:
				go = Instantiate(highLightRareBox, Vector3.zero, Quaternion.identity) as GameObject;
				break;
		}

		// SetParent keeps the world transform by default, so the scale is reset to one under
		// boxParent.
		go.transform.SetParent(boxParent);
		go.transform.localScale = Vector3.one;

		return go;
	}

	private void InitPhaseObject(int totalPhase)
	{
		for (int i = 0; i < phaseObjects.Length; i++)
		{
			// There is one marker per phase and one line fewer than markers; 3 phases show 3
			// markers and 2 lines.
			phaseObjects[i].SetActive(i < totalPhase);
		}

		phaseGrid.repositionNow = true;
		// The gauge and icon need the grid's final marker positions, so they are placed in the
		// reposition callback.
		phaseGrid.onReposition += OnReposition;

		for (int i = 0; i < phaseLines.Length; i++)
		{
			phaseLines[i].SetActive(i < (totalPhase - 1));
		}
		phaseLineGrid.repositionNow = true;
	}

	private void OnReposition()
	{
		gageSize = 0;
		phaseGage.transform.localPosition = phaseObjects[0].transform.localPosition + new Vector3(0, 1f, 0);
		phaseGage.width = 0;

		phaseIcon.localPosition = phaseObjects[0].transform.localPosition;

		// The handler unsubscribes itself, so it runs for the first reposition only.
		phaseGrid.onReposition -= OnReposition;
	}

	private IEnumerator PhaseAni(int currentPhase)
	{
		float time = 0;
		Vector3 startPos = phaseIcon.localPosition;
		Vector3 targetPos = phaseObjects[currentPhase].transform.localPosition;
		Vector3 totalAmount = targetPos - phaseObjects[0].transform.localPosition;
		Vector3 stepAmount = targetPos - phaseIcon.localPosition;

		float prev = 0;
		while (true)
		{
			// Unscaled time keeps the icon moving even when game speed is 0.
			time += Time.unscaledDeltaTime;

			if (time >= PhaseMoveDuration)
			{
				phaseIcon.localPosition = targetPos;
				// At the end the width snaps to the full distance from the first marker to the
				// target.
				gageSize = totalAmount.x;
				phaseGage.width = (int)gageSize;
				yield break;
			}
			phaseIcon.localPosition = startPos + ((stepAmount) * time / PhaseMoveDuration);
			// Only the x progress gained since last frame is added. From x 0 to 200 over 1 s, the
			// gauge is about 100 wide at 0.5 s.
			gageSize += (stepAmount.x * time / PhaseMoveDuration) - prev;
			phaseGage.width = (int)gageSize;
			prev = (stepAmount.x * time / PhaseMoveDuration);

			yield return new WaitForEndOfFrame();
		}
	}

	private IEnumerator ShowStageName()
	{
		if (StageNameLabel != null)
		{
			string stageId = MonoSingletonBreakable<BattleManager>.GetInstance.StageId;

			// Only stage ids starting with "1" or "2" show their name, for 2 s of battle time;
			// others return at once.
			if (stageId.Substring(0, 1) == "1" || stageId.Substring(0, 1) == "2")
			{
				StageNameLabel.SetTextByKey(Singleton<StageBaseInfo>.GetInstance.GetName(stageId));
				StageName.SetActive(true);

				yield return StartCoroutine(MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.WaitForSeconds(2f));

				StageName.SetActive(false);
			}
		}
	}
}
