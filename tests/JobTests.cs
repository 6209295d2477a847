using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Nodes;
using TELRIVIO;
using UnityEngine;
using Xunit;

// One test a job, through the game's classes as the host joins them, from home on the game-server stand-in.
public class JobTests : JobTest
{
    [Fact]
    public void Stamina_and_skill_points_regenerate_on_the_server_clock()
    {
        string before = System.DateTime.UtcNow.AddSeconds(-200).ToString("yyyy-MM-ddTHH:mm:ssZ");
        Home(s =>
        {
            var account = s["account"];
            account["stamina"]["amount"] = 68;                              // StaminaInfo: at most 70 at level 10
            account["skill_point"]["amount"] = 5;
            account["stamina"]["last_updated"] = before;
            account["skill_point"]["last_updated"] = before;
        });
        int skill = Player.SkillPoint;
        Run(110);                                   // GeneralInfo: stamina each 300 s, skill points each 600 s, from last_updated
        Assert.Equal(new[] { 69, skill }, new[] { Player.Stamina, Player.SkillPoint });
        Run(300);
        Assert.Equal(new[] { 70, skill + 1 }, new[] { Player.Stamina, Player.SkillPoint });
        Run(300);
        Assert.Equal(70, Player.Stamina);
    }

    [Fact]
    public void Stamina_regenerated_since_last_updated_is_kept_by_a_change_up_to_the_levels_maximum()
    {
        var stamina = Account["stamina"];
        var last = System.DateTime.UtcNow.AddSeconds(-650);                  // two points of 300 s, 50 s into the third
        stamina["amount"] = 60;
        stamina["last_updated"] = last.ToString("o");
        Ask("start_battle", "{\"stage\": 10101, \"deck\": []}");             // StageBaseInfo: 6 stamina
        Assert.Equal(60 + 2 - 6, Int(stamina["amount"]));
        Assert.Equal(last.AddSeconds(600).ToString("yyyy-MM-ddTHH:mm:ss"), ((string)stamina["last_updated"]).Substring(0, 19));
        stamina["last_updated"] = System.DateTime.UtcNow.AddDays(-1).ToString("o");
        Ask("start_battle", "{\"stage\": 10101, \"deck\": []}");
        Assert.Equal(70 - 6, Int(stamina["amount"]));                        // StaminaInfo: at most 70 at level 10
    }
}
