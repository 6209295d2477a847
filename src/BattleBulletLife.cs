/*
 * Ends a bullet through OnDead, which returns it to the BattlePool: by timer when a duration is
 * set, by a short auto-destroy when there is neither a duration nor movement, or by its hit count.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleBulletLife : MonoBehaviour
{
	BattleBulletLifeData Data;
	BattleBullet Parent;
	int HitCount;
	BattleBulletColliderData Collider;
	public float TimeScale = 1f;


	public void Init(BattleBulletArtDef art, BattleBulletDesignDef design, BattleBullet inst) {
		TimeScale = 1f;

		if (art.Life == null) {
			Debug.LogErrorFormat("BattleBulletLife must be described");
			return;
		}

		Data = art.Life;
		Collider = art.Collider;
		Parent = inst;

		// A Count of 0 means hits never end the bullet, since OnHit counts down only positive
		// values.
		HitCount = Data.Count;

		if (Data.Duration > 0f) {
			StartCoroutine(LifeByTime());	
		}
		else if (art.Move == null) {
			StartCoroutine(AutoDestroy());
		}
		
	}

	IEnumerator LifeByTime() {
		float elapsed = 0f;
		var btsm = MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance;

		// Time comes from the caster's scaled delta, and TimeScale is reread each frame, so
		// changing it alters the remaining life.
		while (elapsed <= Data.Duration * TimeScale) {
			elapsed += btsm.deltaBCTime(Parent.Caster);
			yield return null;
		}

		OnDead();
	}

	public void OnDead()
	{
		MonoSingleton<BattlePool>.GetInstance.DestroyBattleBullet (Parent);
	}


	public void OnHit()
	{
		// Example: Count 2 ends the bullet on the second hit, when HitCount drops from 1 to 0.
		if (HitCount > 0) {
			var prev = HitCount;
			HitCount--;

			if (prev != 0 && HitCount <= 0) {
				OnDead();
			}
		}
	}

	IEnumerator AutoDestroy() {

		while (Parent.Caster.LastFrame <= Collider.Delay + Parent.StartFrame) {
			yield return null;
		}
		// Keeps the bullet five more frames after the collider delay has passed before removing
		// it.
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		yield return null;
		Debug.LogFormat("AutoDestroyed : {0}", Parent.Name);
		OnDead();
		yield break;
	}
    
}
