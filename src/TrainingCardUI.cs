/*
 * Shows one hero's level progress and turns presses on the card into spending training tickets for
 * experience. SetInfo loads the hero, and CalcVariables computes the level cap and ticket cap. A
 * press resets the counters and starts CheckLongClick. A tap runs one Action; a held press repeats
 * OnLongClick, with a growing batch size, until release or drag. Action advances the local level
 * and exp, animates the bar and adds to ticketUsed. When the press ends, a nonzero total goes to
 * trainingUI.RequestTrainHero; otherwise the shared inAction flag is cleared.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using TELRIVIO;

public class TrainingCardUI : MonoBehaviour
{
	public ProgressAnimation ani;
	public float duration;
	public float moveThreshold;
	public float acceleration;
	public HeroIconBox heroIconBox;
	public UILabel heroName;
	public GameObject maxObject;
	public GameObject expObject;

	public TrainingUI trainingUI;
	public UIDragScrollView scrollView;

	private UILabel TicketCountLabel;

	private int maxLv = 1;
	private int currentLv = 1;
	private float currentExp = 2;
	private float expToAdd = 1;
	private bool clicking = false;
	private bool moved = false;
	private int maxTicketCount = 1;
	private int ticketId;
	private Vector2 deltaBase = Vector2.zero;
	private float time;
	private float accelTime = 1;
	private float aniDuration;

	public CommonHeroInfo heroInfo { get; private set; }
	private ExperienceInfo expInfo { get { return ExperienceInfo.GetInstance; } }

	private PopupUI popupUI;
	private Color textColor;

	void Awake()
	{
		// aniDuration is the time of the curve's last key, the length of one bar animation; it
		// drives both the ticket counter animation and the acceleration step.
		aniDuration = ani.curve.keys[ani.curve.keys.Length - 1].time;
		popupUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
	}

	void OnPress(bool isPressed)
	{
		if (!enabled)
			return;

		if (isPressed)
		{
			clicking = true;

			// While an action is running, a press only sets clicking; counters are not reset and
			// no new check starts.
			if (!trainingUI.inAction)
			{
                ticketUsed = 0;
                accelTime = 1;

				time = 0;
				CalcVariables();

				StartCoroutine(CheckLongClick());
			}	
		}
		else
		{
			clicking = false;
			moved = false;
			deltaBase = Vector2.zero;
		}
	}

	void OnDrag(Vector2 delta)
	{
		if (!enabled)
			return;

		deltaBase += delta;

		// Drag distance accumulates over the whole press and resets on release. Past
		// moveThreshold, clearing clicking ends the waits in CheckLongClick, and moved blocks the
		// tap path.
		if (deltaBase.magnitude > moveThreshold)
		{
			clicking = false;
			moved = true;
		}
	}

	public void SetInfo(CommonHeroInfo _heroInfo)
	{
		heroInfo = _heroInfo;

		currentLv = heroInfo.level;
		currentExp = heroInfo.exp;

		// The bar starts at the fraction of the current level's requirement, e.g. exp 30 of 120
		// gives 0.25.
		ani.Initialize(currentExp / expInfo.GetHeroExp(currentLv.ToString()), currentLv);
		heroIconBox.SetHeroIcon(heroInfo, new List<HeroIconBox.IconBoxOption>(){ HeroIconBox.IconBoxOption.basic, HeroIconBox.IconBoxOption.evol });

		promoteSet(_heroInfo);

		int temp = -1;
		// If the localized promote text ends in a digit, the name shows as "name+digit"; otherwise
		// the name is shown alone.
		if (int.TryParse(currentPromote.Substring (currentPromote.Length - 1, 1), out temp))
		{
			heroName.text = string.Format("{0}+{1}", Locale.GetInstance.GetValue(IOCharacterBaseInfo.GetInstance.GetName(_heroInfo.heroId.ToString())), temp.ToString());
		}
		else
		{
			heroName.text = string.Format("{0}", Locale.GetInstance.GetValue(IOCharacterBaseInfo.GetInstance.GetName(_heroInfo.heroId.ToString())));
		}

		heroName.color = textColor;
		CalcVariables();
	}

	public void CalcVariables()
	{
		maxLv = PlayerContext.GetInstance.Level;
		expToAdd = TrainingInfo.GetInstance.GetTicketExp(trainingUI.ticketType);
		ticketId = TrainingInfo.GetInstance.GetTicketId(trainingUI.ticketType);

		// Tickets usable in one press are the fewer of those owned and those needed to fill up to
		// the cap.
		maxTicketCount = Mathf.Min(MaterialManager.GetInstance.GetOwningMaterialCount(ticketId), GetMaxTicketCount());

		// MAX shows only when the hero is at the player's level with exp equal to that level's
		// full requirement.
		if (heroInfo.level == maxLv && maxLv == PlayerContext.GetInstance.Level)
		{
			if (heroInfo.exp == expInfo.GetHeroExp(heroInfo.level.ToString()))
			{
				maxObject.SetActive(true);
				expObject.SetActive(false);
			}
			else
			{
				maxObject.SetActive(false);
				expObject.SetActive(true);
			}
		}
		else
		{
			maxObject.SetActive(false);
			expObject.SetActive(true);
		}
	}

	//최대로 사용할 수 있는 수량은 경험치 수량에 따라 결정
	private int GetMaxTicketCount()
	{
		int expRestToLvMax = 0;
		// The sum includes maxLv's own requirement, because "full" at the cap means exp equals it.
		// Example: level 3, cap 4, requirements 100 and 150, exp 40, ticket exp 50: 250 - 40 =
		// 210, and ceil(4.2) = 5 tickets.
		for (int i = currentLv; i <= maxLv; i++)
		{
			expRestToLvMax += expInfo.GetHeroExp(i.ToString());
		}

		expRestToLvMax -= (int)currentExp;

		//ceiling
		return Mathf.CeilToInt(expRestToLvMax / (float)expToAdd);
	}

	IEnumerator OnLongClick()
	{
		// Each step adds time squared to accelTime. With aniDuration 0.5 and acceleration 1,
		// accelTime goes 1.25, 2.25, 4.5, giving batches of 1, 2, and 4 (RoundToInt rounds 4.5 to
		// even).
		time += aniDuration * acceleration;

		accelTime += Mathf.Pow(time, 2);

		yield return StartCoroutine(Action());
	}

	public int ticketUsed;
	IEnumerator Action()
	{
        // The flag is set before any early exit, and this method never clears it.
        trainingUI.inAction = true;

        if(currentLv > maxLv)
            yield break;

        if(currentLv == maxLv && currentExp == expInfo.GetHeroExp(currentLv.ToString()))
            yield break;

        // The batch is clipped so ticketUsed never passes maxTicketCount; at the cap the factor
        // and the added exp become 0.
        int factor = Mathf.RoundToInt(accelTime);
        if (ticketUsed + factor > maxTicketCount)
        {
            factor = maxTicketCount - ticketUsed;
        }

        float exp = expToAdd * factor;
		float amount = 0;

        int currentTicketAmount = MaterialManager.GetInstance.GetOwningMaterialCount(ticketId);

		//현재 남아있는 exp가 들어가야 할 exp보다 작거나 같은 경우
		if (expInfo.GetHeroExp(currentLv.ToString()) - currentExp <= exp)
		{
			amount += (expInfo.GetHeroExp(currentLv.ToString()) - currentExp) / expInfo.GetHeroExp(currentLv.ToString());

			exp = exp - (expInfo.GetHeroExp(currentLv.ToString()) - currentExp);
			currentExp += expInfo.GetHeroExp(currentLv.ToString()) - currentExp;

			if (currentLv >= maxLv)
			{
                // The ticket slot comes from ticketId % 10 - 1. The counter animates from owned
                // minus tickets already used in this press to that value minus this batch.
                trainingUI.TicketAmountAni(ticketId % 10 -1, currentTicketAmount- ticketUsed, currentTicketAmount - ticketUsed -factor, aniDuration);

				yield return StartCoroutine(ani.Animation(amount, true));
                ticketUsed += factor;
			}
			else
			{
				currentLv++;
				currentExp = 0;

				// The loop ends either when leftover exp can't fill the next level or when the cap
				// is reached full, which finishes the coroutine.
				while (exp >= expInfo.GetHeroExp(currentLv.ToString()))
				{
					if (currentLv >= maxLv)
					{
						currentExp = expInfo.GetHeroExp(currentLv.ToString());
						amount += 1;
                        trainingUI.TicketAmountAni(ticketId % 10 -1, currentTicketAmount- ticketUsed, currentTicketAmount - ticketUsed -factor, aniDuration);

						yield return StartCoroutine(ani.Animation(amount, true));
                        ticketUsed += factor;

						yield break;
					}

					amount += 1;
					exp = exp - expInfo.GetHeroExp(currentLv.ToString());
					currentLv++;
				}

				currentExp += exp;
				amount += currentExp / (float)expInfo.GetHeroExp(currentLv.ToString());

                trainingUI.TicketAmountAni(ticketId % 10 -1, currentTicketAmount- ticketUsed, currentTicketAmount - ticketUsed -factor, aniDuration);
                
                yield return StartCoroutine(ani.Animation(amount, false));
                ticketUsed += factor;
			}
		}
		else
		{
			// The batch doesn't fill the current level, so only its fraction of the requirement is
			// added.
			amount += exp / (float)expInfo.GetHeroExp(currentLv.ToString());
			currentExp += exp;
            trainingUI.TicketAmountAni(ticketId % 10 -1, currentTicketAmount- ticketUsed, currentTicketAmount - ticketUsed -factor, aniDuration);
			yield return StartCoroutine(ani.Animation(amount, false));
            ticketUsed += factor;
		}
	}

	IEnumerator CheckLongClick()
	{
		bool longClick = false;
		float time = 0.0f;

		while (clicking)
		{
			// Unscaled time keeps the hold threshold independent of Time.timeScale.
			time += Time.unscaledDeltaTime;
			
			if (time >= duration)
			{
				longClick = true;
				break;
			}
			
			yield return new WaitForEndOfFrame();
		}

		// A release before duration without a drag counts as a tap: check tickets, level and max
		// state, then spend one batch.
		if (!longClick && !moved)
		{
			if (MaterialManager.GetInstance.GetOwningMaterialCount(ticketId) == 0)
			{
				popupUI.SetPopup("Home_TrainingInfo_NothingTicket", "Common_Button_Confirm");
				yield break;
			}

			if(heroInfo.level > maxLv)
			{
				popupUI.SetPopup("Home_TrainingInfo_TrainingLevelUpError", "Common_Button_Confirm");
				yield break;
			}

			if(heroInfo.level == PlayerContext.GetInstance.Level)
			{
				if(heroInfo.exp == expInfo.GetHeroExp(heroInfo.level.ToString()))
				{
					popupUI.SetPopup("Home_TrainingInfo_MaxLevel", "Common_Button_Confirm");
					yield break;
				}
			}

			yield return StartCoroutine(Action());

			//서버에 gold amount, 수량, level, exp 정보 넘기기
            if (ticketUsed > 0)
            {
                trainingUI.RequestTrainHero(this);
            }
            else
            {
                trainingUI.inAction = false;
            }
            yield break;
		}

		//롱클릭 전에 갯수가 0인 경우
		if (clicking)
		{
			if(MaterialManager.GetInstance.GetOwningMaterialCount(ticketId) == 0)
			{
				popupUI.SetPopup("Home_TrainingInfo_NothingTicket", "Common_Button_Confirm");
				yield break;
			}

			if (heroInfo.level > maxLv)
			{
				popupUI.SetPopup("Home_TrainingInfo_TrainingLevelError", "Common_Button_Confirm");
				yield break;
			}

			if(heroInfo.level == PlayerContext.GetInstance.Level)
			{
				if (heroInfo.exp == expInfo.GetHeroExp(heroInfo.level.ToString()))
				{
					popupUI.SetPopup("Home_TrainingInfo_MaxLevel", "Common_Button_Confirm");
					yield break;
				}
			}
		}

		// A drag before duration skips both branches, runs no Action, and with ticketUsed 0 simply
		// clears inAction.
		while (clicking)
		{
			yield return StartCoroutine(OnLongClick());
			yield return new WaitForEndOfFrame();
		}
		//서버에 gold amount, 수량, level, exp 정보 넘기기

		if (ticketUsed > 0)
		{
			trainingUI.RequestTrainHero(this);
		}
		else
		{
			trainingUI.inAction = false;
		}
	}

	/// <summary>
	/// Localized promote label, filled by promoteSet and read by SetInfo for the name suffix.
	/// </summary>
	private string currentPromote;
	private void promoteSet(CommonHeroInfo _heroInfo)
	{
		List<int> addPassivePromote = GeneralInfo.GetInstance.GetAddPassivePromote();
		
		currentPromote = Locale.GetInstance.GetValue("Common_Unit_Promote" + _heroInfo.promote.ToString("00"));
		
		// GetAddPassivePromote must hold at least three ascending thresholds; being below the
		// first, second or third picks bronze, silver or gold, otherwise platinum.
		if (_heroInfo.promote < addPassivePromote[0])
		{
			textColor = CommonHeroInfo.bronzeColor;
		}
		else if (_heroInfo.promote < addPassivePromote[1])
		{
			textColor = CommonHeroInfo.silverColor;
		}
		else if (_heroInfo.promote < addPassivePromote[2])
		{
			textColor = CommonHeroInfo.goldColor;
		}
		else
		{
			textColor = CommonHeroInfo.platinumColor;
		}
	}
}
