/*
 * Gives a bullet its box hit area, sized from the art's collider data once the caster's frame
 * count passes the bullet's start frame plus the configured delay.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleBulletCollider : MonoBehaviour
{
	BattleBulletColliderData Data; // it can be null
	BoxCollider Box;
	BattleBullet Parent;
	public float TimeScale = 1f;

	void Awake() {
		Box = GetComponent<BoxCollider>();
	}

	public void Init(BattleBulletArtDef art, BattleBulletDesignDef design, BattleBullet inst) {
		TimeScale = 1f;
		Data = art.Collider;
		Parent = inst;
		if (Data == null) {
			enabled = false;
			return;
		}
		StartCoroutine(MakeCollider());
	}

	IEnumerator MakeCollider() {
		// Example: StartFrame 100 and Delay 3 keep waiting until LastFrame reaches 104.
		while (Parent.Caster.LastFrame <= Data.Delay + Parent.StartFrame) {
			yield return null;
		}
		Box.enabled = (Data != null);
		if (Box.enabled) {
			// The depth is fixed at 0.1 and the centre at z 0, so only x and y come from the data.
			Box.size = new Vector3(Data.Size.x, Data.Size.y, 0.1f);
			Box.center = new Vector3(Data.Offset.x, Data.Offset.y, 0f);
		}
	}

	void OnDisable () {
		Box.enabled = false;
	}
}
