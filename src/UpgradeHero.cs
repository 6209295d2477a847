/*
 * Fills an upgrade result panel for one hero. SetPreStats and SetPostStats write the before and
 * after stat labels. SetSkill or SetNoSkill decides whether the skill tab shows and moves the stat
 * tab to match. SetAsEvol or SetAsPromote picks the title and which of the two tabs is visible.
 * The hero icon is released whenever the panel is disabled.
 */
using UnityEngine;
using System.Collections.Generic;

using TELRIVIO;

public class UpgradeHero : MonoBehaviour {
	[SerializeField]
	GameObject statTab;

	[SerializeField]
	GameObject skillTab;

	[SerializeField]
	Vector3 statPos;

	[SerializeField]
	Vector3 newStatPos;

	[SerializeField] SJLabel titleLabel;
	[SerializeField] GameObject evolTab;
	[SerializeField] GameObject[] stars;
	[SerializeField] UIGrid starGrid;

	[SerializeField] GameObject promoteTab;
	[SerializeField] SJLabel promoteLabel;
	
	[SerializeField] HeroIconBox heroIcon;
	
	[SerializeField] UILabel pre_AttackLabel, pre_DefenceLabel;
	[SerializeField] UILabel pre_HpLabel, pre_CriticalRateLabel;
	[SerializeField] UILabel pre_ExtraCriticalLabel, pre_EvasionLabel;
	
	[SerializeField] UILabel pre_EquipAttack, pre_EquipDefence, pre_EquipHp;
	[SerializeField] UILabel pre_EquipCiriticalRate, pre_EquipExtraCritical;
	[SerializeField] UILabel pre_EquipEvasion;
	
	[SerializeField] UILabel post_AttackLabel, post_DefenceLabel;
	[SerializeField] UILabel post_HpLabel, post_CriticalRateLabel;
	[SerializeField] UILabel post_ExtraCriticalLabel, post_EvasionLabel;

    [SerializeField]
	UITexture skillIcon;

	[SerializeField]
	SJLabel skillName;

	[SerializeField]
	SJLabel skillDesc;
	
	/// <summary>
	/// Sums every equipment piece's stats into one CommonStats. It then shows the hero's stats
	/// minus that sum as the base value, with the sum in brackets beside it. Rates are fractions
	/// shown as percent with one decimal: a CriticalRate of 0.25 with 0.05 from gear shows 20.0%
	/// and (+5.0).
	/// </summary>
	public void SetPreStats(CommonHeroInfo heroInfo) {
		CommonStats[] equip = HeroStatsCalculator.EquipStats(heroInfo.baseHeroInfo);
		CommonStats equipCommonStat = new CommonStats();
		for(int i=0; i<equip.Length; ++i) {
			equipCommonStat += equip[i];
		}
		
		// FloorToInt drops the fraction, so 120.9 attack minus 20.5 from gear shows 100.
		pre_AttackLabel.text = Mathf.FloorToInt(heroInfo.heroStats.Attack - equipCommonStat.Attack).ToString();
		pre_DefenceLabel.text = Mathf.FloorToInt(heroInfo.heroStats.Defence - equipCommonStat.Defence).ToString();
		pre_HpLabel.text = Mathf.FloorToInt(heroInfo.heroStats.Hp - equipCommonStat.Hp).ToString();
		pre_CriticalRateLabel.text = ((heroInfo.heroStats.CriticalRate - equipCommonStat.CriticalRate)*100f).ToString("0.0") + "%";
		pre_ExtraCriticalLabel.text = ((heroInfo.heroStats.ExtraCriticalDamage - equipCommonStat.ExtraCriticalDamage)*100f).ToString("0.0") + "%";
		pre_EvasionLabel.text = ((heroInfo.heroStats.Evasion - equipCommonStat.Evasion)*100f).ToString("0.0") + "%";
		
		pre_EquipAttack.text = "(+" + Mathf.FloorToInt(equipCommonStat.Attack) +")";
		pre_EquipDefence.text = "(+" + Mathf.FloorToInt(equipCommonStat.Defence) +")";
		pre_EquipHp.text = "(+" + Mathf.FloorToInt(equipCommonStat.Hp) +")";
		pre_EquipCiriticalRate.text = "(+" + (equipCommonStat.CriticalRate*100f).ToString("0.0") + ")";
		pre_EquipExtraCritical.text = "(+" + (equipCommonStat.ExtraCriticalDamage*100f).ToString("0.0") + ")";
		pre_EquipEvasion.text = "(+" + (equipCommonStat.Evasion*100f).ToString("0.0") + ")";
	}
	
