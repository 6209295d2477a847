/*
 * Plays each guild job from the home screen and then checks both sides. The server side is the
 * guild entries in Server.State["guilds"] and the account; the client side is Player fields,
 * PlayerPrefs and labels found in the scene. Guild looks a guild up by its name, Aids turns a
 * member or request list into its ids in stored order, and Shown reads a label's text by its scene
 * path. Each test calls Home before Play, so the play starts on the home screen and baselines read
 * after Home already hold what Home changed.
 */
using System.Linq;
using System.Text.Json.Nodes;
using UnityEngine;
using Xunit;

// The guild's jobs, each played from home as `--play host/examples/guild-*.play` plays it.
public class GuildJobTests : JobTest
{
    /// <summary>
    /// FirstOrDefault gives null when no guild has that name, and the as cast keeps the null, so
    /// indexing the result of an unknown name throws instead of failing an Equal.
    /// </summary>
    JsonObject Guild(string name) { return Server.State["guilds"].AsArray().FirstOrDefault(g => (string)g["gname"] == name) as JsonObject; }
    /// <summary>
    /// Reads "aid" by default; sign-up requests keep their id under "_id", so the sign-up test
    /// passes that key. Order is kept, so asserts on the result also check the members' order.
    /// </summary>
    static int[] Aids(JsonNode list, string key = "aid") { return list.AsArray().Select(m => Int(m[key])).ToArray(); }
    /// <summary>
    /// GameObject.Find only finds active objects, so a path under a hidden panel returns null and
    /// the GetComponent call throws.
    /// </summary>
    static string Shown(string path) { return GameObject.Find(path).GetComponent<UILabel>().text; }

    [Fact]
    public void Creating_a_guild_refuses_an_empty_and_a_taken_name_then_stores_the_new_one()
    {
        Home();
        // Read after Home, so the expected gold below differs from it only by what the play itself
        // spent.
        int gold = Int(Account["gold"]);                                   // the day's attendance granted
        Play("guild-create.play");
        // Both refusals must appear in the log, so the play tries an empty name and a taken one
        // before the name that is stored.
        Assert.Contains("[Log] empty gname", Log.ToString());
        Assert.Contains("[Log] existed gname", Log.ToString());
        var guild = Guild("별빛 상단");
        // The new guild's gid has to reach the account on the server and Player.GuildID on the
        // client alike.
        Assert.Equal(Int(guild["gid"]), Int(Account["gid"]));
        Assert.Equal(Int(guild["gid"]), Player.GuildID);
        Assert.Equal("처음 만든 길드입니다.", (string)guild["gdesc"]);
        Assert.Equal("2", (string)guild["gmarkp"]);
        // Example: with 5000 gold after Home, both the server's account and Player.Gold must end
        // at 4000.
        Assert.Equal(new[] { gold - 1000, gold - 1000 }, new[] { Int(Account["gold"]), Player.Gold });   // the picked pattern's Gold in GuildMarkInfo
        Assert.Equal(new[] { 2, 3 }, Aids(Guild("은빛 기사단")["members"]));   // the guild left goes on under its next member
        // The master is now aid 2, the first of the two members left.
        Assert.Equal(2, Int(Guild("은빛 기사단")["master"]));
        Assert.Equal("별빛 상단", Shown("guild_search(Clone)/info/name"));
        // The label holds only the count and a slash, so "1 /" means the founder is the guild's
        // only member.
        Assert.Equal("1 /", Shown("guild_search(Clone)/info/members"));
    }

    [Fact]
    public void The_main_screen_shows_the_players_guild_and_its_members()
    {
        Home();
        Play("guild-main.play");
        Assert.Equal(1, Player.GuildID);
        Assert.Equal("은빛 기사단", Shown("guild_search(Clone)/info/name"));
        Assert.Equal("3 /", Shown("guild_search(Clone)/info/members"));
        // Range(0, 3) builds the paths "info/list/view/grid/0/name" to ".../2/name", so the names
        // are also checked in row order.
        Assert.Equal(new[] { "Tester", "라이벌", "용사" }, Enumerable.Range(0, 3).Select(i => Shown("info/list/view/grid/" + i + "/name")));
        Assert.Equal(500, Player.GuildCoinBox);
        // The client keeps the guild's mark pattern id in PlayerPrefs as a string.
        Assert.Equal("1", PlayerPrefs.GetString("MyGuild_MarkPID"));
    }

    [Fact]
    public void Donating_moves_the_players_guild_coins_into_the_guilds_box()
    {
        Home();
        Play("guild-donate.play");
        // The box rises from the 500 seen in the main screen test to 800, the same 300 the
        // account's gcoin lost.
        Assert.Equal(700, Int(Account["gcoin"]));             // GuildBaseInfo's second donation, 300
        Assert.Equal(800, Int(Guild("은빛 기사단")["coin_box"]));
        Assert.Equal(700, Player.GuildCoin);
        Assert.Equal(800, Player.GuildCoinBox);
    }

