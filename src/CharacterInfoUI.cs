/*
 * Shows a friendly hero's icon, health bar and ultimate gauge, and lets a short tap cast the
 * ultimate. InitCharacterUI binds the character and finds its ultimate skill. Update then
 * refreshes the bars each frame and toggles the "ultimate ready" object. OnPress starts
 * PressCheck, which casts only when the press is released quickly.
 */
using DarkTonic.MasterAudio;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CharacterInfoUI : MonoBehaviour
{
	[SerializeField]
	private HeroIconBox HeroIcon;

	[SerializeField]
	private UIProgressBar HeroHp;

	[SerializeField]
	private UIProgressBar UltimateGauge;

	[SerializeField]
	private GameObject UltimateOnGO;

	private bool isInitialized;

	private bool isDead;

	private bool hasUltimateSkill;

	public BattleCharacter bc;

	private BattleCharacterSkillInst ultimateSkill;

	/// <summary>
	/// Neither coworkSkill nor singleSkill is read by the code in this class.
	/// </summary>
	private bool coworkSkill = true;

	private bool singleSkill;

	private bool pressing;

	/// <summary>
	/// Tap threshold in unscaled seconds, so slow-motion or pause does not lengthen it.
	/// </summary>
	private float clickDuration = 0.2f;

	private bool playSound = true;

	private Action castSkill;

	private void Awake()
	{
		this.castSkill = new Action(this.CastSkill);
	}

	/// <summary>
	/// Every press starts a new PressCheck coroutine. Only a release sets pressing back to false.
	/// </summary>
	private void OnPress(bool isPressed)
	{
		if (isPressed)
		{
			this.pressing = true;
			base.StartCoroutine("PressCheck");
		}
		else
		{
			this.pressing = false;
		}
	}

	/// <summary>
	/// A release within 0.2 seconds casts. A press held longer lets the loop run out without
	/// casting. Time is counted from unscaled frame deltas.
	/// </summary>
	private IEnumerator PressCheck()
	{
		float time = 0f;
		while (time < this.clickDuration)
		{
			if (this.pressing)
			{
				time += Time.unscaledDeltaTime;
				yield return new WaitForEndOfFrame();
			}
			else
			{
				this.CastSkill();
				yield break;
			}
		}
		yield break;
	}

	/// <summary>
	/// Casts only when IsSkillCastable reports Enable. A successful cast also clears playSound.
	/// </summary>
	private void CastSkill()
	{
		if (this.bc.Skills.IsSkillCastable(this.ultimateSkill) == IsSkillCastableResult.Enable)
		{
			this.playSound = false;
			this.bc.Skills.Cast(this.ultimateSkill);
		}
	}

	private void Update()
	{
		// Does nothing before InitCharacterUI has succeeded, or while the character has no state
		// machine.
		if (this.isInitialized && !(this.bc.sm == null))
		{
			this.HeroHp.value = this.bc.Stat.Hp.Value() / this.bc.Stat.MaxHp.Value();
			if (this.hasUltimateSkill)
			{
				this.UltimateGauge.value = this.ultimateSkill.TimerTick / this.ultimateSkill.Data.Trigger.Condition.onTimer.Length;
				// A dead or corpse character never shows the ready object, even with a full gauge.
				if (this.bc.sm.IsStateOf(BattleCharacterSM.State.Dead) || this.bc.sm.IsStateOf(BattleCharacterSM.State.Corpse))
				{
					this.UltimateOnGO.SetActive(false);
				}
				else if (!this.UltimateOnGO.activeSelf && this.UltimateGauge.value >= 1f)
				{
					if (this.playSound)
					{
						MasterAudio.PlaySound("battle_full_mana", 1f, null, 0f, null, false, false);
						this.playSound = false;
					}
					this.UltimateOnGO.SetActive(true);
				}
				else if (this.UltimateOnGO.activeSelf && this.UltimateGauge.value < 1f)
				{
					this.UltimateOnGO.SetActive(false);
				}
			}
		}
	}

	public void InitCharacterUI(BattleCharacter _bc)
	{
		if (_bc != null)
		{
			this.bc = _bc;
			// The first skill of ultimate type is used. Without one, the gauge and ready object
			// are hidden and Update skips the gauge logic.
			this.ultimateSkill = this.bc.Skills.Items.Find((BattleCharacterSkillInst s) => s.Data.SkillType == BattleCharacterSM.State.UltimateSkill);
			if (this.ultimateSkill != null)
			{
				this.hasUltimateSkill = true;
				this.UltimateGauge.gameObject.SetActive(true);
			}
			else
			{
				this.hasUltimateSkill = false;
				this.UltimateOnGO.SetActive(false);
				this.UltimateGauge.gameObject.SetActive(false);
			}
			this.HeroIcon.SetHeroIcon(_bc.heroInfo, new List<HeroIconBox.IconBoxOption>
			{
				HeroIconBox.IconBoxOption.basic,
				HeroIconBox.IconBoxOption.element,
				HeroIconBox.IconBoxOption.evol,
				HeroIconBox.IconBoxOption.level,
				HeroIconBox.IconBoxOption.equip
			});
			this.isInitialized = true;
			base.gameObject.SetActive(true);
		}
		else
		{
			// On null the widget is hidden and isInitialized keeps its previous value.
			base.gameObject.SetActive(false);
		}
	}
}
