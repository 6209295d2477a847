/*
 * Plain data classes describing a bullet's art and behaviour, looked up by string key in the
 * collection's four dictionaries. BattleBullet.Init reads Prefab, Scale, NonDirectionalPrefab and
 * Move from an art definition. Life, Create, Collider and Move are handed on to the matching
 * bullet components.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Four separate lookups keyed by string: bullet art, hit art, critical-hit art and buff art.
/// Critical hits use the same shape as ordinary hits.
/// </summary>
public class BattleBulletArtDefCollection
{
	public Dictionary<string, BattleBulletArtDef> Items { get; set; }

	public Dictionary<string, BattleBulletArtHitDef> Hits { get; set; }

	public Dictionary<string, BattleBulletArtHitDef> Criticals { get; set; }

	public Dictionary<string, BattleBulletArtBuffDef> Buffs { get; set; }
}

/// <summary>
/// An empty or null Prefab means the bullet has no graphic. A null Move makes the graphic play as
/// soon as the bullet is initialised.
/// </summary>
public class BattleBulletArtDef
{
	public string Prefab { get; set; }

	public float Scale { get; set; }

	public bool NonDirectionalPrefab { get; set; }

	public BattleBulletLifeData Life { get; set; }

	public BattleBulletTargetData Create { get; set; }

	public BattleBulletColliderData Collider { get; set; }

	public BattleBulletMoveData Move { get; set; }
}

public class BattleBulletArtBuffDef
{
	public string Prefab { get; set; }

	public float Scale { get; set; }

	public bool AutoDestroy { get; set; }

	public BattleBulletTargetData Create { get; set; }
}

public class BattleBulletArtHitDef
{
	public string Prefab { get; set; }

	public float Scale { get; set; }

	public BattleBulletTargetData Create { get; set; }
}

public class BattleBulletColliderData
{
	public Vector2 Size { get; set; }

	public Vector2 Offset { get; set; }

	public int Delay { get; set; }
}

public class BattleBulletLifeData
{
	public float Duration { get; set; }

	public int Count { get; set; }
}

public class BattleBulletTargetData
{
	public string BoneName { get; set; }

	public Vector3 Offset { get; set; }
}

/// <summary>
/// Target, Arc and Move itself are properties, while the timing, trajectory, easing and CasterMove
/// values are public fields.
/// </summary>
public class BattleBulletMoveData
{
	public BattleBulletTargetData Target { get; set; }

	public float Delay;

	public float Duration;

	public string Trajectory;

	public string Easing;

	public BattleBulletMoveTrajectoryArcData Arc { get; set; }

	public bool CasterMove;
}

/// <summary>
/// Two distance-and-vector pairs, a minimum and a maximum.
/// </summary>
public class BattleBulletMoveTrajectoryArcData
{
	public float MinDist;

	public Vector3 Min;

	public float MaxDist;

	public Vector3 Max;
}
