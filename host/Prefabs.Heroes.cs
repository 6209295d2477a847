// The prefabs of the hero list, the detail view and its tabs, summon, upgrade, equipment, bricks.
using System;
using UnityEngine;

namespace Host
{
    public static partial class Prefabs
    {
        /// <summary>
        /// Registers each builder under its string key by passing the method group; the key and the
        /// enum value used inside the builder are separate strings that happen to match here, e.g.
        /// "lego_view" keys BrickView, which builds from BaseViewName.lego_view.
        /// </summary>
        static void Heroes()
        {
            Prefab("hero_manage_view", HeroManage);
            Prefab("summon_hero", SummonHeroPopup);
            Prefab("detail_hero_view", DetailHero);
            Prefab("upgrade_hero", UpgradeHeroPopup);
            Prefab("equip_selected", EquipSelected);
            Prefab("lego_view", BrickView);
            Prefab("lego_popup", LegoPopupPrefab);
            Prefab("lego_rewardpop", LegoReward);
        }

        // the close button of an overlay, wired to its view's CloseUI
        static void HeroClose(Component screen, string path = "close")
        {
            // The button's target is the UIView that GetComponent finds on the screen's own
            // object, so the component passed must sit on the same object as its view. The node
            // path defaults to "close", and LegoReward passes "confirm" instead.
            Tree.Button(Tree.Make(screen.gameObject, path), screen.GetComponent<UIView>(), "CloseUI");
        }

        /// <summary>
        /// Short form of Tree.Add&lt;T&gt;(Tree.Make(owner.gameObject, path)): it makes the node at
        /// path under the owner's object, adds a T there and returns that component. Paths may have
        /// several levels, as "points/bar" in BrickView.
        /// </summary>
        static T HeroChild<T>(Component owner, string path) where T : Component { return Tree.Add<T>(Tree.Make(owner.gameObject, path)); }

        // the hero list: a card per hero in its grid, made from the card template saved inactive
        static GameObject HeroManage()
        {
            var view = BaseView<HeroManageView>(UIView.BaseViewName.hero_manage_view);
            // The scroll gets a UIPanel on its own object, since NGUI's UIScrollView works through
            // a panel on the same object; BrickView builds its list scroll the same way.
            var scroll = HeroChild<UIScrollView>(view, "scroll");
            Tree.Add<UIPanel>(scroll.gameObject);
            Tree.Set(view, "grid", HeroChild<UIGrid>(scroll, "grid"));
            // The card template is made under the view itself and stored in "heroCard", while the
            // grid it is meant for is stored separately in "grid".
            Tree.Set(view, "heroCard", HeroCard(view.gameObject));
            return view.gameObject;
        }

        // the hero card: the card is its button (the code wires it by the hero's status); the owned side (stars, level,
        // name, the six equipment slots) and the locked side (stars, level, name, the soul stone bar or the summon mark)
        static GameObject HeroCard(GameObject parent)
        {
            var go = Tree.Make(parent, "card");
            // Deactivating before any AddComponent means Unity holds back Awake and OnEnable of
            // the card's components until the object, or a copy of it, is activated.
            go.SetActive(false);
            var card = go.AddComponent<HeroListCard>();
            Tree.None(card, "heroManageView");                     // the list sets it
            Tree.Set(card, "heroCardBtn", Tree.Add<UIButton>(go));
            Tree.Set(card, "heroIconBox", HeroChild<HeroIconBox>(card, "icon"));
            var owned = Tree.Make(go, "owned");
            Tree.Set(card, "acquiredObjs", owned);
            // Each side gets its own five stars under "stars/", held in stars_a and stars_u; the
            // level and name labels are split the same way with the _a and _u suffixes.
            Tree.Set(card, "stars_a", Objs(owned, "stars/", 5));
            Tree.Set(card, "levelLabel_a", Tree.Add<UILabel>(Tree.Make(owned, "level")));
            Tree.Set(card, "heroNameLabel_a", Tree.Add<UILabel>(Tree.Make(owned, "name")));
            // The three equipment arrays use the same prefix and count 6 and differ only in the
            // child name ("icon", "available", "unequiped"), so index i of each refers to the same
            // slot node.
            Tree.Set(card, "equipmentsIcons", Row<UITexture>(owned, "equipments/", 6, "icon"));
            Tree.Set(card, "equipmentAvailables", Objs(owned, "equipments/", 6, "available"));
            Tree.Set(card, "equipmentUnequiped", Objs(owned, "equipments/", 6, "unequiped"));
            var locked = Tree.Make(go, "locked");
            Tree.Set(card, "unacquiredObjs", locked);
            Tree.Set(card, "stars_u", Objs(locked, "stars/", 5));
            Tree.Set(card, "levelLabel_u", Tree.Add<UILabel>(Tree.Make(locked, "level")));
            // The locked name is an SJLabel, while the owned name on the other side is a plain
            // UILabel, so the two name fields take different label types.
            Tree.Set(card, "heroNameLabel_u", Tree.Add<SJLabel>(Tree.Make(locked, "name")));
            // The soul stone bar node is both the shown object (evolBarGO) and the progress bar
            // itself, and its count label is a child of the bar.
            var bar = Tree.Make(locked, "stones");
            Tree.Set(card, "evolBarGO", bar);
            Tree.Set(card, "evolBar", Tree.Add<UIProgressBar>(bar));
            Tree.Set(card, "evolBarLabel", Tree.Add<UILabel>(Tree.Make(bar, "count")));
            // The summon mark is stored as a bare object; no button is added to it here.
            Tree.Set(card, "summonBtnGO", Tree.Make(locked, "summon"));
            var mark = HeroChild<HighLight>(card, "highlight");        // the hero's own mark, named by the card
            mark.type = TELRIVIO.HighLightType.battleResult_hero_card;
            // The mark's "on" child is what the HighLight component holds as its lit object.
            mark.highLight = Tree.Make(mark.gameObject, "on");
            Tree.Set(card, "hightLight", mark);
            return go;
        }

