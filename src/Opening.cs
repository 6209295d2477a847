/*
 * Drives the title screen. Awake loads the opening scene additively and shows the client version.
 * Each click then goes through GoToNext, which waits for the terms popup, logs in to the game
 * server until that succeeds, and finally loads the home scene. A successful login fills the
 * player context and the managers for materials, heroes, play records, quests, missions and the
 * shop; a blacklisted account instead gets a forced-exit dialog. The click handler is removed
 * while a request is pending and added back when it answers.
 */
using System;
using UnityEngine;
using System.Collections;
using TapjoyUnity;
using TELRIVIO;
using LitJson;
using System.Collections.Generic;

public class Opening : MonoBehaviour
{

    public termPopup termPopupScript;

    [SerializeField]
    private GameObject NaverStoreButton;
    /// <summary>
    /// Found by path in the additively loaded opening scene, so it stays null until LoadOpening has
    /// finished; GoToNext and the login handlers write to it.
    /// </summary>
    private UILabel OpeningLabel;

    private bool musicReady;

    public UILabel Revision;

    /// <summary>
    /// Set only in ResponseLogin, and never cleared here; it switches GoToNext from requesting a
    /// login to leaving for the home scene.
    /// </summary>
    private bool LoginSucceeded;

    void Awake()
    {
        // Both coroutines start in parallel, and the music coroutine ends at once.
        StartCoroutine(LoadIntroMusic());
        StartCoroutine(LoadOpening());
        var sb = new System.Text.StringBuilder();
        sb.Append("v");
        // With client version 1.2.3 the label reads "v1.2.3 ", including the trailing space from
        // the format.
        sb.AppendFormat("{0} ", Boracay.GetInstance.GetClientVersion());
        Revision.text = sb.ToString();

        GoogleAnalyticsLog.GetInstance.OpeningView();
    }

    /// <summary>
    /// Appends a name and revision, for example "Data(42) "; the second argument to GetRevision is
    /// true only when path is exactly "Data".
    /// </summary>
    public void GetRevision(ref System.Text.StringBuilder sb, string path, string repName)
    {
        var rev = Boracay.GetInstance.GetRevision(path, path == "Data");
        sb.AppendFormat("{0}({1}) ", repName, rev);
    }

    IEnumerator LoadOpening()
    {
        // The bundle is loaded before the scene so the additive load can find the scene inside it.
        // Unloading with false afterwards frees the bundle but keeps the objects already loaded
        // from it.
        var www = new WWW(PathUtil.Validate(AssetBundleManager.GetAssetBundleLoadPath("BG/openning_guillotine")));
        yield return www;

        var ab = www.assetBundle;
        var op = SceneChangeWatcher.GetInstance.LoadLevelAdditiveAsync("openning_guillotine");
        yield return op;
        ab.Unload(false);

        // Runs only after the additive load completes, because the label lives in that scene.
        OpeningLabel = GameObject.Find("Opening_BG/Opening_Panel/touchLabel").GetComponent<UILabel>();
        OpeningLabel.text = string.Empty;

        UICamera.onClick += GoToNext;
        // Calling the handler once directly starts the first login attempt without waiting for a
        // tap.
        GoToNext(gameObject);

        PopupGenerator.GetInstance.DropUiLoading(100, false);
    }

    IEnumerator LoadIntroMusic()
    {
        yield break;
    }

    void SetVisibleButtonByStoreType(bool visible)
    {
        OpeningLabel.text = Locale.GetInstance.GetValue("Start_Touch_PressToStart");
    }

