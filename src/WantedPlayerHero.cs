/*
 * Shows one opponent hero portrait: a frame chosen by promotion, the icon, an element sprite,
 * level, grade stars and HP/MP remains. Init restores an unknown placeholder.
 */
using UnityEngine;

public class WantedPlayerHero  : MonoBehaviour 
{
	[SerializeField] private UISprite  baseSprite   = null;
	[SerializeField] private UITexture heroIcon     = null;
	[SerializeField] private UISprite  elementSprite= null;
	[SerializeField] private UIGrid    gradeUI      = null;
	[SerializeField] private UILabel   lvUI         = null;
	
	[SerializeField] private HeroRemaininfoUI remainInfoUI = null;

    	[SerializeField] private GameObject unknownMark    = null;

	void Awake()
	{
		// Replaces the serialized reference with the HeroRemaininfoUI on this same GameObject.
		remainInfoUI = GetComponent<HeroRemaininfoUI>();
		Init();	
	}

	public void SetUI(TELRIVIO.BaseHeroInfo heroInfo)
	{
		SetUI(heroInfo.heroId.ToString(), heroInfo.evolution, heroInfo.promote, heroInfo.level);
	}

	public void SetUI(string heroID, int grade, int promotion, int lv)
	{	
		unknownMark.SetActive(false);
		
		baseSprite.spriteName = HeroIconBox.GetSpriteName(promotion);
		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(heroID), heroIcon);
		elementSprite.spriteName = "Hero_StatType_" + Singleton<IOCharacterBaseInfo>.GetInstance.GetStat(heroID);

		// A level of 0 hides the label.
		if(lv != 0)
		{
			lvUI.gameObject.SetActive(true);
			lvUI.text = lv.ToString();
        }
        else if(lvUI != null)
        {
            lvUI.gameObject.SetActive(false);
        }
		
		if(grade != 0)
		{
			gradeUI.gameObject.SetActive(true);
			// Turns on the first grade children, e.g. grade 3 with five star children shows three;
			// Reposition then lays the grid out again.
			for(int index = 0 ; index < gradeUI.transform.childCount ; ++index)
			{
				gradeUI.transform.GetChild(index).gameObject.SetActive(index < grade);
			}
			gradeUI.Reposition();
		}
		else
		{
			gradeUI.gameObject.SetActive(false);
		}
		
		// Resets the remain bars; callers set them afterwards through RemainInfo.
		remainInfoUI.InitUI();

	}
	
	public void RemainInfo(float hpPercent, float mpPercent)
	{
        remainInfoUI.SetUI(hpPercent, mpPercent);
	}
	
	public void Init()
	{
		unknownMark.SetActive(true);
		
		// Promotion 0 gives the default frame sprite.
		baseSprite.spriteName = HeroIconBox.GetSpriteName(0);
		elementSprite.spriteName = string.Empty;
		heroIcon.mainTexture  = null;

		lvUI.gameObject.SetActive(false);
		gradeUI.gameObject.SetActive(false);

		remainInfoUI.InitUI();
	}
}
