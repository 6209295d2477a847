/*
 * One hero item in the selection list: SetHero shows the hero's icon, evolution stars and, for
 * invasion decks, remaining hp and mp, and a tap toggles membership through
 * DeckSettingUI.Instance. Matcher is a plain holder of settable properties that nothing in these
 * files reads.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;

public class Matcher
{
    public int aid { get; set; }
    public string aname { get; set; }
    public int level { get; set; }
    public int gid { get; set; }
    public string gname { get; set; }
    public int arena_rating { get; set; }
    public int cbase { get; set; }
}

public class DecksettingHero : MonoBehaviour
{
    public GameObject selectedUI;
    public HeroIconBox heroIconBox;
    public GameObject[] stars;
    public UIGrid starGrid;
    public string attackRange;
    public HeroRemaininfoUI remainInfo;

    [HideInInspector]
    public CommonHeroInfo heroInfo;

    private int starIndex;

    private bool selected = false;

    public void SetHero(CommonHeroInfo heroInfo)
    {
        this.heroInfo = heroInfo;

        heroIconBox.SetHeroIcon(heroInfo, new List<HeroIconBox.IconBoxOption>() { HeroIconBox.IconBoxOption.basic, HeroIconBox.IconBoxOption.element, HeroIconBox.IconBoxOption.evol, HeroIconBox.IconBoxOption.level });

        HeroManager heroManager = Singleton<HeroManager>.GetInstance;

        attackRange = Singleton<IOCharacterBaseInfo>.GetInstance.GetAttackRange(heroInfo.heroId.ToString());

        // Stars below the evolution count are shown, so evolution 3 lights stars 0 to 2.
        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].SetActive(i < heroInfo.evolution);
        }
        starGrid.Reposition();

        // Reads the screen's deck type, so the screen has to set it before the items are built.
        if(DeckSettingUI.Instance.deckType == DeckSettingUI.DeckType.Invasion)
        {
	 		var manager = Singleton<InvasionManager>.GetInstance;
	 		var data = manager.GetRemainInfo(heroInfo.heroId);
	 		remainInfo.ActiveUI(true);
	 		remainInfo.SetUI(data.hpRate, data.mpRate);
	 	}
	 	else
	 	{
	 		remainInfo.ActiveUI(false);
	 	}

    }

    /// <summary>
    /// Selecting marks the item only if EnterDeck accepts it; deselecting always clears the mark
    /// and removes the hero.
    /// </summary>
    public void SelectDeckMember(bool value)
    {
        if (value)
        {
            if (DeckSettingUI.Instance.EnterDeck(this))
            {
                selected = value;
                selectedUI.SetActive(value);
	            starGrid.gameObject.SetActive(true);
	            starGrid.Reposition();
            }
        }
        else
        {
            selected = value;
            selectedUI.SetActive(value);
            starGrid.gameObject.SetActive(false);
            DeckSettingUI.Instance.LeaveDeck(this);
        }
    }

    public void onClick()
    {
        // Taps are ignored until the saved deck is restored; while the remain info is shown, as in
        // invasion mode, a hero with no hp left can't be toggled.
        if(DeckSettingUI.Instance.readytoclick)
        {
        	if(remainInfo.gameObject.activeSelf)
        	{
	    		var manager = Singleton<InvasionManager>.GetInstance;
		        if(manager.GetRemainInfo(heroInfo.heroId).hpRate > 0.0f)
		        {
			        SelectDeckMember(!selected);
        			Singleton<GoogleAnalyticsLog>.GetInstance.ChangeDeckhero(heroInfo.heroId);
			    }
        	} else {
		        SelectDeckMember(!selected);
        		Singleton<GoogleAnalyticsLog>.GetInstance.ChangeDeckhero(heroInfo.heroId);
			}
        }
    }

    void OnDisable()
    {

    }

    void OnDestroy()
    {
        heroInfo = null;
        remainInfo = null;
    }
}
