/*
 * Data shapes for a cinematic stage script, filled by whatever deserializes it. The script lists
 * stage and asset bundle names, background and prefab names, player and enemy selections with
 * positions keyed by string, and three ordered event lists for before, during and after battle.
 * Nothing here reads or checks the values.
 */
using System.Collections.Generic;
using UnityEngine;

public class CinematicData
{
    public string StageId { get; set; }

    public List<string> AssetBundles { get; set; }

    public CinematicObjects Prefabs { get; set; }

    public string Background { get; set; }

    public List<BattleCharacterSelection> Players { get; set; }

    public List<BattleCharacterSelection> Enemys { get; set; }

    /// <summary>
    /// Keyed by string, one position per key; the key format is set by the data.
    /// </summary>
    public Dictionary<string, PositionInfo> PlayersPos { get; set; }
    public Dictionary<string, PositionInfo> EnemysPos { get; set; }

    public List<CinematicEvent> Events { get; set; }

    public List<BattleEvents> BattleEvents { get; set; }

    public List<CinematicEvent> AfterBattleEvents { get; set; }
}

public class PositionInfo
{
    public float x { get; set; }
    public float y { get; set; }
    public float scale_x { get; set; }
    public float scale_y { get; set; }
    public string Dir { get; set; }
    public int RenderOrder { get; set; }
}

/// <summary>
/// Each action is its own property, so one event can carry several actions; omitted actions stay
/// null and the two flags default to false.
/// </summary>
public class CinematicEvent
{
    public float StartDelay { get; set; }
    public PositionInfo SetCameraPos { get; set; }
    public List<CameraPlan> CameraPlan { get; set; }
    public Fade Fade { get; set; }
    public InstatiatePrefab Instantiate { get; set; }
    public InstantiateUI InstantiateUI { get; set; }
    public InstatiatePrefab Destroy { get; set; }
    public DestoryUI DestroyUI { get; set; }
    public CharacterChange CharacterChange { get; set; }
    public ShowDialogue ShowDialogue { get; set; }

    public CinematicBar CinematicBar { get; set; }

    public StartCinematicBattle StartCinematicBattle { get; set; }
    public bool StartNormalBattle { get; set; }

    public PlaySound PlaySound { get; set; }

    public bool EndCinema { get; set; }
}

public class BattleEvents
{
    /// <summary>
    /// A public field, unlike the properties around it.
    /// </summary>
    public float StartDelay;

    public string eventKey { get; set; }
    public string eventId { get; set; }

    public ShowDialogue ShowDialogue { get; set; }

    public InstantiateUI InstantiateUI { get; set; }
    public DestoryUI DestroyUI { get; set; }

    public FullMana FullMana { get; set; }

    public PlaySound PlaySound { get; set; }
}

public class Fade
{
    public bool FadeIn { get; set; }

    public float Duration { get; set; }
}

public class CinematicObjects
{
    public string Under { get; set; }

    public string Above { get; set; }
}

public class InstatiatePrefab
{
    public string PrefabName { get; set; }
    public string ObjName { get; set; }
    public PositionInfo Pos { get; set; }
}

public class DestoryPrefab
{
    public string ObjName { get; set; }
}

/// <summary>
/// Player picks which side's list Index points into; each change is optional and stays null when
/// omitted.
/// </summary>
public class CharacterChange
{
    public bool Player { get; set; }
    public int Index { get; set; }
    public CharacterAnimation ChangeAnimation { get; set; }
    public CharacterDirection ChangeDirection { get; set; }
    public CharacterRenderOrder ChangeRenderOrder { get; set; }
    public CharacterMove MoveCharacter { get; set; }
}

public class CharacterAnimation
{
    public string Name { get; set; }
}

public class CharacterDirection
{
    public string Dir { get; set; }
}

public class CharacterRenderOrder
{
    public int RenderOrder { get; set; }
}

public class CharacterMove
{
    public CharacterMovement Movement { get; set; }
}

public class ShowDialogue
{
    public string Key { get; set; }

    public bool TimeStop { get; set; }
}

public class CharacterMovement
{
    public float x { get; set; }
    public float y { get; set; }
    public float Duration { get; set; }
}

public class CinematicBar
{
    public bool Open { get; set; }
    public float Duration { get; set; }
}

public class StartCinematicBattle
{
    /// <summary>
    /// Both dictionaries map a string key to a list of integers, with one status list per side.
    /// </summary>
    public Dictionary<string, List<int>> Players { get; set; }
    public Dictionary<string, List<int>> Enemys { get; set; }
    public List<float> PlayersStatus { get; set; }
    public List<float> EnemysStatus { get; set; }
}

public class InstantiateUI
{
    public string PrefabName { get; set; }
    public string ObjName { get; set; }
    public PositionInfo Pos { get; set; }
    public TutorialBehaviour Behaviour { get; set; }
}

public class DestoryUI
{
    public string ObjName { get; set; }
}

public class FullMana
{
    public bool Player { get; set; }
    public int ID { get; set; }
}

/// <summary>
/// State reuses CinematicBattleTutorial's enum, which has only CastUltimateSkill.
/// </summary>
public class TutorialBehaviour
{
    public CinematicBattleTutorial.TutorialBehaviorState State { get; set; }
    public bool Player { get; set; }
    public int Target { get; set; }
}
