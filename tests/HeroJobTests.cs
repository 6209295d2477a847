/*
 * Plays each hero job from home and then compares the client's Heroes and Player with
 * Server.State. ServerHero looks a hero up by its base id and gives null when it is absent.
 * ServerOwned reads a material count and takes a missing key as 0, so a material used up on the
 * server matches the client's 0. Baselines are read after Home, so each expected value differs
 * from them only by what the play did.
 */
using System.Linq;
using System.Text.Json.Nodes;
using TELRIVIO;
using UnityEngine;
using Xunit;

// The hero jobs, each its play file from home (host/examples/heroes-*.play), checked on the server and the client.
public class HeroJobTests : JobTest
{
    [Fact]
    public void Summon_from_the_hero_list_moves_the_ready_hero_to_the_owned()
    {
        Home();
        int stones = Owned(10100004);
        Play("heroes-summon.play");
        Assert.Equal(1, Count("summon_hero"));
        Assert.Equal(CommonHeroInfo.HeroStatus.acquired, Heroes.GetAcquiredHeroById(200410101).heroStatus);
        // No hero is left ready to summon after the one summoned.
        Assert.Empty(Heroes.availableHeroes);
        Assert.NotNull(ServerHero(200410101));
        Assert.True(Owned(10100004) < stones);
        // The server's stone count matches the client's after the summon.
        Assert.Equal(ServerOwned(10100004), Owned(10100004));
        Assert.NotNull(GameObject.Find("grid/200410101/owned"));                // its card turned to the owned side
        // The next locked card shows its stones as owned/needed.
        Assert.Equal("3/20", GameObject.Find("grid/200510101/locked/stones/count").GetComponent<UILabel>().text);
    }

    [Fact]
    public void A_locked_heros_card_shows_where_its_soul_stones_drop()
    {
        Home();
        // Requests sent before the play, so Skip(sent) leaves only those the play sent.
        int sent = Server.Received.Count;
        Play("heroes-material-route.play");
        var tab = Find<MaterialRouteTab>();
        Assert.True(tab.gameObject.activeInHierarchy);
        Assert.Equal(new[] { "Stage_Name_10105" }, ((SJLabel[])Get(tab, "stageNames")).Take(1).Select(l => l.KEY));   // MaterialNavigationInfo of 10100005
        Assert.Equal(new[] { true, false, false }, ((GameObject[])Get(tab, "stageObjs")).Select(o => o.activeSelf));
        Assert.Equal(MaterialBaseInfo.GetInstance.GetName("10100005"), ((SJLabel)Get(tab, "itemNameLabel")).KEY);
        Assert.Equal("3/20", GameObject.Find("material_route(Clone)/hero/stones/count").GetComponent<UILabel>().text);   // the hero's icon: owned/needed
        Assert.Equal(new[] { "start_tutorial" }, Server.Received.Skip(sent));   // from the attendance popup's close; the route asks nothing
    }

    [Fact]
    public void Evolution_spends_the_soul_stones_and_gold_for_the_next_grade()
    {
        Home();
        int stones = Owned(10100002), gold = Int(Account["gold"]);
        Play("heroes-evolution.play");
        Assert.Equal(2, Heroes.GetAcquiredHeroById(200210101).evolution);
        Assert.Equal(2, Int(ServerHero(200210101)["grade"]));
        // Example: with 25 stones before, the client and the server must both hold 5.
        Assert.Equal(new[] { stones - 20, ServerOwned(10100002) }, new[] { Owned(10100002), Owned(10100002) });   // CharacterEvolutionInfo: 20 for grade 2
        Assert.Equal(gold - 5000, Player.Gold);
        // The client's gold must also match the server's account.
        Assert.Equal(Int(Account["gold"]), Player.Gold);
        var popup = PopupContainer.GetPopupUI(UIView.OverlayViewName.popup_ui).GetComponent<PopupUI>();
        Assert.Equal("Hero_Info_NeedEvolutionMaterial", PopupKey());                 // the second tap: short of stones, only the confirm shown
        // The popup's extra button is hidden, so only the confirm can be tapped.
        Assert.False(popup.currentButton.gameObject.activeSelf);
        Assert.Equal(1, Count("evolution_hero"));
    }

    [Fact]
    public void Promotion_with_every_slot_worn_clears_the_slots_and_teaches_a_passive()
    {
        Home();
        int gold = Int(Account["gold"]);
        Play("heroes-promotion.play");
        var hero = Heroes.GetAcquiredHeroById(200310101);
        Assert.Equal(1, hero.promote);
        // Each slot is emptied on the client and on the server.
        Assert.All(hero.equipments, e => Assert.False(e.isEquiped));
        // The second skill slot now holds level 1, the passive learned.
        Assert.Equal(1, hero.baseHeroInfo.skill[1]);
        Assert.All(ServerHero(200310101)["equipments"].AsArray(), e => Assert.False(e.GetValue<bool>()));
        // The cost is read for promotion step "0", the hero's first.
        Assert.Equal(gold - CharacterPromtionInfo.GetInstance.PromoteCost("0"), Player.Gold);
        Assert.Equal(Int(Account["gold"]), Player.Gold);
    }

