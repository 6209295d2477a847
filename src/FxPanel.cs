/*
 * Tracks UI effect instances under a UIPanel. Loading asks the pool to load an effect by name,
 * then takes an instance, parents it to this panel at zero position and unit scale, and moves its
 * whole hierarchy to the UI layer. The instance is then tracked and handed to the callback.
 * LateUpdate gives tracked effects consecutive render queues from the panel's start in insertion
 * order, and removal untracks an instance and returns it to the pool.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(UIPanel))]
public class FxPanel : MonoBehaviour {
	public delegate void OnFxLoaded(CharacterFxInst fx);

	UIPanel panel;

	List<CharacterFxInst> insts = new List<CharacterFxInst> ();

	void Awake() {
		panel = GetComponent<UIPanel> ();
	}

	public void AddCV(CharacterFxInst inst) {
		insts.Add (inst);
	}

	public void RemoveCV(CharacterFxInst inst) {
		insts.Remove (inst);
		BattlePool.GetInstance.DestroyCharacterFx (inst);
	}

	void LateUpdate() {
		int targetQ = 0;
		for (int i = 0; i < insts.Count; i++) {
			insts[i].SetRenderQueue(panel.startingRenderQueue + targetQ);			
			targetQ += 1;
		}
	}

	void LoadUIFx(string effname, OnFxLoaded callBack) {
		
		BattlePool.GetInstance.LoadUIFx (effname, () => {
			CharacterFxInst fx = BattlePool.GetInstance.GetCharacterFx(effname);
			
			fx.ROption = CharacterFxInst.CharacterFxRenderOption.FollowParent;
			fx.transform.SetParent(transform);
			fx.transform.localScale = Vector3.one;
			fx.transform.localPosition = Vector3.zero;
			
			ChangeChildLayer(fx.transform, "UI");

			AddCV(fx);

			if(callBack != null) {
				callBack(fx);
			}
		} );
	}




	/// <summary>
	/// UI 특수FX 로드
	/// </summary>
	public void GetUIFx(string effname, OnFxLoaded callback) {
		LoadUIFx (effname, callback);
	}

	/// <summary>
	/// Layer 바꾸는 놈
	/// </summary>
	public void ChangeChildLayer(Transform target, string name) {
		target.gameObject.layer = LayerMask.NameToLayer(name);

		// The recursion reaches every descendant, not just the direct children.
		foreach (Transform child in target) {
			ChangeChildLayer(child, name);
		}
	}
}
