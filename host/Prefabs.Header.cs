// The prefabs of the screens the header opens: mail, attendance, training, account info and icon change, options,
// coupon, quests, event quests, inventory, material route, direct purchase. Each is its root view with the serialized
// references its code reads, the item templates its lists instantiate, and the buttons the prefab wires.
using System;
using System.Linq;
using TELRIVIO;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        /// <summary>
        /// Each name is registered with a builder; main_quest and daily_quest share Quests, and the
        /// two buy popups share Purchase, differing only in the overlay name and type the lambda
        /// passes. The builders are not run here.
        /// </summary>
        static void Header()
        {
            Prefab("mail", Mail);
            Prefab("check_attend", Attendance);
            Prefab("training_reform", Training);
            Prefab("TrainingHeroCard", TrainingHeroCard);
            Prefab("account_info", AccountInfo);
            Prefab("iconchange", IconChange);
            Prefab("option_ui", Options);
            Prefab("coupon_popup", Coupon);
            Prefab("main_quest", () => Quests(UIView.OverlayViewName.main_quest, QuestInfo.QuestType.MainQuest));
            Prefab("daily_quest", () => Quests(UIView.OverlayViewName.daily_quest, QuestInfo.QuestType.DailyQuest));
            Prefab("event_quest", EventQuest);
            Prefab("inventory", Inventory);
            Prefab("material_route", MaterialRoute);
            Prefab("buy_popup_gold", () => Purchase(UIView.OverlayViewName.buy_popup_gold, PurchaseDirect.PurchaseType.gold));
            Prefab("buy_popup_stamina", () => Purchase(UIView.OverlayViewName.buy_popup_stamina, PurchaseDirect.PurchaseType.stamina));
        }

        // a fade of the widget at path ("" = parent itself)
        static AlphaAnimation Fade(GameObject parent, string path)
        {
            // An empty path puts the fade on parent itself, as Fade(ui.daysGO, "") does; any other
            // path makes a child there.
            var go = path == "" ? parent : Tree.Make(parent, path);
            var fade = go.AddComponent<AlphaAnimation>();
            // The fade's target is a UISprite on the same object as the AlphaAnimation.
            fade.targetObj = Tree.Add<UISprite>(go);
            // The curve rises linearly from 0 at time 0 to 1 at time 0.3, so at 0.15 it gives 0.5.
            fade.curve = AnimationCurve.Linear(0f, 0f, 0.3f, 1f);
            return fade;
        }

        static UILabel Label(GameObject parent, string path) { return Tree.Add<UILabel>(Tree.Make(parent, path)); }

        static SJLabel SJ(GameObject parent, string path)
        {
            // SJLabel goes on the same object as its UILabel, which is added first; the SJLabel is
            // returned, so callers store it rather than the label.
            var go = Tree.Make(parent, path);
            Tree.Add<UILabel>(go);
            return Tree.Add<SJLabel>(go);
        }

        // a scroll view with its panel and grid, as CustomScrollView and the lists read them
        static CustomScrollView Scroll(GameObject parent, string path, BaseCustomScrollItem items, float cell)
        {
            // Builds the same view, panel and grid as the guild lists, but the caller supplies the
            // row source and the cell size sets both width and height: 100 gives 100 by 100 cells.
            var list = Tree.Make(parent, path).AddComponent<CustomScrollView>();
            list.uiScrollView = Tree.Add<UIScrollView>(Tree.Make(list.gameObject, "view"));
            Tree.Add<UIPanel>(list.uiScrollView.gameObject).baseClipRegion = new Vector4(0f, 0f, 600f, 600f);
            list.uiGrid = Tree.Add<UIGrid>(Tree.Make(list.uiScrollView.gameObject, "grid"));
            list.uiGrid.cellWidth = list.uiGrid.cellHeight = cell;
            // The row source and list point at each other; the list is returned, and Mail keeps
            // only its uiScrollView while Training keeps the whole list.
            list.baseCustomScrollItem = items;
            items.customScrollView = list;
            return list;
        }

        // the generator's message popup (the options' sign-in failure among others): its text and its one button, whose
        // handlers the popup sets itself
        static GameObject Emergency()
        {
            var go = new GameObject("popup_emergency");
            var popup = go.AddComponent<PopupEmergency>();
            popup.popupText = SJ(go, "text");
            popup.commonButtonGO = Tree.Make(go, "button");
            popup.commonButton = Tree.Add<UIButton>(popup.commonButtonGO);
            popup.commonButtonText = SJ(popup.commonButtonGO, "label");
            return go;
        }

        // the mail box: the normal list (saved hidden: the reply shows it) with its row template, the mail window
        // with four attached-item slots and the receive button, close
        static GameObject Mail()
        {
            // Overlay returns the MailUI component; its root object holds the whole popup.
            var ui = Overlay<MailUI>(UIView.OverlayViewName.mail);
            var go = ui.gameObject;
            ui.NotExistMailMsg = Label(go, "empty").gameObject;
            // The mail window is saved hidden and linked back to the MailUI.
            var window = Tree.Make(go, "window").AddComponent<ReceivedMailWindow>();
            window.gameObject.SetActive(false);
            window.mailUI = ui;
            window.titleLabel = Label(window.gameObject, "title");
            window.contentsLabel = Label(window.gameObject, "contents");
            // Four attached-item slots; the loop gives each a texture set directly and a sprite
            // and amount label set by field name, so those strings must match MailAttachedItem's
            // field names.
            window.attachedItems = Row<MailAttachedItem>(window.gameObject, "item", 4);
            foreach (var item in window.attachedItems)
            {
                item.textureIcon = Tree.Add<UITexture>(Tree.Make(item.gameObject, "texture"));
                Tree.Set(item, "spriteIcon", Tree.Add<UISprite>(Tree.Make(item.gameObject, "sprite")));
                Tree.Set(item, "amountLabel", Label(item.gameObject, "amount"));
            }
            var receive = Tree.Make(window.gameObject, "receive");
            Tree.Button(receive, window, "ClickReceiveBtn");
            // The receive button's BoxCollider is stored as btnColider and its label as
            // confirmLabel, both on the receive object.
            window.btnColider = Tree.Add<BoxCollider>(receive);
            window.confirmLabel = Label(receive, "label");

            // The normal list is saved hidden with mailType normal, and passes itself to Scroll as
            // the row source with 100 cells.
            var items = Tree.Make(go, "normal").AddComponent<MailItems>();
            items.gameObject.SetActive(false);
            items.mailUI = ui;
            items.mailType = MailUI.MailType.normal;
            items.scrollview = Scroll(items.gameObject, "list", items, 100f).uiScrollView;
            ui.normalMail = items;
            // The row template is saved hidden; UIDragScrollView lets a drag on a row scroll the
            // list, and each MailItem knows the MailUI and the window object.
            var row = Tree.Make(items.gameObject, "row");
            row.SetActive(false);
            row.AddComponent<UIDragScrollView>();
            var mail = row.AddComponent<MailItem>();
            mail.mailUI = ui;
            mail.mailwindow = window.gameObject;
            Tree.Set(mail, "mailTitleLabel", Label(row, "title"));
            Tree.Set(mail, "senderLabel", Label(row, "sender"));
            Tree.Set(mail, "sendDateLabel", Label(row, "date"));
            Tree.Set(mail, "mailIcon", Tree.Add<UISprite>(Tree.Make(row, "icon")));
            Tree.Set(mail, "mailFrame", Tree.Add<UISprite>(Tree.Make(row, "frame")));
            // The template reaches the list through its scrollItem field, set by name.
            Tree.Set(items, "scrollItem", row);
            // Close calls CloseUI on the root's UIView, not on MailUI.
            Tree.Button(Tree.Make(go, "close"), go.GetComponent<UIView>(), "CloseUI");
            return go;
        }

        // the attendance popup the start opens (saved closed, as the other overlays: its OpenUI registers it with the view
        // flow only when it is closed, and the flow's pop closes it): six weekday cards and the Sunday card (each with its day), the Sunday
        // roulette with its card template. Tapping the popup itself takes the reward and closes it (AttendanceUI.OnClick).
        static GameObject Attendance()
        {
            var ui = Overlay<AttendanceUI>(UIView.OverlayViewName.check_attend);
            var go = ui.gameObject;
            ui.attendaceGO = Tree.Make(go, "attendance");
            ui.daysGO = Tree.Make(ui.attendaceGO, "days");
            // Weekday cards go into index d - 1, so Monday (DayOfWeek 1) is at 0 and Saturday (6)
            // at 5; the Sunday card fills index 6.
            var cards = new BaseAttendCard[7];
            for (int d = 1; d <= 6; d++)
            {
                // Each card's child is named from the DayOfWeek enum, so d = 1 gives "Monday".
                var card = Tree.Make(ui.daysGO, ((DayOfWeek)d).ToString()).AddComponent<AttendCard>();
                card.rewardSprite = Tree.Add<UISprite>(Tree.Make(card.gameObject, "sprite"));
                card.rewardTex = Tree.Add<UITexture>(Tree.Make(card.gameObject, "texture"));
                card.rewardLabel = SJ(card.gameObject, "name");
                card.rewardCountLabel = SJ(card.gameObject, "count");
                card.completedGO = Tree.Make(card.gameObject, "completed");
                // The card tab sprite is on the card root, and the color animation targets it with
                // the same 0.3 linear curve Fade uses.
                card.cardTab = Tree.Add<UISprite>(card.gameObject);
                // Weekday cards number their completion animations stamp, shade, glow; the Sunday
                // card below uses shade, glow, stamp, so the same number is a different part on
                // the two card types.
                card.completeAni1 = Tree.Make(card.completedGO, "stamp").AddComponent<ScaleAnimation>();
                card.completeAni2 = Fade(card.completedGO, "shade");
                card.completeAni3 = Fade(card.completedGO, "glow");
                card.colorAni = Tree.Add<ColorAnimation>(card.gameObject);
                card.colorAni.targetObj = card.cardTab;
                card.colorAni.curve = AnimationCurve.Linear(0f, 0f, 0.3f, 1f);
                cards[d - 1] = card;
            }
            var sunday = Tree.Make(ui.attendaceGO, "Sunday").AddComponent<AttendCardSunday>();   // stays when the days close
            sunday.unknownBox = Tree.Make(sunday.gameObject, "unknown");
            sunday.chestBox = Objs(sunday.gameObject, "chest", 3);
            // The three chests each fade on their own object, in chest order; the unknown box has
            // its own fade.
            sunday.chestBoxAni = sunday.chestBox.Select(c => Fade(c, "")).ToArray();
            sunday.unknownBoxAni = Fade(sunday.gameObject, "unknown");
            sunday.moveAni = sunday.gameObject.AddComponent<MoveAnimation>();
            sunday.cardTab = Tree.Add<UISprite>(sunday.gameObject);
            sunday.completeGo = Tree.Make(sunday.gameObject, "completed");
            sunday.completeAni1 = Fade(sunday.completeGo, "shade");
            sunday.completeAni2 = Fade(sunday.completeGo, "glow");
            sunday.completeAni3 = Tree.Make(sunday.completeGo, "stamp").AddComponent<ScaleAnimation>();
            cards[6] = sunday;
            // Days follow the index: (i + 1) % 7, so i = 0 gives Monday, i = 5 gives Saturday, and
            // i = 6 gives 7 % 7 = 0, Sunday.
            for (int i = 0; i < cards.Length; i++) cards[i].day = (DayOfWeek)((i + 1) % 7);
            ui.attendCards = cards;
            // The roulette is saved hidden under the attendance object; its strip grid steps cards
            // 150 apart.
            ui.rouletteGO = Tree.Make(ui.attendaceGO, "roulette");
            ui.rouletteGO.SetActive(false);
            ui.roulette = ui.rouletteGO.AddComponent<AttendaceRoulette>();
            ui.roulette.roulette = Tree.Add<UIGrid>(Tree.Make(ui.rouletteGO, "strip"));
            ui.roulette.roulette.cellWidth = 150f;
            // The edge color animation targets a UISprite added on the strip itself.
            ui.roulette.edgeAni = Tree.Add<ColorAnimation>(ui.roulette.roulette.gameObject);
            ui.roulette.edgeAni.targetObj = Tree.Add<UISprite>(ui.roulette.roulette.gameObject);
            ui.roulette.edgeAni.curve = AnimationCurve.Linear(0f, 0f, 0.3f, 1f);
            // daysCloseAni fades daysGO, which holds only the six weekday cards, and
            // rouletteOpenAni fades the roulette root.
            ui.daysCloseAni = Fade(ui.daysGO, "");
            ui.rouletteOpenAni = Fade(ui.rouletteGO, "");
            // Speed and spin count are set here so the saved asset carries them.
            ui.roulette.speed = 3000f;
            ui.roulette.maxSpinCount = 1;
            // The roulette card template is saved hidden and handed over as baseItem.
            var item = Tree.Make(ui.rouletteGO, "card");
            item.SetActive(false);
            var rc = item.AddComponent<RouletteCard>();
            rc.rewardTex = Tree.Add<UITexture>(Tree.Make(item, "texture"));
            rc.rewardSprite = Tree.Add<UISprite>(Tree.Make(item, "sprite"));
            rc.rewardLabel = SJ(item, "name");
            rc.rewardCountLabel = SJ(item, "count");
            ui.roulette.baseItem = item;
            return go;
        }

        // the training room: four tickets (the code wires them to OnTicketClick), their counts and exp, the block over
        // the list until a ticket is chosen, and the hero list whose cards come from the TrainingHeroCard asset
        static GameObject Training()
        {
            // Training is a base view, not an overlay like the mail popup.
            var ui = BaseView<TrainingUI>(UIView.BaseViewName.training_reform);
            var go = ui.gameObject;
            ui.trainingCenterLevel = Label(go, "level");
            // The four tickets come from Row, and every array below is built from them with
            // Select, so index i of each belongs to ticket i; ToArray runs each Select once, where
            // a lazy sequence would make new children on each enumeration.
            ui.tickets = Row<UIButton>(go, "ticket", 4);
            ui.ticketsAmount = ui.tickets.Select(t => Label(t.gameObject, "amount")).ToArray();
            ui.expPerTickets = ui.tickets.Select(t => Label(t.gameObject, "exp")).ToArray();
            // Each DecreaseNumber sits on its amount label's object and is given that label.
            ui.ticketAmountAni = ui.ticketsAmount.Select(l => { var d = l.gameObject.AddComponent<DecreaseNumber>(); d.intLabel = l; return d; }).ToArray();
            ui.ticketActive = ui.tickets.Select(t => Tree.Make(t.gameObject, "on")).ToArray();
            ui.ticketDeActive = ui.tickets.Select(t => Tree.Make(t.gameObject, "off")).ToArray();
            // The list's row source is the TrainingHeroCard component, while the card asset of the
            // same name holds a TrainingCardUI.
            var cards = Tree.Make(go, "heroes").AddComponent<TrainingHeroCard>();
            ui.scrollViewBlock = Tree.Make(go, "block");      // over the cards until a ticket is chosen: a tap asks for one
            // The BoxCollider lets the block catch the tap its button sends to TicketUnselected.
            Tree.Add<BoxCollider>(ui.scrollViewBlock);
            Tree.Button(ui.scrollViewBlock, ui, "TicketUnselected");
            ui.scrollViewBlock.AddComponent<Cover>().over = cards.gameObject;
            // The card list gets the TrainingUI by field name, and the UI keeps the whole list
            // from Scroll, with 150 by 150 cells.
            Tree.Set(cards, "trainingUI", ui);
            ui.customScrollView = Scroll(cards.gameObject, "list", cards, 150f);
            return go;
        }

        // a hero card of the training list: pressed and held, it spends the chosen ticket
        static GameObject TrainingHeroCard()
        {
            var go = new GameObject("TrainingHeroCard");
            var card = go.AddComponent<TrainingCardUI>();
            Tree.None(card, "trainingUI");     // the list sets it on each card
            // The progress animation and its bar sit on the exp child, while its level label is a
            // separate child of the card.
            card.ani = Tree.Make(go, "exp").AddComponent<ProgressAnimation>();
            card.ani.bar = Tree.Add<UIProgressBar>(card.ani.gameObject);
            card.ani.levelLabel = Label(go, "level");
            // Duration, move threshold and acceleration are set here so the saved card carries
            // them.
            card.duration = 0.5f;
            card.moveThreshold = 20f;
            card.acceleration = 0.5f;
            card.heroName = Label(go, "name");
            card.maxObject = Tree.Make(go, "max");
            // expObject is the exp child the progress animation sits on.
            card.expObject = card.ani.gameObject;
            // UIDragScrollView on the card lets a drag that starts on it scroll the list.
            card.scrollView = go.AddComponent<UIDragScrollView>();
            return go;
        }

        // account info: its labels, the icon change and option buttons, close
        static GameObject AccountInfo()
        {
            var ui = Overlay<AccountInfoUI>(UIView.OverlayViewName.account_info);
            var go = ui.gameObject;
            // Each string names both the child label and the AccountInfoUI field it is stored in,
            // so "vipLv" makes a child vipLv and sets the vipLv field; renaming a field means
            // changing its string here.
            foreach (var f in new[] { "accountLv", "accountExp", "vipLv", "vipPoint", "maxHeroLv", "nickName", "guildName" })
                Tree.Set(ui, f, Label(go, f));
            Tree.Button(Tree.Make(go, "iconChange"), ui, "OpenIconChange");
            Tree.Button(Tree.Make(go, "option"), ui, "OpenOptionUI");
            Tree.Button(Tree.Make(go, "close"), ui, "ClosePopup");
            return go;
        }

        // the president icon carousel: five hero cards moved and scaled by their tweens, the arrows and select
        static GameObject IconChange()
        {
            var ui = Overlay<IconChange>(UIView.OverlayViewName.iconchange);
            var go = ui.gameObject;
            // Five cards, each with five star objects; the cards go to the Cards field by name as
            // a List, through ToList.
            var cards = Row<IconCard>(go, "card", 5);
            foreach (var card in cards)
            {
                // The move and scale animations sit on the card root, so they act on the whole
                // card.
                card.moveAni = card.gameObject.AddComponent<MoveAnimation>();
                card.scaleAni = card.gameObject.AddComponent<ScaleAnimation>();
                card.illust = Tree.Add<UITexture>(Tree.Make(card.gameObject, "illust"));
                card.stars = Objs(card.gameObject, "star", 5);
                card.level = Label(card.gameObject, "level");
                card.heroName = SJ(card.gameObject, "name");
            }
            Tree.Set(ui, "Cards", cards.ToList());
            Tree.Button(Tree.Make(go, "left"), ui, "MoveLeft");
            Tree.Button(Tree.Make(go, "right"), ui, "MoveRight");
            Tree.Button(Tree.Make(go, "select"), ui, "SelectIcon");
            return go;
        }

        // options: music and sound toggles, volumes, push toggles, battle quality, and a row per platform login
        static GameObject Options()
        {
            var ui = Overlay<OptionUI>(UIView.OverlayViewName.option_ui);
            var go = ui.gameObject;
            // Each toggle calls its setting method on OptionUI when it changes, with no argument.
            ui.MusicToggle = Toggle(go, "music", ui, "MusicSetting");
            ui.SoundToggle = Toggle(go, "sound", ui, "SoundSetting");
            ui.staminaToggle = Toggle(go, "push/stamina", ui, "StaminaPushSetting");
            ui.skillToggle = Toggle(go, "push/skillPoint", ui, "SkillPointPushSetting");
            ui.missionToggle = Toggle(go, "push/mission", ui, "MissionPushSetting");
            ui.BGMVolumeBar = Tree.Add<UISlider>(Tree.Make(go, "musicVolume"));
            ui.SoundVolumeBar = Tree.Add<UISlider>(Tree.Make(go, "soundVolume"));
            // The object from Tree.Button's result gets an "on" child, and that child is what is
            // stored, so HighQualityOn, MidQualityOn and LowQualityOn are marks under the three
            // buttons.
            ui.HighQualityOn = Tree.Make(Tree.Button(Tree.Make(go, "quality/high"), ui, "SetBattleHighQuality").gameObject, "on");
            ui.MidQualityOn = Tree.Make(Tree.Button(Tree.Make(go, "quality/mid"), ui, "SetBattleMidQuality").gameObject, "on");
            ui.LowQualityOn = Tree.Make(Tree.Button(Tree.Make(go, "quality/low"), ui, "SetBattleLowQuality").gameObject, "on");
            foreach (var target in new[] { AuthManager.LoginTarget.NAVER, AuthManager.LoginTarget.GOOGLEPLAYGAME, AuthManager.LoginTarget.GOOGLEPLUS, AuthManager.LoginTarget.FACEBOOK })
            {
                // Row paths come from the enum names in lower case: NAVER gives "logins/naver" and
                // GOOGLEPLAYGAME gives "logins/googleplaygame".
                var row = Tree.Make(go, "logins/" + target.ToString().ToLower()).AddComponent<OptionLogin>();
                row.Target = target;
                // Each row's login and logout buttons call its own methods, and their objects go
                // to LoginBtn and LogoutBtn by field name.
                Tree.Set(row, "LoginBtn", Tree.Button(Tree.Make(row.gameObject, "login"), row, "LoginClick").gameObject);
                Tree.Set(row, "LogoutBtn", Tree.Button(Tree.Make(row.gameObject, "logout"), row, "LogoutClick").gameObject);
            }
            return go;
        }

        /// <summary>
        /// Adds a UIToggle at path whose change calls method on target with no argument.
        /// </summary>
        static UIToggle Toggle(GameObject parent, string path, MonoBehaviour target, string method)
        {
            var toggle = Tree.Add<UIToggle>(Tree.Make(parent, path));
            toggle.onChange.Add(new EventDelegate(target, method));
            return toggle;
        }

        // the coupon popup: the code's input and the button that sends its label
        static GameObject Coupon()
        {
            var ui = Overlay<couponUI>(UIView.OverlayViewName.coupon_popup);
            var go = ui.gameObject;
            var input = Tree.Add<UIInput>(Tree.Make(go, "code"));
            input.label = Label(input.gameObject, "label");
            var send = new EventDelegate(ui, "SendCouponCode");
            // The send button passes the input's label, not the UIInput, as the one argument to
            // SendCouponCode; the input gets no submit handler, so only the button sends.
            send.parameters[0] = new EventDelegate.Parameter(input.label, null);
            Tree.Add<UIButton>(Tree.Make(go, "send")).onClick.Add(send);
            return go;
        }

        // a quest list: its type, grid and scroll view, the empty notice, and the card template (reward and go-to
        // buttons wired by the card's code)
        static GameObject Quests(UIView.OverlayViewName name, QuestInfo.QuestType type)
        {
            // The overlay name and quest type come from the registration lambda; everything else
            // is the same for both lists.
            var list = Overlay<QuestList>(name);
            var go = list.gameObject;
            var scroll = Tree.Add<UIScrollView>(Tree.Make(go, "scroll"));
            Tree.Add<UIPanel>(scroll.gameObject);
            var grid = Tree.Add<UIGrid>(Tree.Make(scroll.gameObject, "grid"));
            // These fields are set by name, so the strings must match QuestList's field names;
            // gridTrans is the grid's own transform.
            Tree.Set(list, "type", type);
            Tree.Set(list, "scrollView", scroll);
            Tree.Set(list, "baseGrid", grid);
            Tree.Set(list, "gridTrans", grid.transform);
            // The empty notice is stored as the label's GameObject, not the label.
            Tree.Set(list, "noList", Label(go, "empty").gameObject);
            var card = Tree.Make(go, "card");
            // The card template is saved hidden and handed to the list as baseQuestCard at the
            // end.
            card.SetActive(false);
            var quest = card.AddComponent<QuestCard>();
            quest.title = SJ(card, "title");
            quest.desc = SJ(card, "desc");
            quest.rewardTex = Tree.Add<UITexture>(Tree.Make(card, "reward/texture"));
            quest.rewardSprite = Tree.Add<UISprite>(Tree.Make(card, "reward/sprite"));
            quest.rewardCount = Label(card, "reward/count");
            quest.remainCountObj = Tree.Make(card, "progress");
            quest.remainCount = Label(quest.remainCountObj, "count");
            quest.totalCount = Label(quest.remainCountObj, "total");
            quest.maxCountObj = Tree.Make(card, "done");
            quest.progressBar = Tree.Add<UIProgressBar>(Tree.Make(card, "bar"));
            // The receive and go-to buttons get no handlers here; their disabled forms are
            // separate sibling objects.
            quest.rewardButton = Tree.Add<UIButton>(Tree.Make(card, "receive"));
            quest.gotoButton = Tree.Add<UIButton>(Tree.Make(card, "goto"));
            quest.disabledBtn = Tree.Make(card, "receiveDisabled");
            quest.disabledGotoBtn = Tree.Make(card, "gotoDisabled");
            Tree.Set(list, "baseQuestCard", card);
            return go;
        }

        // the event quests: the main event list and the sub events of the chosen one, each from its template; a sub
        // event's button claims its reward
        static GameObject EventQuest()
        {
            var ui = BaseView<EventQuestUI>(UIView.BaseViewName.event_quest);
            var go = ui.gameObject;
            ui.EventNameLabel = Label(go, "name");
            ui.EventTimeLimitLabel = Label(go, "limit");
            ui.EventDesc = Label(go, "desc");
            ui.MainQuestGrid = Tree.Add<UIGrid>(Tree.Make(go, "events"));
            // The sub events sit in a UIPanel on "subs", with their grid under it.
            ui.scrollPanel = Tree.Add<UIPanel>(Tree.Make(go, "subs"));
            ui.SubQuestGrid = Tree.Add<UIGrid>(Tree.Make(ui.scrollPanel.gameObject, "grid"));
            // The main event template is saved hidden; its whole root is the button calling Click
            // on MainEventQuestItem.
            var main = Tree.Make(go, "eventTemplate");
            main.SetActive(false);
            var item = main.AddComponent<MainEventQuestItem>();
            item.tex = Tree.Add<UISprite>(Tree.Make(main, "banner"));
            item.timeLabel = Label(main, "time");
            item.highLight = Tree.Make(main, "highlight");
            Tree.Button(main, item, "Click");
            ui.MainQuestItem = main;
            // The sub event template is a child of the root, while the one image item sits under
            // the scroll panel; both are built by SubEvent and hidden right after.
            ui.SubQuestItem = SubEvent(go, "subTemplate");
            ui.SubQuestItem.SetActive(false);
            ui.OneImageItem = SubEvent(ui.scrollPanel.gameObject, "image");
            ui.OneImageItem.SetActive(false);
            return go;
        }

        static GameObject SubEvent(GameObject parent, string name)
        {
            // Leaves the row active; both callers hide it afterwards.
            var go = Tree.Make(parent, name);
            var sub = go.AddComponent<SubEventQuestItem>();
            sub.nameLabel = Label(go, "name");
            sub.countObj = Tree.Make(go, "count");
            sub.countLabel = Label(sub.countObj, "label");
            sub.complateObj = Tree.Make(go, "completed");
            sub.rewardObj = Tree.Make(go, "rewarded");
            // Two reward slots; the texture, sprite and count arrays are made from them in order,
            // so index 0 of each is the first slot, and ToArray runs each Select once.
            var slots = Objs(go, "reward", 2);
            sub.rewardIconTex = slots.Select(s => Tree.Add<UITexture>(Tree.Make(s, "texture"))).ToArray();
            sub.rewardIconSprite = slots.Select(s => Tree.Add<UISprite>(Tree.Make(s, "sprite"))).ToArray();
            sub.rewardCount = slots.Select(s => Label(s, "count")).ToArray();
            // The receive button calls ComplateEvent on this row.
            Tree.Button(Tree.Make(go, "receive"), sub, "ComplateEvent");
            return go;
        }

        // the inventory: its grid and the item template InventoryUI fills with the owned materials
        static GameObject Inventory()
        {
            var ui = BaseView<InventoryUI>(UIView.BaseViewName.inventory);
            var go = ui.gameObject;
            // The grid sits under a scroll view with its own panel.
            var scroll = Tree.Add<UIScrollView>(Tree.Make(go, "scroll"));
            Tree.Add<UIPanel>(scroll.gameObject);
            ui.grid = Tree.Add<UIGrid>(Tree.Make(scroll.gameObject, "grid"));
            // The item template is saved hidden; its icon and count reach InventoryItem by field
            // name.
            var item = Tree.Make(go, "item");
            item.SetActive(false);
            var inv = item.AddComponent<InventoryItem>();
            Tree.Set(inv, "icon", Tree.Add<UITexture>(Tree.Make(item, "icon")));
            Tree.Set(inv, "count", Label(item, "count"));
            ui.baseItem = item;
            return go;
        }

        // the material route of a hero's soul stones: the hero's icon (its frame, picture and element, the level frame the
        // navi hides, the soul stone bar with owned/needed), the route tab with three stage rows (their buttons wired by
        // the tab's code), close
        static GameObject MaterialRoute()
        {
            var navi = Overlay<MaterialRouteNavi>(UIView.OverlayViewName.material_route);
            var go = navi.gameObject;
            var icon = Tree.Make(go, "hero").AddComponent<HeroIconBox>();
            // The hero icon's fields are set by name; its base sprite is on the icon root and the
            // rest on children.
            Tree.Set(icon, "baseSprite", Tree.Add<UISprite>(icon.gameObject));
            Tree.Set(icon, "iconTexture", Tree.Add<UITexture>(Tree.Make(icon.gameObject, "icon")));
            Tree.Set(icon, "elementSprite", Tree.Add<UISprite>(Tree.Make(icon.gameObject, "element")));
            Tree.Set(icon, "levelLabel", Label(icon.gameObject, "level/label"));
            // The soul stone bar is on "stones" and its count label on "stones/count".
            Tree.Set(icon, "matPercent", Tree.Add<UIProgressBar>(Tree.Make(icon.gameObject, "stones")));
            Tree.Set(icon, "matPercentLabel", Label(icon.gameObject, "stones/count"));
            Tree.Set(navi, "heroIcon", icon);
            var tab = Tree.Make(go, "route").AddComponent<MaterialRouteTab>();
            Tree.Set(tab, "itemNameLabel", SJ(tab.gameObject, "name"));
            // Three stage objects; each array below is made from them in order, so index i of
            // every array is stage i.
            var stages = Objs(tab.gameObject, "stage", 3);
            Tree.Set(tab, "stageObjs", stages);
            Tree.Set(tab, "openSprites", stages.Select(s => Tree.Make(s, "open")).ToArray());
            // The cast makes this a UIWidget[] rather than a UISprite[]; the color sprite, button
            // and BtnSpriteOn all sit on the stage object itself.
            Tree.Set(tab, "stageColors", stages.Select(s => (UIWidget)Tree.Add<UISprite>(s)).ToArray());
            Tree.Set(tab, "stageNames", stages.Select(s => SJ(s, "name")).ToArray());
            Tree.Set(tab, "stageBtns", stages.Select(s => Tree.Add<UIButton>(s)).ToArray());
            Tree.Set(tab, "btnSpriteOns", stages.Select(s => Tree.Add<BtnSpriteOn>(s)).ToArray());
            Tree.Set(tab, "noRoute", Tree.Make(tab.gameObject, "noRoute"));
            Tree.Set(navi, "routeTab", tab);
            // Close calls CloseUI on the navi, not on the root's UIView.
            Tree.Button(Tree.Make(go, "close"), navi, "CloseUI");
            return go;
        }

        // a direct purchase popup (gold or stamina for carats): its labels, the box, the blocker over the reveal, buy, close
        // (the view's, whose close the popup listens to)
        static GameObject Purchase(UIView.OverlayViewName name, PurchaseDirect.PurchaseType type)
        {
            var ui = Overlay<PurchaseDirect>(name);
            var go = ui.gameObject;
            // The type from the registration lambda tells gold from stamina.
            ui.purchaseType = type;
            ui.remainLabel = SJ(go, "remain");
            ui.maxPurcahseUI = Label(go, "max");
            ui.consumePurchaseUI = Label(go, "left");
            ui.acquiredAmountUI = Label(go, "amount");
            ui.requireCrystalUI = Label(go, "price");
            // The default box, opened box and aura are siblings under "box".
            ui.defaultBox = Tree.Make(go, "box/default");
            ui.openedBox = Tree.Make(go, "box/opened");
            ui.aura = Tree.Make(go, "box/aura");
            ui.probability = Tree.Make(go, "probability");
            ui.probabilityText = Label(ui.probability, "label");
            ui.priceAcquired = Tree.Make(go, "acquired");
            ui.priceAcquiredLable = Label(ui.priceAcquired, "label");
            ui.preventClick = Tree.Make(go, "preventClick");
            // The blocker gets a BoxCollider so it catches taps, which its button sends to
            // PreventClick.
            Tree.Add<BoxCollider>(ui.preventClick);
            Tree.Button(ui.preventClick, ui, "PreventClick");
            Tree.Button(Tree.Make(go, "buy"), ui, "PurchaseOnClick");
            // Close goes to the root's UIView, not to PurchaseDirect.
            Tree.Button(Tree.Make(go, "close"), go.GetComponent<UIView>(), "CloseUI");
            return go;
        }
    }
}
