/*
 * Builds and sends analytics hits for game screens and player actions. Each public method first
 * calls CommonLog, which creates a page-view or event hit and attaches player-wide fields. It then
 * appends its own path (dp) or event fields (ec, ea, el, ev) and calls Send, which only transmits
 * while Boracay.GetInstance.IsLive is true. Chapter and stage methods share state: ChapterView
 * sets the chapter used by later chapter paths, and EnterDecksettingUI and EnterStage record the
 * stage and battle phase that later deck and battle hits reuse, so those must run first.
 */
using System.Collections.Generic;
using TELRIVIO;
using System.Text;

public class GoogleAnalyticsLog : Singleton<GoogleAnalyticsLog>
{
    /// <summary>
    /// Member names become page paths in EnterPageView, so renaming one changes the reported path;
    /// account_changeicon and chapter_xxx_dig are mapped to paths by hand.
    /// </summary>
    public enum PageView
    {
        worldmap,
        snapshotpvp,
        mission,
        cashmarket,
        tresuremarket,
        traning,
        dailydungeon,
        conditiondungeon,
        pvpvdungeon,
        dailyquest,
        achievement,
        mailbox,
        inventory,
        coupon,
        directstemina,
        directstegold,
        chat,
        account,
        account_changeicon,
        setting,
        chapter,

        chapter_xxx_dig,
    }

    /// <summary>
    /// Defaults to worldmap, the first member, until SetPageview changes it.
    /// </summary>
    public PageView page;

    /// <summary>
    /// Number prefix plus chapter name, set by ChapterView; null before the first call, so
    /// ReturnChapterView would send "/chapter/" and the dig page "/chapter//dig".
    /// </summary>
    private string currentChapter;
    /// <summary>
    /// Stage of the current battle, set by EnterStage and read by PauseStage, WinStage, LoseStage
    /// and TimeoverBattle.
    /// </summary>
    string playStageid = string.Empty;
    /// <summary>
    /// Stage shown in deck setting, set by EnterDecksettingUI and read by ChangeDeckhero.
    /// </summary>
    private string deckStageID;
    /// <summary>
    /// Phase segment (battle-first or battle-second) chosen in EnterStage; empty before that, which
    /// yields a path such as "0007//battle".
    /// </summary>
    string battleTry = string.Empty;

    private string clientID;

    /// <summary>
    /// Tracking is started when the instance is built, before any hit is created.
    /// </summary>
    public GoogleAnalyticsLog()
    {
        GoogleAnalytics.StartTracking();
    }

    /// <summary>
    /// Starts a hit of the given type and attaches the fields every hit shares: cid is the player's
    /// AID, cm1 to cm4, cm8, cm10 and cm11 are custom metrics for stamina, carat, exp, hero count,
    /// level, VIP points and gold, and cd3 is the last played stage. Callers append their own
    /// fields after this and then call Send, so this call must come first.
    /// </summary>
    void CommonLog(GoogleAnalyticsHitType hit)
    {
        PlayerContext playerContext = PlayerContext.GetInstance;
        GoogleAnalytics.Client.CreateHit(hit);
        GoogleAnalytics.Client.AppendData("cid", playerContext.AID.ToString());
        GoogleAnalytics.Client.AppendData("cm1", playerContext.Stamina.ToString());
        GoogleAnalytics.Client.AppendData("cm2", playerContext.Carat.ToString());
        GoogleAnalytics.Client.AppendData("cm3", playerContext.Exp.ToString());
        GoogleAnalytics.Client.AppendData("cm11", playerContext.Gold.ToString());
        GoogleAnalytics.Client.AppendData("cm10", playerContext.VIPPoint.ToString());
        GoogleAnalytics.Client.AppendData("cm8", playerContext.Level.ToString());
        GoogleAnalytics.Client.AppendData("cd3", PlayRecords.GetInstance.LastPlayStage());
        GoogleAnalytics.Client.AppendData("cm4", HeroManager.GetInstance.acquiredHeroCount.ToString());
        
    }