        // the summoned (or evolved) hero's picture, closed by its button
        static GameObject SummonHeroPopup()
        {
            var summon = Overlay<SummonHero>(UIView.OverlayViewName.summon_hero);
            Tree.Set(summon, "heroIllust", HeroPicture(summon.gameObject));
            // The close button is wired straight to the SummonHero component instead of going
            // through HeroClose, which would look up a UIView on the object.
            Tree.Button(Tree.Make(summon.gameObject, "close"), summon, "CloseUI");
            return summon.gameObject;
        }

        /// <summary>
        /// Used by SummonHeroPopup and DetailHero, each passing its own parent, so both get an
        /// "illust" node with the same layout: five stars, name, level and story.
        /// </summary>
        static HeroIllust HeroPicture(GameObject parent)
        {
            var illust = Tree.Make(parent, "illust").AddComponent<HeroIllust>();
            Tree.Set(illust, "stars", Objs(illust.gameObject, "stars/", 5));
            Tree.Set(illust, "heroNameLabel", HeroChild<SJLabel>(illust, "name"));
            Tree.Set(illust, "levelLabel", HeroChild<UILabel>(illust, "level"));
            Tree.Set(illust, "storyLabel", HeroChild<UILabel>(illust, "story"));
            return illust;
        }

        // the detail view: the hero's picture and model, its figures, the evolution bar and buttons, the four tabs and
        // their buttons, the previous and next hero (the code wires these buttons)
        static GameObject DetailHero()
        {
            var detail = BaseView<DetailHeroInfo>(UIView.BaseViewName.detail_hero_view);
            var go = detail.gameObject;
            Tree.Set(detail, "illust", HeroPicture(go));
            var model = Tree.Make(go, "model");
            Tree.Add<UIPanel>(model);
            // The model node carries both a UIPanel and the CharacterVisualPanel that the detail
            // view holds; the holder for the hero's visual and the loading image sit under it.
            Tree.Set(detail, "characterVisualPanel", model.AddComponent<CharacterVisualPanel>());
            var holder = Tree.Make(model, "holder");
            var cv = holder.AddComponent<BattleCharacterVisual>();
            // The four references of the BattleCharacterVisual are left empty with Tree.None, the
            // same helper used for fields the code fills in later.
            foreach (string field in new[] { "Ani", "Fx", "VisualObj", "SMR" }) Tree.None(cv, field);
            Tree.Set(detail, "CharacterVisualHolder", holder);
            Tree.None(detail, "loadedCV");                  // no hero's model loaded yet
            Tree.Set(detail, "characterLoadingImg", Tree.Make(model, "loading"));
            // Each entry is "field:node", split at the colon: the left part names the field, the
            // right the node under "info/". For example "HPLabel:hp" gives HPLabel a UILabel at
            // "info/hp".
            foreach (string f in new[] { "heroNameLabel:name", "AttackLabel:attack", "DefenceLabel:defence", "HPLabel:hp", "battleLabel:power" })
                Tree.Set(detail, f.Split(':')[0], Tree.Add<UILabel>(Tree.Make(go, "info/" + f.Split(':')[1])));
            var evolution = Tree.Make(go, "evolution");
            // The evolution node is itself the button; its progress bar is the "stones" child, the
            // count label sits at "stones/count", and "ready" is the mark stored as
            // evolutionAvailble.
            Tree.Set(detail, "evolutionBtn", Tree.Add<UIButton>(evolution));
            Tree.Set(detail, "evolutionBar", Tree.Add<UIProgressBar>(Tree.Make(evolution, "stones")));
            Tree.Set(detail, "evolutionLabel", Tree.Add<UILabel>(Tree.Make(evolution, "stones/count")));
            Tree.Set(detail, "evolutionAvailble", Tree.Make(evolution, "ready"));
            Tree.Set(detail, "evolutionRouteBtn", Tree.Add<UIButton>(Tree.Make(go, "evolutionRoute")));
            // The same "field:node" split as the info labels, here putting a UIButton at
            // "tabs/promote", "tabs/skill", "tabs/stats" and "tabs/story".
            foreach (string f in new[] { "promoteTabBtn:promote", "skillTabBtn:skill", "statsTabBtn:stats", "storyTabBtn:story" })
                Tree.Set(detail, f.Split(':')[0], Tree.Add<UIButton>(Tree.Make(go, "tabs/" + f.Split(':')[1])));
            // The object field and the button field of each neighbour are given the same path,
            // "prev" for the previous hero and "next" for the next.
            Tree.Set(detail, "preHeroObj", Tree.Make(go, "prev"));
            Tree.Set(detail, "preHeroBtn", Tree.Add<UIButton>(Tree.Make(go, "prev")));
            Tree.Set(detail, "nextHeroObj", Tree.Make(go, "next"));
            Tree.Set(detail, "nextHeroBtn", Tree.Add<UIButton>(Tree.Make(go, "next")));
            // Each tab builder makes its own node under the detail view's object; the stats tab is
            // only a node with a HeroStatsTab component, and its contents are not built here.
            Tree.Set(detail, "promoteTab", HeroPromote(go));
            Tree.Set(detail, "skillTab", HeroSkills(go));
            Tree.Set(detail, "statsTab", Tree.Make(go, "statsTab").AddComponent<HeroStatsTab>());
            var lego = Tree.Make(go, "storyTab").AddComponent<HeroLegoTab>();
            Tree.Set(lego, "nameLabel", HeroChild<SJLabel>(lego, "name"));
            // The "bricks" button calls OpenLegoView on the story tab's own HeroLegoTab, not on
            // the detail view.
            Tree.Button(Tree.Make(lego.gameObject, "bricks"), lego, "OpenLegoView");
            Tree.Set(detail, "legoTab", lego);
            return go;
        }

