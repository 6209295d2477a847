/*
 * Places a bullet on its source target's bone, with the art's offset, when it starts; without that
 * data it logs an error and the position is left unchanged.
 */
using UnityEngine;

public class BattleBulletCreate : MonoBehaviour
{
	BattleBulletTargetData Data;
	BattleTargetQueryResult Target;

	public void Init(BattleBulletArtDef art, BattleBulletDesignDef design, BattleBullet inst) {
		if (art.Create == null) {
			Debug.LogErrorFormat("BattleBulletCreate must be described");
			return;
		}

		Data = art.Create;
		Target = inst.SrcTarget;
		transform.position = Target.GetPosition(Data.BoneName, Data.Offset);
	}
}
