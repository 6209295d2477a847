/*
 * Each frame this advances the animation of every registered character visual and puts it back to
 * Idle once its animation has finished. In LateUpdate it assigns consecutive render queues
 * starting at the panel's starting queue, with each character followed by its playing effects, so
 * the effects draw above it.
 */
using UnityEngine;
using System.Collections.Generic;

[RequireComponent(typeof(UIPanel))]
public class CharacterVisualPanel : MonoBehaviour {

	UIPanel panel;


	List<BattleCharacterVisual> cvs = new List<BattleCharacterVisual>();

	void Awake() {
		panel = GetComponent<UIPanel>();
	}

	void Update() {
		for (int i = 0; i < cvs.Count; i++) {
			cvs[i].UpdateVisual (Time.deltaTime);

			// 애니메이션 끝나면 다시 IDLE 로
			if (cvs [i].CurrentAnimationInfo._realAnimationState != null
				&& cvs [i].CurrentAnimationInfo.normalizedTime == 1.0f) {
				cvs [i].ChangeAnimation ("Idle", false);
			}
		}
	}

	public void AddCV(BattleCharacterVisual cv) {
		cvs.Add (cv);
	}

	public void ClearCV(BattleCharacterVisual cv){
		// Every tracked visual's object is returned to the pool before the list is emptied.
		cvs.ForEach( v => { BattlePool.GetInstance.DestroyAssetFromPool(v.VisualObj); } );

		cvs.Clear ();
	}



	void LateUpdate() {
		int targetQ = 0;
		for (int i = 0; i < cvs.Count; i++) {
			// With a starting queue of 3000, a first character with two effects gets 3000 and its
			// effects get 3001 and 3002, so the next character starts at 3003.
			cvs[i].SetRenderQueue(panel.startingRenderQueue + targetQ);			
			targetQ += 1;

			for (int j = 0; j < cvs[i].PlayingEffects.Count; j++) { //visual에서 나가서 최상단으로.
				cvs [i].PlayingEffects [j].SetRenderQueue (panel.startingRenderQueue + targetQ);				
				targetQ += 1;
			}
		}
	}
}