        // the promote tab: six equipment slots (each a button the code wires to the equipment popup), the promote
        // grade and button, the next passive, and what the promote animation moves (the slots' icons) and shows
        static HeroPromoteTab HeroPromote(GameObject parent)
        {
            var tab = Tree.Make(parent, "promoteTab").AddComponent<HeroPromoteTab>();
            var slots = Tree.Make(tab.gameObject, "equipments");
            // The empty prefix puts the six slots directly under "equipments", and "icon" names
            // each slot's texture child.
            var icons = Row<UITexture>(slots, "", 6, "icon");
            foreach (var icon in icons)
            {
                // Every icon gets move, alpha, rotate and scale animation components, so whatever
                // plays the promote animation finds all four on each icon.
                icon.gameObject.AddComponent<MoveAnimation>();
                icon.gameObject.AddComponent<AlphaAnimation>();
                icon.gameObject.AddComponent<RotateAnimation>();
                icon.gameObject.AddComponent<ScaleAnimation>();
            }
            Tree.Set(tab, "equipmentsIcons", icons);
            // Array.ConvertAll maps each texture to its object, so equipObjs[i] is the object of
            // equipmentsIcons[i], six of each.
            Tree.Set(tab, "equipObjs", Array.ConvertAll(icons, i => i.gameObject));
            Tree.Set(tab, "equipParant", slots.transform);
            Tree.Set(tab, "equipmentAvailables", Objs(slots, "", 6, "available"));
            Tree.Set(tab, "equipmentUnequiped", Objs(slots, "", 6, "unequiped"));
            Tree.Set(tab, "equipmentDescLabels", Row<SJLabel>(slots, "", 6, "desc"));
            // With no child name, the buttons sit on the six slot nodes themselves, so a whole
            // slot takes the tap while its icon and marks are children.
            Tree.Set(tab, "equipmentBtns", Row<UIButton>(slots, "", 6));
            Tree.Set(tab, "currentPromote", HeroChild<SJLabel>(tab, "grade"));
            Tree.Set(tab, "promoteBtn", HeroChild<UIButton>(tab, "promote"));
            // The ready mark is a child of the promote button's node.
            Tree.Set(tab, "promoteAvailable", Tree.Make(tab.gameObject, "promote/ready"));
            var gains = Row<UILabel>(tab.gameObject, "gains/", 6);
            // The six gain labels under "gains/" start hidden.
            foreach (var label in gains) label.gameObject.SetActive(false);
            Tree.Set(tab, "promoteStatLabels", gains);
            var blocker = Tree.Make(tab.gameObject, "blocker");
            // The blocker starts hidden as well.
            blocker.SetActive(false);
            Tree.Set(tab, "blocker", blocker);
            Tree.Set(tab, "nextSkillName", HeroChild<SJLabel>(tab, "nextSkill/name"));
            Tree.Set(tab, "nextSkillText", HeroChild<SJLabel>(tab, "nextSkill/condition"));
            // Set directly as a public field on the component, unlike the values passed through
            // Tree.Set.
            tab.PromotePopupDelay = 0.5f;
            return tab;
        }

