/*
 * Fills a hero stats panel and shows explanation popups for its trait icons. SetStatsTab keeps the
 * hero, builds each trait sprite name by appending the hero's value to a fixed prefix, writes
 * formatted stat labels and activates the panel. ExplainOn reads that stored hero, so it must
 * follow SetStatsTab. It fills the popup label at Pos, lights only the arrow at Pos and shows the
 * popup, which ExplainOff hides again.
 */
using UnityEngine;

public class HeroStatsTab : MonoBehaviour {
    [SerializeField] UISprite genderSprite;
    [SerializeField] UISprite elementSprite;
    [SerializeField] UISprite scholarshipSprite;
    [SerializeField] UISprite attackTypeSprite;
    [SerializeField] UISprite attackRangeSprite;

    [SerializeField] UILabel attackLabel;
    [SerializeField] UILabel defenceLabel;
    [SerializeField] UILabel hpLabel;

    [SerializeField] UILabel criticalRateLabel;
    [SerializeField] UILabel criticalDmgLabel;
    [SerializeField] UILabel attactSpeedLabel;
    [SerializeField] UILabel attactDelayLabel;
    [SerializeField] UILabel evasionLabel;
    [SerializeField] UILabel stiffMaxLabel;
    [SerializeField] UILabel accuracyLabel;

    [SerializeField] GameObject elementExplainObj;
    [SerializeField] SJLabel[] elementExplainLabels;
    [SerializeField] GameObject[] explainArrows;

    /// <summary>
    /// Hero from the last SetStatsTab call, read by ExplainOn to build its text keys.
    /// </summary>
    private TELRIVIO.CommonHeroInfo heroInfo;

    public void SetStatsTab(TELRIVIO.CommonHeroInfo _heroInfo) {
        heroInfo = _heroInfo;

        // 정보 입력
        genderSprite.spriteName = "HeroInfo_Gender_" + heroInfo.gender;
        elementSprite.spriteName = "HeroInfo_Element_" + heroInfo.element;
        scholarshipSprite.spriteName = "HeroInfo_Scholarship_" + heroInfo.scholarship;
        attackTypeSprite.spriteName = "HeroInfo_AttackType_" + heroInfo.attackType;
        attackRangeSprite.spriteName = "HeroInfo_AttackRange_" + heroInfo.attackRange;

        // 세부 스테이터스 입력
        attackLabel.text = Mathf.FloorToInt(heroInfo.heroStats.Attack).ToString();
        defenceLabel.text = Mathf.FloorToInt(heroInfo.heroStats.Defence).ToString();
        hpLabel.text = Mathf.FloorToInt(heroInfo.heroStats.Hp).ToString();
        // Ratios are shown as percentages with one decimal, e.g. 0.125 becomes "12.5%".
        criticalRateLabel.text = (heroInfo.heroStats.CriticalRate * 100f).ToString("0.0") + "%";
        criticalDmgLabel.text = (heroInfo.heroStats.ExtraCriticalDamage * 100f).ToString("0.0") + "%";
        // Speed and delay keep two decimals and get no percent sign.
        attactSpeedLabel.text = heroInfo.heroStats.AttackSpeed.ToString("0.00");
        attactDelayLabel.text = heroInfo.heroStats.AttackDelay.ToString("0.00");
        evasionLabel.text = (heroInfo.heroStats.Evasion * 100f).ToString("0.0") + "%";
        // StiffMax is scaled by 100 and rounded to a whole number, e.g. 0.456 shows "46".
        stiffMaxLabel.text = Mathf.RoundToInt(heroInfo.heroStats.StiffMax * 100f).ToString();
        accuracyLabel.text = (heroInfo.heroStats.Accuracy * 100f).ToString("0.0") + "%";

        // 화면 표시
        gameObject.SetActive(true);
    }

    /// <summary>
    /// Pos indexes both elementExplainLabels and explainArrows, so it must be within both arrays.
    /// </summary>
    public void ExplainOn(ExplainType expType, int Pos) {
        switch (expType) {
            case ExplainType.gender:
                // Localization keys join a fixed prefix with the hero's value; gender uses a "Sex"
                // prefix and attack range adds an "Attack" suffix.
                elementExplainLabels[Pos].SetTextByKey("Common_HeroInfo_Sex" + heroInfo.gender);
                break;
            case ExplainType.element:
                elementExplainLabels[Pos].SetTextByKey("Common_HeroInfo_" + heroInfo.element);
                break;
            case ExplainType.scholarShip:
                elementExplainLabels[Pos].SetTextByKey("Common_HeroInfo_" + heroInfo.scholarship);
                break;
            case ExplainType.attackType:
                elementExplainLabels[Pos].SetTextByKey("Common_HeroInfo_" + heroInfo.attackType);
                break;
            case ExplainType.attackRange:
                elementExplainLabels[Pos].SetTextByKey("Common_HeroInfo_" + heroInfo.attackRange + "Attack");
                break;
        }

        // 화살표 on
        for (int i=0; i<explainArrows.Length; ++i) {
            // Only the arrow at Pos stays active, pointing the popup at the chosen icon.
            if (i == Pos)
                explainArrows[i].SetActive(true);
            else
                explainArrows[i].SetActive(false);
        }

        elementExplainObj.SetActive(true);
    }

    public void ExplainOff() {
        elementExplainObj.SetActive(false);
    }

    public enum ExplainType {
        gender,element,scholarShip,attackType,attackRange
    }
}
