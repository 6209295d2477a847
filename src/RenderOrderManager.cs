using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Hands out material render queues every frame so that the 2D battle sprites overlap correctly:
/// the cinematic background under, then the characters each followed by their attached effects,
/// then the cinematic background above. Characters are ordered by depth (a lower y is nearer and
/// drawn later); in cinematic mode by the RenderOrder of the script instead. During a blackout the
/// lifted characters go above the darkening sprite.
/// </summary>
public class RenderOrderManager : MonoSingleton<RenderOrderManager>
{
    /// <summary>
    /// Above the background's back and mid layers (1000) and below its front layer (3010).
    /// </summary>
    public const int BaseQueue = 2000;

    /// <summary>
    /// Above the blackout sprite (a sprite material, queue 3000) and the background's front layer.
    /// </summary>
    public const int BlackoutQueue = 3100;

    class Entry
    {
        public IRenderOrderObject Obj;
        public BattleCharacter Character;
        public int Order;
        public int Index;
    }

    Dictionary<BattleTeam, List<BattleCharacter>> Teams = new Dictionary<BattleTeam, List<BattleCharacter>>();
    Dictionary<BattleCharacter, List<CharacterFxInst>> AttachedFx = new Dictionary<BattleCharacter, List<CharacterFxInst>>();
    Dictionary<CharacterFxInst, BattleCharacter> FxTarget = new Dictionary<CharacterFxInst, BattleCharacter>();
    Dictionary<IRenderOrderObject, int> CinematicOrders = new Dictionary<IRenderOrderObject, int>();
    List<CinematicPrefab> CinematicObjs = new List<CinematicPrefab>();
    HashSet<BattleCharacter> Lifted = new HashSet<BattleCharacter>();

    CinematicRenderOrder UnderBG;
    CinematicRenderOrder AboveBG;
    bool CinematicMode;

    void Awake()
    {
        InitializeSingleton();
    }

    /// <summary>
    /// Forgets the teams, the cinematic orders and the blackout; attached effects and cinematic
    /// backgrounds are left to their own detach calls.
    /// </summary>
    public void Init()
    {
        Teams.Clear();
        CinematicOrders.Clear();
        Lifted.Clear();
        CinematicMode = false;
    }

    public void Init(BattleTeam player, BattleTeam enemy)
    {
        Init();
        Add(player);
        Add(enemy);
    }

    /// <summary>
    /// Registers the team's current members; a team is removed and added again when its wave
    /// changes.
    /// </summary>
    public void Add(BattleTeam team)
    {
        if (team == null)
            return;

        Teams[team] = team.Members != null ? new List<BattleCharacter>(team.Members) : new List<BattleCharacter>();
    }

    public void Remove(BattleTeam team)
    {
        if (team != null)
            Teams.Remove(team);
    }

    public void ReleaseAll()
    {
        Init();
        AttachedFx.Clear();
        FxTarget.Clear();
        CinematicObjs.Clear();
        UnderBG = null;
        AboveBG = null;
    }

    public void Reset()
    {
        ReleaseAll();
    }

    public void Attach(CharacterFxInst fx, BattleCharacter target)
    {
        if (fx == null || target == null)
            return;

        Dettach(fx);

        List<CharacterFxInst> list;
        if (!AttachedFx.TryGetValue(target, out list))
        {
            list = new List<CharacterFxInst>();
            AttachedFx.Add(target, list);
        }
        list.Add(fx);
        FxTarget[fx] = target;
    }

    public void Dettach(CharacterFxInst fx)
    {
        BattleCharacter target;
        if (fx == null || !FxTarget.TryGetValue(fx, out target))
            return;

        FxTarget.Remove(fx);

        List<CharacterFxInst> list;
        if (AttachedFx.TryGetValue(target, out list))
        {
            list.Remove(fx);
            if (list.Count == 0)
                AttachedFx.Remove(target);
        }
    }

    public void OnStartBlackOut(BattleCharacter bc)
    {
        if (bc != null)
            Lifted.Add(bc);
    }

    public void OnEndBlackOut()
    {
        Lifted.Clear();
    }

    /// <summary>
    /// Orders the formation by the RenderOrder of each slot in the script's positions.
    /// </summary>
    public void InitCinematicMode(BattleTeam player, BattleTeam enemy, CinematicData data)
    {
        Teams.Clear();
        CinematicOrders.Clear();
        Lifted.Clear();
        CinematicMode = true;

        AddCinematicTeam(player, data.PlayersPos);
        AddCinematicTeam(enemy, data.EnemysPos);
    }

