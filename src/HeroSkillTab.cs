/*
 * Fills the skill tab for one hero and handles skill level-ups and skill point resets. SetSkillTab
 * walks the hero's skill levels by position. Acquired skills get a cost and a level-up button;
 * unacquired ones show their unlock condition. Click delegates carry the hero and the position. A
 * level-up must pass three checks before HeroManager applies it. A reset goes through
 * ResetSkillPoint's VIP and count checks, then a carat confirmation that calls ResetSkillPointBtn
 * with the price.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;

public class HeroSkillTab : MonoBehaviour {
    
    /// <summary>
    /// These arrays are indexed by skill position, and each must be at least as long as the hero's
    /// skill level array.
    /// </summary>
    [SerializeField]
    private UITexture[] skillIcons;
    [SerializeField]
    private UIButton[] skillIconBtns;
    [SerializeField]
    private HeroSkillDesc[] skillDescBtns;
    [SerializeField]
    private UILabel[] skillLevelLabels;
    [SerializeField]
    private SJLabel[] skillNameLabels;
    [SerializeField]
    private UILabel[] skillCostLabels;
    [SerializeField]
    private UIButton[] skillLvUpBtns;
    [SerializeField]
    private GameObject[] skillOpends;
    [SerializeField]
    private GameObject[] skillNotOpends;
    [SerializeField]
    private SJLabel[] unAcquiredMsg;
    [SerializeField]
    private UIButton skillPointReset;

    private IOSkillInfo skillInfo
    {
        get { return IOSkillInfo.GetInstance; }
    }
    private SkillLevelGoldInfo goldInfo
    {
        get { return SkillLevelGoldInfo.GetInstance; }
    }

    public void SetSkillTab(CommonHeroInfo heroInfo)
    {
        for (int i = 0; i < heroInfo.baseHeroInfo.skill.Length; ++i)
        {
            string levelText = string.Empty;
            int skillLevel = heroInfo.baseHeroInfo.skill[i];
			// A level above zero means the skill is acquired; zero or less shows it as locked.
			if(skillLevel > 0)
			{
                levelText = skillLevel.ToString();
                // The cost is for levelling up from the current level and is formatted with group
                // separators, so 12500 shows as 12,500 in a culture that uses commas.
                skillCostLabels[i].text = goldInfo.GetRequireGoldAmount(skillLevel, (SkillLevelGoldInfo.SkillType)i).ToString("n0");

                EventDelegate eventDelegateSkillLevel = new EventDelegate(this, "OnSkillLevelBtnClick");
                eventDelegateSkillLevel.parameters[0].value = heroInfo;
                eventDelegateSkillLevel.parameters[1].value = i;
                skillLvUpBtns[i].onClick = new List<EventDelegate>();
                skillLvUpBtns[i].onClick.Add(eventDelegateSkillLevel);

                EventDelegate eventDelegateIcon = new EventDelegate(this, "OnSkillIconBtnClick");
                eventDelegateIcon.parameters[0].value = i;
                skillIconBtns[i].onClick = new List<EventDelegate>();
                skillIconBtns[i].onClick.Add(eventDelegateIcon);

                skillOpends[i].SetActive(true);
                skillNotOpends[i].SetActive(false);
			}
			else
			{
				// Locked skills show level 1, and the unlock message names promote tier i, so
				// position 2 uses Common_Promote_Tier2.
				levelText = "1";

                unAcquiredMsg[i].SetTextByKey("Hero_Promote_GainSkillCondition", new string[] { Singleton<Locale>.GetInstance.GetValue("Common_Promote_Tier" + i.ToString()) });
				skillOpends[i].SetActive(false);
                skillNotOpends[i].SetActive(true);
			}

            // The description is set for locked skills too, evaluated at their stored level.
            skillDescBtns[i].SetSkillId(heroInfo.heroId.ToString(), i, heroInfo.baseHeroInfo.skill[i]);
            skillNameLabels[i].SetTextByKey(skillInfo.GetName(heroInfo.heroId.ToString(), (IOSkillInfo.SkillType)i));
            skillLevelLabels[i].text = levelText;

            IconLoader.GetInstance.LoadIcon(IconLoader.ICON.SKILL, 
                skillInfo.GetIcon(heroInfo.heroId.ToString(), (IOSkillInfo.SkillType)i), skillIcons[i]);
        }

        skillPointReset.onClick = new List<EventDelegate>();
        skillPointReset.onClick.Add(new EventDelegate(this, "ResetSkillPoint"));

        gameObject.SetActive(true);
    }

    public void OnSkillLevelBtnClick(CommonHeroInfo heroInfo, int skillPos)
    {
        // The skill level must stay below the hero level: a level 30 hero with a level 30 skill
        // gets the max popup. With no skill points left, the popup offers a reset through
        // ResetSkillPoint. A true result from RequireGoldPopup stops. Only when all three checks
        // pass does HeroManager raise the level.
        int skillLevel = heroInfo.baseHeroInfo.skill[skillPos];
        
        if(heroInfo.level <= heroInfo.baseHeroInfo.skill[skillPos])
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Skill_SkillLevelMax", "Common_Button_Confirm");
            return;
        }

        if (MonoSingletonWithCreate<PlayerContext>.GetInstance.SkillPoint <= 0) //스킬 포인트 부족할 경우
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetDirectPopupPopup("Hero_Skill_NeedSkillPoint", "Common_Button_Confirm", new EventDelegate(this, "ResetSkillPoint"));
            return;
        }
        else if (PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>()
            .RequireGoldPopup(TELRIVIO.Singleton<TELRIVIO.SkillLevelGoldInfo>.GetInstance.GetRequireGoldAmount(skillLevel, (SkillLevelGoldInfo.SkillType)skillPos)))
        { //골드가 부족할 경우
            return;
        }

        HeroManager.GetInstance.LevelUpSkill(heroInfo, skillPos);
    }

    public void BuyGoldPopup()
    {
        // Opens the gold purchase popup.
        GameObject buy_popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.buy_popup_gold);
        buy_popup.GetComponent<UIView>().OpenUI();
    }

    public void ResetSkillPoint()
    {
        // The gates run in order: VIP below the minimum for any reset; a VIP requirement of -1 for
        // the next reset, which shows the reset limit popup; VIP below that requirement. The next
        // reset is the count so far plus one, so after two resets the third reset's VIP level and
        // price apply. If all gates pass, a carat price confirmation bound to ResetSkillPointBtn
        // is shown.
        VIPSkillPointResetInfo vpri = VIPSkillPointResetInfo.GetInstance;

        int iVip = MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel;
        int iScil = MonoSingletonWithCreate<PlayRecords>.GetInstance.GetResetCount("skill_point");
        int iVipReq = vpri.GetVipLevel(iScil + 1);

        if (iVip < VIPSystemInfo.GetInstance.GetSkillPointResetLv())
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Skill_NeedVIPLevel01", new string[] { VIPSystemInfo.GetInstance.GetSkillPointResetLv().ToString() }, "Common_Button_Confirm");
        }
        else if (iVipReq == -1)
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Skill_LimitReset", "Common_Button_Confirm");
        }
        else if (iVip < iVipReq)
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Skill_NeedVIPLevel02", new string[] { iVipReq.ToString() }, "Common_Button_Confirm");
        }
        else
        {
            int price = vpri.GetPrice(iScil + 1);

            EventDelegate eventDelegateCarat = new EventDelegate(this, "ResetSkillPointBtn");
            eventDelegateCarat.parameters[0].value = price;
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>()
            .SetCurrentDirectPopup("Hero_Skill_BuySkillPoint",
            price, PopupUI.currentType.Carat, eventDelegateCarat);
        }
    }

    private void ResetSkillPointBtn(int price)
    {
        // A true result from RequireCaratPopup stops. The reset request is sent only when skill
        // points are zero or below; otherwise a popup says points remain.
        if (PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().RequireCaratPopup(price))
        {
            //다이아가 부족할 경우
            return;
        }

        if (MonoSingletonWithCreate<PlayerContext>.GetInstance.SkillPoint > 0)
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Skill_NotEmptySkillPoint", "Common_Button_Confirm");
        }
        else
        {
            MonoSingletonWithCreate<PlayRecords>.GetInstance.RequestResetSkillPoint();
        }
    }

    public void OnSkillIconBtnClick(int skillPos)
    {
        // Maps position 0 to the ultimate animation and 1 to 3 to the auto skills. Other
        // positions, or no loaded character, do nothing.
        DetailHeroInfo script = ViewContainer.GetViewUI(UIView.BaseViewName.detail_hero_view).GetComponent<DetailHeroInfo>();
        if(script.loadedCV != null)
        {
            switch (skillPos)
            {
                case 0:
                    script.loadedCV.ChangeAnimation("Ultimate_skill", true);
                    break;
                case 1:
                    script.loadedCV.ChangeAnimation("Auto_skill1", true);
                    break;
                case 2:
                    script.loadedCV.ChangeAnimation("Auto_skill2", true);
                    break;
                case 3:
                    script.loadedCV.ChangeAnimation("Auto_skill3", true);
                    break;
            }
        }
    }
}
