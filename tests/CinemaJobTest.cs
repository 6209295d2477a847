using TELRIVIO;
using UnityEngine;
using Xunit;

// J17: a cinematic stage never cleared (10106) starts from the deck screen as the cinema battle: its CinematicInfo
// events play (a dialogue line tapped through, then a scripted partial battle), and it reports a three-star win.
public class CinemaJobTest : JobTest
{
    [Fact]
    public void A_cinematic_stage_plays_its_script_and_reports_a_win()
    {
        Home();
        Assert.Equal(0, PlayRecords.GetInstance.GetStageClearCount("10106"));

        var deck = ViewContainer.GetViewUI(UIView.BaseViewName.deck_setting).GetComponent<DeckSettingUI>();
        deck.OpenDeckSettingUI("10106");
        Until(() => deck.readytoclick, "deck screen");
        foreach (var card in deck.GetComponentsInChildren<DecksettingHero>()) card.onClick();
        int gold = Player.Gold;
        Send("start_battle", deck.StartBattle);
        Assert.Same(BattleManager.GetInstance.CBSM, BattleManager.GetInstance.SelectedSM);

        var cinema = (CinemaBattleStateMachine)BattleManager.GetInstance.CBSM;
        GameObject dialogue = null;
        Until(() => (dialogue = GameObject.Find("dialogue(Clone)")) != null && dialogue.activeInHierarchy, "the dialogue line");
        Assert.True(cinema.IsStateOf(CinemaBattleStateMachine.BattleState.PreUnderCinama));
        UICamera.Click(dialogue);
        Until(() => cinema.IsStateOf(CinemaBattleStateMachine.BattleState.MidCinemaUnderBattle), "the scripted battle");
        Until(() => Count("battle_result") > 0, "battle_result");
        Assert.True(BattleManager.GetInstance.EnemyTeam.IsAllDead);     // the scripted fight was won, not skipped

        // the reply applied: the result screen, the clear record and the gold of `current`
        var next = BattleManager.GetInstance.transform.Find("CinemaBattleUI/Result/nextBtn").gameObject;
        Until(() => next.activeInHierarchy, "result screen");

        // the server counts a clear only for battle_result 1 and keeps the clear_rank sent as the stars
        var record = Server.State["stage_clear_records"]["10106"];
        Assert.Equal(new[] { 1, 3 }, new[] { Int(record["count"]), Int(record["star"]) });
        Assert.Equal(1, PlayRecords.GetInstance.GetStageClearCount("10106"));
        Assert.Equal(3, PlayRecords.GetInstance.GetStageStarCount("10106"));
        Assert.Equal(Int(Account["gold"]), Player.Gold);
        Assert.True(Player.Gold > gold);

        UICamera.Click(next);
        Until(() => GameObject.Find("UIRoot/NGUI UI Root") != null, "home again");
        Assert.Equal(1, Count("battle_result"));
        Assert.DoesNotContain("[Exception]", Log.ToString());
    }
}