    public void GoToNext(GameObject go)
    {
        // Clicks do nothing until the terms popup reports it has ended, so no login can start
        // before then.
        if (!termPopupScript.IsEndTermPopup())
        {
            Debug.Log("termPopupScript.IsEndTermPopup () == false");
            return;
        }

        Debug.LogFormat("LoginSucceed {0}", LoginSucceeded);
        // Until ResponseLogin sets LoginSucceeded, each click that reaches here sends a new login
        // request.
        if (!LoginSucceeded)
        {
            if (!FirstLogin)
                OpeningLabel.text = Locale.GetInstance.GetValue("Start_Login_LoginNow");
            
            Debug.LogFormat("FirstLogin {0}", FirstLogin);
            SetVisibleButtonByStoreType(FirstLogin);
            if (!FirstLogin)
                RequestLogin();
            else
                RequestLogin();
        }
        else
        {
            // Unsubscribing first keeps clicks made during the scene load from running this method
            // again.
            UICamera.onClick -= GoToNext;
            OpeningLabel.text = string.Empty;
            PopupGenerator.GetInstance.ShowUiLoading(100);

            SceneChangeWatcher.GetInstance.LoadLevelAsync("home");
        }
    }

    /// <summary>
    /// The request carries the store type, the account id saved by an earlier login (0 when none is
    /// stored, as PlayerPrefs.GetInt defaults to 0) and a cookie value from the network manager.
    /// </summary>
    public void GameServerLogin(AuthManager.AuthResult authResult = null)
    {
        OpeningLabel.text = Locale.GetInstance.GetValue("Start_Login_LoginNow");
        JsonData param = new JsonData();
        param["store_type"] = IABHelper.GetStoreType().ToString();
        NetworkManager networkMgr = NetworkManager.GetInstance;
        var aid = PlayerPrefs.GetInt("aid");
        param["aid"] = PlayerPrefs.GetInt("aid");
        param["xigncode_cookie"] = networkMgr.GetXignCode;
        // ResponseLogin runs on success and OnFailLogin on failure; one of them must add GoToNext
        // back, or taps stay ignored.
        networkMgr.RequestProtocol2("login", param, ResponseLogin, OnFailLogin, true, true);
    }