        // the skill tab: four skill rows (icon, level, name; opened: cost and level-up button; locked: its
        // condition), the skill point reset button (the code wires the buttons)
        static HeroSkillTab HeroSkills(GameObject parent)
        {
            var tab = Tree.Make(parent, "skillTab").AddComponent<HeroSkillTab>();
            var go = tab.gameObject;
            // These three Row calls use the same child path "icon", so each row's icon node is
            // named for a texture, a button and a HeroSkillDesc.
            Tree.Set(tab, "skillIcons", Row<UITexture>(go, "skills/", 4, "icon"));
            Tree.Set(tab, "skillIconBtns", Row<UIButton>(go, "skills/", 4, "icon"));
            Tree.Set(tab, "skillDescBtns", Row<HeroSkillDesc>(go, "skills/", 4, "icon"));
            Tree.Set(tab, "skillLevelLabels", Row<UILabel>(go, "skills/", 4, "level"));
            Tree.Set(tab, "skillNameLabels", Row<SJLabel>(go, "skills/", 4, "name"));
            // Each of the four rows has an "opened" part, holding the gold cost and the level-up
            // button, and a "locked" part, holding the condition label; they are stored as
            // skillOpends and skillNotOpends.
            Tree.Set(tab, "skillOpends", Objs(go, "skills/", 4, "opened"));
            Tree.Set(tab, "skillCostLabels", Row<UILabel>(go, "skills/", 4, "opened/gold"));
            Tree.Set(tab, "skillLvUpBtns", Row<UIButton>(go, "skills/", 4, "opened/levelup"));
            Tree.Set(tab, "skillNotOpends", Objs(go, "skills/", 4, "locked"));
            Tree.Set(tab, "unAcquiredMsg", Row<SJLabel>(go, "skills/", 4, "locked/condition"));
            Tree.Set(tab, "skillPointReset", HeroChild<UIButton>(tab, "reset"));
            return tab;
        }

        // the popup after an evolution or a promote: the figures before and after, the new grade, a learnt passive
        static GameObject UpgradeHeroPopup()
        {
            var upgrade = Overlay<UpgradeHero>(UIView.OverlayViewName.upgrade_hero);
            var go = upgrade.gameObject;
            Tree.Set(upgrade, "titleLabel", HeroChild<SJLabel>(upgrade, "title"));
            Tree.Set(upgrade, "heroIcon", HeroChild<HeroIconBox>(upgrade, "icon"));
            Tree.Set(upgrade, "evolTab", Tree.Make(go, "evolution"));
            // The five stars are the children of "evolution/stars", and the UIGrid is added to
            // that same node so that it lays them out.
            Tree.Set(upgrade, "stars", Objs(go, "evolution/stars/", 5));
            Tree.Set(upgrade, "starGrid", HeroChild<UIGrid>(upgrade, "evolution/stars"));
            Tree.Set(upgrade, "promoteTab", Tree.Make(go, "promote"));
            Tree.Set(upgrade, "promoteLabel", HeroChild<SJLabel>(upgrade, "promote/grade"));
            var stats = Tree.Make(go, "stats");
            Tree.Set(upgrade, "statTab", stats);
            // Each entry is "stat:name". The left part builds two field names and all three node
            // paths, and the right part builds only the pre_Equip field. For example
            // "CriticalRate:CiriticalRate" gives pre_CriticalRateLabel, pre_EquipCiriticalRate and
            // post_CriticalRateLabel, at "CriticalRate/before", "CriticalRate/equipment" and
            // "CriticalRate/after".
            foreach (string f in new[] { "Attack:Attack", "Defence:Defence", "Hp:Hp", "CriticalRate:CiriticalRate", "ExtraCritical:ExtraCritical", "Evasion:Evasion" })
            {
                string stat = f.Split(':')[0];
                Tree.Set(upgrade, "pre_" + stat + "Label", Tree.Add<UILabel>(Tree.Make(stats, stat + "/before")));
                Tree.Set(upgrade, "pre_Equip" + f.Split(':')[1], Tree.Add<UILabel>(Tree.Make(stats, stat + "/equipment")));
                Tree.Set(upgrade, "post_" + stat + "Label", Tree.Add<UILabel>(Tree.Make(stats, stat + "/after")));
            }
            var skill = Tree.Make(go, "skill");
            Tree.Set(upgrade, "skillTab", skill);
            Tree.Set(upgrade, "skillName", Tree.Add<SJLabel>(Tree.Make(skill, "name")));
            Tree.Set(upgrade, "skillDesc", Tree.Add<SJLabel>(Tree.Make(skill, "desc")));
            // Uses the default path, so the button is "close" under the popup's object.
            HeroClose(upgrade);
            return go;
        }

