// The prefabs of the guild's screens and rows.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        /// <summary>
        /// Each name passed to Prefab is the one other code asks for: "guild_search" and
        /// "guild_create" are the names PlaceGuildStart looks up through EngineHost.FindPrefab, so
        /// renaming a registration means changing that lookup too. The builders are passed as
        /// method groups and are not run here.
        /// </summary>
        static void Guild()
        {
            Prefab("guild_search", GuildSearch);
            Prefab("guild_create", GuildCreateScreen);
            Prefab("praise", GuildPraise);
            Prefab("GuildListItem", GuildListRow);
            Prefab("Guildmember", GuildMemberRow);
            Prefab("GuildRequestMember", GuildRequestRow);
            Prefab("GuildMarkIconItem", GuildMarkRow);
        }

        // home's guild entry: GuildStart with its two screens and a button for each
        public static void PlaceGuildStart(GameObject ui)
        {
            // GuildStart sits on a new "GuildStart" child of ui, and its two screen fields are
            // filled from the names Guild registers.
            var start = Tree.Make(ui, "GuildStart").AddComponent<GuildStart>();
            start.m_GuildSearch = EngineHost.FindPrefab("guild_search");
            start.m_GuildCreate = EngineHost.FindPrefab("guild_create");
            // Both buttons call methods of the same GuildStart by name, so these strings must
            // match its method names exactly.
            Tree.Button(Tree.Make(start.gameObject, "search"), start, "OpenGuildSearch");
            Tree.Button(Tree.Make(start.gameObject, "create"), start, "OpenGuildCreate");
        }

        // a view of the guild, saved inactive so the flow opens it (with a close button where its code has none)
        static GameObject GuildView(string name, bool close)
        {
            var go = new GameObject(name);
            // The object is deactivated before View adds anything, so in Unity no component added
            // below runs Awake or OnEnable until the view flow activates it.
            go.SetActive(false);
            var view = View(go, UIView.ViewType.OverlayView);
            Tree.None(view, "closeAni");
            // The close button calls CloseUI on the UIView that View returned; GuildPraise passes
            // false because its popup wires its own close button to ClosePopup.
            if (close) Tree.Button(Tree.Make(go, "close"), view, "CloseUI");
            return go;
        }

        // a list the code fills through its CustomScrollView: its scroll view, panel and grid, and the row source
        static T GuildList<T>(GameObject parent, string name) where T : BaseCustomScrollItem
        {
            // The CustomScrollView and its row source T share one GameObject; the row source is
            // added last, after the view, panel and grid exist.
            var list = Tree.Make(parent, name).AddComponent<CustomScrollView>();
            list.uiScrollView = Tree.Add<UIScrollView>(Tree.Make(list.gameObject, "view"));
            // The panel clips to a 600 by 600 region and the grid steps rows 100 apart, so 600 /
            // 100 = 6 rows show at once before scrolling.
            Tree.Add<UIPanel>(list.uiScrollView.gameObject).baseClipRegion = new Vector4(0f, 0f, 600f, 600f);
            list.uiGrid = Tree.Add<UIGrid>(Tree.Make(list.uiScrollView.gameObject, "grid"));
            list.uiGrid.cellHeight = 100f;
            Tree.None(list, "uiScrollBar");
            var rows = list.gameObject.AddComponent<T>();
            // The two references point at each other, so the list reaches its rows through
            // baseCustomScrollItem and the rows reach the list through customScrollView; callers
            // store the returned rows, not the list.
            rows.customScrollView = list;
            list.baseCustomScrollItem = rows;
            return rows;
        }

        static UILabel GuildLabel(GameObject parent, string path) { return Tree.Add<UILabel>(Tree.Make(parent, path)); }
        static UITexture GuildTexture(GameObject parent, string path) { return Tree.Add<UITexture>(Tree.Make(parent, path)); }

        // a text field: its UIInput and the label the code reads
        static UILabel GuildInput(GameObject parent, string path, MonoBehaviour target, string submit)
        {
            // Callers keep the returned label, not the UIInput, so the text they read is the
            // label's.
            var input = Tree.Add<UIInput>(Tree.Make(parent, path));
            input.label = GuildLabel(input.gameObject, "label");
            // A submit handler is added only when a target is given; of the callers here only the
            // management description passes one, so submitting any other field runs nothing.
            if (target != null) input.onSubmit.Add(new EventDelegate(target, submit));
            return input.label;
        }

        /// <summary>
        /// The named method must take one argument: parameters[0] carries parameter, and with no
        /// field name the Parameter passes the object itself.
        /// </summary>
        static void GuildButtonWith(GameObject go, MonoBehaviour target, string method, UnityEngine.Object parameter)
        {
            var call = new EventDelegate(target, method);
            call.parameters[0] = new EventDelegate.Parameter(parameter, null);
            // The UIButton is added here, which is why GuildSearch can fetch it with GetComponent
            // afterwards to append a second handler.
            Tree.Add<UIButton>(go).onClick.Add(call);
        }

        // the guild's window: the recommended and applied guilds, the search by name, and the tabs of the player's own
        // guild (its members, coins, leave and praise; its management)
        static GameObject GuildSearch()
        {
            var go = GuildView("guild_search", true);
            var main = go.AddComponent<GuildMainManage>();

            var search = Tree.Make(go, "recommended").AddComponent<GuildSearchManage>();
            search.m_RecommendationGuildList = GuildList<GuildRightScrollItem>(search.gameObject, "list");
            // Recommended rows are GuildRightScrollItem and applied rows GuildleftScrollItem, both
            // lists children of the recommended panel.
            search.m_AcceptGuildList = GuildList<GuildleftScrollItem>(search.gameObject, "applied");
            // The applied list starts with an empty key list rather than null.
            search.m_AcceptGuildList.dataKeys = new System.Collections.Generic.List<string>();
            // The recommended rows and, below, the searched rows are linked to this same applied
            // list through leftItem.
            search.m_RecommendationGuildList.leftItem = search.m_AcceptGuildList;

            // The name field gets no submit handler; a search runs only from the find button's
            // FindGuild.
            main.GuildSearchName = GuildInput(go, "find/input", null, null);
            Tree.Button(Tree.Make(go, "find/button"), main, "FindGuild");
            main.GuildSerchObj = Tree.Make(go, "searched");
            main.GuildSerchObj.SetActive(false);
            main.GuildSearchObjList = GuildList<GuildRightScrollItem>(main.GuildSerchObj, "list");
            main.GuildSearchObjList.leftItem = search.m_AcceptGuildList;
            main.FindGuildNotFound = Tree.Make(main.GuildSerchObj, "notfound");
            GuildLabel(main.FindGuildNotFound, "label");
            // The searched container and its not-found notice are both saved hidden.
            main.FindGuildNotFound.SetActive(false);

            var info = Tree.Make(go, "info");
            info.SetActive(false);
            var infoTab = Tree.Make(go, "tabs/info");
            // The info tab's first handler is TabSelect with the info panel as argument;
            // InitGuildInfo is appended after it, and NGUI runs onClick delegates in list order,
            // so TabSelect runs first.
            GuildButtonWith(infoTab, main, "TabSelect", info);
            infoTab.GetComponent<UIButton>().onClick.Add(new EventDelegate(main, "InitGuildInfo"));
            main.GuildName = GuildLabel(info, "name");
            main.GuildLevel = GuildLabel(info, "level");
            main.CurrentGuildMemberCount = GuildLabel(info, "members");
            main.MaxGuildmamberCount = GuildLabel(info, "max");
            main.GuildAnnouncement = GuildLabel(info, "notice");
            main.GuildMark = GuildTexture(info, "mark");
            main.GuildEXP = Tree.Add<UIProgressBar>(Tree.Make(info, "exp"));
            main.Items = GuildList<GuildMemberItem>(info, "list");
            Tree.Button(Tree.Make(info, "coin"), main, "OpenCoinBox");
            Tree.Button(Tree.Make(info, "leave"), main, "LeaveGuilde");
            Tree.Button(Tree.Make(info, "praise"), main, "OpenPraiseInfo");
            main.GuildCoinBox = Tree.Make(info, "coinbox");
            main.GuildCoinBox.SetActive(false);
            var coin = main.GuildCoinBox.AddComponent<GuildCoin>();
            // Donate buttons are named from i + 1, so i = 0 gives "donate1" and i = 2 gives
            // "donate3"; each passes its own GameObject to CoinButtonClick, so the one handler
            // receives the pressed button.
            coin.m_CoinBoxButtons = new GameObject[3];
            for (int i = 0; i < coin.m_CoinBoxButtons.Length; i++)
            {
                coin.m_CoinBoxButtons[i] = Tree.Make(main.GuildCoinBox, "donate" + (i + 1));
                GuildButtonWith(coin.m_CoinBoxButtons[i], coin, "CoinButtonClick", coin.m_CoinBoxButtons[i]);
            }

            var management = Tree.Make(go, "management");
            management.SetActive(false);
            var manage = management.AddComponent<GuildManagement>();
            main.ManagementScript = manage;
            main.ManagementTabButton = Tree.Make(go, "tabs/management");
            // Unlike the info tab, the management tab is a UIToggle in NGUI group 1, and its
            // handlers hang on onChange, not onClick.
            var manageTab = Tree.Add<UIToggle>(main.ManagementTabButton);
            manageTab.group = 1;
            var select = new EventDelegate(main, "TabSelect");
            // TabSelect gets the management panel through a delegate built by hand, because
            // GuildButtonWith only wires UIButton clicks; OnStart is added after it, so it runs
            // second.
            select.parameters[0] = new EventDelegate.Parameter(management, null);
            manageTab.onChange.Add(select);
            manageTab.onChange.Add(new EventDelegate(manage, "OnStart"));
            manage.RequestMenmberList = GuildList<GuildRequestMemberItem>(management, "requests");
            manage.MarkBack = GuildTexture(management, "mark");
            manage.GuildDesc = GuildInput(management, "desc", manage, "ModifyGuildDesc");
            manage.GuildAnnouncement = GuildLabel(management, "notice");
            Tree.Add<UIToggle>(Tree.Make(management, "autosignup")).onChange.Add(new EventDelegate(manage, "OnClickAutoSignup"));
            Tree.Button(Tree.Make(management, "changemark"), manage, "TransGuildMark");
            Tree.Button(Tree.Make(management, "sendmail"), manage, "SendMail");
            // The mark popup here is built for management only: its create reference is left out
            // and it gets the ok button.
            manage.TransGuildMarkPopup = GuildMarkPopupOf(management, manage, null);
            manage.MailPopup = Tree.Make(management, "mail");
            // The mail popup is saved hidden; its send and close buttons call GuildMailManage, not
            // the management script.
            manage.MailPopup.SetActive(false);
            var mail = manage.MailPopup.AddComponent<GuildMailManage>();
            mail.m_MailContents = GuildInput(manage.MailPopup, "contents", null, null);
            mail.m_SendMailCost = GuildLabel(manage.MailPopup, "cost");
            Tree.Button(Tree.Make(manage.MailPopup, "send"), mail, "SendMail");
            Tree.Button(Tree.Make(manage.MailPopup, "close"), mail, "CloseMailBox");
            return go;
        }

        // the mark popup, saved inactive: the list of backgrounds, patterns, symbols or last marks, the preview and
        // costs; it edits the guild's mark (management) or the mark of a guild being created
        static GameObject GuildMarkPopupOf(GameObject parent, GuildManagement manage, GuildCreate create)
        {
            // Both callers here pass exactly one of manage and create; the other reference goes to
            // Tree.None.
            var go = Tree.Make(parent, "markpopup");
            go.SetActive(false);
            var popup = go.AddComponent<GuildMarkPopup>();
            if (manage != null) popup.ManagementScript = manage; else Tree.None(popup, "ManagementScript");
            if (create != null) popup.GuildCreateScript = create; else Tree.None(popup, "GuildCreateScript");
            // The list's rows hold PopupScript, pointing back at this popup.
            popup.ScrollScript = GuildList<GuildMarkIconItem>(go, "list");
            popup.ScrollScript.PopupScript = popup;
            popup.m_Back = GuildTexture(go, "preview/back");
            popup.m_Pattern = GuildTexture(go, "preview/pattern");
            popup.m_Symbol = GuildTexture(go, "preview/symbol");
            popup.m_GoldCost = GuildLabel(go, "gold");
            popup.m_CaratCost = GuildLabel(go, "carat");
            // Each entry is "child:method", split on the colon: "background:SelectBG" makes a
            // child named background whose button calls SelectBG on the popup.
            foreach (var b in new[] { "background:SelectBG", "pattern:SelectPattern", "symbol:SelectSymbol", "preset:SelectPreset", "close:ClosePopup" })
                Tree.Button(Tree.Make(go, b.Split(':')[0]), popup, b.Split(':')[1]);
            // Only the management popup gets an ok button calling ModifyGuildMark; the create
            // popup has none.
            if (manage != null) Tree.Button(Tree.Make(go, "ok"), popup, "ModifyGuildMark");
            return go;
        }

        // creating a guild: its name and description, its mark (three parts, each picked in the mark popup) and the
        // name check
        static GameObject GuildCreateScreen()
        {
            var go = GuildView("guild_create", true);
            var create = go.AddComponent<GuildCreate>();
            create.m_GuildName = GuildInput(go, "name", null, null);
            create.m_GuildDesc = GuildInput(go, "desc", null, null);
            create.m_BackgroundTex = GuildTexture(go, "mark/background");
            create.m_PatternTex = GuildTexture(go, "mark/pattern");
            create.m_SymbolTex = GuildTexture(go, "mark/symbol");
            create.m_MainBackgroundTex = GuildTexture(go, "preview/background");
            create.m_MainPatternTex = GuildTexture(go, "preview/pattern");
            create.m_MainSymbolTex = GuildTexture(go, "preview/symbol");
            // The three small mark textures are themselves the buttons, each calling its own
            // Open…Popup method on GuildCreate.
            Tree.Button(create.m_BackgroundTex.gameObject, create, "OpenMarkBackgroundPopup");
            Tree.Button(create.m_PatternTex.gameObject, create, "OpenMarkPatternPopup");
            Tree.Button(create.m_SymbolTex.gameObject, create, "OpenMarkSymbolPopup");
            Tree.Button(Tree.Make(go, "check"), create, "CheckGuildID");
            Tree.Button(Tree.Make(go, "create"), create, "CreateGuild");
            // The popup is built last, with the GuildCreate reference and no management script.
            create.m_GuildMarkPopup = GuildMarkPopupOf(go, null, create);
            return go;
        }

        // the praise popup: today's counts, a row per name that praised the player (the row template saved inactive)
        static GameObject GuildPraise()
        {
            var go = GuildView("praise", false);
            // The UIView that GuildView added is given the praise overlay name.
            go.GetComponent<UIView>().overlayViewName = UIView.OverlayViewName.praise;
            var popup = go.AddComponent<praisePopup>();
            popup.m_TodayRecivePraise = GuildLabel(go, "received");
            popup.m_TodayRemindPraise = GuildLabel(go, "remain");
            popup.m_ScrollGrid = Tree.Add<UIGrid>(Tree.Make(go, "list"));
            popup.m_ListItem = Tree.Make(go, "row");
            Tree.Add<UILabel>(popup.m_ListItem);
            popup.m_ListItem.SetActive(false);
            Tree.Button(Tree.Make(go, "receive"), popup, "RecivePraise");
            Tree.Button(Tree.Make(go, "close"), popup, "ClosePopup");
            return go;
        }

        // a guild in the recommended, applied or searched list, with its join (or cancel) button
        static GameObject GuildListRow()
        {
            var go = new GameObject("GuildListItem");
            var row = go.AddComponent<GuildListItem>();
            row.m_GuildName = GuildLabel(go, "name");
            row.m_GuildDesc = GuildLabel(go, "master");
            row.m_GuildMemberCount = GuildLabel(go, "members");
            row.m_GuildMemberMaxCount = GuildLabel(go, "max");
            row.m_MarkBackGround = GuildTexture(go, "mark/background");
            row.m_MarkPattern = GuildTexture(go, "mark/pattern");
            row.m_MarkSymbol = GuildTexture(go, "mark/symbol");
            var button = Tree.Make(go, "button");
            Tree.Button(button, row, "OnClickButton");
            row.m_ButtonText = GuildLabel(button, "label");
            return go;
        }

        // a member of the player's guild, with the praise button
        static GameObject GuildMemberRow()
        {
            var go = new GameObject("Guildmember");
            var row = go.AddComponent<GuildMemberInfo>();
            row.m_NickName = GuildLabel(go, "name");
            row.m_Level = GuildLabel(go, "level");
            row.m_ContributeLabel = GuildLabel(go, "contribution");
            row.m_DonationLabel = GuildLabel(go, "donation");
            row.m_AccessDayLabel = GuildLabel(go, "days");
            row.m_BaseHero = GuildTexture(go, "hero");
            // The praise button calls PraiseMember on this row, not on the guild window.
            Tree.Button(Tree.Make(go, "praise"), row, "PraiseMember");
            return go;
        }

        // a sign-up request to the player's guild, with accept and refuse
        static GameObject GuildRequestRow()
        {
            var go = new GameObject("GuildRequestMember");
            var row = go.AddComponent<GuildRequestMember>();
            row.m_UserName = GuildLabel(go, "name");
            row.m_UserLevel = GuildLabel(go, "level");
            row.m_LastConnectTime = GuildLabel(go, "requested");
            row.m_BaseHeroIcon = GuildTexture(go, "hero");
            // Accept calls OnAccept and refuse calls OnNotAccess, both on the same row component.
            Tree.Button(Tree.Make(go, "accept"), row, "OnAccept");
            Tree.Button(Tree.Make(go, "refuse"), row, "OnNotAccess");
            return go;
        }

        // one mark part (or last mark) in the mark popup, with its cost
        static GameObject GuildMarkRow()
        {
            var go = new GameObject("GuildMarkIconItem");
            var row = go.AddComponent<GuildMarkItem>();
            row.m_IconTexture = GuildTexture(go, "icon");
            // The cost label and its icon are grouped under one cost object, stored as m_CostObj.
            row.m_CostObj = Tree.Make(go, "cost");
            row.m_CostLabel = GuildLabel(row.m_CostObj, "label");
            row.m_CostIcon = Tree.Add<UISprite>(Tree.Make(row.m_CostObj, "icon"));
            // The whole row is the button, calling ClickItem on GuildMarkItem.
            Tree.Button(go, row, "ClickItem");
            return go;
        }
    }
}
