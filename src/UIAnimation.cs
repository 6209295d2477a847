/*
 * Plays NGUI tweens on a list of target objects when this component is enabled and again when it
 * is disabled, building one tween component per target and per configured animation. Each
 * PopupAnimation picks position, scale or rotation and supplies from, to, delay, duration, curve
 * and time-scale settings, which the Add methods copy onto a newly added tween.
 */
using System.Collections.Generic;
using UnityEngine;

public class UIAnimation : MonoBehaviour
{
	public enum AnimType
	{
		POSITION,
		SCALE,
		ROTATE
	}
	
	[System.Serializable]
	public class PopupAnimation
	{
		public AnimType animType;
		
		public Vector3 from;
		public Vector3 to;
		
		public float delay;
		public float duration;
		
		public AnimationCurve curve;
		
		public bool ignoreTimeScale;
	}
	
	public List<GameObject> targets;
	public List<PopupAnimation> startAnim;
	public List<PopupAnimation> endAnim;
	
	/// <summary>
	/// When set, this callback is attached to every created tween, and each tween destroys its own
	/// component once it finishes; when null, the added tween components stay on the targets.
	/// </summary>
	public EventDelegate.Callback animationFinishedEvent = null;
	
	void OnEnable()
	{
		// For example, two targets and three start animations add six tween components, one for
		// each pair; null targets are skipped.
		foreach(GameObject target in targets)
		{
			if(target == null) continue;
			
			foreach(PopupAnimation anim in startAnim)
			{
				UITweener tw = AddAnimation(target, anim);
				
				if(animationFinishedEvent != null)
				{
					EventDelegate.Add(tw.onFinished, animationFinishedEvent);
					EventDelegate.Add(tw.onFinished, delegate()
					                  {
						Destroy(tw);
					});
				}
			}
		}
	}
	
	void OnDisable()
	{
		foreach(GameObject target in targets)
		{
			if(target == null) continue;
			
			// Uses endAnim on the same targets, so disabling adds a fresh set of tweens rather
			// than reversing the start ones.
			foreach(PopupAnimation anim in endAnim)
			{
				UITweener tw = AddAnimation(target, anim);
				
				if(animationFinishedEvent != null)
				{
					EventDelegate.Add(tw.onFinished, animationFinishedEvent);
					EventDelegate.Add(tw.onFinished, delegate()
					                  {
						Destroy(tw);
					});
				}
			}
		}
	}
	
	protected UITweener AddAnimation(GameObject target, PopupAnimation anim)
	{
		switch(anim.animType)
		{
		case AnimType.POSITION: return AddPositionAnimation(target, anim);
		case AnimType.SCALE: return AddScaleAnimation(target, anim);
		case AnimType.ROTATE: return AddRotateAnimation(target, anim);
		}
		
		return null;
	}
	
	protected UITweener AddPositionAnimation(GameObject target, PopupAnimation anim)
	{
		TweenPosition tw = target.AddComponent<TweenPosition>();
		tw.from = anim.from;
		tw.to = anim.to;
		tw.delay = anim.delay;
		tw.duration = anim.duration;
		tw.animationCurve = anim.curve;
		tw.ignoreTimeScale = anim.ignoreTimeScale;
		
		return tw;
	}
	
	protected UITweener AddScaleAnimation(GameObject target, PopupAnimation anim)
	{
		TweenScale tw = target.AddComponent<TweenScale>();
		tw.from = anim.from;
		tw.to = anim.to;
		tw.delay = anim.delay;
		tw.duration = anim.duration;
		tw.animationCurve = anim.curve;
		tw.ignoreTimeScale = anim.ignoreTimeScale;
		EventDelegate.Add(tw.onFinished, animationFinishedEvent);

		return tw;
	}
	
	protected UITweener AddRotateAnimation(GameObject target, PopupAnimation anim)
	{
		TweenRotation tw = target.AddComponent<TweenRotation>();
		tw.from = anim.from;
		tw.to = anim.to;
		tw.delay = anim.delay;
		tw.duration = anim.duration;
		tw.animationCurve = anim.curve;
		tw.ignoreTimeScale = anim.ignoreTimeScale;
		
		return tw;
	}
}