        // the equipment popup: the piece of the slot (name, owned count, stats, level), the wear button (the code wires
        // it), and beside it the recipe: the craft route (item template and arrow template in a grid), the craft tab and
        // the route tab
        static GameObject EquipSelected()
        {
            var popup = Overlay<EquipSelectPopup>(UIView.OverlayViewName.equip_selected);
            var go = popup.gameObject;
            var main = Tree.Make(go, "main");
            Tree.Set(popup, "equipmentMainPopup", main);
            // Tree.Button's result is read for its object, so the field holds the close button's
            // GameObject, wired to CloseUI on the popup.
            Tree.Set(popup, "equipmentMainPopupCloseBtn", Tree.Button(Tree.Make(main, "close"), popup, "CloseUI").gameObject);
            Tree.Set(popup, "itemNameLabel", Tree.Add<SJLabel>(Tree.Make(main, "name")));
            Tree.Set(popup, "owningAmountLabel", Tree.Add<UILabel>(Tree.Make(main, "owned")));
            // The "stats" node holds the grid, and its six children under "stats/" each have a
            // name label and a value label.
            Tree.Set(popup, "statGrid", Tree.Add<UIGrid>(Tree.Make(main, "stats")));
            Tree.Set(popup, "statLabelObj", Objs(main, "stats/", 6));
            Tree.Set(popup, "statLabelStatName", Row<SJLabel>(main, "stats/", 6, "name"));
            Tree.Set(popup, "statLabelStatValue", Row<UILabel>(main, "stats/", 6, "value"));
            Tree.Set(popup, "itemRequiredLvLabel", Tree.Add<UILabel>(Tree.Make(main, "level/value")));
            var wear = Tree.Make(main, "wear");
            // The wear node is the button; its "label" child is the text and its "block" child is
            // stored as itemSeceltViewBtnBlock.
            Tree.Set(popup, "itemSeceltViewBtn", Tree.Add<UIButton>(wear));
            Tree.Set(popup, "itemSeceltViewBtnLabel", Tree.Add<SJLabel>(Tree.Make(wear, "label")));
            Tree.Set(popup, "itemSeceltViewBtnBlock", Tree.Make(wear, "block"));
            var extra = Tree.Make(go, "recipe");
            Tree.Set(popup, "equipmentExtraPopup", extra);
            Tree.Set(popup, "OrderListGrid", Tree.Add<UIGrid>(Tree.Make(extra, "route")));
            // The route item template is saved inactive with a button on itself and a texture on
            // its "icon" child; the arrow template next to it is saved inactive too. Both sit
            // under "recipe", beside the route grid.
            var item = Tree.Make(extra, "routeItem");
            item.SetActive(false);
            item.AddComponent<UIButton>();
            Tree.Add<UITexture>(Tree.Make(item, "icon"));
            Tree.Set(popup, "OrderListItem", item);
            var arrow = Tree.Make(extra, "routeArrow");
            arrow.SetActive(false);
            Tree.Set(popup, "OrderListArrow", arrow);
            // Both tabs are made under "recipe", so they sit in the extra popup beside the main
            // one.
            Tree.Set(popup, "equipCraftTab", EquipCraftTab(extra));
            Tree.Set(popup, "materialRouteTab", EquipRouteTab(extra));
            return go;
        }

