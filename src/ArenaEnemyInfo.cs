/*
 * Shows one enemy's hero icon, health bar and ultimate-skill gauge. SetInfo binds a
 * BattleCharacter, or hides the panel when given null. Update reads that character's stats every
 * frame while one is bound. Clear drops the binding and releases the icon, after which Update does
 * nothing.
 */
using DarkTonic.MasterAudio;
using System.Collections.Generic;
using UnityEngine;

public class ArenaEnemyInfo : MonoBehaviour
{
	[SerializeField]
	private HeroIconBox icon;

	[SerializeField]
	private UIProgressBar hp;

	[SerializeField]
	private UIProgressBar mana;

	private BattleCharacter mBc;

	private BattleCharacterSkillInst ultimateSkill;

	public void SetInfo(BattleCharacter bc)
	{
		if (bc == null)
		{
			base.gameObject.SetActive(false);
			return;
		}
		base.gameObject.SetActive(true);
		this.mBc = bc;
		this.icon.SetHeroIcon(bc.heroInfo, new List<HeroIconBox.IconBoxOption>
		{
			HeroIconBox.IconBoxOption.basic,
			HeroIconBox.IconBoxOption.evol,
			HeroIconBox.IconBoxOption.equip,
			HeroIconBox.IconBoxOption.level
		});
		// Takes the first skill whose type is the ultimate-skill state. When there is none, the
		// mana bar is hidden and Update never touches it.
		this.ultimateSkill = bc.Skills.Items.Find((BattleCharacterSkillInst s) => s.Data.SkillType == BattleCharacterSM.State.UltimateSkill);
		this.mana.gameObject.SetActive(this.ultimateSkill != null);
	}

	public void Clear()
	{
		this.mBc = null;
		this.ultimateSkill = null;
		this.icon.ReleaseIcon();
	}

	private void Update()
	{
		if (this.mBc != null)
		{
			// Health fill is current Hp over MaxHp, so 300 of 1200 shows a quarter bar.
			this.hp.value = this.mBc.Stat.Hp.Value() / this.mBc.Stat.MaxHp.Value();
			if (this.ultimateSkill != null)
			{
				// Gauge fill is the ratio of the skill's TimerTick to its trigger's onTimer
				// Length.
				this.mana.value = this.ultimateSkill.TimerTick / this.ultimateSkill.Data.Trigger.Condition.onTimer.Length;
			}
		}
	}
}
