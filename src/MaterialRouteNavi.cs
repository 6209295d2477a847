using UnityEngine;
using System.Collections.Generic;
using TELRIVIO;

/// <summary>
/// The material_route popup for a hero: the soul stones it needs for its next evolution (or its
/// summon), how many are owned, and the stages they drop in, through MaterialRouteTab.
/// </summary>
public class MaterialRouteNavi : MonoBehaviour
{
	[SerializeField]
	private HeroIconBox heroIcon;

	[SerializeField]
	private MaterialRouteTab routeTab;

	private CommonHeroInfo heroInfo;

	void Awake()
	{
		UIView view = GetComponent<UIView>();
		view.onOpenUI += PlayOpenSound;
		view.onRestoreUI += Restore;
		PlayOpenSound();
	}

	void PlayOpenSound()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Button_Back");
	}

	public void SetMaterialRoute(CommonHeroInfo _heroInfo)
	{
		heroInfo = _heroInfo;

		heroIcon.SetHeroIcon(heroInfo, new List<HeroIconBox.IconBoxOption>() { HeroIconBox.IconBoxOption.basic, HeroIconBox.IconBoxOption.evolMat });

		routeTab.SetRouteView(Singleton<MaterialManager>.GetInstance.GetRequiredEvolMaterialId(heroInfo.baseHeroInfo));
	}

	/// <summary>
	/// Coming back from a stage entered through the route, the owned count and the stage states
	/// may have changed, so the popup is drawn again.
	/// </summary>
	void Restore()
	{
		if (heroInfo != null)
			SetMaterialRoute(heroInfo);
	}

	public void CloseUI()
	{
		GetComponent<UIView>().CloseUI();
	}
}