        // the craft tab: up to four materials (each an "Icon" that flies to the result when crafting, its counts, a
        // button the code wires to show that material's own recipe), the gold and the craft button (the code wires it)
        static EquipmentCraftTab EquipCraftTab(GameObject parent)
        {
            var tab = Tree.Make(parent, "craftTab").AddComponent<EquipmentCraftTab>();
            var go = tab.gameObject;
            Tree.Set(tab, "itemNameLabel", HeroChild<SJLabel>(tab, "name"));
            Tree.Set(tab, "materialsGrid", HeroChild<UIGrid>(tab, "materials"));
            // The four material nodes are stored as objects, and their "Icon", "owned" and
            // "required" children fill three arrays that line up with them by index.
            Tree.Set(tab, "materials", Objs(go, "materials/", 4));
            var icons = Row<UITexture>(go, "materials/", 4, "Icon");
            // Only a MoveAnimation is added to these icons, unlike the four animations on the
            // promote tab's icons.
            foreach (var icon in icons) icon.gameObject.AddComponent<MoveAnimation>();
            Tree.Set(tab, "materialTextures", icons);
            Tree.Set(tab, "owningMaterialLabels", Row<UILabel>(go, "materials/", 4, "owned"));
            Tree.Set(tab, "requiredMaterialLabels", Row<UILabel>(go, "materials/", 4, "required"));
            // With no child name, each material's button sits on the material node itself.
            Tree.Set(tab, "materialButtons", Row<UIButton>(go, "materials/", 4));
            // Four "lines/" objects are stored apart from the materials, under their own node.
            Tree.Set(tab, "lines", Objs(go, "lines/", 4));
            var craft = Tree.Make(go, "craft");
            // The craft node is the button; "block" and "gold" are its children.
            Tree.Set(tab, "craftBtn", Tree.Add<UIButton>(craft));
            Tree.Set(tab, "craftBtnBlock", Tree.Make(craft, "block"));
            Tree.Set(tab, "craftGoldRequired", Tree.Add<UILabel>(Tree.Make(craft, "gold")));
            var block = Tree.Make(go, "touchBlock");
            // The touch block starts hidden.
            block.SetActive(false);
            Tree.Set(tab, "touchBlock", block);
            return tab;
        }

        // where a material drops: three stage rows (the code wires their buttons) or the no-route note
        static MaterialRouteTab EquipRouteTab(GameObject parent)
        {
            var tab = Tree.Make(parent, "routeTab").AddComponent<MaterialRouteTab>();
            var go = tab.gameObject;
            Tree.Set(tab, "itemNameLabel", HeroChild<SJLabel>(tab, "name"));
            Tree.Set(tab, "stageObjs", Objs(go, "stages/", 3));
            Tree.Set(tab, "openSprites", Objs(go, "stages/", 3, "open"));
            Tree.Set(tab, "stageColors", Row<UISprite>(go, "stages/", 3, "color"));
            Tree.Set(tab, "stageNames", Row<SJLabel>(go, "stages/", 3, "name"));
            // The stage button and its BtnSpriteOn are both on the stage node itself, while
            // "open", "color" and "name" are its children.
            Tree.Set(tab, "stageBtns", Row<UIButton>(go, "stages/", 3));
            Tree.Set(tab, "btnSpriteOns", Row<BtnSpriteOn>(go, "stages/", 3));
            // "noRoute" is the note stored beside the three stage rows.
            Tree.Set(tab, "noRoute", Tree.Make(go, "noRoute"));
            return tab;
        }

