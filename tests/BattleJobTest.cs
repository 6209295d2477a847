using TELRIVIO;
using UnityEngine;
using Xunit;

// J16: from home the deck screen (the owned heroes tapped in) starts stage 10101; the real-time battle runs at the
// battle screen's top speed to its end, reports its result, and the result screen applies the reply.
public class BattleJobTest : JobTest
{
    [Fact]
    public void A_normal_stage_battle_reaches_its_result()
    {
        Home(s => s["stage_clear_records"]["10101"]["star"] = 1);

        var deck = ViewContainer.GetViewUI(UIView.BaseViewName.deck_setting).GetComponent<DeckSettingUI>();
        deck.OpenDeckSettingUI("10101");
        Until(() => deck.readytoclick, "deck screen");
        foreach (var card in deck.GetComponentsInChildren<DecksettingHero>()) card.onClick();
        int gold = Player.Gold, clears = PlayRecords.GetInstance.GetStageClearCount("10101");
        Send("start_battle", deck.StartBattle);
        var screen = (NormalBattleUI)BattleManager.GetInstance.NBUI;
        screen.ChangeGameSpeed();      // x1.5
        screen.ChangeGameSpeed();      // x2
        int frames = 0;
        Until(() => ++frames > 0 && BattleManager.GetInstance.SelectedSM.UnderBattle(), "the fight");
        UICamera.Click(screen.transform.Find("AutoBtn").gameObject);     // a cleared stage: the heroes cast on their own
        Until(() => ++frames > 0 && Count("battle_result") > 0, "battle_result");
        Assert.InRange(frames, 1, 1200);

        // a win: the reply's clear record, then the result screen's hero exp and the gold of `current`
        var next = BattleManager.GetInstance.transform.Find("NormalBattleUI/Result/nextBtn").gameObject;
        Until(() => next.activeInHierarchy, "result screen");
        Assert.Equal(clears + 1, PlayRecords.GetInstance.GetStageClearCount("10101"));
        Assert.Equal(3, PlayRecords.GetInstance.GetStageStarCount("10101"));    // no one down, within the time: three stars
        Assert.True(BattleManager.GetInstance.EnemyTeam.IsAllDead);
        Assert.Contains(BattleManager.GetInstance.PlayerTeam.Members, m => m.Skills.Items[0].UsableCount < 99);    // ultimates cast
        foreach (var hero in Server.State["heroes"].AsArray())
            Assert.Equal(new[] { Int(hero["level"]), Int(hero["exp"]) }, new[] { Heroes.GetAcquiredHeroById(Int(hero["base"])).level, Heroes.GetAcquiredHeroById(Int(hero["base"])).exp });
        Assert.True(Heroes.GetAcquiredHeroById(200210101).exp > 0);
        Assert.Equal(Int(Account["gold"]), Player.Gold);
        Assert.True(Player.Gold > gold);

        UICamera.Click(next);
        Until(() => GameObject.Find("UIRoot/NGUI UI Root") != null, "home again");
        Assert.Null(GameObject.Find("battle_root(Clone)"));
        Assert.Equal(1, Count("battle_result"));
    }
}
