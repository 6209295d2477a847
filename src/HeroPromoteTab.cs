/*
 * Drives a hero's promotion tab. SetPromoteTab fills the equipment slots, the next passive skill
 * preview and the promote button from a CommonHeroInfo, and binds NGUI click delegates that carry
 * that hero. A promote click runs PromoteHero's checks; RequestPromoteHero then stores
 * pre-promotion stats on the upgrade popup and sends the server request. ResponsePromoteHero
 * builds the new hero data and starts PromoteAnimation, which blocks input, animates clones with
 * stat gains, applies the new data and opens the upgrade popup.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using DarkTonic.MasterAudio;
using TELRIVIO;

public class HeroPromoteTab : MonoBehaviour {

    /// <summary>
    /// Shortcuts to shared singletons; each read fetches the current instance instead of caching
    /// it.
    /// </summary>
    private EquipmentBaseInfo equipInfo
    {
        get { return EquipmentBaseInfo.GetInstance; }
    }
    private MaterialManager matManager
    {
        get { return MaterialManager.GetInstance; }
    }
    private TELRIVIO.GeneralInfo generalInfo
    {
        get{return  Singleton<TELRIVIO.GeneralInfo>.GetInstance;}
    }
    private IOSkillInfo skillInfo
    {
        get { return IOSkillInfo.GetInstance; }
    }

    /// <summary>
    /// The equipment arrays are parallel by slot index and must be at least as long as
    /// equipmentsIcons, which SetPromoteTab loops over.
    /// </summary>
    [SerializeField]
    private UITexture[] equipmentsIcons;
    [SerializeField]
    private GameObject[] equipmentAvailables;
    [SerializeField]
    private GameObject[] equipmentUnequiped; //not set 일떄 
    [SerializeField]
    private SJLabel[] equipmentDescLabels;
    [SerializeField]
    private UIButton[] equipmentBtns;

    [SerializeField]
    private GameObject nextSkillInfo;
    [SerializeField]
    private SJLabel nextSkillText;
    [SerializeField]
    private SJLabel nextSkillName;
    [SerializeField]
    private UITexture nextSkillIcon;
    [SerializeField]
    private UISprite nextSkillSprite;
    [SerializeField]
    private HeroSkillDesc nextSkillDesc;
    [SerializeField]
    private UIButton nextSkillIconBtn;

    [SerializeField]
    private SJLabel currentPromote;
    [SerializeField]
    private UIButton promoteBtn;
    [SerializeField]
    private GameObject KingBtn;
    [SerializeField]
    private GameObject AntiKingBtn;
    [SerializeField]
    private GameObject GodBtn;
    [SerializeField]
    private GameObject AntiGodBtn;

    [SerializeField]
    private GameObject promoteAvailable;

    /// <summary>
    /// PromoteAnimation pairs equipObjs with promoteStatLabels by index and writes six labels, so
    /// promoteStatLabels needs at least six entries and at least as many as equipObjs.
    /// </summary>
    [SerializeField]
    private GameObject[] equipObjs;
    [SerializeField]
    private Transform equipParant;
    [SerializeField]
    private UILabel[] promoteStatLabels;
    [SerializeField]
    private GameObject blocker;
    /// <summary>
    /// Seconds to wait after the last clone starts before the clones are cleared and the upgrade
    /// popup opens.
    /// </summary>
    public float PromotePopupDelay;

    /// <summary>
    /// Clones spawned by PromoteAnimation, kept so that all of them can be destroyed together after
    /// the wait.
    /// </summary>
    private List<GameObject> garbages = new List<GameObject>();

    public SJLabel GetcurrentPromote() { return currentPromote; }
    /// <summary>
    /// Rebuilds the whole tab from the hero data, so it can be called again after a change. Each
    /// click list is replaced, not appended to, so earlier delegates are dropped.
    /// </summary>
    public void SetPromoteTab(CommonHeroInfo heroInfo)
    {
        bool equipCompleted = true;
        for (int i = 0; i < equipmentsIcons.Length; i++)
        {
            // heroInfo.equipments needs at least as many entries as equipmentsIcons. The icon
            // loads for every slot, equipped or not.
            int equipId = heroInfo.equipments[i].equipId;
            IconLoader.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, 
                equipInfo.GetIcon(equipId.ToString()), equipmentsIcons[i]);

            if (heroInfo.equipments[i].isEquiped) //장비장착되있을경우 
            {
                equipmentUnequiped[i].SetActive(false);
                equipmentAvailables[i].SetActive(false);
                equipmentDescLabels[i].SetText(string.Empty);
            }
            else // 장비를 장착하지 않았을 경우 
            {
                // Any unequipped slot turns the promote-available marker off.
                equipCompleted = false;
                equipmentUnequiped[i].SetActive(true);

                // A slot shows as ready only when the item is acquirable in quantity one and its
                // required level does not exceed the hero level. Otherwise the label names the
                // condition that failed.
                if (matManager.IsAcquireableEquip(equipId,1, new List<int>()))
                {
                    if (equipInfo.GetRequiredEquipLv(equipId.ToString()) <= heroInfo.level) //조건 2개 만족할때만 장착가능
                    {
                        equipmentAvailables[i].SetActive(true);
                        equipmentDescLabels[i].SetTextByKey("Hero_Equipment_EquipPossible");
                    }
                    else
                    {
                        equipmentAvailables[i].SetActive(false);
                        equipmentDescLabels[i].SetTextByKey("Hero_Equipment_EquipLevelLack");
                    }

                }
                else
                {
                    equipmentAvailables[i].SetActive(false);
                    equipmentDescLabels[i].SetTextByKey("Hero_Equipment_NoneEquipment");
                }
            }

            // NGUI finds OnEquipmentClick by name, and the parameter slots follow its signature:
            // hero first, slot index second. The index is stored per button, so each button keeps
            // its own slot.
            EventDelegate eventDelegate = new EventDelegate(this, "OnEquipmentClick");
            eventDelegate.parameters[0].value = heroInfo;
            eventDelegate.parameters[1].value = i;
            equipmentBtns[i].onClick = new List<EventDelegate>();
            equipmentBtns[i].onClick.Add(eventDelegate);
        }

        promoteAvailable.SetActive(equipCompleted);
        // "00" pads to two digits, so promote 3 reads the key Common_Unit_Promote03.
        currentPromote.SetTextByKey("Common_Unit_Promote" + heroInfo.promote.ToString("00"));


        // The list holds the promote thresholds that unlock passive skills, checked in order. The
        // first threshold above the current promote picks the next skill and the label colour.
        // With thresholds 3, 6, 9 and promote 4, the first test fails and the second picks skill 2
        // with silver. The list needs at least three entries.
        List<int> listPassive = generalInfo.GetAddPassivePromote();
        int nextSkillIndex = 0;
        if(heroInfo.promote < listPassive[0])
        {
            nextSkillIndex = 1;
            nextSkillText.SetTextByKey("Hero_Promote_GainSkillCondition", new string[] { Singleton<Locale>.GetInstance.GetValue("Common_Promote_Tier1") });
            currentPromote.GetComponent<UILabel>().color = CommonHeroInfo.bronzeColor;
        }
        else if(heroInfo.promote < listPassive[1])
        {
            nextSkillIndex = 2;
            nextSkillText.SetTextByKey("Hero_Promote_GainSkillCondition", new string[] { Singleton<Locale>.GetInstance.GetValue("Common_Promote_Tier2") });
            currentPromote.GetComponent<UILabel>().color = CommonHeroInfo.silverColor;
        }
        else if(heroInfo.promote < listPassive[2])
        {
            nextSkillIndex = 3;
            nextSkillText.SetTextByKey("Hero_Promote_GainSkillCondition", new string[] { Singleton<Locale>.GetInstance.GetValue("Common_Promote_Tier3") });
            currentPromote.GetComponent<UILabel>().color = CommonHeroInfo.goldColor;
        }
        else
        {
            // -1 means every threshold is reached, so no further skill is previewed.
            nextSkillIndex = -1;
            nextSkillText.SetText("??????????");
            currentPromote.GetComponent<UILabel>().color = CommonHeroInfo.platinumColor;
        }

        // Skill index 1 to 3 is used both as IOSkillInfo.SkillType and as a position in the base
        // hero's skill levels. The icon button replays the matching animation through
        // OnSkillIconBtnClick.
        if (nextSkillIndex != -1)
        {
            string sName = skillInfo.GetName(heroInfo.heroId.ToString(), (IOSkillInfo.SkillType)(nextSkillIndex));
            string sIcon = skillInfo.GetIcon(heroInfo.heroId.ToString(), (IOSkillInfo.SkillType)(nextSkillIndex));
            nextSkillName.SetTextByKey(sName);
            IconLoader.GetInstance.LoadIcon(IconLoader.ICON.SKILL, sIcon, nextSkillIcon);
            EventDelegate eventDelegate = new EventDelegate(this, "OnSkillIconBtnClick");
            eventDelegate.parameters[0].value = nextSkillIndex;
            nextSkillIconBtn.onClick = new List<EventDelegate>();
            nextSkillIconBtn.onClick.Add(eventDelegate);
            // The hero's current level of that skill is passed, so the description parameters are
            // evaluated at that level.
            nextSkillDesc.SetSkillId(heroInfo.heroId.ToString(), nextSkillIndex, heroInfo.baseHeroInfo.skill[nextSkillIndex]);

            nextSkillIcon.gameObject.SetActive(true);
            nextSkillSprite.gameObject.SetActive(false);
        }
        else
        {
            // An empty list leaves the icon button with no action, and SetNothing keeps the
            // description from showing on press.
            nextSkillIconBtn.onClick = new List<EventDelegate>();
            nextSkillDesc.SetNothing();
            nextSkillName.SetText("??????");
            nextSkillIcon.gameObject.SetActive(false);
            nextSkillSprite.gameObject.SetActive(true);
        }

        PromoteBtnActive(heroInfo);
        EventDelegate eventDelegateHero = new EventDelegate(this, "OnHeroPromoteClick");
        eventDelegateHero.parameters[0].value = heroInfo;
        promoteBtn.onClick = new List<EventDelegate>();
        promoteBtn.onClick.Add(eventDelegateHero);

        gameObject.SetActive(true);
    }

    /// <summary>
    /// Shows exactly one of the four scholarship buttons. None logs an error and falls back to the
    /// Kingdom button; a value that matches no case leaves the buttons unchanged.
    /// </summary>
    public void PromoteBtnActive(CommonHeroInfo heroInfo)
    {
        switch (heroInfo.scholarship)
        {
            case BattleCharacterStat.CharacterScholarship.Kingdom:
                KingBtn.SetActive(true);
                AntiKingBtn.SetActive(false);
                GodBtn.SetActive(false);
                AntiGodBtn.SetActive(false);
                break;

            case BattleCharacterStat.CharacterScholarship.AntiKingdom:
                KingBtn.SetActive(false);
                AntiKingBtn.SetActive(true);
                GodBtn.SetActive(false);
                AntiGodBtn.SetActive(false);
                break;

            case BattleCharacterStat.CharacterScholarship.Theologist:
                KingBtn.SetActive(false);
                AntiKingBtn.SetActive(false);
                GodBtn.SetActive(true);
                AntiGodBtn.SetActive(false);
                break;

            case BattleCharacterStat.CharacterScholarship.AntiTheologist:
                KingBtn.SetActive(false);
                AntiKingBtn.SetActive(false);
                GodBtn.SetActive(false);
                AntiGodBtn.SetActive(true);
                break;

            case BattleCharacterStat.CharacterScholarship.None:
                Debug.LogError(string.Format("{0} has no scholarship information", heroInfo.heroId.ToString()));
                KingBtn.SetActive(true);
                AntiKingBtn.SetActive(false);
                GodBtn.SetActive(false);
                AntiGodBtn.SetActive(false);
                break;
        }
    }

    /// <summary>
    /// HeroSkillTab.cs 와 동일
    /// </summary>
    /// <param name="skillPos"></param>
    public void OnSkillIconBtnClick(int skillPos)
    {
        // Plays the skill animation on the detail view's loaded character: position 0 is the
        // ultimate and 1 to 3 are the auto skills. The position is logged in every case, even when
        // no character is loaded.
        DetailHeroInfo script =
            ViewContainer.GetViewUI(UIView.BaseViewName.detail_hero_view).GetComponent<DetailHeroInfo>();
        if (script.loadedCV != null)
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
        Debug.Log("Change character animation to skill pos: " + skillPos);
    }

    public void OnHeroPromoteClick(CommonHeroInfo _heroInfo)
    {
        PromoteHero(_heroInfo);
    }

    /// <summary>
    /// Runs as a coroutine started by ResponsePromoteHero. The blocker covers input until the
    /// clones are cleared, and the new hero data is applied only after the animation has finished.
    /// </summary>
    private IEnumerator PromoteAnimation(CommonHeroInfo _heroInfo, BaseHeroInfo newBaseHeroInfo)
    {
        blocker.SetActive(true);

        // Each gain is the difference between the promotion table rows for the current and the
        // next promote, looked up by the promote number as a string.
        CommonStats currStat = Singleton<CharacterPromtionInfo>.GetInstance.Stats(_heroInfo.promote.ToString());
        CommonStats nextStat = Singleton<CharacterPromtionInfo>.GetInstance.Stats((_heroInfo.promote + 1).ToString());

        // Flat stats are floored, so an attack gain of 12.7 shows as +12.
        promoteStatLabels[0].text = Singleton<Locale>.GetInstance.GetValue("Common_HeroStatus_Attack") + " +" + Mathf.FloorToInt(nextStat.Attack - currStat.Attack).ToString();
        promoteStatLabels[1].text = Singleton<Locale>.GetInstance.GetValue("Common_HeroStatus_Defence") + " +" + Mathf.FloorToInt(nextStat.Defence - currStat.Defence).ToString();
        promoteStatLabels[2].text = Singleton<Locale>.GetInstance.GetValue("Common_HeroStatus_Hp") + " +" + Mathf.FloorToInt(nextStat.Hp - currStat.Hp).ToString();
        // Rate stats are fractions shown as a percent with one decimal, so a difference of 0.015
        // becomes 1.5%.
        promoteStatLabels[3].text = Singleton<Locale>.GetInstance.GetValue("Common_HeroStatus_CriticalRate") + " +" + ((nextStat.CriticalRate - currStat.CriticalRate) * 100f).ToString("0.0") + "%";
        promoteStatLabels[4].text = Singleton<Locale>.GetInstance.GetValue("Common_HeroStatus_ExtraCriticalDamage") + " +" + ((nextStat.ExtraCriticalDamage - currStat.ExtraCriticalDamage) * 100f).ToString("0.0") + "%";
        promoteStatLabels[5].text = Singleton<Locale>.GetInstance.GetValue("Common_HeroStatus_Evasion") + " +" + ((nextStat.Evasion - currStat.Evasion) * 100f).ToString("0.0") + "%";


        DetailHeroInfo dh = ViewContainer.GetViewUI(UIView.BaseViewName.detail_hero_view).GetComponent<DetailHeroInfo>();
        if(dh.loadedCV != null)
        {
            dh.loadedCV.ChangeAnimation("Ultimate_skill", true);
        }

        // Each equipment object is cloned under equipParant at the original's local position and
        // scale, and its four animations start. The original is then hidden and the matching stat
        // label appears, with 0.3 seconds between slots.
        for (int i = 0; i < equipObjs.Length; i++)
        {
            GameObject go = Instantiate(equipObjs[i], Vector3.one, Quaternion.identity) as GameObject;
            garbages.Add(go);

            go.transform.SetParent(equipParant);
            go.transform.localPosition = equipObjs[i].transform.localPosition;
            go.transform.localScale = equipObjs[i].transform.localScale;

            go.GetComponent<MoveAnimation>().StartAnimation();
            go.GetComponent<AlphaAnimation>().StartAnimation();
            go.GetComponent<RotateAnimation>().StartAnimation();
            go.GetComponent<ScaleAnimation>().StartAnimation();

            equipObjs[i].SetActive(false);
            promoteStatLabels[i].gameObject.SetActive(true);
            yield return new WaitForSeconds(0.3f);
        }

        yield return new WaitForSeconds(this.PromotePopupDelay);

        // 프로모션 애니메이션.
        garbages.ForEach((GameObject go) =>
        {
            // Clones are deactivated and destroyed at once, then the list is cleared so the next
            // promotion starts empty.
            go.SetActive(false);
            DestroyImmediate(go);
        });
        garbages.Clear();

        // Restores the originals and hides the stat labels, ready for the next run.
        for (int i = 0; i < equipObjs.Length; i++)
        {
            promoteStatLabels[i].gameObject.SetActive(false);
            equipObjs[i].SetActive(true);
        }

        blocker.SetActive(false);

        // The server's hero data is applied before the popup reads post stats and the promote
        // value.
        _heroInfo.HeroDataChange(newBaseHeroInfo, CommonHeroInfo.HeroStatus.acquired);
        HighLightManager.GetInstance.OnPromoteHero(_heroInfo);

        // 팝업 동작.
        GameObject upg = PopupContainer.GetPopupUI(UIView.OverlayViewName.upgrade_hero);
        UpgradeHero upgScript = upg.GetComponent<UpgradeHero>();
        upgScript.SetPostStats(_heroInfo);

        // The promote value is read after HeroDataChange. If it equals a passive threshold, that
        // threshold's list position plus one is the unlocked skill index, matching SetPromoteTab's
        // numbering; reaching the second threshold unlocks skill 2.
        if (generalInfo.GetAddPassivePromote().Contains(_heroInfo.promote))
        {
            upgScript.SetSkill(_heroInfo, generalInfo.GetAddPassivePromote().IndexOf(_heroInfo.promote) + 1);
        }
        else
        {
            upgScript.SetNoSkill();
        }
        
        // RequestPromoteHero stored the pre stats and the lines above set the post stats, so the
        // popup opens with both.
        upgScript.SetAsPromote(_heroInfo);
        upg.GetComponent<UIView>().OpenUI();
    }

    /// <summary>
    /// Checks run in this order: promote below the cap, every equipment slot equipped, then gold
    /// for the current promote's cost. A true result from RequireGoldPopup stops the request; the
    /// server is asked only when every check passes.
    /// </summary>
    public void PromoteHero(CommonHeroInfo heroInfo)
    {
        if (heroInfo.promote < TELRIVIO.Singleton<TELRIVIO.GeneralInfo>.GetInstance.GetCharacterPromoteMax())
        {
            for (int i=0; i<heroInfo.equipments.Length; i++)
            {
                if (!heroInfo.equipments[i].isEquiped)
                {
                    PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Info_NeedPromoteEquipment", "Common_Button_Confirm");
                    return;
                }
            }

            if (PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>()
                .RequireGoldPopup(TELRIVIO.Singleton<TELRIVIO.CharacterPromtionInfo>.GetInstance
                .PromoteCost(heroInfo.promote.ToString())))
            {
                return;
            }

            RequestPromoteHero(heroInfo);
        }
        else
        {
            PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Info_PromoteMax", "Common_Button_Confirm");
        }
    }

    private void RequestPromoteHero(CommonHeroInfo heroInfo)
    {
        NetworkManager nm = NetworkManager.GetInstance;
        LitJson.JsonData jsonData = new LitJson.JsonData();
        // The request body carries only the hero id, under cbase.
        jsonData["cbase"] = heroInfo.heroId;

        GameObject upg = PopupContainer.GetPopupUI(UIView.OverlayViewName.upgrade_hero);
        // Pre-promotion stats must be stored now, before the server response changes the hero.
        upg.GetComponent<UpgradeHero>().SetPreStats(heroInfo);

        // On success ResponsePromoteHero runs; on failure the message is only logged.
        nm.RequestProtocol2("promote_hero", jsonData, new NetworkManager.Response(ResponsePromoteHero), new NetworkManager.FailMsg(OnFailedPromoteHero), true, true);
    }

    private void ResponsePromoteHero(LitJson.JsonData data)
    {
        LitJson.JsonData hero = LitJson.ExJsonData.GetField(data, "hero");
        BaseHeroInfo newBaseHeroInfo = HeroManager.GetInstance.DataToBaseHeroInfo(hero);
        // The hero is looked up by the id in the response, and the animation receives both the
        // acquired hero and the new data to apply.
        CommonHeroInfo heroInfo = HeroManager.GetInstance.GetAcquiredHeroById(newBaseHeroInfo.heroId);
        
        MasterAudio.PlaySound("Sound_Growth");

        StartCoroutine(PromoteAnimation(heroInfo, newBaseHeroInfo));

    }

    private void OnFailedPromoteHero(string msg)
    {
        Debug.Log(msg);
    }

    public void OnEquipmentClick(CommonHeroInfo _heroInfo, int _equipPos)
    {
        // Opens the equipment select popup for the clicked slot, using the hero and index bound in
        // SetPromoteTab.
        GameObject equipSelect = PopupContainer.GetPopupUI(UIView.OverlayViewName.equip_selected);
        equipSelect.GetComponent<UIView>().OpenUI();
        equipSelect.GetComponent<EquipSelectPopup>().SetEquipSelectedPopup(_heroInfo,_equipPos);
    }
}
