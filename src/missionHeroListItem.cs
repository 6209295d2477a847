/*
 * Shows one hero icon in a mission hero list, plus a sub-reward marker that Init hides and
 * SetSubRewardHero shows.
 */
using UnityEngine;

public class missionHeroListItem : MonoBehaviour {

	public GameObject SubRewardIcon;
	public HeroIconBox HeroIcon;

	public void Init()
	{
		SubRewardIcon.SetActive(false);
	}

	public void SetSubRewardHero()
	{
		SubRewardIcon.SetActive(true);
	}

	/// <summary>
	/// HeroID must parse as an int.
	/// </summary>
	public void SetHeroIcon(string HeroID)
	{
		HeroIcon.SetHeroIcon(Singleton<TELRIVIO.HeroManager>.GetInstance.GetAcquiredHeroById(int.Parse(HeroID)),
		                     new System.Collections.Generic.List<HeroIconBox.IconBoxOption>() {
			HeroIconBox.IconBoxOption.basic,
			HeroIconBox.IconBoxOption.evol
		});
	}
}
