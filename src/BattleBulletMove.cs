/*
 * Moves a bullet from its current position to a target point over time, then calls the life
 * component's OnDead. Init reads move data from the art definition and starts the Movement
 * coroutine, or disables itself when the art has no move data. A target with a fixed position is
 * cached and reached along an easing curve plus a trajectory offset. Any other target is re-read
 * every frame: x advances at a velocity recomputed each step, and y comes from the trajectory
 * offset. The TimeScale property forwards its value to the collider and life components.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class BattleBulletMove : MonoBehaviour
{
	private BattleBulletMoveData Data;

	private BattleCharacter Caster;

	private BattleBulletCollider Collider;

	private BattleBulletLife Life;

	private Vector3? FixedEndPosition;

	private BattleBullet Parent;

	private BattleTargetQueryResult Target;

	private float _TimeScale = 1f;

	private float TimeScale
	{
		get
		{
			return _TimeScale;
		}
		// Only enabled components receive the new value; a disabled collider or life component
		// keeps its previous scale.
		set
		{
			_TimeScale = value;
			if (Collider != null && Collider.enabled)
			{
				Collider.TimeScale = _TimeScale;
			}
			if (Life != null && Life.enabled)
			{
				Life.TimeScale = _TimeScale;
			}
		}
	}

	private void Awake()
	{
		Collider = GetComponent<BattleBulletCollider>();
		Life = GetComponent<BattleBulletLife>();
	}

	public void Init(BattleBulletArtDef art, BattleBulletDesignDef design, BattleBullet inst)
	{
		// Writes the backing field, not the property, so the collider and life components are not
		// updated at this point.
		_TimeScale = 1f;
		Caster = GetComponent<BattleBullet>().Caster;
		Parent = inst;
		if (art.Move == null)
		{
			base.enabled = false;
			return;
		}
		Data = art.Move;
		Target = inst.DstTarget;
		StartCoroutine(Movement());
	}

	private void OnDisable()
	{
		// Clearing the cached end point makes the next Movement run query its target again instead
		// of reusing the old position.
		FixedEndPosition = null;
	}

	/// <summary>
	/// Maps an easing name to a position for progress t in 0..1: "in" is quadratic speed-up, "out"
	/// is slow-down, and "inout" uses both halves. Any other string gives linear motion. Example:
	/// "in" at t = 0.5 returns begin + 0.25 * change.
	/// </summary>
	private EasingFunc GetEasingFunc(string easing)
	{
		if (easing == "in")
		{
			return (float t, Vector3 begin, Vector3 change) => change * t * t + begin;
		}
		if (easing == "out")
		{
			return (float t, Vector3 begin, Vector3 change) => (-change) * t * (t - 2f) + begin;
		}
		if (easing == "inout")
		{
			return delegate(float t, Vector3 begin, Vector3 change)
			{
				// Example: input t = 0.5 doubles to 1, fails the first test, becomes 0, and
				// returns begin + change / 2.
				t = 2f * t;
				if (t < 1f)
				{
					return change / 2f * t * t + begin;
				}
				t -= 1f;
				return (-change) / 2f * (t * (t - 2f) - 1f) + begin;
			};
		}
		return (float t, Vector3 begin, Vector3 change) => change * t + begin;
	}

	private Vector3 GetEndPosition()
	{
		// The point is cached only when the target reports a fixed position. The cache lasts until
		// OnDisable runs or the fixed-target movement finishes.
		if (FixedEndPosition.HasValue)
		{
			return FixedEndPosition.Value;
		}
		if (Target.HasFixedPosition)
		{
			FixedEndPosition = Target.GetPosition(Data.Target.BoneName, Data.Target.Offset);
			return FixedEndPosition.Value;
		}
		return Target.GetPosition(Data.Target.BoneName, Data.Target.Offset);
	}

	/// <summary>
	/// For "arc", the result is an offset that is zero at t = 0 and t = 1 and reaches half of
	/// arcOffset at t = 0.5. The distance is clamped to the MinDist..MaxDist range, so the ratio is
	/// 1 at MinDist (Arc.Min) and 0 at MaxDist (Arc.Max). Example: with limits 100 and 300, a
	/// distance of 200 gives ratio 0.5, halfway between the two. Any other value gives the
	/// straight-line share (end - begin) * t.
	/// </summary>
	private TrajectoryFunc GetTrajectoryFunc()
	{
		if (Data.Trajectory == "arc")
		{
			return delegate(float t, Vector3 begin, Vector3 end)
			{
				float magnitude = (end - begin).magnitude;
				magnitude = Mathf.Min(magnitude, Data.Arc.MaxDist);
				magnitude = Mathf.Max(magnitude, Data.Arc.MinDist);
				float ratio = 1f - (magnitude - Data.Arc.MinDist) / (Data.Arc.MaxDist - Data.Arc.MinDist);
				Vector3 arcOffset = ratio * Data.Arc.Min + (1f - ratio) * Data.Arc.Max;
				return 2f * (1f - t) * t * arcOffset;
			};
		}
		return (float t, Vector3 begin, Vector3 end) => (end - begin) * t;
	}

	private IEnumerator Movement()
	{
		BattleTimeScaleManager btsm = MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance;
		if (Parent.Graphic != null)
		{
			// The graphic stays hidden until the delay below has passed.
			Parent.Graphic.gameObject.SetActive(false);
		}
		// With no target, the graphic plays in place and the coroutine ends without moving and
		// without calling OnDead.
		if (Data.Target == null && Parent.Graphic != null)
		{
			Parent.Graphic.gameObject.SetActive(true);
			Parent.Graphic.Play(Caster.cv, CharacterFxControlListenOption.None, false, false);
			yield break;
		}
		Vector3 startPosition = base.transform.position;
		Vector3 endPosition = GetEndPosition();
		float elapsed = 0f;
		// HasValue here means GetEndPosition found a fixed target and cached it.
		if (FixedEndPosition.HasValue)
		{
			EasingFunc EFunc = GetEasingFunc(Data.Easing);
			TrajectoryFunc TFunc = GetTrajectoryFunc();
			Vector3 change = endPosition - startPosition;
			// The scale is distance / 1000 divided by caster speed. Example: distance 500 and
			// speed 2 give 0.25, and a Duration of 4 then gives 1. With CasterMove the scale keeps
			// its current value, which is 1 after Init.
			float distRatio = change.magnitude / 1000f;
			float casterSpeed = Caster.cv.Speed;
			if (!Data.CasterMove)
			{
				TimeScale = distRatio / casterSpeed;
			}
			float duration = Data.Duration * TimeScale;
			// Wait until the caster's frame count passes StartFrame plus Delay.
			while (Parent.Caster.LastFrame <= Data.Delay + Parent.StartFrame)
			{
				yield return null;
			}
			if (Parent.Graphic != null)
			{
				Parent.Graphic.gameObject.SetActive(true);
				Parent.Graphic.Play(Caster.cv, CharacterFxControlListenOption.None, false, false);
			}
			for (float percentage = elapsed / duration; percentage <= 1f; percentage = elapsed / duration)
			{
				Vector3 oldpos = base.transform.position;
				base.transform.position = EFunc(percentage, startPosition, change);
				base.transform.position += TFunc(percentage, startPosition, endPosition);
				if (Data.CasterMove)
				{
					Caster.transform.position = base.transform.position;
				}
				// Time advances by the caster's own scaled delta, so progress follows that
				// caster's time scale.
				elapsed += btsm.deltaBCTime(Parent.Caster);
				if (Parent.Graphic != null && !Parent.NonDirectionalPrefab)
				{
					Vector3 goDir = base.transform.position - oldpos;
					if (goDir != Vector3.zero)
					{
						// 57.29578 converts radians to degrees. Each frame the graphic turns
						// halfway toward the direction of travel, and it does not turn on frames
						// with no movement.
						float ang = Mathf.Atan2(goDir.y, goDir.x) * 57.29578f;
						Parent.Graphic.transform.localRotation = Quaternion.Slerp(Parent.Graphic.transform.localRotation, Quaternion.Euler(0f, 0f, ang), 0.5f);
					}
				}
				yield return null;
			}
			// The snap to the exact end point happens only while the cached point still exists.
			// Clearing it afterwards lets a later run query the target again.
			if (FixedEndPosition.HasValue)
			{
				base.transform.position = endPosition;
			}
			FixedEndPosition = null;
		}
		else
		{
			TrajectoryFunc TFunc = GetTrajectoryFunc();
			float casterSpeed = Caster.cv.Speed;
			Vector3 change = endPosition - startPosition;
			float distRatio = change.magnitude / 1000f;
			if (!Data.CasterMove)
			{
				TimeScale = distRatio / casterSpeed;
			}
			float duration = Data.Duration * TimeScale;
			float velocity = change.magnitude / duration;
			Vector3 heading = change.normalized;
			while (Parent.Caster.LastFrame <= Data.Delay + Parent.StartFrame)
			{
				yield return null;
			}
			if (Parent.Graphic != null)
			{
				Parent.Graphic.gameObject.SetActive(true);
				Parent.Graphic.Play(Caster.cv, CharacterFxControlListenOption.None, false, false);
			}
			for (float percentage = elapsed / duration; percentage <= 1f; percentage = elapsed / duration)
			{
				// The x step uses velocity along the heading, y is the start height plus the
				// trajectory offset, and z is unchanged.
				float delta = btsm.deltaBCTime(Parent.Caster);
				float y = startPosition.y + TFunc(percentage, startPosition, endPosition).y;
				float x = base.transform.position.x + (velocity * heading * delta).x;
				Vector3 oldpos = base.transform.position;
				base.transform.position = new Vector3(x, y, base.transform.position.z);
				if (Data.CasterMove)
				{
					Caster.transform.position = base.transform.position;
				}
				// The end point, duration and velocity are recomputed after each step, so the
				// bullet follows a moving target.
				endPosition = GetEndPosition();
				change = endPosition - startPosition;
				distRatio = change.magnitude / 1000f;
				if (!Data.CasterMove)
				{
					TimeScale = distRatio / casterSpeed;
				}
				duration = Data.Duration * TimeScale;
				velocity = change.magnitude / duration;
				heading = change.normalized;
				elapsed += delta;
				if (Parent.Graphic != null && !Parent.NonDirectionalPrefab)
				{
					Vector3 goDir = base.transform.position - oldpos;
					if (goDir != Vector3.zero)
					{
						float ang = Mathf.Atan2(goDir.y, goDir.x) * 57.29578f;
						Parent.Graphic.transform.localRotation = Quaternion.Slerp(Parent.Graphic.transform.localRotation, Quaternion.Euler(0f, 0f, ang), 0.5f);
					}
				}
				yield return null;
			}
			base.transform.position = endPosition;
		}
		// One more frame passes at the final position before the life component's OnDead is
		// called.
		yield return null;
		Life.OnDead();
	}

	private delegate Vector3 EasingFunc(float t, Vector3 begin, Vector3 change);

	private delegate Vector3 TrajectoryFunc(float t, Vector3 begin, Vector3 end);
}