    /// <summary>
    /// Unlike ResponseLogin, this reloads the whole player state after resetting the UI containers.
    /// It also calls Init on the player and the managers before filling them, and it leaves the
    /// opening label and the click handler alone.
    /// </summary>
    public static void StaticResponseLogin(JsonData data)
    {
        PlayRecords.GetInstance.onUpdateDicRecord = null;

        // 로그인 할때 리셋을 쳐주자
        MonoSingleton<RenderOrderManager>.GetInstance.Reset();
        MonoSingleton<RootContainer>.GetInstance.ViewBattleRoot(false);
        MonoSingleton<RootContainer>.GetInstance.OnResetStart();
        MonoSingleton<UIFlow>.GetInstance.InitViewFlow();
        MonoSingleton<UIFlow>.GetInstance.Reset();
        MonoSingleton<RootContainer>.GetInstance.ViewUIRoot(true);
        MonoSingleton<PopupGenerator>.GetInstance.OnResetStart();
        PopupContainer.OnResetStart();
        ViewContainer.OnResetStart();
        TopViewContainer.OnResetStart();
        HomeUILoadManager.OnResetStart();

        // A blacklisted account gets a forced-exit dialog, and the method returns before any field
        // is loaded and before any OnResetEnd call.
        if ((bool)data.GetField("blacklist_info").GetField("blacklist"))
        {
            Debug.Log("CloseApp: Black List");
            // Server dates are shifted by curr_timezone minutes; for example, 540 adds nine hours
            // before each date is formatted as yyyy/MM/dd.
            var a = TimeSpan.FromMinutes((int)data.GetField("curr_timezone"));
            var start = DateTime.Parse(data.GetField("blacklist_info").GetField("start_date").ToString()) + a;
            var end = DateTime.Parse(data.GetField("blacklist_info").GetField("end_date").ToString()) + a;
            var reason = data.GetField("blacklist_info").GetField("reason").ToString();
            var message = string.Format(Locale.GetInstance.GetValue("Popup_Blacklist_Reason"), start.ToString("yyyy/MM/dd"), end.ToString("yyyy/MM/dd"), reason);
            PlatformNative.GetPlatformNative().ShowForceExitDialog(message, Locale.GetInstance.GetValue("Common_Button_Confirm"));
            return;
        }
        var pushPlugin = PushPluginController.GetInstance;
        // The shared timer gets the server's current time and its zone offset in minutes from the
        // same response.
        SJTimer.GetInstance.Init(data.GetField("curr_server_time").ToString(), (int)data.GetField("curr_timezone"));
        PlayerContext player = PlayerContext.GetInstance;
        player.Init();
        player.UserName = data["nickname"].ToString();
        player.PresedentCharacter = (int)data["cbase"];
        player.Gold = (int)data["gold"];
        player.Carat = (int)data["carat"];
        player.ArenaMedal = (int)data["medal"];
        player.Level = (int)data["level"];
        player.Exp = (int)data["exp"];
        player.GuildCoin = (int)data["guild_coin"];
        player.VIPPoint = (int)data["vip_point"];
        player.VIPLevel = (int)data["vip_level"];
            
        TELRIVIO.MaterialManager.GetInstance.Init();
        TELRIVIO.MaterialManager.GetInstance.LoadMaterialData(data["materials"]);

        TELRIVIO.HeroManager.GetInstance.Init();
        TELRIVIO.HeroManager.GetInstance.LoadHeroData(data["heroes"]);

        // Stamina and skill points are each stored with the UTC time of their last update, parsed
        // from the response string.
        player.staminaBaseTime = DateTime.Parse(data.GetField("stamina").GetField("last_updated").ToString()).ToUniversalTime();
        player.Stamina = (int)data.GetField("stamina").GetField("amount");
        player.skillPointBaseTime = DateTime.Parse(data.GetField("skill_point").GetField("last_updated").ToString()).ToUniversalTime();
        player.SkillPoint = (int)data["skill_point"]["amount"];
        HighLightManager.GetInstance.Initialize();

        // Only the presence of preseason_ranking sets arenaRewad, and the rank is read only in
        // that case.
        player.arenaRewad = data.HasField("preseason_ranking") ? true : false;
        if (player.arenaRewad)
        {
            player.preseasonRank = (int)data.GetField("preseason_ranking").GetField("ranking");
        }

        JsonData eventQuests = data["event_quest"];

        // Cleared first, so quests from an earlier session do not survive when event_quest is
        // null.
        player.clearEventQuest();

        if (eventQuests != null)
        {
            player.SetEventQuest(eventQuests);
        }
        
        // 플레이 기록 갱신
        PlayRecords.GetInstance.Init();
        // stage_limit and stage_type_limit feed the same two update methods; each half is applied
        // only when it is present.
        if (data.HasField("stage_limit"))
        {
            if (data.GetField("stage_limit").HasField("entrance"))
                PlayRecords.GetInstance.UpdateEntaranceLimit(data.GetField("stage_limit").GetField("entrance"));
            if (data.GetField("stage_limit").HasField("complete"))
                PlayRecords.GetInstance.UpdateCompleteLimit(data.GetField("stage_limit").GetField("complete"));
        }

        if (data.HasField("stage_type_limit"))
        {
            if (data.GetField("stage_type_limit").HasField("entrance"))
                PlayRecords.GetInstance.UpdateEntaranceLimit(data.GetField("stage_type_limit").GetField("entrance"));
            if (data.GetField("stage_type_limit").HasField("complete"))
                PlayRecords.GetInstance.UpdateCompleteLimit(data.GetField("stage_type_limit").GetField("complete"));
        }

        if (data.HasField("stage_clear_records"))
            PlayRecords.GetInstance.UpdatePlayRecord(data.GetField("stage_clear_records"));
        
        PlayRecords.GetInstance.InitLastPlayStage();
        
        if (data.HasField("stage_type_clear_records"))
            PlayRecords.GetInstance.UpdateStageTypeClearCount(data.GetField("stage_type_clear_records"));

        if (data.HasField("account_play_record"))
            PlayRecords.GetInstance.UpdateAccountPlayRecords(data.GetField("account_play_record"));

        if (data.HasField("reset_limit"))
            PlayRecords.GetInstance.UpdateResetLimit(data.GetField("reset_limit"));
        
        // 퀘스트
        QuestManager.GetInstance.Init();
        if (data.HasField("quest"))
        {
            QuestManager.GetInstance.UpdateQuest(data.GetField("quest"));
        }

        // gcoin is written after guild_coin, so GuildCoin ends with the gcoin value.
        player.GuildID = (int)data["gid"];
        player.GuildCoin = (int)data["gcoin"];
        player.AID = (int)data["aid"];

        Debug.LogFormat("Has mapping platform {0}", data.HasField("mapping_platforms"));
        // Accounts with linked platforms are tagged "normal" in cohort variable 2, and all others
        // are tagged "guest".
        if (data.HasField("mapping_platforms"))
        {
            player.SetPlatforms(data.GetField("mapping_platforms"));
            Tapjoy.SetUserCohortVariable(2, "normal");
        }
        else
        {
            Tapjoy.SetUserCohortVariable(2, "guest");
        }

        ///미션관련
        player.InitMissionData();
        // Mission data is reset above even when the response carries no missions, so an empty
        // mission list is the result then.
        if (data.HasField("missions"))
        {
            player.SetMission(data["missions"]);
        }

        if (data.HasField("mission_direct_reward"))
            player.MissionDirectReward = (int)data["mission_direct_reward"]["count"];

        //Purchase관련
        PlayRecords.GetInstance.UpdatePurchaseRecord(data.GetField("purchase_direct"));

        PlayRecords.GetInstance.UpdateDigReward(data.GetField("stage_dig_reward"));

        MarketManager.GetInstance.InitPurchaseRecords(data.GetField("purchase_record"));

        CashMarketItems.GetInstance.SetMarketItemsData(data.GetField("cash_market_items"));
        CashMarketItems.GetInstance.SetSuscriptionInfos(data.GetField("subscription_infos"));
        // Three states: the field is missing (none), true (available), or false
        // (unavailable).
        PlayerContext.GetInstance.subscriptings = data.HasField("subscriptings") ? ((bool)data.GetField("subscriptings")) ? PlayerContext.SubScriptState.available : PlayerContext.SubScriptState.unavailable : PlayerContext.SubScriptState.none;

        if (data.HasField("cash_market_best_items"))
        {
            // The JSON array is serialised again and mapped to a list of ints.
            CashMarketItems.GetInstance.recommended = LitJson.JsonMapper.ToObject<List<int>>(data.GetField("cash_market_best_items").ToJson());
        }
            
        // Saving aid makes FirstLogin false on the next launch when the id is above zero, and
        // supplies the id for the next login request.
        PlayerPrefs.SetInt("aid", player.AID);
        PlayerPrefs.Save();

        // Closes the reset for each container that had OnResetStart called at the top.
        HomeUILoadManager.OnResetEnd();
        ViewContainer.OnResetEnd();
        PopupContainer.OnResetEnd();
        TopViewContainer.OnResetEnd();
        PopupGenerator.GetInstance.OnResetEnd();
        RootContainer.GetInstance.OnResetEnd();

        HighLightManager.GetInstance.CheckAllData();
        // Forces a full garbage collection after the large reload.
        GC.Collect();
    }

