/*
 * Draws one hero entry in a hero list in one of three layouts: owned, not owned, or ready to
 * summon. It also binds the card button to the matching action. SetHeroListCard is the single
 * entry point: it stores the hero, picks a layout from heroStatus, registers the card once with
 * heroManageView, then refreshes the highlight. OnEnable replays it with the stored hero so a
 * reactivated card shows current data. Each layout replaces the button's click list, and the
 * summon action hands SetHeroListCard to HeroManager as its callback, so the card redraws itself
 * once the server confirms the summon.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;

public class HeroListCard : MonoBehaviour
{
    #region  -ViewObjects-
    [SerializeField]
    private HeroIconBox heroIconBox;
    [SerializeField]
    private GameObject acquiredObjs;
    [SerializeField]
    private GameObject unacquiredObjs;
    [SerializeField]
    private GameObject evolBarGO;
    [SerializeField]
    private GameObject summonBtnGO;
    [SerializeField]
    private UIButton heroCardBtn;
    [SerializeField]
    private HighLight hightLight;

    //Btn Objects/
    //Active
    [SerializeField]
    private GameObject[] stars_a;
    [SerializeField]
    private UILabel levelLabel_a;
    [SerializeField]
    private UILabel heroNameLabel_a;
    [SerializeField]
    private UITexture[] equipmentsIcons;
    [SerializeField]
    private GameObject[] equipmentAvailables;
    [SerializeField]
    private GameObject[] equipmentUnequiped;

    //Unactive, summon available
    [SerializeField]
    private GameObject[] stars_u;
    [SerializeField]
    private UILabel levelLabel_u;
    [SerializeField]
    private SJLabel heroNameLabel_u;
    [SerializeField]
    private UIProgressBar evolBar;
    [SerializeField]
    private UILabel evolBarLabel;

    /// <summary>
    /// Last hero drawn. OnEnable redraws from it, and does nothing while it is still null.
    /// </summary>
    [HideInInspector]
    public TELRIVIO.CommonHeroInfo heroInfo;

    /// <summary>
    /// Guards the one-time InitCrard registration in SetHeroListCard; later calls only redraw.
    /// </summary>
    private bool initialized = false;

    [HideInInspector]
    public HeroManageView heroManageView;
    #endregion

    /// <summary>
    /// Localized promote text written by promoteSet; Acquired reads its last character to build the
    /// name suffix.
    /// </summary>
    private string currentPromote;
    /// <summary>
    /// Name colour chosen by promoteSet from the promote tier and applied to the owned-hero name
    /// label.
    /// </summary>
    private Color textColor = new Color();

    public void OnEnable()
    {
        if (heroInfo != null)
        {
            SetHeroListCard(heroInfo);
        }

    }
    /// <summary>
    /// Call it Outside
    /// </summary>
    public void SetHeroListCard(CommonHeroInfo _heroInfo)
    {
        heroInfo = _heroInfo;

        heroIconBox.SetHeroIcon(_heroInfo, new List<HeroIconBox.IconBoxOption>() { HeroIconBox.IconBoxOption.basic });

        // A status outside these three cases leaves the previous layout and click handler in
        // place.
        switch (heroInfo.heroStatus)
        {
            case CommonHeroInfo.HeroStatus.acquired:
                Acquired(heroInfo);
                break;
            case CommonHeroInfo.HeroStatus.unacquired:
                Unacquired(heroInfo);
                break;
            case CommonHeroInfo.HeroStatus.available:
                Available(heroInfo);
                break;
        }

        // heroManageView must be assigned before the first call, because InitCrard is called on it
        // only on that first call for each card.
        if (!initialized)
        {
            heroManageView.InitCrard(this);
            initialized = true;
        }

        hightLight.SetHighLight(heroInfo.heroId.ToString());
    }

    #region - Sets -

    private void Acquired(CommonHeroInfo _heroInfo)
    {
        MaterialManager materialManager = Singleton<MaterialManager>.GetInstance;
        EquipmentBaseInfo equipManager = Singleton<EquipmentBaseInfo>.GetInstance;

        SetActiveObj(true, false);

        //stars
        for (int i = 0; i < stars_a.Length; i++)
        {
            // Lights the first evolution stars: with evolution 3 and five star objects, stars 0 to
            // 2 show and 3 and 4 hide.
            if (i < _heroInfo.evolution) stars_a[i].SetActive(true);
            else stars_a[i].SetActive(false);
        }
        //level
        levelLabel_a.text = _heroInfo.level.ToString();

        //promote
        promoteSet(_heroInfo);

        // promoteSet must run before this point because the name suffix and colour below come from
        // currentPromote and textColor.
        int promote = -1;
        int.TryParse(currentPromote.Substring(currentPromote.Length - 1, 1), out promote);
        //name
        if (int.TryParse(currentPromote.Substring(currentPromote.Length - 1, 1), out promote))
        {
            // If the localized promote text ends in a digit, for example a text ending in 2, the
            // label reads "Name+2"; any other last character leaves the bare name.
            heroNameLabel_a.text = string.Format("{0}+{1}", Singleton<Locale>.GetInstance.GetValue(Singleton<IOCharacterBaseInfo>.GetInstance.GetName(_heroInfo.heroId.ToString())), promote.ToString());
        }
        else
        {
            heroNameLabel_a.text = string.Format("{0}", Singleton<Locale>.GetInstance.GetValue(Singleton<IOCharacterBaseInfo>.GetInstance.GetName(_heroInfo.heroId.ToString())));
        }
        heroNameLabel_a.color = textColor;



        //Equipment
        for (int i = 0; i < equipmentsIcons.Length; i++)
        {
            // UI slot i reads equipments[i], so the hero needs at least as many equipment entries
            // as there are icon slots.
            int equipId = heroInfo.equipments[i].equipId;
            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, equipManager.GetIcon(equipId.ToString()), equipmentsIcons[i]);

            // An equipped slot hides both markers. An empty slot shows the unequipped marker, plus
            // the available marker only when the material manager says the item can be obtained
            // and its required level is at or below the hero's: required 20 with hero level 25
            // shows it, required 30 does not.
            if (heroInfo.equipments[i].isEquiped)
            {
                equipmentUnequiped[i].SetActive(false);
                equipmentAvailables[i].SetActive(false);
            }
            else
            {
                equipmentUnequiped[i].SetActive(true);
                if (materialManager.IsAcquireableEquip(equipId, 1, new List<int>()))       //Counld get
                {
                    if (equipManager.GetRequiredEquipLv(equipId.ToString()) <= heroInfo.level)
                    {
                        equipmentAvailables[i].SetActive(true);
                    }
                    else
                    {
                        equipmentAvailables[i].SetActive(false);
                    }
                }
                else        //Shouldn't get
                {
                    equipmentAvailables[i].SetActive(false);
                }
            }

        }

        // EventDelegate binds by method name, so renaming AcquiredHeroClick breaks this binding;
        // parameters[0] carries the hero into the handler.
        EventDelegate toAcquiredHeroCardBtnClick = new EventDelegate(this, "AcquiredHeroClick");
        toAcquiredHeroCardBtnClick.parameters[0].value = _heroInfo;
        // Replacing the list rather than adding to it keeps exactly one handler after repeated
        // redraws or status changes.
        heroCardBtn.onClick = new List<EventDelegate>();
        heroCardBtn.onClick.Add(toAcquiredHeroCardBtnClick);
    }

    private void Unacquired(CommonHeroInfo _heroInfo)
    {
        SetActiveObj(false, false);
        //stars
        int initGrade = Singleton<IOCharacterBaseInfo>.GetInstance.GetInitGrade(_heroInfo.heroId.ToString());
        // Unowned heroes show the character's initial grade in stars instead of an evolution
        // value.
        for (int i = 0; i < stars_u.Length; i++)
        {
            if (i < initGrade) stars_u[i].SetActive(true);
            else stars_u[i].SetActive(false);
        }
        //level
        levelLabel_u.text = _heroInfo.level.ToString();
        //name
        heroNameLabel_u.SetTextByKey(Singleton<IOCharacterBaseInfo>.GetInstance.GetName(_heroInfo.heroId.ToString()));
        //progressBar
        evolBar.value = _heroInfo.materialPercent;
        // Shows owned over required material, for example "12/30", while the bar itself uses
        // materialPercent.
        evolBarLabel.text = _heroInfo.owningMaterialCount.ToString() + "/" + _heroInfo.requiredMaterialCount.ToString();

        EventDelegate toUnacquiredHeroCardBtnClick = new EventDelegate(this, "UnacquiredHeroClick");
        toUnacquiredHeroCardBtnClick.parameters[0].value = _heroInfo;
        heroCardBtn.onClick = new List<EventDelegate>();
        heroCardBtn.onClick.Add(toUnacquiredHeroCardBtnClick);
    }

    private void Available(CommonHeroInfo _heroInfo)
    {
        // Reuses the unowned layout, then overrides visibility and the click handler; doing these
        // steps the other way round would leave Unacquired's evolution bar and handler in place.
        Unacquired(_heroInfo);

        SetActiveObj(false, true);

        EventDelegate aceeptHeroBtnClick = new EventDelegate(this, "AvailableHeroClick");
        aceeptHeroBtnClick.parameters[0].value = _heroInfo;
        heroCardBtn.onClick = new List<EventDelegate>();
        heroCardBtn.onClick.Add(aceeptHeroBtnClick);
    }

    /// <summary>
    /// acquired picks which of the two layout groups is visible; available swaps the evolution bar
    /// for the summon button.
    /// </summary>
    private void SetActiveObj(bool acquired, bool available)
    {
        acquiredObjs.SetActive(acquired);
        unacquiredObjs.SetActive(!acquired);
        evolBarGO.SetActive(!available);
        summonBtnGO.SetActive(available);
    }
    #endregion

    #region - Clicks -

    private void AcquiredHeroClick(TELRIVIO.CommonHeroInfo _heroInfo)
    {
        GameObject detailObj = ViewContainer.GetViewUI(UIView.BaseViewName.detail_hero_view);
        // Opens the hero detail view on its promote tab.
        detailObj.GetComponent<DetailHeroInfo>().SetDetailView(_heroInfo, DetailHeroInfo.TabType.promote);
        detailObj.GetComponent<UIView>().OpenUI();

    }

    private void UnacquiredHeroClick(CommonHeroInfo _heroInfo)
    {
        GameObject materialRouteObj = PopupContainer.GetPopupUI(UIView.OverlayViewName.material_route);
        materialRouteObj.GetComponent<UIView>().OpenUI();

        materialRouteObj.GetComponent<MaterialRouteNavi>().SetMaterialRoute(_heroInfo);
    }

    private void AvailableHeroClick(CommonHeroInfo _heroInfo)
    {
        // Passes SetHeroListCard as the completion callback, so HeroManager redraws this card as
        // owned after a successful summon; nothing is redrawn when the request fails.
        Singleton<HeroManager>.GetInstance.SummonHero(heroInfo, SetHeroListCard);
    }
    #endregion


    private void promoteSet(CommonHeroInfo _heroInfo)
    {
        // The key is built from the promote value as two digits, so promote 3 gives
        // "Common_Unit_Promote03".
        currentPromote = Singleton<Locale>.GetInstance.GetValue("Common_Unit_Promote" + _heroInfo.promote.ToString("00"));

        // Thresholds are read as ascending tier limits and must have at least three entries; with
        // thresholds 5, 10 and 15, promote 7 gives silver and promote 15 gives platinum.
        List<int> heroPromotes = Singleton<GeneralInfo>.GetInstance.GetAddPassivePromote();

        if (_heroInfo.promote < heroPromotes[0])
        {
            textColor = TELRIVIO.CommonHeroInfo.bronzeColor;
        }
        else if (_heroInfo.promote < heroPromotes[1])
        {
            textColor = TELRIVIO.CommonHeroInfo.silverColor;
        }
        else if (_heroInfo.promote < heroPromotes[2])
        {
            textColor = TELRIVIO.CommonHeroInfo.goldColor;
        }
        else
        {
            textColor = TELRIVIO.CommonHeroInfo.platinumColor;
        }
    }
}
