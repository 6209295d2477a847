/*
 * Drives the hero detail screen, including the animated character model, stat labels, evolution
 * controls, four info tabs and previous/next browsing through the player's acquired heroes.
 * SetDetailView is the hub. It swaps the shown hero, asks BattlePool to load the character visual
 * asynchronously, and refreshes every label and button. It then re-subscribes to the hero's
 * onDataChange, so later data changes redraw the view. OnEnable reloads the visual that
 * ReleaseCharacter hid on close, and ResetView redraws on restore. The tab, evolution and
 * next/previous buttons are rebound on every redraw and call back into SetDetailView or the tab
 * methods.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using TELRIVIO;

public class DetailHeroInfo : MonoBehaviour
{
	/// <summary>
	/// Selects which info tab is open; lego is shown through StoryTabOn and legoTab.
	/// </summary>
	public enum TabType
	{
		promote,
		skill,
		stats,
		lego
	}

	[SerializeField]
	private HeroIllust illust;
	
	[SerializeField]
	private HeroPromoteTab promoteTab;
	
	[SerializeField]
	private HeroSkillTab skillTab;
	
	[SerializeField]
	private HeroStatsTab statsTab;
	
	[SerializeField]
	private HeroLegoTab legoTab;
	
	[SerializeField]
	private GameObject CharacterVisualHolder;
	
	/// <summary>
	/// The BattleCharacterVisual on CharacterVisualHolder, set once a model has loaded; null until
	/// the first load completes.
	/// </summary>
	public BattleCharacterVisual loadedCV;

	[SerializeField]
	private GameObject characterLoadingImg;
	
	[SerializeField]
	private CharacterVisualPanel characterVisualPanel;

	[SerializeField]
	private UILabel heroNameLabel;

	[SerializeField]
	private UILabel AttackLabel;
	
	[SerializeField]
	private UILabel DefenceLabel;
	
	[SerializeField]
	private UILabel HPLabel;
	
	[SerializeField]
	private UILabel battleLabel;

	[SerializeField]
	private UISprite frame;

	[SerializeField]
	private UISprite stats;

	[SerializeField]
	private UIProgressBar evolutionBar;
	
	[SerializeField]
	private UILabel evolutionLabel;

	[SerializeField]
	private UISprite evolutionSprite;

	[SerializeField]
	private UIButton evolutionBtn;
	
	[SerializeField]
	private GameObject evolutionAvailble;

	[SerializeField]
	private UIButton evolutionRouteBtn;

	[SerializeField]
	private UIButton promoteTabBtn;
	
	[SerializeField]
	private UIButton skillTabBtn;
	
	[SerializeField]
	private UIButton statsTabBtn;
	
	[SerializeField]
	private UIButton storyTabBtn;

	[SerializeField]
	private GameObject nextHeroObj;
	
	[SerializeField]
	private GameObject preHeroObj;

	[SerializeField]
	private UIButton nextHeroBtn;
	
	[SerializeField]
	private UIButton preHeroBtn;

	/// <summary>
	/// Hero currently displayed, and the one whose onDataChange this view is subscribed to.
	/// </summary>
	private CommonHeroInfo heroInfo;

	/// <summary>
	/// Neighbours in the acquired-hero list, recomputed by SetPreNextHeroBtn on every redraw.
	/// </summary>
	private CommonHeroInfo preHeroInfo;

	private CommonHeroInfo nextHeroInfo;
	
	/// <summary>
	/// Remembered so that ResetView, onDataChange redraws and next/previous browsing reopen the
	/// same tab.
	/// </summary>
	private TabType currentTab;

	private IOCharacterBaseInfo characterBaseInfo
	{
		get
		{
			return Singleton<IOCharacterBaseInfo>.GetInstance;
		}
	}

	private ExperienceInfo expInfo
	{
		get
		{
			return Singleton<ExperienceInfo>.GetInstance;
		}
	}
	
	/// <summary>
	/// Hooks the view lifecycle: a restore redraws the view and a close releases the character
	/// model. Open, restore, close and cache each play the popup sound, and the sound also plays
	/// once here.
	/// </summary>
	void Awake()
	{
		GetComponent<UIView>().onRestoreUI += ResetView;
		GetComponent<UIView>().onCloseUI += ReleaseCharacter;
		GetComponent<UIView>().onOpenUI += PlayOpenSound;
		GetComponent<UIView>().onRestoreUI += PlayOpenSound;
		GetComponent<UIView>().onCloseUI += PlayCloseSound;
		GetComponent<UIView>().onCacheUI += PlayCloseSound;

		PlayOpenSound();
	}

	/// <summary>
	/// Open and close currently play the same sound clip.
	/// </summary>
	void PlayOpenSound()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Popup01", 1,null,0,null,false,false);
	}
	
	void PlayCloseSound()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Popup01", 1,null,0,null,false,false);
	}
	
	/// <summary>
	/// When the screen is re-enabled with a hero already set, the model hidden by ReleaseCharacter
	/// is loaded again. The load callback matches the one in SetDetailView.
	/// </summary>
	void OnEnable()
	{
		if (heroInfo != null)
		{
			if (loadedCV != null)
			{
				loadedCV.ClearPlayingEffects();
				loadedCV.gameObject.SetActive(false);
				characterVisualPanel.ClearCV(loadedCV);
			}
			
			BattlePool.GetInstance.LoadForCharacter(heroInfo.heroId, 
			                                        delegate(GameObject loaded)
			                                        {
				// The pool may return null; the loading image then stays visible and no visual is
				// set.
				if (loaded == null)
					return;
				SmoothMoves.BoneAnimation ba = loaded.transform.Find("key").GetComponent<SmoothMoves.BoneAnimation>();
				
				// The previously shown bone-animation child is handed back to BattlePool before
				// the new model is parented, so only one model sits under the holder.
				if (loadedCV != null)
				{
					SmoothMoves.BoneAnimation previous = loadedCV.GetComponentInChildren<SmoothMoves.BoneAnimation>();
					if (previous != null)
					{
						RemoveCVChild(previous.gameObject);
					}
				}
				loaded.transform.SetParent(CharacterVisualHolder.transform, false);
				loaded.transform.localScale = Vector3.one;
				loaded.transform.localPosition = Vector3.zero;
				
				CharacterVisualHolder.transform.localScale = new Vector3(1f, 1f, 1f);
				
				// The holder's own BattleCharacterVisual is reused for every hero; only its
				// skinned mesh renderer and effects are replaced.
				BattleCharacterVisual cv = CharacterVisualHolder.GetComponent<BattleCharacterVisual>();
				cv.SMR = ba.GetComponent<SkinnedMeshRenderer>();
				GameObject fxObj = loaded.transform.Find("key").gameObject;
				CharacterFx curFx = fxObj.GetComponent<CharacterFx>();
				
				characterVisualPanel.AddCV(cv);
				loadedCV = cv;
				characterLoadingImg.SetActive(false);
				loadedCV.gameObject.SetActive(true);
				StartCoroutine(InitCV(ba, curFx));
				
				
				if (curFx != null)
				{
					curFx.SetController(cv);
				}
				
				cv.VisualObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
				
				loadedCV.ChangeAnimation("Idle", true);
			});
			
			// Analytics is logged only when the top view on the UIFlow stack has no overlay open.
			if (Singleton<GoogleAnalyticsLog>.HasInstance && !MonoSingleton<UIFlow>.GetInstance.ViewStackTop.HasOverlayView)
			{
				Singleton<GoogleAnalyticsLog>.GetInstance.EnterHeroInfo(heroInfo.heroId, heroInfo.level, heroInfo.promote, heroInfo.evolution);
			}
		}
	}

	public void	ResetView()
	{
		if (heroInfo != null)
		{
			SetDetailView(heroInfo);
		}
	}
	
	/// <summary>
	/// Hides the model and removes it from the visual panel without clearing loadedCV, so OnEnable
	/// or SetDetailView can clean it up later.
	/// </summary>
	public void ReleaseCharacter(){
		if (loadedCV != null){
			loadedCV.ClearPlayingEffects();
			loadedCV.gameObject.SetActive(false);
			characterVisualPanel.ClearCV(loadedCV);
		}
	}
	
	public void	SetDetailView(CommonHeroInfo _heroInfo)
	{
		SetDetailView(_heroInfo, currentTab);
	}
	
	/// <summary>
	/// Redraws everything for a hero and opens the given tab. The model is reloaded only when the
	/// hero differs from the current one and the object is active with a BattlePool present.
	/// Otherwise the hero is just stored, and OnEnable loads the model later.
	/// </summary>
	public void	SetDetailView(CommonHeroInfo _heroInfo, TabType tabType)
	{
		// The handler is removed from the old hero first and re-added at the end, so at most one
		// hero's data changes redraw this view. An early return on a null hero leaves no
		// subscription.
		if (heroInfo != null)
		{
			heroInfo.onDataChange -= SetDetailView;
		}
		
		if (characterLoadingImg != null)
		{
			// The loading image stays up until the load callback hides it, or until the same-hero
			// branch below hides it.
			characterLoadingImg.SetActive(true);
		}
		else
		{
			Debug.LogError("SetDetailView: characterLoadingImg == null");
		}
		
		if (gameObject.activeInHierarchy && MonoSingleton<BattlePool>.HasInstance)
		{
			if (heroInfo != _heroInfo)
			{
				heroInfo = _heroInfo;
				
				if (loadedCV != null)
				{
					loadedCV.ClearPlayingEffects();
					loadedCV.gameObject.SetActive(false);
					characterVisualPanel.ClearCV(loadedCV);
				}
				
				BattlePool.GetInstance.LoadForCharacter(_heroInfo.heroId, 
				                                        delegate(GameObject loaded)
				                                        {
					if (loaded == null)
						return;
					SmoothMoves.BoneAnimation ba = loaded.transform.Find("key").GetComponent<SmoothMoves.BoneAnimation>();
					
					if (loadedCV != null)
					{
						SmoothMoves.BoneAnimation previous = loadedCV.GetComponentInChildren<SmoothMoves.BoneAnimation>();
						if (previous != null)
						{
							RemoveCVChild(previous.gameObject);
						}
					}
					loaded.transform.SetParent(CharacterVisualHolder.transform, false);
					loaded.transform.localScale = Vector3.one;
					loaded.transform.localPosition = Vector3.zero;
					
					CharacterVisualHolder.transform.localScale = new Vector3(1f, 1f, 1f);
					
					BattleCharacterVisual cv = CharacterVisualHolder.GetComponent<BattleCharacterVisual>();
					cv.SMR = ba.GetComponent<SkinnedMeshRenderer>();
					GameObject fxObj = loaded.transform.Find("key").gameObject;
					CharacterFx curFx = fxObj.GetComponent<CharacterFx>();
					
					characterVisualPanel.AddCV(cv);
					loadedCV = cv;
					characterLoadingImg.SetActive(false);
					loadedCV.gameObject.SetActive(true);
					StartCoroutine(InitCV(ba, curFx));
					
					
					if (curFx != null)
					{
						curFx.SetController(cv);
					}
					
					cv.VisualObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
					
					loadedCV.ChangeAnimation("Idle", true);
				});
			}
			else
			{
				if (characterLoadingImg != null)
				{
					characterLoadingImg.SetActive(false);
				}
				else
				{
					Debug.LogError("SetDetailView: characterLoadingImg == null");
				}
				
				if (loadedCV != null)
				{
					loadedCV.VisualObj.transform.localRotation = Quaternion.Euler(Vector3.zero);
				}
				else
				{
					Debug.LogError("SetDetailView: loadedCV == null");
				}
			}
			
			if (Singleton<GoogleAnalyticsLog>.HasInstance && MonoSingleton<UIFlow>.HasInstance && MonoSingleton<UIFlow>.GetInstance.ViewStackTop != null
			    && !MonoSingleton<UIFlow>.GetInstance.ViewStackTop.HasOverlayView)
			{
				Singleton<GoogleAnalyticsLog>.GetInstance.EnterHeroInfo(heroInfo.heroId, heroInfo.level, heroInfo.promote, heroInfo.evolution);
			}
		}
		else
		{
			// Inactive object or no pool: only the hero is remembered, and the visual is loaded by
			// OnEnable.
			heroInfo = _heroInfo;
		}

		if (heroInfo == null)
		{
			Debug.LogError("SetDetailView: heroInfo == null");
			return;
		}
		battleLabel.text = heroInfo.baseHeroInfo.battlePower.ToString("n0");
		
		AttackLabel.text = heroInfo.heroStats.Attack.ToString("n0");
		DefenceLabel.text = heroInfo.heroStats.Defence.ToString("n0");
		HPLabel.text = heroInfo.heroStats.Hp.ToString("n0");
		
		evolutionBar.value = heroInfo.materialPercent;

		// At the evolution cap the counter shows "Max"; otherwise it shows owned/required
		// materials. The "available" marker appears once materialPercent reaches 1.
		if (heroInfo.evolution == Singleton<GeneralInfo>.GetInstance.GetCharacterEvolutionMax())
		{
			evolutionLabel.text = "Max";
			evolutionAvailble.SetActive(false);
		}
		else
		{
			evolutionLabel.text = heroInfo.owningMaterialCount.ToString() + "/" + heroInfo.requiredMaterialCount.ToString();
			evolutionAvailble.SetActive(heroInfo.materialPercent >= 1f);
		}

		// Each button's onClick list is replaced rather than appended to, so repeated redraws do
		// not stack handlers. The targets are bound by method name, so renaming a target method
		// breaks its button.
		evolutionBtn.onClick = new List<EventDelegate>();
		evolutionBtn.onClick.Add(new EventDelegate(this, "OnHeroEvolutionClick"));

		evolutionSprite.spriteName = "HeroInfo_Element_" + heroInfo.element.ToString();

		evolutionRouteBtn.onClick = new List<EventDelegate>();
		evolutionRouteBtn.onClick.Add(new EventDelegate(this, "OnHeroEvolutionRouteClick"));

		illust.SetIllust(heroInfo);

		// Each tab delegate carries the current hero as its single parameter.
		EventDelegate clickDelegate0 = new EventDelegate(this, "PromoteTabOn");
		clickDelegate0.parameters[0].value = heroInfo;
		promoteTabBtn.onClick = new List<EventDelegate>();
		promoteTabBtn.onClick.Add(clickDelegate0);

		EventDelegate clickDelegate1 = new EventDelegate(this, "SkillTabOn");
		clickDelegate1.parameters[0].value = heroInfo;
		skillTabBtn.onClick = new List<EventDelegate>();
		skillTabBtn.onClick.Add(clickDelegate1);

		EventDelegate clickDelegate2 = new EventDelegate(this, "StatsTabOn");
		clickDelegate2.parameters[0].value = heroInfo;
		statsTabBtn.onClick = new List<EventDelegate>();
		statsTabBtn.onClick.Add(clickDelegate2);

		EventDelegate clickDelegate3 = new EventDelegate(this, "StoryTabOn");
		clickDelegate3.parameters[0].value = heroInfo;
		storyTabBtn.onClick = new List<EventDelegate>();
		storyTabBtn.onClick.Add(clickDelegate3);

		frame.spriteName = HeroIconBox.GetSpriteName(heroInfo.promote);
		stats.spriteName = "Hero_StatType_" + Singleton<IOCharacterBaseInfo>.GetInstance.GetStat(heroInfo.heroId.ToString());

		SetPreNextHeroBtn();

		// Opening the tab may change which promote label promoteTab reports, so the name label
		// below is built after it.
		switch (tabType)
		{
		case TabType.promote:
			PromoteTabOn(heroInfo);
			break;
		case TabType.skill:
			SkillTabOn(heroInfo);
			break;
		case TabType.stats:
			StatsTabOn(heroInfo);
			break;
		case TabType.lego:
			StoryTabOn(heroInfo);
			break;
		}

		currentTab = tabType;

		SJLabel promoteText = promoteTab.GetcurrentPromote();
		string final = Singleton<Locale>.GetInstance.GetValue(promoteText.KEY);
		int promoteNum = -1;

		// Only the last character of the localized promote text is used. If it is a digit, for
		// example text ending in 3, the label reads name+3. Otherwise it shows the bare name.
		if (int.TryParse(final.Substring(final.Length - 1, 1), out promoteNum))
		{
			heroNameLabel.text = string.Format("{0}+{1}", Singleton<Locale>.GetInstance.GetValue(characterBaseInfo.GetName(heroInfo.heroId.ToString())), promoteNum.ToString());
		}
		else
		{
			heroNameLabel.text = string.Format("{0}", Singleton<Locale>.GetInstance.GetValue(characterBaseInfo.GetName(heroInfo.heroId.ToString())));
		}

		// The name colour tier is chosen by comparing promote against the first three thresholds
		// in ascending order. With thresholds [3, 6, 9], a promote of 4 gives silver and 9 or more
		// gives platinum. The list needs at least three entries.
		List<int> promoteList = Singleton<GeneralInfo>.GetInstance.GetAddPassivePromote();

		if (heroInfo.promote < promoteList[0])
		{
			heroNameLabel.color = CommonHeroInfo.bronzeColor;
		}
		else if (heroInfo.promote < promoteList[1])
		{
			heroNameLabel.color = CommonHeroInfo.silverColor;
		}
		else if (heroInfo.promote < promoteList[2])
		{
			heroNameLabel.color = CommonHeroInfo.goldColor;
		}
		else
		{
			heroNameLabel.color = CommonHeroInfo.platinumColor;
		}

		heroInfo.onDataChange += SetDetailView;
	}
	
	/// <summary>
	/// Waits until loadedCV is set, then activates it and initialises the visual with the loaded
	/// bone animation and effects.
	/// </summary>
	IEnumerator InitCV(SmoothMoves.BoneAnimation ba, CharacterFx fx)
	{
		while (loadedCV == null)
		{
			yield return null;
		}
		loadedCV.gameObject.SetActive(true);
		loadedCV.InitVisual(null, ba, fx);
	}
	
	void RemoveCVChild(GameObject garbage)
	{
		MonoSingleton<BattlePool>.GetInstance.DestroyAssetFromPool(garbage);
	}
	
	/// <summary>
	/// Three outcomes follow. A hero at the evolution cap gets a notice, and insufficient materials
	/// give another. Otherwise the gold cost of the next evolution step (evolution + 1) is looked
	/// up and a gold confirmation popup is opened.
	/// </summary>
	void OnHeroEvolutionClick()
	{
		if (heroInfo == null)
		{
			return;
		}else if(heroInfo.evolution >= Singleton<GeneralInfo>.GetInstance.GetCharacterEvolutionMax())
		{
			//maxconfirm popup
			PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Info_EvolutionMax","Common_Button_Confirm");
		}
		else if (heroInfo.materialPercent < 1f)
		{
			PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().SetPopup("Hero_Info_NeedEvolutionMaterial","Common_Button_Confirm");
		}
		else
		{
			int goldAmount = Singleton<CharacterEvolutionInfo>.GetInstance.RequireEvolutionCost(heroInfo.heroId.ToString(),(heroInfo.evolution+1).ToString());

			// If RequireGoldPopup returns true, nothing more happens here.
			if(PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>().RequireGoldPopup(goldAmount)){
				return;
			}

			// Confirming the popup calls EvolutionHero with the hero captured now.
			EventDelegate confirmDelegate = new EventDelegate(this, "EvolutionHero");
			confirmDelegate.parameters[0].value = heroInfo;
			
			PopupUI popupUI = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
			popupUI.SetCurrentPopup("Hero_Info_NeedGold",goldAmount,PopupUI.currentType.Gold,confirmDelegate);
		}
	}
	
	void EvolutionHero(CommonHeroInfo heroInfo)
	{
		Singleton<HeroManager>.GetInstance.EvolutionHero(heroInfo);
	}

	void OnHeroEvolutionRouteClick()
	{
		if (heroInfo == null)
		{
			return;
		}
		GameObject evolutionRoute = PopupContainer.GetPopupUI(UIView.OverlayViewName.material_route);
		evolutionRoute.GetComponent<UIView>().OpenUI();
		evolutionRoute.GetComponent<MaterialRouteNavi>().SetMaterialRoute(heroInfo);
	}

	/// <summary>
	/// Each tab method fills its own tab, hides the other three panels, and hides only its own
	/// button so the others can switch back.
	/// </summary>
	public void PromoteTabOn(CommonHeroInfo _heroInfo)
	{
		promoteTab.SetPromoteTab(_heroInfo);
		skillTab.gameObject.SetActive(false);
		statsTab.gameObject.SetActive(false);
		legoTab.gameObject.SetActive(false);

		promoteTabBtn.gameObject.SetActive(false);
		skillTabBtn.gameObject.SetActive(true);
		statsTabBtn.gameObject.SetActive(true);
		storyTabBtn.gameObject.SetActive(true);

		currentTab = TabType.promote;
	}
	
	public void SkillTabOn(CommonHeroInfo _heroInfo)
	{
		skillTab.SetSkillTab(_heroInfo);
		promoteTab.gameObject.SetActive(false);
		statsTab.gameObject.SetActive(false);
		legoTab.gameObject.SetActive(false);

		promoteTabBtn.gameObject.SetActive(true);
		skillTabBtn.gameObject.SetActive(false);
		statsTabBtn.gameObject.SetActive(true);
		storyTabBtn.gameObject.SetActive(true);

		currentTab = TabType.skill;

	}
	
	public void StatsTabOn(CommonHeroInfo _heroInfo)
	{
		statsTab.SetStatsTab(_heroInfo);
		promoteTab.gameObject.SetActive(false);
		skillTab.gameObject.SetActive(false);
		legoTab.gameObject.SetActive(false);

		promoteTabBtn.gameObject.SetActive(true);
		skillTabBtn.gameObject.SetActive(true);
		statsTabBtn.gameObject.SetActive(false);
		storyTabBtn.gameObject.SetActive(true);

		currentTab = TabType.stats;


	}

	public void StoryTabOn(CommonHeroInfo _heroInfo)
	{
		// Unlike the other tab methods, this one activates its panel itself.
		legoTab.SetLegoTab(_heroInfo);
		promoteTab.gameObject.SetActive(false);
		skillTab.gameObject.SetActive(false);
		statsTab.gameObject.SetActive(false);
		legoTab.gameObject.SetActive(true);

		promoteTabBtn.gameObject.SetActive(true);
		skillTabBtn.gameObject.SetActive(true);
		statsTabBtn.gameObject.SetActive(true);
		storyTabBtn.gameObject.SetActive(false);

		currentTab = TabType.lego;

	}

	public void CloseUI()
	{
		gameObject.SetActive(false);
	}

	/// <summary>
	/// Finds the displayed hero's index and wraps at both ends. With five heroes, index 0 gets
	/// previous 4 and next 1, and index 4 gets next 0. With a single hero both neighbours are that
	/// hero.
	/// </summary>
	void SetPreNextHeroBtn()
	{
		HeroManager hm = Singleton<HeroManager>.GetInstance;

		preHeroInfo = null;
		nextHeroInfo = null;
		int curHeroIndex = 0;

		curHeroIndex = hm.acquiredHeroes.IndexOf( hm.acquiredHeroes.Find( (CommonHeroInfo h) =>  {return h == this.heroInfo;} ));

		if (curHeroIndex == 0){
			preHeroInfo = hm.acquiredHeroes[hm.acquiredHeroCount -1];
		}else{
			preHeroInfo = hm.acquiredHeroes[curHeroIndex -1];
		}
		
		if (curHeroIndex == (hm.acquiredHeroCount -1)){
			nextHeroInfo = hm.acquiredHeroes[0];
		}else{
			nextHeroInfo = hm.acquiredHeroes[curHeroIndex +1];
		}
		
		preHeroObj.SetActive (preHeroInfo != null);

		preHeroBtn.onClick = new List<EventDelegate>();
		preHeroBtn.onClick.Add(new EventDelegate(this, "OnPreHeroBtn"));
		nextHeroObj.SetActive(nextHeroInfo != null);
		nextHeroBtn.onClick = new List<EventDelegate>();
		nextHeroBtn.onClick.Add(new EventDelegate(this, "OnNextHeroBtn"));
	}

	void OnNextHeroBtn()
	{
		SetDetailView(nextHeroInfo, currentTab);
	}

	void OnPreHeroBtn()
	{
		SetDetailView(preHeroInfo, currentTab);
	}

	public void LegoNotReady()
	{
		SimplePopupUI.PopupUI ("Popup_Need_Development", Vector3.zero);
	}
}
