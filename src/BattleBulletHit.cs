/*
 * Holds a bullet's hit design and links a hit to the bullet's life and the struck character. Init
 * takes the design, target and skill from the bullet, and OnHit counts down the life before
 * notifying the character.
 */
using UnityEngine;

public class BattleBulletHit : MonoBehaviour
{
	public BattleBulletDesignDef Data;
	public BattleCharacterSkillInst Skill;
	public BattleBullet Bullet;
	BattleBulletLife Life;
	BattleTargetQueryResult Target;

	void Awake() {
		Bullet = GetComponent<BattleBullet>();
		Life = GetComponent<BattleBulletLife>();
	}

	public void Init(BattleBulletArtDef art, BattleBulletDesignDef design, BattleBullet inst) {

		// Without hit data the component is disabled and Data stays unset.
		if (design.Hit == null) {
			enabled = false;
			return;
		}

		Data = design;
		Target = inst.DstTarget;
		Skill = inst.Skill;

	}

	public bool Check(BattleCharacter hitted, BattleCharacter caster) {
		return Target.Check(this, hitted);
	}

	public void OnHit(BattleCharacter hitted, Vector3 contactPoint)
	{
		Life.OnHit();
		hitted.OnHit(Bullet.Caster, this, contactPoint);
	}

	public BattleBulletHitData GetHitData(BattleCharacter bc)
	{
		// A stunned struck character gets StunHit when one is defined; in every other case Hit is
		// used.
		if (bc.StatusFlag.Stun && Data.StunHit != null)
		{
			return Data.StunHit;
		}

		return Data.Hit;
	}
}
