/*
 * Animates a reward box dropping from a defended character toward a pivot on the UI.
 * StartAnimation runs three phases. First the box follows the first move curve while drifting by
 * random offsets. Then it holds near its end point for a random pause. Finally it runs the second
 * move from wherever it is to the pivot. ForceMove cuts straight to that last phase.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class RewardBox : MonoBehaviour
{
	public MoveAnimation firstMove;

	public MoveAnimation secondMove;

	private BattleCharacter defender;

	private int index;

	private Transform pivot;

	/// <summary>
	/// The box stays anchored to the defender's screen position throughout, re-projected each frame
	/// through the selected UI camera.
	/// </summary>
	public IEnumerator StartAnimation(BattleCharacter _defender, int _index, Transform _pivot)
	{
		this.defender = _defender;
		this.index = _index;
		this.pivot = _pivot;
		float elapse = 0f;
		BattleUIInterface.SetPosToNGUILocalPos(base.transform, this.defender.transform, MonoSingletonBreakable<BattleManager>.GetInstance.SelectedUI.uiCamera, Vector3.zero);
		// Phase one lasts as long as the time of the first curve's last key.
		float maxTime = this.firstMove.curve.keys[this.firstMove.curve.keys.Length - 1].time;
		// Boxes with a higher index scatter further right, up to 60 units per index. When that
		// would reach x 980 or beyond, the spread is redrawn within 0 to 60.
		float offset_x = UnityEngine.Random.Range(0f, 60f * (float)this.index);
		if (base.transform.localPosition.x + offset_x >= 980f)
		{
			offset_x = UnityEngine.Random.Range(0f, 60f);
		}
		// A random target height between -425 and -410.
		float yPivotMove = UnityEngine.Random.Range(-410f, -425f);
		while (elapse < maxTime)
		{
			// Phase one advances by the battle's scaled delta time, so it follows battle speed.
			// The pause below uses Unity's frame delta instead.
			elapse += MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
			// Curve position plus a drift that grows linearly with elapse over maxTime. It reaches
			// the full x offset and the target height at the end.
			BattleUIInterface.SetPosToNGUILocalPos(base.transform, this.defender.transform, MonoSingletonBreakable<BattleManager>.GetInstance.SelectedUI.uiCamera, this.firstMove.minPos + (this.firstMove.maxPos - this.firstMove.minPos) * this.firstMove.curve.Evaluate(elapse) + new Vector3(offset_x * elapse / maxTime, (yPivotMove - base.transform.localPosition.y) * elapse / maxTime, 0f));
			yield return null;
		}
		float wait = 0f;
		float waitMax = UnityEngine.Random.Range(0.3f, 1f);
		// Turns the target height into an offset from the current local y for the hold phase.
		yPivotMove -= base.transform.localPosition.y;
		while (wait < waitMax)
		{
			wait += Time.deltaTime;
			BattleUIInterface.SetPosToNGUILocalPos(base.transform, this.defender.transform, MonoSingletonBreakable<BattleManager>.GetInstance.SelectedUI.uiCamera, this.firstMove.maxPos * this.firstMove.curve.Evaluate(elapse) + new Vector3(offset_x, yPivotMove, 0f));
			yield return null;
		}
		// Phase three runs from the box's current local position to the pivot's local position.
		this.secondMove.minPos = base.transform.localPosition;
		this.secondMove.maxPos = this.pivot.localPosition;
		yield return base.StartCoroutine(this.secondMove.Animation());
		yield break;
	}

	/// <summary>
	/// Stops any running animation on this object and moves the box straight to the pivot. The
	/// pivot is only set by StartAnimation, so that must have been called first.
	/// </summary>
	public IEnumerator ForceMove()
	{
		base.StopAllCoroutines();
		this.secondMove.minPos = base.transform.localPosition;
		this.secondMove.maxPos = this.pivot.localPosition;
		yield return base.StartCoroutine(this.secondMove.Animation());
		yield break;
	}
}
