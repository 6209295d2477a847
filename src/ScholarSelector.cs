/*
 * Drives one selector panel. It maps its index to a dungeon stage type and lists every hero whose
 * scholarship matches scholarKey as an icon in a grid. It also shows the open or closed state and
 * the opening weekdays. On click it either asks ScholarDungeonUI to open the difficulty panel or
 * shows a popup when the dungeon is closed. The first SetInfo call builds the hero list and the
 * click binding; later calls only refresh the existing icons and sort them again.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class ScholarSelector : MonoBehaviour
{
    public GameObject On;
    public GameObject Off;
    public UIButton Btn;
    public UIScrollView scrollView;
    public UIGrid grid;
    public GameObject baseHeroIcon;
    /// <summary>
    /// ScholarDungeonUI drives these animations when this panel is chosen or another one is. The
    /// two select animations and the two back animations are optional and may be left null.
    /// </summary>
    public RotateAnimation selectAni1;
    public MoveAnimation selectAni2;
    public RotateAnimation selectBackAni1;
    public MoveAnimation selectBackAni2;
    public MoveAnimation notSelectAni;
    public MoveAnimation notSelectBack;
    public SJLabel DayLabel;
    /// <summary>
    /// Compared with the ToString() of each hero's scholarship to decide which heroes this panel
    /// lists.
    /// </summary>
    public string scholarKey;

    private ScholarDungeonUI mUI;
    private bool init;
    private List<TELRIVIO.CommonHeroInfo> selectedHeroes;
    /// <summary>
    /// Holds one icon per hero, keyed by the hero object. SortHero reorders grid children through
    /// this map.
    /// </summary>
    private Dictionary<TELRIVIO.CommonHeroInfo, ScholarHeroIcon> heroes;
    /// <summary>
    /// Stays empty when the index is outside 0 to 3. In that case SetInfo logs an error instead of
    /// setting the open state and the day list.
    /// </summary>
    private string stageType = string.Empty;

    public void SetInfo(int index, ScholarDungeonUI UI)
    {
        if (!init)
        {
            mUI = UI;
            // Indexes 0 to 3 map to the four condition dungeon time keys, and any other index
            // leaves stageType unset.
            switch (index)
            {
                case 0:
                    stageType = TELRIVIO.StageTypeTimeInfo.KEY_CONDITION01;
                    break;
                case 1:
                    stageType = TELRIVIO.StageTypeTimeInfo.KEY_CONDITION02;
                    break;
                case 2:
                    stageType = TELRIVIO.StageTypeTimeInfo.KEY_CONDITION03;
                    break;
                case 3:
                    stageType = TELRIVIO.StageTypeTimeInfo.KEY_CONDITION04;
                    break;
                default:
                    break;
            }
            EventDelegate clickDelegate = new EventDelegate(this, "OnClick");
            // The index is stored as the delegate's argument, so OnClick receives which dungeon
            // this panel stands for.
            clickDelegate.parameters[0].value = index;
            Btn.onClick = new List<EventDelegate>() { clickDelegate };
            init = true;
            heroes = new Dictionary<TELRIVIO.CommonHeroInfo, ScholarHeroIcon>();
            FilterByDeckCondition();
            for (int i = 0; i < selectedHeroes.Count; i++)
            {
                SetHero(selectedHeroes[i]);
            }
            StartCoroutine(SortHero());
        }
        else
        {
            // selectedHeroes is not rebuilt here; only the icons of the heroes collected on the
            // first call are refreshed and sorted again.
            for (int i = 0; i < selectedHeroes.Count; i++)
            {
                SetHero(selectedHeroes[i]);
            }
            StartCoroutine(SortHero());
        }

        if (string.IsNullOrEmpty(stageType))
        {
            Debug.Log("Wrong StageType");
        }
        else
        {
            // Both objects read the same open check, so exactly one of On and Off is active.
            On.SetActive(Singleton<TELRIVIO.StageTypeTimeInfo>.GetInstance.IsOpenedDungeon(stageType));
            Off.SetActive(!Singleton<TELRIVIO.StageTypeTimeInfo>.GetInstance.IsOpenedDungeon(stageType));
            TELRIVIO.TimeCondition[] times = Singleton<TELRIVIO.StageTypeTimeInfo>.GetInstance.GetTimeOfDungeon(stageType);
            List<string> days = new List<string>();
            for (int i = 0; i < times.Length; i++)
            {
                // Each opening day becomes the first character of its localized day name, so two
                // days give two one-letter entries joined by a comma.
                days.Add(Singleton<TELRIVIO.Locale>.GetInstance.GetValue("Common_Unit_" + times[i].dayOfWeek.ToString()).Substring(0, 1));
            }
            DayLabel.SetText(string.Join(",", days.ToArray()));
        }
    }

    /// <summary>
    /// Collects matching heroes from the acquired, available and unacquired lists, in that order.
    /// If one hero object appears in more than one list, SetHero's dictionary check still gives it
    /// a single icon.
    /// </summary>
    private void FilterByDeckCondition()
    {
        selectedHeroes = new List<TELRIVIO.CommonHeroInfo>();
        for (int i = 0; i < Singleton<TELRIVIO.HeroManager>.GetInstance.acquiredHeroCount; i++)
        {
            if (Singleton<TELRIVIO.HeroManager>.GetInstance.acquiredHeroes[i].scholarship.ToString() == scholarKey)
            {
                selectedHeroes.Add(Singleton<TELRIVIO.HeroManager>.GetInstance.acquiredHeroes[i]);
            }
        }
        for (int i = 0; i < Singleton<TELRIVIO.HeroManager>.GetInstance.availableHeroCount; i++)
        {
            if (Singleton<TELRIVIO.HeroManager>.GetInstance.availableHeroes[i].scholarship.ToString() == scholarKey)
            {
                selectedHeroes.Add(Singleton<TELRIVIO.HeroManager>.GetInstance.availableHeroes[i]);
            }
        }
        for (int i = 0; i < Singleton<TELRIVIO.HeroManager>.GetInstance.unacquiredHeroCount; i++)
        {
            if (Singleton<TELRIVIO.HeroManager>.GetInstance.unacquiredHeroes[i].scholarship.ToString() == scholarKey)
            {
                selectedHeroes.Add(Singleton<TELRIVIO.HeroManager>.GetInstance.unacquiredHeroes[i]);
            }
        }
    }

    /// <summary>
    /// The first time a hero is seen, this creates its icon under the grid and copies the
    /// template's local scale after reparenting. After that it only refreshes the existing icon,
    /// for example when the hero is now acquired.
    /// </summary>
    private void SetHero(TELRIVIO.CommonHeroInfo hero)
    {
        if (!heroes.ContainsKey(hero))
        {
            GameObject iconObject = Instantiate(baseHeroIcon, Vector3.zero, Quaternion.identity) as GameObject;
            iconObject.transform.SetParent(grid.transform);
            iconObject.transform.localScale = baseHeroIcon.transform.localScale;
            ScholarHeroIcon heroIcon = iconObject.GetComponent<ScholarHeroIcon>();
            heroIcon.SetHeroIcon(hero, new List<HeroIconBox.IconBoxOption>() { HeroIconBox.IconBoxOption.evol, HeroIconBox.IconBoxOption.level });
            iconObject.SetActive(true);
            heroes.Add(hero, heroIcon);
        }
        else
        {
            heroes[hero].SetHeroIcon(hero, new List<HeroIconBox.IconBoxOption>() { HeroIconBox.IconBoxOption.evol, HeroIconBox.IconBoxOption.level });
        }
    }

    /// <summary>
    /// Each SetAsFirstSibling moves an icon to the front, so the last one moved ends up first.
    /// Moving unacquired heroes first and acquired heroes last puts every acquired icon ahead, in
    /// AcquiredHeroCompare order, because the reversal and the front insertion cancel out.
    /// Unacquired icons follow in selectedHeroes order: collection order on the first call and
    /// UnacquiredHeroCompare order afterwards, since that sort runs after the subset is taken.
    /// Acquired heroes that this panel does not list are skipped by the ContainsKey check.
    /// </summary>
    private IEnumerator SortHero()
    {
        List<TELRIVIO.CommonHeroInfo> acquiredHero = Singleton<TELRIVIO.HeroManager>.GetInstance.acquiredHeroes.ToList();
        acquiredHero.Sort(new AcquiredHeroCompare());
        acquiredHero.Reverse();
        List<TELRIVIO.CommonHeroInfo> notAcquiredHero = selectedHeroes.FindAll(hero => !acquiredHero.Contains(hero));
        selectedHeroes.Sort(new UnacquiredHeroCompare());
        notAcquiredHero.Reverse();

        for (int i = 0; i < notAcquiredHero.Count; i++)
        {
            if (heroes.ContainsKey(notAcquiredHero[i]))
            {
                heroes[notAcquiredHero[i]].transform.SetAsFirstSibling();
            }
        }
        for (int i = 0; i < acquiredHero.Count; i++)
        {
            if (heroes.ContainsKey(acquiredHero[i]))
            {
                heroes[acquiredHero[i]].transform.SetAsFirstSibling();
            }
        }

        // Requesting a reposition and then waiting one frame lets the grid lay out the reordered
        // children before the scroll view position is reset.
        grid.repositionNow = true;
        yield return null;
        scrollView.ResetPosition();
    }

    /// <summary>
    /// Logs a page view each time the panel becomes active, so every re-enable counts again.
    /// </summary>
    private void OnEnable()
    {
        Singleton<GoogleAnalyticsLog>.GetInstance.EnterPageView(GoogleAnalyticsLog.PageView.conditiondungeon);
    }

    /// <summary>
    /// Maps the bound index to both the time key used for the open check and the stage-list key.
    /// When the dungeon is open, the difficulty coroutine runs on this selector's own
    /// MonoBehaviour, so it stops if this selector's object is deactivated.
    /// </summary>
    public void OnClick(int index)
    {
        TELRIVIO.StageListInfo stageListInfo = Singleton<TELRIVIO.StageListInfo>.GetInstance;
        int[] stageList = null;
        string type = string.Empty;
        switch (index)
        {
            case 0:
                type = TELRIVIO.StageTypeTimeInfo.KEY_CONDITION01;
                stageList = stageListInfo.GetConditionStageList(TELRIVIO.StageListInfo.KEY_CONDITION01);
                break;
            case 1:
                type = TELRIVIO.StageTypeTimeInfo.KEY_CONDITION02;
                stageList = stageListInfo.GetConditionStageList(TELRIVIO.StageListInfo.KEY_CONDITION02);
                break;
            case 2:
                type = TELRIVIO.StageTypeTimeInfo.KEY_CONDITION03;
                stageList = stageListInfo.GetConditionStageList(TELRIVIO.StageListInfo.KEY_CONDITION03);
                break;
            case 3:
                type = TELRIVIO.StageTypeTimeInfo.KEY_CONDITION04;
                stageList = stageListInfo.GetConditionStageList(TELRIVIO.StageListInfo.KEY_CONDITION04);
                break;
            default:
                break;
        }

        if (Singleton<TELRIVIO.StageTypeTimeInfo>.GetInstance.IsOpenedDungeon(type))
        {
            StartCoroutine(mUI.SetDifficulty(index, stageList, type));
        }
        else
        {
            GameObject popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.simple_popup);
            SimplePopupUI simplePopup = popup.GetComponent<SimplePopupUI>();
            simplePopup.SetSimplePopup("Popup_Need_TimeCondition", Vector3.zero);
        }
    }
}
