/*
 * Drives the post-battle result screen. On a win, OnWin starts the star effect and ResultAnimation
 * side by side: account level, exp and gold counters, then per-hero exp bars, then reward slots
 * one by one, and finally the server's hero level and exp are written into HeroManager and the
 * buttons appear. On a loss, buttons and a random help tip appear at once. BeforeResultProtocoll
 * must run before OnWin so content access before and after the battle can be compared. The hero
 * icon and exp steps read the heroes' pre-battle state, so SetHeroInfo must come last, which
 * ResultAnimation ensures.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using TELRIVIO;
using DarkTonic.MasterAudio;
using LitJson;

public class NormalBattleResult : MonoBehaviour
{
  /// <summary>
  /// Holds whether the stage's linked content was accessible before the battle; OnWin compares it
  /// with access after the battle.
  /// </summary>
  public bool accessableContentBeforeBattle;

  public GameObject victoryWin;
  public GameObject failWin;

  [SerializeField]
  IncreaseNumber accountLevel;
  [SerializeField]
  IncreaseNumber accountExp;

  [SerializeField]
  IncreaseNumber acquiredGold;

  /// <summary>
  /// These hero arrays are indexed by slot in the same order as the server's "heroes" list.
  /// </summary>
  [SerializeField]
  IncreaseNumber[] heroExpLabels;
  [SerializeField]
  ExpUpAni[] HeroExpProgresses;
  [SerializeField]
  HeroIconBox[] heroIconBox;
  [SerializeField]
  GameObject[] heroes;

  /// <summary>
  /// Reward slot arrays are indexed together; RewardAni fills hero rewards first, then materials,
  /// up to slot 9.
  /// </summary>
  [SerializeField]
  GameObject[] rewardStar;
  [SerializeField]
  GameObject[] rewards;
  [SerializeField]
  UITexture[] rewadsIcon;
  [SerializeField]
  UILabel[] rewardsLables;
  [SerializeField]
  ScaleAnimation[] rewardsAni;
  [SerializeField]
  GameObject[] targetRewardNoties;

  [SerializeField]
  UIButton retryBtn;
  [SerializeField]
  UIButton nextBtn;

  [SerializeField]
  FxPanel fxPanel;
  [SerializeField]
  UIFxController fxController;

  [SerializeField]
  UILabel Helpmessage;

  /// <summary>
  /// True only when content became accessible during this battle; ContentsOpenUI reads it and
  /// resets it.
  /// </summary>
  bool guideContentOpen = false;
  string mStageId;
  /// <summary>
  /// Set by RewardAni when a hero is rewarded and read by SetBtn, which clears it after wiring the
  /// summon popup.
  /// </summary>
  bool registerSummonHero = false;
  TELRIVIO.CommonHeroInfo heroInfo;

  /// <summary>
  /// Invoked by CloseUI after the screen is hidden.
  /// </summary>
  System.Action mOnResultFinish;

  /// <summary>
  /// Locale keys for loss tips; OnLose shows one at random.
  /// </summary>
  string[] messageList = {"Battle_Lose_Promote", "Battle_Lose_Evolution","Battle_Lose_Equipment","Battle_Lose_Training"};

  HeroManager heroManger
  {
    get
    {
      return TELRIVIO.HeroManager.GetInstance;
    }
  }
  ExperienceInfo experianceInfo
  {
    get
    {
      return ExperienceInfo.GetInstance;
    }
  }
  MaterialBaseInfo materialBaseInfo
  {
    get
    {
      return MaterialBaseInfo.GetInstance;
    }
  }
  EquipmentBaseInfo equipmnetBaseInfo
  {
    get
    {
      return EquipmentBaseInfo.GetInstance;
    }
  }
  private void PlayWinSound()
  {
    BGMLoader.GetInstance.PlayBGM("bgm_victory");
  }

  private void PlayLoseSound()
  {
    BGMLoader.GetInstance.PlayBGM("bgm_defeat");
  }

  /// <summary>
  /// Resets the content flags, then records whether the stage's linked content is already
  /// accessible; stages without open content leave it false.
  /// </summary>
  public void BeforeResultProtocoll(string stageID)
  {
    guideContentOpen = false;
    accessableContentBeforeBattle = false;

    var ioContent = IOContentOpenInfo.GetInstance;

    if (ioContent.HasOpenContent(stageID))
    {
      var link = ioContent.GetLinkContent(stageID);
      accessableContentBeforeBattle = ContentsLimitManager.GetInstance.IsAccessableContent(link);
    }
  }

  /// <summary>
  /// Turns on the first starCount star objects, then after 1.15 s plays a spark effect and a
  /// numbered sound on each. For example, 3 stars play Sound_BG_Star_1 to 3, waiting 0.25 s after
  /// the first and 0.15 s after each of the others.
  /// </summary>
  private IEnumerator StarEffect(int starCount)
  {
    for(int i = 0 ; i < rewardStar.Length; i++)
    {
      if (starCount > i)
      {
        rewardStar[i].SetActive(true);
      }
      else
      {
        rewardStar[i].SetActive(false);
      }

    }
    

    yield return new WaitForSeconds(1.15f);
    List<CharacterFxInst> fxList = new List<CharacterFxInst>();
    for (int i = 0; i < starCount; i++)
    {

      Vector3 pos = rewardStar[i].transform.position;

      CharacterFxInst fx = BattlePool.GetInstance.GetCharacterFx("ui_spark_00");
      fxList.Add(fx);
      // The effect is parented to fxPanel, moved to the UI layer and scaled up 4 times while it
      // plays.
      fx.ROption = CharacterFxInst.CharacterFxRenderOption.FollowParent;
      fx.transform.SetParent(fxPanel.transform);
      ChangeChildLayer(fx.transform, "UI");

      fxPanel.AddCV(fx);
      MasterAudio.PlaySound("Sound_BG_Star_" + (i + 1), 1, null, 0, null, false, false);
      fx.gameObject.SetActive(true);
      fx.transform.position = pos;
      fx.transform.localScale = Vector3.one * 4;
      fx.Init();
      fx.Play(fxController, CharacterFxControlListenOption.All, false, true);
      
      yield return new WaitForSeconds(i == 0 ? 0.25f : 0.15f);
    }
  
    // Once every star has played, effects are detached from the panel and their scale is restored.
    for (int i = 0; i < starCount; i++)
    {
      fxPanel.RemoveCV(fxList[i]);
      fxList[i].transform.localScale = Vector3.one;
    }

  }

  /// <summary>
  /// Shows one slot per hero entry and hides the remaining slots. Each bar starts at the pre-battle
  /// percent, floored: exp 30 of 120 needed gives 25.
  /// </summary>
  void SetHeroIcon(JsonData heroTable)
  {
    for (int i = 0; i < heroes.Length; i++)
    {
      if (i < heroTable.Count)
      {

        heroIconBox[i].SetHeroIcon(heroTable[i].GetField("base").ToString(), heroManger.GetAcquiredHeroById((int)heroTable[i].GetField("base")).promote, 0, 0);
        heroes[i].SetActive(true);
        
        TELRIVIO.CommonHeroInfo currHeroInfo = heroManger.GetAcquiredHeroById((int)heroTable[i].GetField("base"));
        HeroExpProgresses[i].Init(Mathf.FloorToInt(((float)currHeroInfo.exp / (float)experianceInfo.GetHeroExp(currHeroInfo.level.ToString())) * 100), currHeroInfo.level);
      }
      else
      {
        heroIconBox[i].ReleaseIcon();
        heroes[i].SetActive(false);
      }
    }
  }

  /// <summary>
  /// Labels start at the new level and zero, then after 2.1 s the counters begin. Hero bars are
  /// set, rewards are revealed with each animation awaited, and only then is hero data committed.
  /// </summary>
  private IEnumerator ResultAnimation(JsonData data, int starNumber , int account_lv, int account_exp, int gold, JsonData heroTable, JsonData rewardTable)
  {

    accountLevel.intLabel.text = account_lv.ToString();
    accountExp.intLabel.text = "0";
    acquiredGold.intLabel.text = "0";
    yield return new WaitForSeconds(2.1f);

    AccoutChangeAni(data, account_lv, account_exp, gold);


    yield return StartCoroutine(HeroExpAni(heroTable));

    yield return StartCoroutine(RewardAni(rewardTable));
    
    SetHeroInfo(heroTable);
  }

  /// <summary>
  /// Commits the server's level and exp for each hero and notifies HighLightManager. Retry appears
  /// only when the stage has been cleared more than once.
  /// </summary>
  void SetHeroInfo(JsonData heroTable)
  {
    for (int i = 0; i < heroTable.Count; i++)
    {
      JsonData hero = heroTable[i];

      heroManger.HeroLevelExpChange((int)hero.GetField("base"), (int)hero.GetField("level"), (int)hero.GetField("exp"));

      TELRIVIO.CommonHeroInfo currHero = heroManger.GetAcquiredHeroById((int)hero.GetField("base"));

      HighLightManager.GetInstance.OnHeroLvUp(currHero);
    }

    retryBtn.gameObject.SetActive(PlayRecords.GetInstance.GetStageClearCount(mStageId) > 1);
    nextBtn.gameObject.SetActive(true);
    SetBtn(true);
  }

  /// <summary>
  /// Level counts up from the player's current level; exp and gold count up from 0.
  /// </summary>
  void AccoutChangeAni(JsonData data, int account_lv, int account_exp, int gold)
  {
    PlayerContext Player = PlayerContext.GetInstance;

    accountLevel.Increase(Player.Level, account_lv);
    accountExp.Increase(0, account_exp);
    acquiredGold.Increase(0, gold);
  }

  /// <summary>
  /// Gained exp is the full exp of each level passed plus new exp minus old exp. From level 3 exp
  /// 50 to level 5 exp 20, with 100 needed at 3 and 150 at 4, that is 100 + 150 + 20 − 50 = 220.
  /// </summary>
  private IEnumerator HeroExpAni(JsonData heroTable)
  {

    for (int heroCount = 0; heroCount < heroTable.Count; heroCount++)
    {
      JsonData hero = heroTable[heroCount];

      TELRIVIO.CommonHeroInfo heroInfo = HeroManager.GetInstance.GetAcquiredHeroById((int)hero.GetField("base"));

      int expIncreaseAmount = 0;

      for (int i = 0; i < (int)hero.GetField("level") - heroInfo.level; i++)
      {
        expIncreaseAmount += experianceInfo.GetHeroExp((heroInfo.level + i).ToString());
      }

      expIncreaseAmount += (int)hero.GetField("exp") - heroInfo.exp;

      // Bar points use 100 per full level: the rest of the current bar, plus 100 per intermediate
      // level, plus the percent reached at the new level. With the bar at 0.5, levelling from 3 to
      // 5 adds 50 + 100 + the level-5 percent.
      float pointToAdd = 0;
      
      if ((int)hero.GetField("level") > heroInfo.level)
      {
        int currentMaxExp = experianceInfo.GetHeroExp(heroInfo.level.ToString());
        pointToAdd += (1 - HeroExpProgresses[heroCount].progressBarUI.value) * 100;
        for (int i = 1; i < (int)hero.GetField("level") - heroInfo.level; i++)
        {
          pointToAdd += 100;
        }
        // Exp equal to the level's requirement uses 99 so the bar stops just short of wrapping.
        if (experianceInfo.GetHeroExp(hero.GetField("level").ToString()) == (int)hero.GetField("exp"))
        {
          pointToAdd += 99;
        }
        else
        {
          pointToAdd += ((float)hero.GetField("exp") / (float)experianceInfo.GetHeroExp(hero.GetField("level").ToString())) * 100;
        }
        // When the hero levelled, the bar animates from its current value; otherwise Init sets it
        // to the new percent directly.
        HeroExpProgresses[heroCount].AddPoint(Mathf.FloorToInt(pointToAdd), heroInfo.level);
      }
      else
      {
        
        if (experianceInfo.GetHeroExp(hero.GetField("level").ToString()) == (int)hero.GetField("exp"))
        {
          pointToAdd += 99;
        }
        else
        {
          pointToAdd += ((float)hero.GetField("exp") / (float)experianceInfo.GetHeroExp(hero.GetField("level").ToString())) * 100;
        }
        HeroExpProgresses[heroCount].Init(Mathf.FloorToInt(pointToAdd), heroInfo.level);
      }

      heroExpLabels[heroCount].Increase(0, expIncreaseAmount);
    }

    // Nothing here waits, so ResultAnimation moves on to rewards while bars and counters are still
    // running.
    yield break;
  }

  /// <summary>
  /// Hero rewards take slots 0 to n−1 with a count of 1; materials fill from slot n. For 1 hero and
  /// 3 materials, slot 0 is the hero, slots 1–3 are materials and slots 4–9 are hidden. With no
  /// materials field, the slots stay as OnWin left them, hidden.
  /// </summary>
  private IEnumerator RewardAni(JsonData reward)
  {
    int rewardHero = 0;
    
    if (reward.HasField("heroes"))
    {
      rewardHero = reward.GetField("heroes").Count;

      Debug.Log(rewardHero);

      for (int i = 0; i < rewardHero; i++)
      {
        rewards[i].SetActive(true);
        MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.CHARACTER, IOCharacterBaseInfo.GetInstance.GetIcon(reward.GetField("heroes")[i].ToString()), rewadsIcon[i]);
        rewardsLables[i].text = "1";
        registerSummonHero = true;
        // Overwritten for each rewarded hero, so only the last one is passed to the summon popup.
        heroInfo = TELRIVIO.HeroManager.GetInstance.GetAcquiredHeroById(int.Parse(reward.GetField("heroes")[i].ToString()));
        yield return StartCoroutine(rewardsAni[i].Animation());
      }
    }
    
    
    if (reward.HasField("materials"))
    {
      for (int i = rewardHero; i < 10; i++)
      {
        if (i - rewardHero < reward.GetField("materials").Count)
        {
          rewards[i].SetActive(true);
          MasterAudio.PlaySound("Sound_Reward");

          string rewardID = reward.GetField("materials")[i - rewardHero].GetField("mbase").ToString();
          // Marks the slot when this material matches the item the player is targeting.
          if (!string.IsNullOrEmpty(Singleton<TargetItemHolder>.GetInstance.TargetItem) && rewardID == Singleton<TargetItemHolder>.GetInstance.TargetItem)
          {
            targetRewardNoties[i].SetActive(true);
          }
          else
          {
            targetRewardNoties[i].SetActive(false);
          }

          // Items whose content code is "01" take their icon from the equipment table; all others
          // take it from the material table.
          if (ContainerUtil.GetContentsFromItemId(rewardID) == "01")
          {
            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.EQUIPMENT, equipmnetBaseInfo.GetIcon(rewardID), rewadsIcon[i]);
          }
          else
          {
            MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon(IconLoader.ICON.MATERIAL, materialBaseInfo.GetIcon(rewardID), rewadsIcon[i]);
          }

          rewardsLables[i].text = reward.GetField("materials")[i - rewardHero].GetField("count").ToString();
          yield return StartCoroutine(rewardsAni[i].Animation());
        }
        else
        {
          rewards[i].SetActive(false);
        }
      }
    }

    yield break;
  }

  /// <summary>
  /// Rebuilds both onClick lists on every call, bound to methods by name. Each list runs CloseUI
  /// first, then pops UIFlow. Next also pops the stage popup, and both end with ContentsOpenUI.
  /// </summary>
  public void SetBtn(bool win)
  {
    var close = new EventDelegate(this, "CloseUI");
    var popup = new EventDelegate(this, "PopDecksettingUI");
    var stage = new EventDelegate(this, "PopStage");
    var content = new EventDelegate(this, "ContentsOpenUI");
    var tutorial = new EventDelegate(this, "BeginTutorial");

    List<EventDelegate> resultOnclick = new List<EventDelegate>();
    resultOnclick.Add(close);
    resultOnclick.Add(popup);
    resultOnclick.Add(content);

    retryBtn.onClick = resultOnclick;

    List<EventDelegate> resultNextOnClick = new List<EventDelegate>();
    resultNextOnClick.Add(close);
    resultNextOnClick.Add(popup);
    resultNextOnClick.Add(stage);
    resultNextOnClick.Add(content);

    nextBtn.onClick = resultNextOnClick;

    // A rewarded hero adds the summon popup to both buttons. Only without one does a win with a
    // stage tutorial add the tutorial to Next.
    if (registerSummonHero)
    {
      //summon register
      var summon = new EventDelegate(this, "RegisterSummonHero");
      // Parameter 0 becomes the CommonHeroInfo argument of RegisterSummonHero.
      summon.parameters[0].value = heroInfo;
      retryBtn.onClick.Add(summon);
      nextBtn.onClick.Add(summon);
    }
    else if (win && TutorialManager.GetInstance.HasTutorial(mStageId))
    {
      nextBtn.onClick.Add(tutorial);
    }

    registerSummonHero = false;
  }

  public void PopDecksettingUI()
  {
    UIFlow.GetInstance.Pop(true);
  }

  /// <summary>
  /// Pops one more UIFlow level only while the stage info popup is showing.
  /// </summary>
  public void PopStage()
  {
    var ui = PopupContainer.GetPopupUI(UIView.OverlayViewName.stage_info_from_home);
    if (ui.activeSelf)
    {
      UIFlow.GetInstance.Pop(true);
    }
  }

  /// <summary>
  /// Opens the summon popup. Its completion callback, TutorialOrQuestComplete, starts the stage
  /// tutorial, so the tutorial follows the summon.
  /// </summary>
  public void RegisterSummonHero(CommonHeroInfo heroInfo)
  {
    var ui = PopupContainer.GetPopupUI(UIView.OverlayViewName.summon_hero);
    ui.GetComponent<SummonHero>().SetSummonCharacter(heroInfo, new EventDelegate(this, "TutorialOrQuestComplete"));
    ui.GetComponent<UIView>().OpenUI();
  }

  /// <summary>
  /// Forces a garbage collection, hides this screen, runs the result callback, then switches from
  /// the battle root to the UI root.
  /// </summary>
  public void CloseUI()
  {
    System.GC.Collect();

    gameObject.SetActive(false);

    if (mOnResultFinish != null)
    {
      mOnResultFinish();
    }
    
    RootContainer.GetInstance.ViewBattleRoot(false);
    RootContainer.GetInstance.ViewUIRoot(true);
  }

  /// <summary>
  /// Shows the content-open popup only for content unlocked by this battle, then clears the flag so
  /// it cannot show twice.
  /// </summary>
  public void ContentsOpenUI()
  {
    if (guideContentOpen)
    {
      var ioContentOpenInfo = IOContentOpenInfo.GetInstance;

      if (ioContentOpenInfo.HasOpenContent(mStageId))
      {

        var tileController = UIFlow.GetInstance.stageUI.GetComponentInChildren<StageTileController>();
        var ui = PopupContainer.GetPopupUI(UIView.OverlayViewName.contents_open_popup);
        var script = ui.GetComponent<ContentsOpenPopup>();

        script.SetData(ioContentOpenInfo.GetDescription(mStageId), ioContentOpenInfo.GetLinkContent(mStageId));
        script.GetComponent<UIView>().OpenUI();
      }
    }

    guideContentOpen = false;
  }

  void BeginTutorial()
  {
    TutorialManager.GetInstance.BeginTutorial(mStageId, false);
  }

  public void TutorialOrQuestComplete()
  {
    if (TutorialManager.GetInstance.HasTutorial(mStageId))
    {
      BeginTutorial();
    }
  }

  /// <summary>
  /// Preloads the spark effect used by StarEffect. Hides the buttons and every reward slot until
  /// the animations finish. Starts StarEffect and ResultAnimation together.
  /// </summary>
  public void OnWin(string stageId, JsonData data, int preExp, int preLevel, System.Action onResultFinish)
  {
    mOnResultFinish = onResultFinish;

    mStageId = stageId;

    BattlePool.GetInstance.LoadUIFx("ui_spark_00", null);

    var ioContentOpenInfo = IOContentOpenInfo.GetInstance;

    if (ioContentOpenInfo.HasOpenContent(mStageId))
    {
      var link = ioContentOpenInfo.GetLinkContent(mStageId);
      // Content counts as newly opened only if it was inaccessible before the battle and is
      // accessible now.
      if (!accessableContentBeforeBattle && ContentsLimitManager.GetInstance.IsAccessableContent(link))
      {
        guideContentOpen = true;
      }
    }

    GoogleAnalyticsLog.GetInstance.WinStage();
    PlayWinSound();
    victoryWin.SetActive(true);
    failWin.SetActive(false);
    retryBtn.gameObject.SetActive(false);
    nextBtn.gameObject.SetActive(false);
    
    for (int i = 0; i < rewards.Length; i++)
    {
      rewards[i].SetActive(false);
    }

    int starCount = (int)data.GetField("clear_rank");
    StartCoroutine(StarEffect(starCount));
    
    JsonData HeroTable = data.GetField("heroes");
    JsonData RewardTable = data.GetField("reward");

    SetHeroIcon(HeroTable);
    // On a level change, the exp gained is the rest of the old level, plus each intermediate
    // level, plus the new exp. For example, level 10 with 800 of 1000, then 1200 for level 11,
    // ending at level 12 with 300, gives 200 + 1200 + 300 = 1700.
    int expIncreaseAmount = 0;
    if (preLevel != (int)data.GetField("account_lv"))
    {
      expIncreaseAmount += ExperienceInfo.GetInstance.GetAccoutExp(preLevel.ToString()) - preExp;
      for (int i = preLevel + 1; i < (int)data.GetField("account_lv"); i++)
      {
        expIncreaseAmount += ExperienceInfo.GetInstance.GetAccoutExp(i.ToString());
      }
      expIncreaseAmount += (int)data.GetField("account_exp");
    }
    else
    {
      expIncreaseAmount = (int)data.GetField("account_exp") - preExp;
    }

    StartCoroutine(ResultAnimation(data, (int)data.GetField("clear_rank"), (int)data.GetField("account_lv"), expIncreaseAmount, (int)RewardTable.GetField("gold") , HeroTable, RewardTable));
  }

  /// <summary>
  /// On a loss, the buttons appear at once and SetBtn runs with win false, so no tutorial is added.
  /// </summary>
  public void OnLose(string stageId, System.Action onResultFinish)
  {
    mOnResultFinish = onResultFinish;
    
    mStageId = stageId;

    GoogleAnalyticsLog.GetInstance.LoseStage();
    PlayLoseSound();
    victoryWin.SetActive(false);
    failWin.SetActive(true);

    retryBtn.gameObject.SetActive(true);
    nextBtn.gameObject.SetActive(true);

    // The int overload's upper bound is exclusive, so the index is always valid for messageList.
    int rand = Random.Range(0, messageList.Length);
    Helpmessage.text = Locale.GetInstance.GetValue(messageList[rand]);
  
    SetBtn(false);



    PlayRecords.GetInstance.LoseBattle();
  }

  /// <summary>
  /// Recursively sets the layer on target and every descendant.
  /// </summary>
  private void ChangeChildLayer(Transform target, string name)
  {
    target.gameObject.layer = LayerMask.NameToLayer(name);
    foreach (Transform trans in target)
    {
      ChangeChildLayer(trans, name);
    }
  }
}
