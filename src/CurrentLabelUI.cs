/*
 * Shows one PlayerContext value, chosen by currentType, in targetLabel. It keeps the label current
 * by adding SetCurrent to the matching change event in Awake and removing it in OnDestroy.
 * SetCurrent does the formatting. For stamina and skill points it also toggles timer objects and
 * starts their timers. OnEnable refreshes the label as well, so it is correct whenever the object
 * is shown again.
 */
using TELRIVIO;
using UnityEngine;

public class CurrentLabelUI : MonoBehaviour
{
	public UILabel targetLabel;

	/// <summary>
	/// Chooses both the event and the value shown. It must not change after Awake, because
	/// OnDestroy unsubscribes from the event picked by the current value.
	/// </summary>
	public CurrentLabelUI.CurrentType currentType;

	/// <summary>
	/// Used only by the SkillPoint type; it holds the count and is hidden while the skill-point
	/// timer runs.
	/// </summary>
	public GameObject skillPointObj;

	public GameObject skillPointTimerObj;

	public SkillPointTimer skillPointTimer;

	/// <summary>
	/// Used only by the Stamina type; it is active while stamina is below the level's maximum.
	/// </summary>
	public GameObject staminaTimerObj;

	public SkillPointTimer staminaTimer;

	public CurrentLabelUI()
	{
	}

	private PlayerContext pc
	{
		get
		{
			return MonoSingletonWithCreate<PlayerContext>.GetInstance;
		}
	}

	private void Awake()
	{
		switch (this.currentType)
		{
		case CurrentLabelUI.CurrentType.Gold:
			this.pc.onGoldChange += new PlayerContext.OnCurrentChange(this.SetCurrent);
			break;
		case CurrentLabelUI.CurrentType.Carat:
			this.pc.onCaratChange += new PlayerContext.OnCurrentChange(this.SetCurrent);
			break;
		case CurrentLabelUI.CurrentType.Stamina:
			this.pc.onStaminaChange += new PlayerContext.OnCurrentChange(this.SetCurrent);
			break;
		case CurrentLabelUI.CurrentType.SkillPoint:
			this.pc.onSkillPointChange += new PlayerContext.OnCurrentChange(this.SetCurrent);
			break;
		case CurrentLabelUI.CurrentType.AccountLv:
			this.pc.onAccountLvChange += new PlayerContext.OnCurrentChange(this.SetCurrent);
			break;
		case CurrentLabelUI.CurrentType.GuildCoin:
			this.pc.onGuildCoinChange += new PlayerContext.OnCurrentChange(this.SetCurrent);
			break;
		case CurrentLabelUI.CurrentType.GuildCoinBox:
			this.pc.onGuildCoinBoxChange += new PlayerContext.OnCurrentChange(this.SetCurrent);
			break;
		case CurrentLabelUI.CurrentType.ArenaMedal:
			this.pc.onArenaMedalChange += new PlayerContext.OnCurrentChange(this.SetCurrent);
			break;
		}
		// Fills the label at once, instead of waiting for the next change event.
		this.SetCurrent();
	}

	private void OnDestroy()
	{
		// OnDestroy may run during shutdown, so it checks for a context before unsubscribing.
		if (this.pc != null)
		{
			switch (this.currentType)
			{
			case CurrentLabelUI.CurrentType.Gold:
				this.pc.onGoldChange -= new PlayerContext.OnCurrentChange(this.SetCurrent);
				break;
			case CurrentLabelUI.CurrentType.Carat:
				this.pc.onCaratChange -= new PlayerContext.OnCurrentChange(this.SetCurrent);
				break;
			case CurrentLabelUI.CurrentType.Stamina:
				this.pc.onStaminaChange -= new PlayerContext.OnCurrentChange(this.SetCurrent);
				break;
			case CurrentLabelUI.CurrentType.SkillPoint:
				this.pc.onSkillPointChange -= new PlayerContext.OnCurrentChange(this.SetCurrent);
				break;
			case CurrentLabelUI.CurrentType.AccountLv:
				this.pc.onAccountLvChange -= new PlayerContext.OnCurrentChange(this.SetCurrent);
				break;
			case CurrentLabelUI.CurrentType.GuildCoin:
				this.pc.onGuildCoinChange -= new PlayerContext.OnCurrentChange(this.SetCurrent);
				break;
			case CurrentLabelUI.CurrentType.GuildCoinBox:
				this.pc.onGuildCoinBoxChange -= new PlayerContext.OnCurrentChange(this.SetCurrent);
				break;
			case CurrentLabelUI.CurrentType.ArenaMedal:
				this.pc.onArenaMedalChange -= new PlayerContext.OnCurrentChange(this.SetCurrent);
				break;
			}
		}
	}

	private void OnEnable()
	{
		this.SetCurrent();
	}

	private void SetCurrent()
	{
		switch (this.currentType)
		{
		case CurrentLabelUI.CurrentType.Gold:
			// "N0" adds group separators and drops decimals, for example 1234567 becomes
			// "1,234,567" under a culture using commas.
			this.targetLabel.text = this.pc.Gold.ToString("N0");
			break;
		case CurrentLabelUI.CurrentType.Carat:
			this.targetLabel.text = this.pc.Carat.ToString("N0");
			break;
		case CurrentLabelUI.CurrentType.Stamina:
		{
			// The cap depends on account level. With a cap of 50 and 40 stamina, the timer shows.
			// At 50 or above, it hides.
			int maxStamina = Singleton<StaminaInfo>.GetInstance.GetMaxStamina(this.pc.Level);
			if (this.pc.Stamina < maxStamina)
			{
				this.staminaTimerObj.SetActive(true);
				this.staminaTimer.StartTimer(SJTimer.Timers.stamina);
			}
			else
			{
				this.staminaTimerObj.SetActive(false);
			}
			this.targetLabel.text = this.pc.Stamina.ToString();
			break;
		}
		case CurrentLabelUI.CurrentType.SkillPoint:
			// At zero, the count is hidden and the refill timer shown instead. The label text is
			// not updated in this branch, so it keeps its previous value.
			if (this.pc.SkillPoint == 0)
			{
				this.skillPointObj.SetActive(false);
				this.skillPointTimerObj.SetActive(true);
				this.skillPointTimer.StartTimer(SJTimer.Timers.skillPoint);
			}
			else
			{
				this.skillPointObj.SetActive(true);
				this.skillPointTimerObj.SetActive(false);
				this.targetLabel.text = this.pc.SkillPoint.ToString();
			}
			break;
		case CurrentLabelUI.CurrentType.AccountLv:
			this.targetLabel.text = this.pc.Level.ToString();
			break;
		case CurrentLabelUI.CurrentType.GuildCoin:
			// Guild coins, guild coin box and arena medals are shown without group separators.
			this.targetLabel.text = this.pc.GuildCoin.ToString();
			break;
		case CurrentLabelUI.CurrentType.GuildCoinBox:
			this.targetLabel.text = this.pc.GuildCoinBox.ToString();
			break;
		case CurrentLabelUI.CurrentType.ArenaMedal:
			this.targetLabel.text = this.pc.ArenaMedal.ToString();
			break;
		}
	}

	/// <summary>
	/// Each value pairs with one PlayerContext change event and one SetCurrent branch. A new member
	/// needs all three switches extended.
	/// </summary>
	public enum CurrentType
	{
		Gold,
		Carat,
		Stamina,
		SkillPoint,
		AccountLv,
		GuildCoin,
		GuildCoinBox,
		ArenaMedal
	}
}
