/*
 * Supplies the hero selection list: SetDeckCondition picks which acquired heroes are offered, and
 * the scroll base class asks GetNextContents for one item per index. Each built item is kept by
 * hero id for GetHero, and EndSetting is raised after the last index is built so DeckSettingUI can
 * restore the saved deck. The map is cleared on disable, and each later enable asks the scroll
 * view to refresh.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using TELRIVIO;

public class DecksettingHeros : BaseCustomScrollItem
{
    public UIScrollView scrollview;
    [SerializeField]
    GameObject scrollItem;

    private bool firstOpen = true;

    /// <summary>
    /// Items by hero id string; Add throws on a repeated id, so the map has to be cleared before
    /// the items are rebuilt.
    /// </summary>
    SortedDictionary<string, DecksettingHero> scrollItemList = new SortedDictionary<string, DecksettingHero>();

    private List<int> deckHeros = new List<int>();
    public event Action EndSetting;

    /// <summary>
    /// Returns null past the end, telling the caller there are no more items.
    /// </summary>
    public override GameObject GetNextContents(int index)
    {
        if (index < deckHeros.Count)
        {
            GameObject itemObject = Instantiate(scrollItem, Vector3.zero, Quaternion.identity) as GameObject;
            itemObject.SetActive(true);
            UIDragScrollView dragScrollView = itemObject.GetComponent<UIDragScrollView>();
            dragScrollView.scrollView = scrollview;
            SetContent(itemObject, index);

            if (index == deckHeros.Count - 1 && EndSetting != null)
            {
                EndSetting();
            }
            return itemObject;
        }
        return null;
    }
    
    /// <summary>
    /// Gives null for an id with no created item.
    /// </summary>
    public DecksettingHero GetHero(string heroID)
    {
        DecksettingHero hero;
        scrollItemList.TryGetValue(heroID, out hero);
        return hero;
    }

    void SetContent(GameObject itemObject, int heroIndex)
    {
        HeroManager heroManager = Singleton<HeroManager>.GetInstance;

        DecksettingHero hero = itemObject.GetComponent<DecksettingHero>();

        CommonHeroInfo heroInfo = heroManager.GetAcquiredHeroById(deckHeros[heroIndex]);

        hero.SetHero(heroInfo);

        itemObject.name = heroInfo.heroId.ToString();

        scrollItemList.Add(heroInfo.heroId.ToString(), hero);

    }

    /// <summary>
    /// With no conditions every acquired hero is offered; otherwise a hero is offered when any of
    /// its conditions matches any requested one, so conditions A and B admit a hero tagged only B.
    /// </summary>
    public void SetDeckCondition(string[] deckConditions)
    {
        deckHeros.Clear();

        HeroManager heroManager = Singleton<HeroManager>.GetInstance;

        if (deckConditions == null || deckConditions.Length == 0)
        {
            foreach (CommonHeroInfo hero in heroManager.acquiredHeroes)
            {
                deckHeros.Add(hero.heroId);
            }
            return;
        }

        foreach (CommonHeroInfo hero in heroManager.acquiredHeroes)
        {
            List<string> heroConditions = Singleton<IOCharacterBaseInfo>.GetInstance.GetDeckConditions(hero.heroId.ToString());
            for(int i = 0; i < deckConditions.Length; ++i)
            {
	            if (heroConditions.Contains(deckConditions[i]))
	            {
	                deckHeros.Add(hero.heroId);
	                break;
	            }
	        }
        }
    }

    public override int GetDataCount()
    {
        return deckHeros.Count;
    }

    void OnEnable()
    {
        // The first enable skips DataUpdated; each later one refreshes the list.
        if(firstOpen) {
            firstOpen = false;
        } else {
            CustomScrollView csv = GetComponent<CustomScrollView>();
            csv.DataUpdated();
        }
    }
    
    void OnDisable()
    {
        scrollItemList.Clear();
    }

    void OnDestroy()
    {
        scrollItem = null;
        scrollItemList = null;
        deckHeros = null;
    }
}
