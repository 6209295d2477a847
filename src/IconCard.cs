/*
 * Fills a hero card from CommonHeroInfo: the illustration through IconLoader, stars, level and a
 * localized name key.
 */
using TELRIVIO;
using UnityEngine;

public class IconCard : MonoBehaviour
{
	public MoveAnimation moveAni;

	public ScaleAnimation scaleAni;

	public UITexture illust;

	public GameObject[] stars;

	public UILabel level;

	public SJLabel heroName;

	public IconCard()
	{
	}

	public void SetCard(CommonHeroInfo heroInfo)
	{
		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.ILLUST, heroInfo.icon, this.illust);
		for (int i = 0; i < this.stars.Length; i++)
		{
			// Stars are lit from the left. With evolution 3 and five stars, indices 0 to 2 are
			// active.
			this.stars[i].SetActive(i < heroInfo.evolution);
		}
		this.level.text = heroInfo.level.ToString();
		this.heroName.SetTextByKey(heroInfo.name);
	}
}