	/// <summary>
	/// Shows the full stat totals, equipment included, in the same number formats as the base
	/// labels in SetPreStats.
	/// </summary>
	public void SetPostStats(CommonHeroInfo heroInfo) {
		post_AttackLabel.text = Mathf.FloorToInt(heroInfo.heroStats.Attack).ToString();
		post_DefenceLabel.text = Mathf.FloorToInt(heroInfo.heroStats.Defence).ToString();
		post_HpLabel.text = Mathf.FloorToInt(heroInfo.heroStats.Hp).ToString();
		post_CriticalRateLabel.text = (heroInfo.heroStats.CriticalRate*100).ToString("0.0") + "%";
		post_ExtraCriticalLabel.text = (heroInfo.heroStats.ExtraCriticalDamage*100).ToString("0.0") + "%";
		post_EvasionLabel.text = (heroInfo.heroStats.Evasion*100).ToString("0.0") + "%";
	}

	/// <summary>
	/// The same skillPos serves as the skill type for the lookup and as the index into
	/// baseHeroInfo.skill, whose entry feeds every description parameter.
	/// </summary>
	public void SetSkill(CommonHeroInfo heroInfo, int skillPos) {
		skillTab.SetActive(true);
		// While the skill tab is shown the stat tab sits at newStatPos; SetNoSkill restores
		// statPos.
		statTab.transform.localPosition = newStatPos;

		var skillInfo = Singleton<IOSkillInfo>.GetInstance.GetSkill(heroInfo.heroId.ToString(), (IOSkillInfo.SkillType)skillPos);
		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.SKILL, skillInfo.Icon, skillIcon);
		skillName.SetTextByKey(skillInfo.Name);

		// Each description parameter is evaluated to a string against the hero's skill entry and
		// filled into the localized description in order.
		var nums = skillInfo.Desc_Parameter;
		string[] descParams = new string[nums.Count];
		for(int i=0; i<nums.Count; ++i) {
			descParams[i] = nums[i].EvalStr(heroInfo.baseHeroInfo.skill[skillPos]);
		}
		skillDesc.SetTextByKey(skillInfo.Description, descParams);
	}

	public void SetNoSkill() {
		skillTab.SetActive(false);
		statTab.transform.localPosition = statPos;
	}

	public void SetAsEvol(CommonHeroInfo heroInfo) {
		evolTab.SetActive(true);
		promoteTab.SetActive(false);
		titleLabel.SetTextByKey("Hero_Info_EvolutionSuccess");

		heroIcon.SetHeroIcon(heroInfo, new List<HeroIconBox.IconBoxOption>() { HeroIconBox.IconBoxOption.basic });
		
		// Shows the first evolution-count stars and hides the rest: evolution 3 with five stars
		// shows stars 0 to 2. The grid is then flagged to reposition so the visible stars are laid
		// out again.
		for(int i=0; i<stars.Length; ++i) {
			stars[i].SetActive(i < heroInfo.evolution);
		}
		starGrid.repositionNow = true;
	}
	
	public void SetAsPromote(CommonHeroInfo heroInfo) {
		evolTab.SetActive(false);
		promoteTab.SetActive(true);
		titleLabel.SetTextByKey("Hero_Info_PromoteSuccess");
		// The promote level is zero-padded to two digits for the localization key, so promote 3
		// gives Common_Unit_Promote03.
		promoteLabel.SetTextByKey("Common_Unit_Promote" + heroInfo.promote.ToString("00"));
		heroIcon.SetHeroIcon(heroInfo, new List<HeroIconBox.IconBoxOption>() { HeroIconBox.IconBoxOption.basic });
	}
	
	/// <summary>
	/// Releases the hero icon that SetAsEvol or SetAsPromote set.
	/// </summary>
	void OnDisable() {
		heroIcon.ReleaseIcon();
		return;
	}
}