    /// <summary>
    /// Fills the same fields as StaticResponseLogin, but skips the container reset and most Init
    /// calls, then makes the next tap enter the game.
    /// </summary>
    private void ResponseLogin(JsonData data)
    {
        SetVisibleButtonByStoreType(false);

        if ((bool)data.GetField("blacklist_info").GetField("blacklist"))
        {
            Debug.Log("CloseApp: Black List");
            var a = TimeSpan.FromMinutes((int)data.GetField("curr_timezone"));
            var start = DateTime.Parse(data.GetField("blacklist_info").GetField("start_date").ToString()) + a;
            var end =  DateTime.Parse(data.GetField("blacklist_info").GetField("end_date").ToString()) + a;
            var reason = data.GetField("blacklist_info").GetField("reason").ToString();
            // The message takes the start date, end date and reason in that order.
            var message = string.Format("혜당계정으로는 {0} 부터 {1} 까지 접속이 불가능 합니다\n사유: {2}", start.ToString("yyyy/MM/dd"), end.ToString("yyyy/MM/dd"), reason);
            PlatformNative.GetPlatformNative().ShowForceExitDialog(message, Locale.GetInstance.GetValue("Common_Button_Confirm"));
            return;
        }
        var pushPlugin = PushPluginController.GetInstance;
        // Timer setup comes before the player fields, as in the static variant.
        SJTimer.GetInstance.Init(data.GetField("curr_server_time").ToString(), (int)data.GetField("curr_timezone"));
        PlayerContext player = PlayerContext.GetInstance;

        JsonData eventQuests = data["event_quest"];

        if (eventQuests != null)
        {
            player.SetEventQuest(eventQuests);
        }
        
        player.UserName = data["nickname"].ToString();
        player.PresedentCharacter = (int)data["cbase"];
        player.Gold = (int)data["gold"];
        player.Carat = (int)data["carat"];
        player.ArenaMedal = (int)data["medal"];
        player.Level = (int)data["level"];
        player.Exp = (int)data["exp"];
        player.GuildCoin = (int)data["guild_coin"];
        player.VIPPoint = (int)data["vip_point"];
        player.VIPLevel = (int)data["vip_level"];

        MaterialManager.GetInstance.LoadMaterialData(data["materials"]);
        HeroManager.GetInstance.LoadHeroData(data["heroes"]);

        player.staminaBaseTime = DateTime.Parse(data.GetField("stamina").GetField("last_updated").ToString()).ToUniversalTime();
        player.Stamina = (int)data.GetField("stamina").GetField("amount");
        player.skillPointBaseTime = DateTime.Parse(data.GetField("skill_point").GetField("last_updated").ToString()).ToUniversalTime();
        player.SkillPoint = (int)data["skill_point"]["amount"];
        HighLightManager.GetInstance.Initialize();

        player.arenaRewad = data.HasField("preseason_ranking") ? true : false;
        if (player.arenaRewad)
        {
            player.preseasonRank = (int)data.GetField("preseason_ranking").GetField("ranking");
        }

        if (data.HasField("stage_limit"))
        {
            if (data.GetField("stage_limit").HasField("entrance"))
                PlayRecords.GetInstance.UpdateEntaranceLimit(data.GetField("stage_limit").GetField("entrance"));
            if (data.GetField("stage_limit").HasField("complete"))
                PlayRecords.GetInstance.UpdateCompleteLimit(data.GetField("stage_limit").GetField("complete"));
        }

        if (data.HasField("stage_type_limit"))
        {
            if (data.GetField("stage_type_limit").HasField("entrance"))
                PlayRecords.GetInstance.UpdateEntaranceLimit(data.GetField("stage_type_limit").GetField("entrance"));
            if (data.GetField("stage_type_limit").HasField("complete"))
                PlayRecords.GetInstance.UpdateCompleteLimit(data.GetField("stage_type_limit").GetField("complete"));
        }

        if (data.HasField("stage_clear_records"))
            PlayRecords.GetInstance.UpdatePlayRecord(data.GetField("stage_clear_records"));
        
        PlayRecords.GetInstance.InitLastPlayStage();
        
        if (data.HasField("stage_type_clear_records"))
            PlayRecords.GetInstance.UpdateStageTypeClearCount(data.GetField("stage_type_clear_records"));

        if (data.HasField("account_play_record"))
            PlayRecords.GetInstance.UpdateAccountPlayRecords(data.GetField("account_play_record"));

        if (data.HasField("reset_limit"))
            PlayRecords.GetInstance.UpdateResetLimit(data.GetField("reset_limit"));
        
        if (data.HasField("quest"))
        {
            QuestManager.GetInstance.UpdateQuest(data.GetField("quest"));
        }

        player.GuildID = (int)data["gid"];
        // As above, GuildCoin ends with the gcoin value.
        player.GuildCoin = (int)data["gcoin"];
        player.AID = (int)data["aid"];

        Debug.LogFormat("Has mapping platform {0}", data.HasField("mapping_platforms"));
        if (data.HasField("mapping_platforms"))
        {
            player.SetPlatforms(data.GetField("mapping_platforms"));
            Tapjoy.SetUserCohortVariable(2, "normal");
        }
        else
        {
            Tapjoy.SetUserCohortVariable(2, "guest");
        }

        if (data.HasField("missions"))
        {
            player.SetMission(data["missions"]);
        }

        if (data.HasField("mission_direct_reward"))
            player.MissionDirectReward = (int)data["mission_direct_reward"]["count"];

        //Purchase관련
        PlayRecords.GetInstance.UpdatePurchaseRecord(data.GetField("purchase_direct"));

        PlayRecords.GetInstance.UpdateDigReward(data.GetField("stage_dig_reward"));
        
        MarketManager.GetInstance.InitPurchaseRecords(data.GetField("purchase_record"));

        CashMarketItems.GetInstance.SetMarketItemsData(data.GetField("cash_market_items"));
        CashMarketItems.GetInstance.SetSuscriptionInfos(data.GetField("subscription_infos"));
        PlayerContext.GetInstance.subscriptings = data.HasField("subscriptings") ? ((bool)data.GetField("subscriptings")) ? PlayerContext.SubScriptState.available : PlayerContext.SubScriptState.unavailable : PlayerContext.SubScriptState.none;

        if (data.HasField("cash_market_best_items"))
        {
            CashMarketItems.GetInstance.recommended = LitJson.JsonMapper.ToObject<List<int>>(data.GetField("cash_market_best_items").ToJson());
        }

        PlayerPrefs.SetInt("aid", player.AID);
        PlayerPrefs.Save();

        // The label goes back to the press-to-start prompt so the player knows the next tap enters
        // the game.
        OpeningLabel.text = Locale.GetInstance.GetValue("Start_Touch_PressToStart");

        LoginSucceeded = true;
        // Added after LoginSucceeded is set, so the next tap takes GoToNext's branch that loads
        // the home scene.
        UICamera.onClick += GoToNext;

        HighLightManager.GetInstance.CheckAllData();
    }

    private void OnFailLogin(string msg)
    {
        // On failure the handler is added again, so the next tap retries the login.
        PopupGenerator.GetInstance.DropUiLoading(100, false);
        UICamera.onClick += GoToNext;
    }

    public void RequestGuestLogin()
    {
        // Removed while the request is pending; ResponseLogin or OnFailLogin adds it back.
        UICamera.onClick -= GoToNext;
        GameServerLogin();
    }

    public bool FirstLogin
    {
        // True when no aid is stored, or when the stored aid is zero or negative, as on a fresh
        // install.
        get { return !PlayerPrefs.HasKey("aid") || PlayerPrefs.GetInt("aid") <= 0; }
    }

    public void RequestNaverLogin()
    {
        UICamera.onClick -= GoToNext;
    }

    void onLoginFailed()
    {
        SetVisibleButtonByStoreType(true);
        OpeningLabel.text = string.Empty;
    }

    public void RequestNaverLogout()
    {
    }

    void RequestLogin()
    {
        string state = "origin";
        // Every login request made from GoToNext comes through here to the game server.
        RequestGuestLogin();
    }

    public void OAuthNaverLoginResult(string resultJson)
    {
    }

    public void OAuthNaverLogoutResult(string resultJson)
    {
    }
}
