/*
 * Supplies scroll items for training, one card per acquired hero. The hero list is sorted and
 * cached on Awake, and each instantiated card is linked to the shared trainingUI and the scroll
 * view before SetInfo runs.
 */
using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;

public class TrainingHeroCard : BaseCustomScrollItem
{
	private GameObject heroCard;
	private List<CommonHeroInfo> heroDataPool;

	[SerializeField]
	private TrainingUI trainingUI;
	
	void Awake()
	{
		heroCard = HomeUILoadManager.GetUIAsset("TrainingHeroCard");

        TELRIVIO.HeroManager.GetInstance.SortAllHeroes();
		heroDataPool = TELRIVIO.HeroManager.GetInstance.acquiredHeroes;
	}

	public override GameObject GetNextContents(int index)
	{	
		// Indices at or past the count, which is 0 before the pool is loaded, return null.
		if (index >= GetDataCount())
		{
			return null;
		}

		GameObject go = Instantiate(heroCard, Vector3.zero, Quaternion.identity) as GameObject;
		go.name = heroDataPool[index].heroId.ToString();
		
		var cardUI = go.GetComponent<TrainingCardUI>();
		
		cardUI.trainingUI = trainingUI;
		
		cardUI.scrollView.scrollView = customScrollView.uiScrollView;
		cardUI.SetInfo(heroDataPool[index]);
		cardUI.gameObject.SetActive(true);

		return go;
	}
	
	public override int GetDataCount()
	{
		if (heroDataPool == null)
		{
			return 0;
		}

		return heroDataPool.Count;
	}
}
