/*
 * Abstract base for the battle screen UI. Subclasses supply the loading, timer, opening,
 * phase-end, ending and result screens. This class handles the shared parts: per-character damage
 * bars, pooled floating numbers and buff text, skill-name popups and the auto-skill toggle.
 * OnPhaseStart must run before damage, buff or death events, because it rebuilds the
 * character-to-bar map those events look up. Floating fonts are taken from FontPool and tracked in
 * WaitForRelease until ReleaseObj returns them at the end of their scale animation.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TELRIVIO;
using LitJson;

public abstract class BattleUIInterface : MonoBehaviour
{
	/// <summary>
	/// PlayerPrefs key holding the auto button state from before its last click.
	/// </summary>
	private const string lastAutoKey = "auto_active";
	public Camera uiCamera;
	[SerializeField]
	private List<DamageBarUI> damageBars;
	/// <summary>
	/// Rebuilt on every phase start, so it only maps characters of the current phases.
	/// </summary>
	public Dictionary<BattleCharacter, DamageBarUI> bcToDamageBar;
	/// <summary>
	/// Fonts still owned by this UI; ReleaseObj returns one to the pool only if it is still listed
	/// here.
	/// </summary>
	private List<FontObject> WaitForRelease = new List<FontObject>();
	
	[SerializeField]
	private Vector3 fontOffset;
	[SerializeField]
	private Vector3 fontRange;
	/// <summary>
	/// Together with the angles, this sets how far damage numbers fly from the character's top.
	/// </summary>
	[SerializeField]
	private Vector3 buffFontOffset = new Vector3(0, 50, 0);
	[SerializeField]
	private float minAngle;
	[SerializeField]
	private float maxAngle;
	
	[SerializeField]
	private GameObject[] castSkillUIs;
	[SerializeField] 
	private float CastSkillUIShowTime = 1f; 
	
	[SerializeField] 
	private GameObject AutoBtnRoot;
	
	[SerializeField] 
	private GameObject AutoBtnOn;
	
	[SerializeField] 
	private GameObject AutoBtnOff;
	
	[SerializeField] 
	private UIButton AutoBtn;
	
	/// <summary>
	/// Mirrors the shown auto state and the team's CastUltimateSkillAutomatically flag.
	/// </summary>
	protected bool isAutoBtnOn;
	
	public enum FontType
	{
		damage,
		critical,
		sheild,
		heal,
		buff,
		rival
	}

	public abstract void ShowLoading();
	public abstract void DropLoading();
	
	public abstract void InitTimer(float initSec);
	public abstract void UpdateTimer(float totalSec, bool countDown);
	
	// 시작할 때 연출.
	public abstract IEnumerator Opening(float speed);
	public abstract void InitBattleUI(List<BattleCharacter> player, List<BattleCharacter> enemy);
	public abstract IEnumerator OnPhaseEndWithWin(int currentEnemyPhase);
	public abstract IEnumerator OnPhaseEndWithLose(int currentPlayerPhase);
	public abstract IEnumerator Ending(float speed = 1f);
	
	// 결과화면
	public abstract IEnumerator ShowResult(JsonData data, System.Action onFinish);
	
	/// <summary>
	/// Subclass overrides should keep creating the map; OnPhaseStart only recreates it with a log
	/// message if it is missing.
	/// </summary>
	public virtual void Initialize(string stageID, List<List<CommonHeroInfo>> playerData, List<List<CommonHeroInfo>> enemyData, BattleStateInterface battleState, JsonData extraData)
	{
		bcToDamageBar = new Dictionary<BattleCharacter, DamageBarUI>();
	}

	/// <summary>
	/// 이전 Auto버튼 상태값.
	/// </summary>
	public bool lastAutoActive
	{
		// Defaults to false when nothing is stored. A click stores the state before toggling, so a
		// stored 0 means auto ended up on, which reads as true.
		get { return PlayerPrefs.GetInt(lastAutoKey, 1) == 0; }
	}
	/// <summary>
	/// Auto버튼 표시 여부 and 상태값.
	/// </summary>
	public virtual void SetAutoBtn(bool available, bool on, bool changable)
	{
		// When unavailable, only the root is hidden and the state and team flag stay as they were.
		AutoBtnRoot.SetActive(available);
		if (available)
		{
			AutoBtnOn.SetActive(on);
			AutoBtnOff.SetActive(!on);

			isAutoBtnOn = on;
			BattleManager.GetInstance.PlayerTeam.CastUltimateSkillAutomatically = isAutoBtnOn;

			if (changable)
			{
				// Replaces every click handler with this one, bound by method name; when changable
				// is false the existing handlers are kept.
				AutoBtn.onClick = new List<EventDelegate>
				{
					new EventDelegate(this, "OnAutoBtnClick")
				};
			}
		}
	}

	protected virtual void OnAutoBtnClick()
	{
		// Saves the state before the toggle; see lastAutoActive for how it is read back.
		PlayerPrefs.SetInt(lastAutoKey, isAutoBtnOn ? 1 : 0);
		if (BattleManager.GetInstance.PlayerTeam != null)
		{
			BattleManager.GetInstance.PlayerTeam.CastUltimateSkillAutomatically = !isAutoBtnOn;
		}
		SetAutoBtn(true, !isAutoBtnOn, true);
	}

	public virtual IEnumerator OnPhaseStart(int playerPhase, int enemyPhase)
	{
		if (bcToDamageBar == null)
		{
			bcToDamageBar = new Dictionary<BattleCharacter, DamageBarUI>();
			Debug.Log("bcToDamager should initialized on Initilalize()");
		}
		// Hides every bar first, so bars left over from a larger earlier phase stay hidden.
		bcToDamageBar.Clear();

		for (int i = 0; i < damageBars.Count; ++i)
			damageBars[i].gameObject.SetActive(false);

		// Checked before cloning, since damageBars[0] is the template.
		if (damageBars.Count == 0)
		{
			Debug.LogError("DamageBar is Empty");
			yield break;
		}

		if (BattleManager.GetInstance.PlayerTeam == null)
		{
			Debug.LogError("Player Team must setted before strat phase");
			yield break;
		}
		if (BattleManager.GetInstance.EnemyTeam == null)
		{
			Debug.LogError("Enemy Team must setted before strat phase");
			yield break;
		}

		var p = BattleManager.GetInstance.PlayerTeam.Phases[playerPhase];
		var e = BattleManager.GetInstance.EnemyTeam.Phases[enemyPhase];

		// Clones the template until there is one bar per combatant, e.g. 3 players + 4 enemies
		// with 5 bars adds 2 clones.
		if (damageBars.Count < p.Count + e.Count)
		{
			while (damageBars.Count < p.Count + e.Count)
			{
				var go = Instantiate(damageBars[0].gameObject, Vector3.zero, Quaternion.identity) as GameObject;
				go.transform.parent = damageBars[0].transform.parent;
				go.transform.localScale = damageBars[0].transform.localScale;
				damageBars.Add(go.GetComponent<DamageBarUI>());
			}
		}

		for (int i = 0; i < p.Count; ++i)
		{
			// Dictionary.Add throws if the same character appears twice in the player and enemy
			// lists.
			bcToDamageBar.Add(p[i], damageBars[i]);
			damageBars[i].InitDamageBar(p[i], true);
		}

		for (int i = 0; i < e.Count; ++i)
		{
			// Enemy bars follow the player bars, e.g. with 3 players the first enemy gets bar 3.
			bcToDamageBar.Add(e[i], damageBars[p.Count + i]);
			damageBars[p.Count + i].InitDamageBar(e[i], false);
		}
	}

	public virtual IEnumerator OnDie(BattleCharacter defender, float delay = 0f)
	{
		if (defender == null)
		{
			Debug.LogError("OnDie: defender == null");
			yield break;
		}
		// Ends the bar's phase display and clears its buffs; unmapped defenders are only logged.
		if (bcToDamageBar.ContainsKey(defender))
		{
			bcToDamageBar[defender].OnPhaseEnd();
		}
		else
		{
			Debug.LogError("OnDie: bcToDamageBar.ContainsKey (defender) == false");
		}
		
		if (bcToDamageBar.ContainsKey(defender))
		{
			bcToDamageBar[defender].ResetBuffs();
		}
		else
		{
			Debug.LogError("OnDie: bcToDamageBar.ContainsKey (defender) == false");
		}
		yield break;
	}

	public virtual void CastSkill(BattleCharacter bc, IOSkillInfo.Skill skill) 
	{
		string name = Singleton<TELRIVIO.Locale>.GetInstance.GetValue(skill.Name);

		var ui = GetAvailableSkillCastUI();
		if (ui == null)
		{
			Debug.LogError("Not enough skill cast ui");
			return;
		}
		
		ui.SetActive(true);
		
		var label = ui.transform.Find("Label").GetComponent<UILabel>();
		label.text = name;
		label.AssumeNaturalSize();
		// Sizes the background to the text plus 124 units of padding, e.g. label width 200 gives
		// 324.
		var width = label.width+124;
		
		var bg = ui.transform.Find("Sprite").GetComponent<UISprite>();
		bg.width = Mathf.Max(124, width);
		
		// Parameters are passed as an object array that SkillCastUI casts back to its types.
		StartCoroutine(SkillCastUI(new object[]{ui, bc}));
	}

	protected virtual GameObject GetAvailableSkillCastUI()
	{
		for (int i = 0; i < castSkillUIs.Length; ++i)
		{
			if (castSkillUIs[i].activeSelf == false)
			{
				return castSkillUIs[i];
			}
		}

		return null;
	}

	protected virtual IEnumerator SkillCastUI(object[] param) 
	{
		var ui = (GameObject)param[0];
		var bc = (BattleCharacter)param[1];
		
		Vector3 offset = Vector3.zero;
		
		float time = 0f;
		// Advances by the battle time scale's delta, so battle speed changes also change how long
		// the popup shows. Deactivating it at the end frees the slot for GetAvailableSkillCastUI.
		while (time < CastSkillUIShowTime)
		{
			time += BattleTimeScaleManager.GetInstance.deltaTime;
			SetPosToNGUILocalPos(ui.transform, bc.Root, uiCamera, offset);
			yield return null;
		}
		
		ui.SetActive(false);
	}
	
	public virtual void OnDamage(BattleCharacter defender, BattleDamageResult result)
	{
		if (result == null)
			return;

		FontType fontType;

		string dmg = string.Empty;
		// Cases are checked in order, so negative damage is shown as healing even if it is also
		// critical. Values are floored, e.g. -12.7 shows "12".
		if (result.Damage < 0)
		{
			fontType = FontType.heal;

			dmg = Mathf.FloorToInt(-result.Damage).ToString();
		}
		else if (result.IsCritical)
		{
			fontType = FontType.critical;

			dmg = Mathf.FloorToInt(result.Damage).ToString();
		}
		else if (result.IsEvaded)
		{
			fontType = FontType.damage;
		}
		else if (result.IsMissed)
		{
			fontType = FontType.damage;
		}
		else if(result.IsAbsorb)
		{
			fontType = FontType.sheild;
			dmg = Mathf.FloorToInt(result.Absorb).ToString();
		}
        else if (result.rivalType != 0)
        {
            fontType = FontType.rival;
            dmg = Mathf.FloorToInt(result.Damage).ToString();
        }
		else 
		{
			fontType = FontType.damage;

			dmg = Mathf.FloorToInt(result.Damage).ToString();
		}

		var font = MonoSingletonBreakable<FontPool>.GetInstance.GetFontObject(fontType);
		font.objGO.SetActive(true);

		if (result.IsEvaded)
		{
			var data = font.objSprite.atlas.GetSprite("Miss");
			if (data == null)
				return;

			font.objSprite.spriteName = data.name;
			font.objSprite.width = data.width;
			font.objSprite.height = data.height;
			font.objAlphaAni.targetObj = font.objSprite;
			font.objLabel.gameObject.SetActive(false);
			font.objSprite.gameObject.SetActive(true);
		}
		else if (result.IsMissed)
		{
			var data = font.objSprite.atlas.GetSprite("Miss");
			if (data == null)
				return;

			font.objSprite.spriteName = data.name;
			font.objSprite.width = data.width;
			font.objSprite.height = data.height;
			font.objAlphaAni.targetObj = font.objSprite;
			font.objLabel.gameObject.SetActive(false);
			font.objSprite.gameObject.SetActive(true);
		}
		else
		{
			font.objLabel.text = dmg;
			font.objLabel.gameObject.SetActive(true);
			// Only numeric results reach the damage bar; evades and misses do not.
			if (font.objSprite != null)
				font.objSprite.gameObject.SetActive(false);
			// The fade animation targets whichever widget is visible, the label here or the sprite
			// above.
			font.objAlphaAni.targetObj = font.objLabel;

			if (bcToDamageBar.ContainsKey(defender))
			{
				bcToDamageBar[defender].OnDamage(result);
			}
		}
		 
		font.objAlphaAni.StartAnimation();
		font.objScaleAni.StartAnimation();

		// Registered before starting the release coroutine, so that ReleaseObj finds it in the
		// list when it finishes.
		WaitForRelease.Add(font);
		StartCoroutine(ReleaseObj(font, defender));
	}

	public virtual void OnBuff(BattleCharacter defender, BattleIndicatorDescription desc)
	{
		if (string.IsNullOrEmpty(desc.Desc))
			return;

		var font = MonoSingletonBreakable<FontPool>.GetInstance.GetFontObject(FontType.buff);
		font.objGO.SetActive(true);
		// The buff description is used directly as a sprite name in the font atlas; if the sprite
		// is missing, the font is hidden again and nothing is shown.
		var data = font.objSprite.atlas.GetSprite(desc.Desc);
		if (data == null)
		{
			font.objGO.SetActive(false);
			Debug.LogWarningFormat("no sprite data for {0}", desc.Desc);
			return;
		}

		font.objSprite.spriteName = data.name;
		font.objSprite.width = data.width;
		font.objSprite.height = data.height;

		font.objAlphaAni.StartAnimation();
		font.objScaleAni.StartAnimation();

		WaitForRelease.Add(font);
		StartCoroutine(ReleaseObj(font, defender));
	}

	public virtual void AddBuffIcon(BattleCharacter defender, BattleCharacter caster, BattleCharacterSM.State skillType)
	{
		var battleSkillType = 0;

		// Maps the skill state to slot 0 to 3; other states add no icon.
		switch(skillType)
		{
			case BattleCharacterSM.State.UltimateSkill : battleSkillType = 0; break;
			case BattleCharacterSM.State.AutoSkill1 : battleSkillType = 1; break;
			case BattleCharacterSM.State.AutoSkill2: battleSkillType = 2; break;
			case BattleCharacterSM.State.AutoSkill3 : battleSkillType = 3; break;
			default :
				return;
		}

		if (bcToDamageBar.ContainsKey(defender))
		{
			// The icon is keyed by caster id and slot, so RemoveBuffIcon must map states the same
			// way to find it.
			bcToDamageBar[defender].AddBuffIcon(caster.Id.ToString(), battleSkillType);
		}
	}

	public virtual void RemoveBuffIcon(BattleCharacter defender, BattleCharacter caster, BattleCharacterSM.State skillType)
	{
		var battleSkillType = 0;
		switch (skillType)
		{
			case BattleCharacterSM.State.UltimateSkill: battleSkillType = 0; break;
			case BattleCharacterSM.State.AutoSkill1: battleSkillType = 1; break;
			case BattleCharacterSM.State.AutoSkill2: battleSkillType = 2; break;
			case BattleCharacterSM.State.AutoSkill3: battleSkillType = 3; break;
			default:
				return;
		}

		if (bcToDamageBar.ContainsKey(defender))
		{
			bcToDamageBar[defender].RemoveBuffIcon(caster.Id.ToString(), battleSkillType);
		}
	}

	protected virtual IEnumerator ReleaseObj(FontObject obj, BattleCharacter defender)
	{
		if (obj.fontType == FontType.buff)
		{
			// Lifetime equals the time of the scale curve's last key. Unlike SkillCastUI, it uses
			// Time.deltaTime.
			var duration = obj.objScaleAni.curve.keys[obj.objScaleAni.curve.keys.Length - 1].time;
			var time = 0f;
			while (time < duration)
			{
				time += Time.deltaTime;
				// Buff text rises from the character's center by buffFontOffset scaled by the move
				// curve, e.g. (0,50,0) at value 0.5 gives 25 units up.
				SetPosToNGUILocalPos(obj.objTrans, defender.Center, uiCamera, buffFontOffset * obj.objMoveAni.curve.Evaluate(time));

				yield return null;
			}
		}
		else
		{
			SetPosToNGUILocalPos(obj.objTrans, defender.Top, uiCamera, Vector3.zero);
			Vector3 minPos = fontOffset;
			Vector3 baseVector = fontRange;
			float randomAngel = UnityEngine.Random.Range(minAngle, maxAngle);
			// Picks a random tilt between minAngle and maxAngle and mirrors it for the left-side
			// team, so numbers fly in opposite directions for the two sides.
			var baseQuaternion = Quaternion.Euler(0, 0, -randomAngel);
			if (defender.Team.LeftSide) 
			{
				baseQuaternion = Quaternion.Euler(0,0,randomAngel);
			}

			Vector3 maxPos = baseQuaternion * baseVector;

			var duration = obj.objScaleAni.curve.keys[obj.objScaleAni.curve.keys.Length - 1].time;
			var time = 0f;
			while (time < duration)
			{
				time += Time.deltaTime;
				// minPos already equals fontOffset, so the offset starts at twice fontOffset, e.g.
				// (0,20,0) gives (0,40,0) at curve value 0, and moves toward fontOffset plus the
				// rotated range.
				SetPosToNGUILocalPos(obj.objTrans, defender.Top, uiCamera, fontOffset + minPos + (maxPos - minPos) * obj.objMoveAni.curve.Evaluate(time));

				yield return null;
			}
		}

		if (WaitForRelease.Contains(obj))
		{
			WaitForRelease.Remove(obj);
			MonoSingletonBreakable<FontPool>.GetInstance.ReleaseFontObject(obj);
		}
	}

	public static void SetPosToNGUILocalPos(Transform objectToChange, Transform target, Camera _uiCamera, Vector3 offset)
	{
		// Projects the target through the main camera into viewport space, then back out through
		// the UI camera into UI world space.
		var viewPortPoint = Camera.main.WorldToViewportPoint(target.position);
		objectToChange.position = _uiCamera.ViewportToWorldPoint(viewPortPoint);
		var localPos = objectToChange.localPosition;
		// Rounds local x and y to whole units and flattens z before adding the offset, e.g.
		// (10.6,-3.2,5) becomes (11,-3,0).
		localPos.x = Mathf.RoundToInt(localPos.x);
		localPos.y = Mathf.RoundToInt(localPos.y);
		localPos.z = 0;
		objectToChange.localPosition = localPos + offset;
	}
}