        // the brick view: the owned bricks by size (five tabs the code wires, a container per brick made from the
        // template saved inactive, a tap on it goes to the open tab), the board, the promote and fusion tabs, and the
        // buttons that open each tab and start a promote or a fusion
        static GameObject BrickView()
        {
            var view = BaseView<LegoView>(UIView.BaseViewName.lego_view);
            var go = view.gameObject;
            // The "dragging" node's transform is given to both the list's container template and
            // the dragged brick as their intermediateRoot.
            var drag = Tree.Make(go, "dragging").transform;

            var board = Tree.Make(go, "board").AddComponent<LegoBoard>();
            Tree.Set(board, "cellRoot", Tree.Make(board.gameObject, "cells").transform);
            var cell = Tree.Make(board.gameObject, "cell");
            // The cell template is saved inactive; its sprite is on the cell itself and its label
            // is a child. The board holds it as baseCell, and the dragged brick is given the same
            // one.
            cell.SetActive(false);
            var cellScript = cell.AddComponent<LegoCell>();
            Tree.Set(cellScript, "sprite", Tree.Add<UISprite>(cell));
            Tree.Set(cellScript, "label", HeroChild<UILabel>(cellScript, "label"));
            Tree.Set(board, "baseCell", cell);
            // Set directly on the view's field, as brickList, promoteTab and fusionTab are below.
            view.boardTab = board;

            var list = Tree.Make(go, "bricks").AddComponent<LegoBrickList>();
            view.brickList = list;
            // The view and the list point at each other, through view.brickList and the list's
            // legoView.
            Tree.Set(list, "legoView", view);
            var scroll = HeroChild<UIScrollView>(list, "scroll");
            Tree.Add<UIPanel>(scroll.gameObject);
            Tree.Set(list, "scrollView", scroll);
            Tree.Set(list, "grid", HeroChild<UIGrid>(scroll, "grid"));
            // The five tab buttons under "tabs/" each have an "on" and an "off" child, stored in
            // arrays that line up with the buttons.
            Tree.Set(list, "tabButtons", Row<UIButton>(list.gameObject, "tabs/", 5));
            Tree.Set(list, "tabButtonsOn", Objs(list.gameObject, "tabs/", 5, "on"));
            Tree.Set(list, "tabButtonsOff", Objs(list.gameObject, "tabs/", 5, "off"));
            var container = Tree.Make(list.gameObject, "brick");
            // The container template is saved inactive. Its legoView is set directly, and its
            // board and intermediateRoot go through Tree.Set.
            container.SetActive(false);
            var brick = container.AddComponent<LegoBrickContainer>();
            brick.legoView = view;
            Tree.Set(brick, "board", board);
            Tree.Set(brick, "intermediateRoot", drag);
            Tree.Set(brick, "icon", HeroChild<UITexture>(brick, "icon"));
            Tree.Set(brick, "countLabel", HeroChild<UILabel>(brick, "count"));
            Tree.Set(brick, "enhanceLabel", HeroChild<UILabel>(brick, "promote"));
            var dragged = HeroChild<LegoBrick>(brick, "dragged");          // the brick a drag lifts out of the list
            dragged.brickList = list;
            // The dragged brick gets its own "cells" root, and shares the board, the dragging root
            // and the cell template with the board and the container.
            dragged.cellRoot = Tree.Make(dragged.gameObject, "cells").transform;
            Tree.Set(dragged, "board", board);
            Tree.Set(dragged, "intermediateRoot", drag);
            Tree.Set(dragged, "baseCell", cell);
            Tree.Set(brick, "brick", dragged);
            Tree.Set(list, "brickContainer", container);

            var promote = Tree.Make(go, "promote").AddComponent<LegoEnhance>();
            view.promoteTab = promote;
            Tree.Set(promote, "brickList", list);
            Tree.Set(promote, "mainIcon", HeroChild<UITexture>(promote, "main"));
            Tree.Set(promote, "matGrid", HeroChild<UIGrid>(promote, "materials"));
            // Six material slots under "materials/". On each, one texture added to the slot's own
            // object serves as both "icon" and "widget", the slot points back to the promote tab
            // and the list, and every slot starts hidden.
            var mats = Row<LegoEnhanceMat>(promote.gameObject, "materials/", 6);
            foreach (var mat in mats)
            {
                var icon = Tree.Add<UITexture>(mat.gameObject);
                Tree.Set(mat, "enhanceTab", promote);
                Tree.Set(mat, "brickList", list);
                Tree.Set(mat, "icon", icon);
                Tree.Set(mat, "widget", icon);
                mat.gameObject.SetActive(false);
            }
            Tree.Set(promote, "materialIcons", mats);
            Tree.Set(promote, "PointLabel", HeroChild<UILabel>(promote, "points"));
            Tree.Set(promote, "pointBar", HeroChild<UIProgressBar>(promote, "points/bar"));
            Tree.Set(promote, "preStat", HeroChild<UILabel>(promote, "before"));
            Tree.Set(promote, "postStat", HeroChild<UILabel>(promote, "after"));
            Tree.Set(promote, "costLabel", HeroChild<UILabel>(promote, "gold"));
            // Set through Tree.Set, whereas PromotePopupDelay on the promote tab is set as a field
            // directly.
            Tree.Set(promote, "animationDuration", 0.5f);
            // Each name is both the node's name and the field's name, so "blockTouch" makes a
            // hidden "blockTouch" node and stores it in the blockTouch field.
            foreach (string field in new[] { "animationObject", "blockTouch" })
            {
                var hidden = Tree.Make(promote.gameObject, field);
                hidden.SetActive(false);
                Tree.Set(promote, field, hidden);
            }
            // The "request" button calls RequestPromote on the LegoEnhance component itself.
            Tree.Button(Tree.Make(promote.gameObject, "request"), promote, "RequestPromote");

            var fusion = Tree.Make(go, "fusion").AddComponent<LegoFusion>();
            view.fusionTab = fusion;
            Tree.Set(fusion, "brickList", list);
            // Each side makes a lower-case node, for example "left" from "Left", and puts the
            // texture and the button on that same node as LeftIcon and LeftIconBtn.
            foreach (string side in new[] { "Left", "Right" })
            {
                var slot = Tree.Make(fusion.gameObject, side.ToLower());
                Tree.Set(fusion, side + "Icon", Tree.Add<UITexture>(slot));
                Tree.Set(fusion, side + "IconBtn", Tree.Add<UIButton>(slot));
            }
            // Each result letter is both the field and the node under "results/": "U" gets a
            // texture at "results/U", and "U_prob" gets a label at "results/U/chance".
            foreach (string result in new[] { "U", "L", "R", "D" })
            {
                Tree.Set(fusion, result, HeroChild<UITexture>(fusion, "results/" + result));
                Tree.Set(fusion, result + "_prob", HeroChild<UILabel>(fusion, "results/" + result + "/chance"));
            }
            // Only result D gets a block node.
            Tree.Set(fusion, "D_block", Tree.Make(fusion.gameObject, "results/D/block"));
            // startingAnis holds a single object under "starting/" with no child name.
            // selectedHighLights holds one "selected" mark for each of the four result nodes, and
            // both calls pass false as the last argument.
            Tree.Set(fusion, "startingAnis", Objs(fusion.gameObject, "starting/", 1, null, false));
            Tree.Set(fusion, "selectedHighLights", Objs(fusion.gameObject, "results/", 4, "selected", false));
            var block = Tree.Make(fusion.gameObject, "blockTouch");
            block.SetActive(false);
            Tree.Set(fusion, "blockTouch", block);
            Tree.Button(Tree.Make(fusion.gameObject, "request"), fusion, "RequestFusion");

            // The array length 3 must match tabs.Length: a fourth entry in tabs would make the
            // write at index 3 throw an IndexOutOfRangeException.
            view.onTabSelected = new GameObject[3];
            // Each entry is "node:method". For example "promote:OpenPromoteTab" wires
            // "tabs/promote" to OpenPromoteTab on the view, and onTabSelected[1] becomes that
            // tab's "selected" child.
            string[] tabs = { "board:OpenBoardTab", "promote:OpenPromoteTab", "fusion:OpenFusionTab" };
            for (int i = 0; i < tabs.Length; i++)
            {
                var tab = Tree.Make(go, "tabs/" + tabs[i].Split(':')[0]);
                Tree.Button(tab, view, tabs[i].Split(':')[1]);
                view.onTabSelected[i] = Tree.Make(tab, "selected");
            }
            return go;
        }

