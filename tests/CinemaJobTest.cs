using TELRIVIO;
using UnityEngine;
using Xunit;

// J17: the cinematic stage (10106, on tile 4 of the first area, never cleared by the seed) starts from its stage info
// and the deck as the cinema battle: its CinematicInfo events play (a dialogue line tapped through, then a scripted
// fight where the hero's thumbnail casts by hand), and it reports a three-star win (host/examples/stages-cinema.play).
public class CinemaJobTest : JobTest
{
    [Fact]
    public void A_cinematic_stage_plays_its_script_and_reports_a_win()
    {
        Home();
        Assert.Equal(0, PlayRecords.GetInstance.GetStageClearCount("10106"));
        int gold = Player.Gold;
        Play("stages-cinema.play");

        string log = Log.ToString();
        Assert.Contains("[screen] textLabel01: 숲이 조용하다. 조심해서 나아가자.", log);        // DialogueInfo 10106 Intro
        Assert.Contains("[host] tap CinemaBattleUI/Heroes/hero0", log);
        // the server counts a clear only for battle_result 1 and keeps the clear_rank sent as the stars
        var record = Server.State["stage_clear_records"]["10106"];
        Assert.Equal(new[] { 1, 3 }, new[] { Int(record["count"]), Int(record["star"]) });
        Assert.Equal(1, PlayRecords.GetInstance.GetStageClearCount("10106"));
        Assert.Equal(3, PlayRecords.GetInstance.GetStageStarCount("10106"));
        Assert.Equal(Int(Account["gold"]), Player.Gold);
        Assert.True(Player.Gold > gold);
        Assert.Equal(1, Count("battle_result"));
        Assert.Null(GameObject.Find("battle_root(Clone)"));
    }

    [Fact]
    public void A_forced_end_that_is_no_win_reports_a_loss()
    {
        Home();
        // the stage without its script fights as a normal battle and asks for more survivors than the deck's three
        CinematicInfo.GetInstance.GetJsonData()["10106"]["Events"] = null;
        StageBaseInfo.GetInstance.GetJsonData()["10106"]["BattleSurvivorCondition"] = 4;
        Play("stages-cinema.play", 16);
        Until(() => GameObject.Find("CinemaBattleUI/Result") != null, "the result");

        Assert.Equal(1, Count("battle_result"));
        Assert.Null(Server.State["stage_clear_records"]["10106"]);
        Assert.Equal(0, PlayRecords.GetInstance.GetStageClearCount("10106"));
    }

    [Fact]
    public void Enemies_of_a_scripted_fight_without_a_status_list_keep_their_stats()
    {
        Home();
        CinematicInfo.GetInstance.GetJsonData()["10106"]["Events"][1]["StartCinematicBattle"]["EnemysStatus"] = LitJson.JsonMapper.ToObject("[]");
        Play("stages-cinema.play", 19);

        var bm = BattleManager.GetInstance;
        foreach (var bc in bm.PlayerTeam.Members)
            Assert.Equal(3 * new BattleCharacterStat(bc.heroInfo).Stats["MaxHp"], bc.Stat.MaxHp.Value());
        foreach (var bc in bm.EnemyTeam.Members)
            Assert.Equal(new BattleCharacterStat(bc.heroInfo).Stats["MaxHp"], bc.Stat.MaxHp.Value());
    }
}