    void AddCinematicTeam(BattleTeam team, Dictionary<string, PositionInfo> positions)
    {
        if (team == null)
            return;

        List<BattleCharacter> members = new List<BattleCharacter>();
        if (team.Formation != null)
        {
            for (int i = 0; i < team.Formation.Count; ++i)
            {
                BattleCharacter bc = team.Formation[i];
                members.Add(bc);

                PositionInfo pos;
                if (positions != null && positions.TryGetValue(i.ToString(), out pos))
                    CinematicOrders[bc.cv] = pos.RenderOrder;
            }
        }
        Teams[team] = members;
    }

    public void AttachCinematicBG(CinematicRenderOrder bg, bool under)
    {
        if (under)
            UnderBG = bg;
        else
            AboveBG = bg;
    }

    public void DettachCinematicBG(bool under)
    {
        if (under)
            UnderBG = null;
        else
            AboveBG = null;
    }

    public void AttachCinematicObj(CinematicPrefab obj, int renderOrder)
    {
        if (obj == null)
            return;

        if (!CinematicObjs.Contains(obj))
            CinematicObjs.Add(obj);
        CinematicOrders[obj] = renderOrder;
    }

    public void DettachCinematicObj(CinematicPrefab obj)
    {
        if (obj == null)
            return;

        CinematicObjs.Remove(obj);
        CinematicOrders.Remove(obj);
    }

    public void ChangeCinematicObjOrder(BattleCharacterVisual cv, int renderOrder)
    {
        if (cv != null)
            CinematicOrders[cv] = renderOrder;
    }

    void LateUpdate()
    {
        if (Teams.Count == 0 && CinematicObjs.Count == 0 && UnderBG == null && AboveBG == null)
            return;

        Refresh();
    }

    /// <summary>
    /// Assigns consecutive queues from BaseQueue, and from BlackoutQueue for lifted characters.
    /// </summary>
    public void Refresh()
    {
        List<Entry> entries = new List<Entry>();
        List<Entry> lifted = new List<Entry>();

        foreach (KeyValuePair<BattleTeam, List<BattleCharacter>> team in Teams)
        {
            for (int i = 0; i < team.Value.Count; ++i)
            {
                BattleCharacter bc = team.Value[i];
                if (bc == null || bc.cv == null)
                    continue;

                Entry e = new Entry() { Obj = bc.cv, Character = bc, Index = entries.Count + lifted.Count };
                CinematicOrders.TryGetValue(bc.cv, out e.Order);

                if (Lifted.Contains(bc))
                    lifted.Add(e);
                else
                    entries.Add(e);
            }
        }

        // Cinematic prefabs destroyed without a detach are dropped here.
        CinematicObjs.RemoveAll(o => o == null);
        for (int i = 0; i < CinematicObjs.Count; ++i)
        {
            Entry e = new Entry() { Obj = CinematicObjs[i], Index = entries.Count + lifted.Count };
            CinematicOrders.TryGetValue(CinematicObjs[i], out e.Order);
            entries.Add(e);
        }

        Sort(entries);
        Sort(lifted);

        int queue = BaseQueue;
        if (UnderBG != null)
            queue += UnderBG.SetRenderQueue(queue);

        for (int i = 0; i < entries.Count; ++i)
            queue = Place(entries[i], queue);

        if (AboveBG != null)
            AboveBG.SetRenderQueue(queue);

        queue = BlackoutQueue;
        for (int i = 0; i < lifted.Count; ++i)
            queue = Place(lifted[i], queue);
    }

    void Sort(List<Entry> entries)
    {
        entries.Sort((l, r) =>
        {
            int c;
            if (CinematicMode || l.Character == null || r.Character == null)
            {
                // Cinematic orders; outside cinematic mode the prefabs come after the characters.
                if (!CinematicMode && (l.Character == null) != (r.Character == null))
                    c = l.Character == null ? 1 : -1;
                else
                    c = l.Order.CompareTo(r.Order);
            }
            else
            {
                // Farther back (higher y) is drawn first.
                c = r.Character.transform.position.y.CompareTo(l.Character.transform.position.y);
            }
            return c != 0 ? c : l.Index.CompareTo(r.Index);
        });
    }

    int Place(Entry e, int queue)
    {
        e.Obj.SetRenderQueue(queue);

        CinematicPrefab prefab = e.Obj as CinematicPrefab;
        if (prefab != null && prefab.spriteRenderes != null)
            queue += Mathf.Max(1, prefab.spriteRenderes.Length);
        else
            queue += 1;

        List<CharacterFxInst> fxs;
        if (e.Character != null && AttachedFx.TryGetValue(e.Character, out fxs))
        {
            fxs.RemoveAll(fx => fx == null);
            for (int i = 0; i < fxs.Count; ++i)
            {
                // The effect's meshes and particles take the queue after its sprites.
                fxs[i].SetRenderQueue(queue);
                queue += 2;
            }
        }
        return queue;
    }
}