    /// <summary>
    /// Stores pageView in page and returns true only when it differs from the stored value; two
    /// calls with the same value return true, then false.
    /// </summary>
    bool SetPageview(PageView pageView)
    {
        if (page != pageView)
        {
            page = pageView;
            return true;
        }
        return false;
    }

    public void WorldMapView()
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        GoogleAnalytics.Client.AppendData("dp", "/worldmap");
        Send();
        LOG("WorldMapView");
    }

    public void EnterPageView(PageView page)
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        // Default path is a slash plus the enum member name, e.g. PageView.mailbox gives
        // "/mailbox".
        string dp = string.Format("/{0}",page);

        switch (page)
        {
            case PageView.account_changeicon:
                dp = "/account/changeicon";
                break;
            case PageView.chapter_xxx_dig:
                // Uses the chapter stored by the last ChapterView, e.g. "/chapter/1Forest/dig".
                dp = string.Format("/chapter/{0}/dig", currentChapter);
                break;
            default: break;
        }
        GoogleAnalytics.Client.AppendData("dp", dp);
        Send();

        LOG(dp);
    }

    /// <summary>
    /// Prefixes the name with a number picked by the first matching substring, checked in the order
    /// Forest, Sea, Volcano, else 4; e.g. "DeepSea" becomes "2DeepSea" and the path
    /// "/chapter/2DeepSea". A name containing both Forest and Sea gets 1. The result is kept for
    /// ReturnChapterView and the dig page; a null name throws at Contains.
    /// </summary>
    public void ChapterView(string chapterName)
    {
        if (chapterName.Contains("Forest"))
        {
            currentChapter = "1" + chapterName;
        }
        else if (chapterName.Contains("Sea"))
        {
            currentChapter = "2" + chapterName;
        }
        else if (chapterName.Contains("Volcano"))
        {
            currentChapter = "3" + chapterName;
        }
        else
        {
            currentChapter = "4" + chapterName;
        }

        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        GoogleAnalytics.Client.AppendData("dp", "/chapter/" + currentChapter);
        Send();
        LOG("ChapterView");
    }

    /// <summary>
    /// Resends the chapter path stored by the last ChapterView without recomputing it.
    /// </summary>
    public void ReturnChapterView()
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        GoogleAnalytics.Client.AppendData("dp", "/chapter/" + currentChapter);
        Send();
        LOG("ChapterView");
    }

    public void StageReadyView(string stageid)
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        // Stage index padded to four digits, e.g. index 12 gives "0012/stagePopup"; unknown stages
        // keep their raw ID.
        GoogleAnalytics.Client.AppendData("dp", string.Format("{0}/stagePopup", stageNumber(stageid, "0000")));
        Send();
        LOG("StageReadyView");
    }

    /// <summary>
    /// Returns battle-first only for Main or Hero stages with a clear count of zero; every other
    /// stage type, and any cleared stage, gives battle-second.
    /// </summary>
    string TryBattlePlayDP(string stageID)
    {
        string sType = StageBaseInfo.GetInstance.GetStageType(stageID);
        string phaseDP = "battle-second";
        if (sType == "Main" || sType == "Hero")
        {
            if (PlayRecords.GetInstance.GetStageClearCount(stageID) == 0)
            {
                phaseDP = "battle-first";
            }
        }
        LOG(phaseDP);
        return phaseDP;
    }

    /// <summary>
    /// Turns a stage ID into its index from StageBaseInfo formatted with fotmat: index 7 with
    /// "0000" gives "0007", with an empty format "7". When GetIndex returns -1 the stage ID itself
    /// is returned.
    /// </summary>
    string stageNumber(string stageid, string fotmat)
    {
        int index = StageBaseInfo.GetInstance.GetIndex(stageid);
        string strStageNumber = stageid;
        if (index != -1)
        {
            strStageNumber = index.ToString(fotmat);
        }
        return strStageNumber;
    }

    public void EnterDecksettingUI(string stageid)
    {
        // Stored so that ChangeDeckhero reports the same stage later.
        deckStageID = stageid;
        string phaseDP = TryBattlePlayDP(stageid);
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        // E.g. a never-cleared Main stage at index 3 gives "0003/battle-first/decksetting".
        GoogleAnalytics.Client.AppendData("dp", string.Format("{0}/{1}/decksetting", stageNumber(stageid, "0000"), phaseDP));
        Send();
        LOG("EnterDecksettingUI");
    }

    /// <summary>
    /// Reports a hero change in the deck screen for the stage saved by EnterDecksettingUI; the
    /// unpadded stage number goes into both dp and the label, and the hero ID is the value.
    /// </summary>
    public void ChangeDeckhero(int heroID)
    {        
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("dp", string.Format("{0}/decksetting", stageNumber(deckStageID,string.Empty)));
        GoogleAnalytics.Client.AppendData("ec", "Hero");
        GoogleAnalytics.Client.AppendData("ea", "click");
        GoogleAnalytics.Client.AppendData("el", stageNumber(deckStageID, string.Empty));
        GoogleAnalytics.Client.AppendData("ev", heroID.ToString());
        Send();
    }

    public void EnterStage(string stageid,List<CommonHeroInfo> heros)
    {
        // The phase is decided here from the clear count at entry, so StartStage, PauseStage,
        // WinStage and LoseStage all report the same phase for this battle.
        playStageid = stageid;
        battleTry = TryBattlePlayDP(playStageid);

        CommonLog(GoogleAnalyticsHitType.EVENT);

        GoogleAnalytics.Client.AppendData("ec", "battle");
        GoogleAnalytics.Client.AppendData("ea", "enter");

        var HeroMan = HeroManager.GetInstance;
        StringBuilder strB = new StringBuilder();
        // Writes four comma-terminated fields per hero, then drops the last comma: heroes
        // (101,5,1,0) and (102,3,0,0) give "101,5,1,0,102,3,0,0". An empty list gives an empty
        // label, and the length check keeps Remove from being called with a negative index on an
        // empty builder.
        foreach (CommonHeroInfo info in heros)
        {
            strB.AppendFormat("{0},{1},{2},{3},", info.heroId, info.level, info.evolution, info.promote);
        }
        if (strB.Length > 0)
        {
            strB.Remove(strB.Length - 1, 1);
        }

        GoogleAnalytics.Client.AppendData("el", strB.ToString());
        GoogleAnalytics.Client.AppendData("ev", stageNumber(stageid, string.Empty));
        Send();
    }

    public void StartStage(string stageid)
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        // Takes the stage number from its own argument but the phase from the last EnterStage.
        GoogleAnalytics.Client.AppendData("dp", string.Format("{0}/{1}/battle", stageNumber(stageid, "0000"), battleTry));
        Send();
        LOG(battleTry + "/battle");
    }

    public void PauseStage()
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        // Pause, win and lose take the stage from the last EnterStage rather than from an
        // argument.
        GoogleAnalytics.Client.AppendData("dp", string.Format("{0}/{1}/pause", stageNumber(playStageid, "0000"), battleTry));
        Send();
        LOG(battleTry + "/PauseStage");
    }
    public void WinStage()
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        GoogleAnalytics.Client.AppendData("dp", string.Format("{0}/{1}/win", stageNumber(playStageid, "0000"), battleTry));
        Send();
        LOG(battleTry + "/WinStage");
    }
    public void LoseStage()
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        GoogleAnalytics.Client.AppendData("dp", string.Format("{0}/{1}/lose", stageNumber(playStageid, "0000"), battleTry));
        Send();
        LOG(battleTry + "/LoseStage");
    }

    public void QuickSearch(string stageid)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "search");
        GoogleAnalytics.Client.AppendData("ea", "consume");
        GoogleAnalytics.Client.AppendData("ev", stageNumber(stageid, string.Empty));
        Send();
    }

    /// <summary>
    /// Label is the current battle stage, and the value is the phase number passed in.
    /// </summary>
    public void TimeoverBattle(int phase)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "battle");
        GoogleAnalytics.Client.AppendData("ea", "timeout");
        GoogleAnalytics.Client.AppendData("el", stageNumber(playStageid, string.Empty));
        GoogleAnalytics.Client.AppendData("ev", phase.ToString());
        Send();
    }


    public void EnterHerolist()
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        GoogleAnalytics.Client.AppendData("dp", "/herolist");
        Send();
        LOG("EnterHerolist");
    }

    /// <summary>
    /// Level, promotion and evolution go to custom metrics cm5, cm6 and cm7 in parameter order.
    /// </summary>
    public void EnterHeroInfo(int heroid, int level, int promote, int evol)
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        GoogleAnalytics.Client.AppendData("dp", string.Format("/herolist/{0}/", heroid));
        GoogleAnalytics.Client.AppendData("cm5", level.ToString());
        GoogleAnalytics.Client.AppendData("cm6", promote.ToString());
        GoogleAnalytics.Client.AppendData("cm7", evol.ToString());
        Send();
        LOG("EnterHeroInfo");
    }

    public void EnterHeroEquipment(int heroid)
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        GoogleAnalytics.Client.AppendData("dp", string.Format("/herolist/{0}/equipSearch", heroid));
        Send();
        LOG("EnterHeroEquipment");
    }

    /// <summary>
    /// The event value is the quest ID string exactly as given.
    /// </summary>
    public void DailyQuest(string questid)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "dailyQuest");
        GoogleAnalytics.Client.AppendData("ea", "complite");
        GoogleAnalytics.Client.AppendData("ev", questid);
        Send();
    }
    public void MainQuest(string questid)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "Quest");
        GoogleAnalytics.Client.AppendData("ea", "complite");
        GoogleAnalytics.Client.AppendData("ev", questid);
        Send();
    }

    /// <summary>
    /// This and the next three methods send the same carat/consume event, differing only in label;
    /// the value is the count passed in.
    /// </summary>
    public void ResetSkillLevelup(int consumcount)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "carat");
        GoogleAnalytics.Client.AppendData("ea", "consume");
        GoogleAnalytics.Client.AppendData("el", "skilllevelup");
        GoogleAnalytics.Client.AppendData("ev", consumcount.ToString());
        Send();
    }

    public void ResetStamina(int consumcount)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "carat");
        GoogleAnalytics.Client.AppendData("ea", "consume");
        GoogleAnalytics.Client.AppendData("el", "stemina");
        GoogleAnalytics.Client.AppendData("ev", consumcount.ToString());
        Send();
    }

    public void BuyGold(int consumcount)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "carat");
        GoogleAnalytics.Client.AppendData("ea", "consume");
        GoogleAnalytics.Client.AppendData("el", "gold");
        GoogleAnalytics.Client.AppendData("ev", consumcount.ToString());
        Send();
    }

    public void ResetStage(int consumcount)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "carat");
        GoogleAnalytics.Client.AppendData("ea", "consume");
        GoogleAnalytics.Client.AppendData("el", "reset");
        GoogleAnalytics.Client.AppendData("ev", consumcount.ToString());
        Send();
    }

    public void MakeuseTranningroom(int heroID ,int exp)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "training");
        GoogleAnalytics.Client.AppendData("ea", "exp");
        GoogleAnalytics.Client.AppendData("el", string.Format("{0}",heroID));
        GoogleAnalytics.Client.AppendData("ev", exp.ToString());
        Send();
    }

    // 購入（単体）
    public void Treasureshop01(MarketInfo.MartketItem item)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        // Category is the item's price icon type in lower case, so items priced in different
        // currencies land in different categories; a null type throws.
        GoogleAnalytics.Client.AppendData("ec", item.price_icon_type.ToLower());
        GoogleAnalytics.Client.AppendData("ea", "consume");
        GoogleAnalytics.Client.AppendData("el", "tresure1");
        GoogleAnalytics.Client.AppendData("ev", item.price_amount.ToString());
        Send();
    }
    // 購入（10連）
    public void Treasureshop10(MarketInfo.MartketItem item)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", item.price_icon_type.ToLower());
        GoogleAnalytics.Client.AppendData("ea", "consume");
        GoogleAnalytics.Client.AppendData("el", "tresure10");
        GoogleAnalytics.Client.AppendData("ev", item.price_amount.ToString());
        Send();
    }

    // スキルレベルアップ
    public void SkillLevelUp(int goldCount)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "gold");
        GoogleAnalytics.Client.AppendData("ea", "consume");
        GoogleAnalytics.Client.AppendData("el", "skilllevelup");
        GoogleAnalytics.Client.AppendData("ev", goldCount.ToString());
        Send();
    }

    // 装備作成
    public void CraftEquipment(string goldCount)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "gold");
        GoogleAnalytics.Client.AppendData("ea", "consume");
        GoogleAnalytics.Client.AppendData("el", "eqpmake");
        GoogleAnalytics.Client.AppendData("ev", goldCount);
        Send();
    }

    // ヒーロー進化
    public void HeroEvolution(int goldCount)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "gold");
        GoogleAnalytics.Client.AppendData("ea", "consume");
        GoogleAnalytics.Client.AppendData("el", "evol");
        GoogleAnalytics.Client.AppendData("ev", goldCount.ToString());
        Send();
    }

    // ステージの金獲得
    public void EarnGoldInStage(string stageID, int goldCount)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "gold");
        GoogleAnalytics.Client.AppendData("ea", "earn");
        // Label is the stage type from StageBaseInfo, such as Main or Hero, not the stage ID.
        GoogleAnalytics.Client.AppendData("el", StageBaseInfo.GetInstance.GetStageType(stageID));
        GoogleAnalytics.Client.AppendData("ev", goldCount.ToString());
        Send();
    }

    // 地中探検の金獲得
    public void EarnGoldDig(int goldCount)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "gold");
        GoogleAnalytics.Client.AppendData("ea", "earn");
        GoogleAnalytics.Client.AppendData("el", "dig");
        GoogleAnalytics.Client.AppendData("ev", goldCount.ToString());
        Send();
    }

    // ミッションの金獲得
    public void EarnGoldMission(int goldCount)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "gold");
        GoogleAnalytics.Client.AppendData("ea", "earn");
        GoogleAnalytics.Client.AppendData("el", "mission");
        GoogleAnalytics.Client.AppendData("ev", goldCount.ToString());
        Send();
    }

    // メールの金獲得
    public void EarnGoldMail(int goldCount)
    {
        CommonLog(GoogleAnalyticsHitType.EVENT);
        GoogleAnalytics.Client.AppendData("ec", "gold");
        GoogleAnalytics.Client.AppendData("ea", "earn");
        GoogleAnalytics.Client.AppendData("el", "mail");
        GoogleAnalytics.Client.AppendData("ev", goldCount.ToString());
        Send();
    }

    /// <summary>
    /// Body is empty, so the LOG calls throughout this class have no effect.
    /// </summary>
    void LOG(string log)
    {
    }

    /// <summary>
    /// Transmits the current hit only when Boracay.GetInstance.IsLive is true; otherwise the built
    /// hit is not sent.
    /// </summary>
    void Send()
    {
        if (!Boracay.GetInstance.IsLive)
        {
            return;
        }
        GoogleAnalytics.Client.Send();
    }

    /// <summary>
    /// The download, opening and movie pages each send one fixed path.
    /// </summary>
    public void DownloadView()
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        GoogleAnalytics.Client.AppendData("dp", "/download");
        Send();
        LOG("DownloadView");
    }

    public void OpeningView()
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        GoogleAnalytics.Client.AppendData("dp", "/opening");
        Send();
        LOG("OpeningView");
    }

    public void MovieView()
    {
        CommonLog(GoogleAnalyticsHitType.PAGEVIEW);
        GoogleAnalytics.Client.AppendData("dp", "/movie");
        Send();
        LOG("MovieView");
    }
}