    [Fact]
    public void Equipment_crafted_from_materials_is_worn()
    {
        Home();
        int cloth = Owned(10102002), gold = Int(Account["gold"]);
        Play("heroes-equipment.play");
        Assert.True(Heroes.GetAcquiredHeroById(200210101).equipments[1].isEquiped);
        Assert.True(ServerHero(200210101)["equipments"][1].GetValue<bool>());
        Assert.Equal(new[] { cloth - 2, 0, gold - 200 }, new[] { Owned(10102002), Owned(10101221), Player.Gold });   // EquipmentCraftInfo 10101221
        Assert.Equal(new[] { ServerOwned(10102002), ServerOwned(10101221) }, new[] { Owned(10102002), Owned(10101221) });
    }

    [Fact]
    public void Skill_levels_spend_points_and_gold_and_the_reset_waits_for_the_points_to_run_out()
    {
        Home();
        int gold = Int(Account["gold"]), carat = Int(Account["carat"]);
        Play("heroes-skills.play");
        Assert.Contains("[screen] popupText: " + Locale.GetInstance.GetValue("Hero_Skill_NotEmptySkillPoint"), Log.ToString());
        // Ten skill level requests and one reset reached the server.
        Assert.Equal(new[] { 10, 1 }, new[] { Count("skill_levelup"), Count("reset_skill_point") });
        var hero = Heroes.GetAcquiredHeroById(200110101);
        // Only the first two skills are checked, in slot order.
        Assert.Equal(new[] { 10, 4 }, hero.baseHeroInfo.skill.Take(2));
        // SkillLevelGoldInfo: the first skill 3 → 10 and the second 1 → 4; VIPSkillPointResetInfo: the first reset 50
        Assert.Equal(new[] { gold - 9000, carat - 50 }, new[] { Player.Gold, Player.Carat });
        // The points left on the client match the server's, and some remain unspent.
        Assert.Equal(Int(Account["skill_point"]["amount"]), Player.SkillPoint);
        Assert.True(Player.SkillPoint > 0);
    }

    [Fact]
    public void Bricks_are_promoted_fused_and_changed_from_the_heros_board()
    {
        Home();
        int gold = Int(Account["gold"]);
        Play("heroes-bricks.play");
        var lego = ViewContainer.GetViewUI(UIView.BaseViewName.lego_view).GetComponent<LegoView>();
        var board = LegoBoardInfo.GetInstance.inst;
        // The board has one cell per square of the board's width times height.
        Assert.Equal(board.BoardWidth * board.BoardHeight, ((Transform)Get(lego.boardTab, "cellRoot")).childCount);
        // promote 10106101 with 10106101 → 10106111; fuse 10106131 and 10106231 → one of 10206101, 10206201, 10206301
        // (two stats: each as likely); change 10106211 → 10106311
        int[] bricks = { 10106101, 10106111, 10106131, 10106231, 10106211, 10106311 }, fused = { 10206101, 10206201, 10206301 };
        Assert.Equal(new[] { 0, 2, 0, 0, 0, 1 }, bricks.Select(Owned));
        // All nine brick ids, fused ones included, must match between the server and the client.
        Assert.Equal(bricks.Concat(fused).Select(ServerOwned), bricks.Concat(fused).Select(Owned));
        // Single proves exactly one fused brick was made, and picks the one drawn.
        int result = fused.Single(b => Owned(b) == 1);
        // Example: 10000 gold before ends at 8400 after the promote, fuse and change costs.
        Assert.Equal(gold - 100 - 1000 - 500, Player.Gold);     // LegoSystemInfo, LegoFusionInfo
        var shown = PopupContainer.GetPopupUI(UIView.OverlayViewName.lego_rewardpop).GetComponent<LegoRewardPopup>();
        // The reward popup names the brick that was drawn.
        Assert.Equal(LegoBaseInfo.GetInstance.GetBrickInst(result.ToString()).Name, ((SJLabel)Get(shown, "legoName")).KEY);
    }

    [Fact]
    public void A_brick_promote_refused_for_gold_takes_nothing()
    {
        Home();
        // The server's account gold is lowered before the play, so the promote request is refused.
        Account["gold"] = 50;                                      // LegoSystemInfo: the promote costs 100
        Play("heroes-bricks.play", 17);                            // to the promote's request
        Assert.Equal(1, Count("promote_lego"));
        // Nothing was taken: two of 10106101, one of 10106111 and the 50 gold remain.
        Assert.Equal(new[] { 2, 1, 50 }, new[] { ServerOwned(10106101), ServerOwned(10106111), Int(Account["gold"]) });
        Assert.Contains("[Log] not enough gold", Log.ToString());
    }

    /// <summary>
    /// Unlike the header tests' lookup, FirstOrDefault returns null for a missing hero instead of
    /// throwing.
    /// </summary>
    JsonNode ServerHero(int id) { return Server.State["heroes"].AsArray().FirstOrDefault(h => Int(h["base"]) == id); }

    /// <summary>
    /// A missing material key counts as 0.
    /// </summary>
    int ServerOwned(int id) { var n = Server.State["materials"][id.ToString()]; return n == null ? 0 : Int(n); }
}
