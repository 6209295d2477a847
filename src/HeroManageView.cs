using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;

/// <summary>
/// The hero list screen (hero_manage_view): one HeroListCard per hero, owned heroes first, then
/// those ready to summon, then the locked ones, each group in HeroManager's sort order. Cards are
/// kept by hero id and reused; a card registers itself here on its first refresh (InitCrard).
/// </summary>
public class HeroManageView : MonoBehaviour
{
	[SerializeField]
	private UIGrid grid;

	[SerializeField]
	private GameObject heroCard;

	private Dictionary<int, HeroListCard> cards = new Dictionary<int, HeroListCard>();

	private HeroManager heroManager
	{
		get { return Singleton<HeroManager>.GetInstance; }
	}

	/// <summary>
	/// Redrawn on every enable, since summons, evolutions and soul stones move heroes between the
	/// groups while the screen is away.
	/// </summary>
	void OnEnable()
	{
		heroManager.SortAllHeroes();

		List<CommonHeroInfo> heroes = new List<CommonHeroInfo>();
		heroes.AddRange(heroManager.acquiredHeroes);
		heroes.AddRange(heroManager.availableHeroes);
		heroes.AddRange(heroManager.unacquiredHeroes);

		for (int i = 0; i < heroes.Count; i++)
		{
			HeroListCard card;
			if (!cards.TryGetValue(heroes[i].heroId, out card))
			{
				GameObject go = NGUITools.AddChild(grid.gameObject, heroCard);
				go.name = heroes[i].heroId.ToString();
				card = go.GetComponent<HeroListCard>();
				card.heroManageView = this;
				// the card draws its hero when enabled
				card.heroInfo = heroes[i];
				go.SetActive(true);
			}

			card.SetHeroListCard(heroes[i]);
			card.transform.SetSiblingIndex(i);
		}

		grid.repositionNow = true;
	}

	/// <summary>
	/// Called by a card the first time it is drawn; from then on the card is reused for its hero.
	/// </summary>
	public void InitCrard(HeroListCard card)
	{
		cards[card.heroInfo.heroId] = card;
	}
}