        // a brick of the list tapped on the board tab: its name, count and stats, the change button (wired to
        // ChangeLego, with its gold, or its free twin) and a close button
        static GameObject LegoPopupPrefab()
        {
            var popup = Overlay<LegoPopup>(UIView.OverlayViewName.lego_popup);
            var go = popup.gameObject;
            Tree.Set(popup, "legoName", HeroChild<SJLabel>(popup, "name"));
            Tree.Set(popup, "legoCount", HeroChild<UILabel>(popup, "count"));
            // The three stat rows under "stats/" are stored twice, as objects and as labels on
            // those same nodes.
            Tree.Set(popup, "statGos", Objs(go, "stats/", 3));
            Tree.Set(popup, "statLabels", Row<UILabel>(go, "stats/", 3));
            var change = Tree.Make(go, "change");
            // The "change" node is both wired to ChangeLego and stored as CostBtn, with its "gold"
            // label as a child. The "changeFree" button below calls the same ChangeLego, so which
            // one is shown is the only difference between them.
            Tree.Button(change, popup, "ChangeLego");
            Tree.Set(popup, "CostBtn", change);
            Tree.Set(popup, "costLabel", Tree.Add<UILabel>(Tree.Make(change, "gold")));
            Tree.Set(popup, "noCostBtn", Tree.Button(Tree.Make(go, "changeFree"), popup, "ChangeLego").gameObject);
            // The "block" node is stored as btnBlock, directly under the popup's object and not
            // under either change button.
            Tree.Set(popup, "btnBlock", Tree.Make(go, "block"));
            HeroClose(popup);
            return go;
        }

        // the brick a promote or a fusion gave: title, name, stats, and a close button
        static GameObject LegoReward()
        {
            var reward = Overlay<LegoRewardPopup>(UIView.OverlayViewName.lego_rewardpop);
            var go = reward.gameObject;
            Tree.Set(reward, "title", HeroChild<SJLabel>(reward, "title"));
            Tree.Set(reward, "legoName", HeroChild<SJLabel>(reward, "name"));
            // The same three-row stats layout as the brick popup, as objects and as labels on
            // those nodes.
            Tree.Set(reward, "statGos", Objs(go, "stats/", 3));
            Tree.Set(reward, "statLabels", Row<UILabel>(go, "stats/", 3));
            // Passes "confirm", so this popup's close button is the node named "confirm" rather
            // than the default "close".
            HeroClose(reward, "confirm");
            return go;
        }
    }
}
