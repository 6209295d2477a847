using UnityEngine;

/// <summary>
/// Battle-wide tuning read from the BattleParams JSON: the hit flash and the factors that shift the
/// base defence by the difference of level, promotion, evolution and equipment.
/// </summary>
public class BattleParams
{
	public Color HitFlashColor;
	public float HitFlashTime;

	public float BaseDefenceLevelFactor;
	public float BaseDefencePromoteFactor;
	public float BaseDefenceEvolutionFactor;
	public float BaseDefenceEquipmentFactor;
}