    [Fact]
    public void Changing_the_mark_pays_its_parts_and_keeps_the_last_marks()
    {
        Home();
        int gold = Int(Account["gold"]), carat = Int(Account["carat"]);  // the day's attendance granted
        Play("guild-mark.play");
        var guild = Guild("은빛 기사단");
        // The three mark parts are read by key and all must be "2" after the change.
        Assert.Equal(new[] { "2", "2", "2" }, new[] { "gmarkb", "gmarkp", "gmarks" }.Select(k => (string)guild[k]));
        // The first saved entry keeps pattern 1, the mark the guild had before the change.
        Assert.Equal("1", (string)guild["last_5marks"][0]["pattern"]);
        Assert.Equal(2, guild["last_5marks"].AsArray().Count);                // the unchanged second save adds none
        Assert.Equal(new[] { gold - 1000, gold - 1000 }, new[] { Player.Gold, Int(Account["gold"]) });   // pattern 2: 1000 gold
        Assert.Equal(new[] { carat - 50, carat - 50 }, new[] { Player.Carat, Int(Account["carat"]) });   // symbol 2: 50 carats
        Assert.Equal("2", PlayerPrefs.GetString("MyGuild_MarkSID"));
        // One row per saved mark, matching the two entries in last_5marks on the server.
        Assert.Equal(2, GameObject.Find("markpopup/list/view/grid").transform.childCount);   // the last marks
    }

    [Fact]
    public void Praising_a_member_spends_a_praise_and_the_praise_received_pays_stamina()
    {
        Home();
        int stamina = Int(Account["stamina"]["amount"]);                  // the day's attendance granted
        Play("guild-praise.play");
        var praise = Server.State["praise"];
        Assert.Equal(2, Int(praise["praise_count_remain"]));                 // the player's own row refused, taking none
        Assert.Equal(2, Count("praise_member"));
        Assert.Contains("[screen] popupText: 오늘은 더 찬양할 수 없습니다.", Log.ToString());
        Assert.Equal(1, Int(Guild("은빛 기사단")["members"][1]["praised"]));
        // The label still shows the two praises received while the server's praised_count is back
        // at 0.
        Assert.Equal("오늘 받은 찬양: 2", Shown("praise(Clone)/received"));
        Assert.Equal(0, Int(praise["praised_count"]));
        Assert.Equal(new[] { stamina + 10, stamina + 10 }, new[] { Int(Account["stamina"]["amount"]), Player.Stamina });   // 2 praises x PraiseReceiveStamina 5
        // The praise list holds no rows when the play ends.
        Assert.Equal(0, GameObject.Find("praise(Clone)/list").transform.childCount);
    }

    [Fact]
    public void Managing_accepts_one_sign_up_refuses_the_other_and_changes_the_description()
    {
        Home();
        Play("guild-manage.play");
        var guild = Guild("은빛 기사단");
        // Aid 4 is added after the existing members, and the request list is empty, so the refused
        // request was removed as well.
        Assert.Equal(new[] { 1, 2, 3, 4 }, Aids(guild["members"]));
        Assert.Empty(guild["signup_requests"].AsArray());
        Assert.Equal("주말마다 함께 사냥합니다.", (string)guild["gdesc"]);
        // The accepted member is shown on the fourth row, index 3.
        Assert.Equal("방랑자", Shown("info/list/view/grid/3/name"));
    }

    [Fact]
    public void Leaving_the_guild_closes_its_screen()
    {
        Home();
        Play("guild-leave.play");
        // A gid of 0 stands for no guild on the server and on the client alike.
        Assert.Equal(0, Int(Account["gid"]));
        Assert.Equal(0, Player.GuildID);
        Assert.Equal(new[] { 2, 3 }, Aids(Guild("은빛 기사단")["members"]));
        // Find returns null for a destroyed or an inactive object, so either one passes.
        Assert.Null(GameObject.Find("guild_search(Clone)"));
    }

    [Fact]
    public void A_guild_found_by_name_takes_the_players_sign_up()
    {
        Home();
        Play("guild-signup.play");
        // The guild holds one request with id 1, read by its "_id" key.
        Assert.Equal(new[] { 1 }, Aids(Guild("붉은 용")["signup_requests"], "_id"));
        // Signing up does not join: the player's guild stays 0 until the request is accepted.
        Assert.Equal(0, Player.GuildID);
        // The applied list shows the guild on its first row.
        Assert.Equal("붉은 용", Shown("recommended/applied/view/grid/0/name"));
    }
}
