using System.Linq;
using System.Collections.Generic;
using TELRIVIO;
using UnityEngine;
using Xunit;
public class ScratchBattle : JobTest
{
    [Fact]
    public void Arena()
    {
        try {
        Home();
        var arena = ViewContainer.GetViewUI(UIView.BaseViewName.arena).GetComponent<ArenaUI>();
        Send("arena_status", arena.GetComponent<UIView>().OpenUI);
        var deck = ViewContainer.GetViewUI(UIView.BaseViewName.deck_setting).GetComponent<DeckSettingUI>();
        deck.OpenInArenaUI(true);
        foreach (var hero in Heroes.acquiredHeroes) { var card = Placed<DecksettingHero>(); card.heroInfo = hero; deck.EnterDeck(card); }
        BattleTimeScaleManager.GetInstance.GameSpeed = 2;
        Send("start_battle_arena", deck.StartBattle);
        int frames = 0;
        Until(() => { frames++; return Count("battle_result_arena") > 0; }, "battle_result_arena");
        System.Console.WriteLine("frames " + frames + " rating " + Player.rating + " medal " + Player.ArenaMedal);
        var bm = BattleManager.GetInstance;
        foreach (var t in new[] { bm.PlayerTeam, bm.EnemyTeam })
            foreach (var ph in t.Phases) foreach (var bc in ph) System.Console.WriteLine(bc.name + " " + bc.Id + " " + bc.sm.GetState() + " hp " + bc.Stat.Hp.Value() + "/" + bc.Stat.MaxHp.Value());
        for (int i = 0; i < 100; i++) EngineHost.Step(Host.Program.FrameTime);
        } finally { System.IO.File.WriteAllText("/tmp/bt/arena.txt", Log.ToString()); }
    }

    [Fact]
    public void InvasionBattle()
    {
        try {
        Home();
        CloseAttendance();
        Send("open_invasion", InvasionUI.OpenUI);
        var m = InvasionManager.GetInstance;
        System.Console.WriteLine("invaders " + m.invaderList.Count + " slot0 heroes " + m.invaderList[0].heros.Count);
        var deck = ViewContainer.GetViewUI(UIView.BaseViewName.deck_setting).GetComponent<DeckSettingUI>();
        deck.OpenInInvasionUI(0);
        foreach (var hero in Heroes.acquiredHeroes) { var card = Placed<DecksettingHero>(); card.heroInfo = hero; deck.EnterDeck(card); }
        BattleTimeScaleManager.GetInstance.GameSpeed = 2;
        Send("start_invasion", deck.StartBattle);
        int frames = 0;
        Until(() => { frames++; return Count("result_invasion") > 0; }, "result_invasion");
        System.Console.WriteLine("frames " + frames + " gold " + Player.Gold);
        var bm = BattleManager.GetInstance;
        foreach (var t in new[] { bm.PlayerTeam, bm.EnemyTeam })
            foreach (var ph in t.Phases) foreach (var bc in ph) System.Console.WriteLine(bc.name + " " + bc.Id + " " + bc.sm.GetState() + " hp " + bc.Stat.Hp.Value() + "/" + bc.Stat.MaxHp.Value());
        for (int i = 0; i < 100; i++) EngineHost.Step(Host.Program.FrameTime);
        } finally { System.IO.File.WriteAllText("/tmp/bt/invasion.txt", Log.ToString()); }
    }
}
