/*
 * Fills the hero illustration card with stars, name, level, artwork, promote frame, stat type icon
 * and localized story text.
 */
using UnityEngine;
using TELRIVIO;

public class HeroIllust : MonoBehaviour
{
	
	[SerializeField]
	private GameObject[] stars;
	
	[SerializeField]
	private SJLabel heroNameLabel;
	
	[SerializeField]
	private UILabel levelLabel;
	
	[SerializeField]
	private UITexture heroIllust;
	
	[SerializeField]
	private UISprite frame;

	[SerializeField]
	private UISprite stats;

	[SerializeField]
	private UILabel storyLabel;

	[SerializeField]
	private UISprite storyBg;

	private CommonHeroInfo heroInfo;
	
	private IOCharacterBaseInfo characterBaseInfo
	{
		get
		{
			return Singleton<IOCharacterBaseInfo>.GetInstance;
		}
	}
	
	public void	SetIllust(CommonHeroInfo _heroInfo)
	{
		heroInfo = _heroInfo;
		
		for (int i = 0; i < stars.Length; i++)
		{
			// One star is shown per evolution step; evolution 3 lights the first three stars.
			stars[i].SetActive(i < heroInfo.evolution);
		}
		
		heroNameLabel.SetTextByKey(characterBaseInfo.GetName(heroInfo.heroId.ToString()));
		levelLabel.text = heroInfo.level.ToString();

		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.ILLUST, characterBaseInfo.GetIcon(heroInfo.heroId.ToString()), heroIllust);

		frame.spriteName = HeroIconBox.GetSpriteName(heroInfo.promote);
		stats.spriteName = "Hero_StatType_" + Singleton<IOCharacterBaseInfo>.GetInstance.GetStat(heroInfo.heroId.ToString());
		storyLabel.text = Singleton<Locale>.GetInstance.GetValue(Singleton<IOCharacterBaseInfo>.GetInstance.GetDesc(heroInfo.heroId.ToString()));
		// The background is sized to the label's resulting height plus 100, so it grows with the
		// story text.
		storyBg.height = storyLabel.height + 100;
	}
}
