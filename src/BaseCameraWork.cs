/*
 * Abstract base for camera behaviours: subclasses set up the camera and play a CameraPlan on the
 * camera passed to InitializeScript. StopPlan stops this behaviour's coroutines, then keeps
 * playingPlan false for the given duration, counted in battle-scaled time.
 */
using UnityEngine;
using System.Collections;

public abstract class BaseCameraWork : MonoBehaviour
{
	protected Camera mainCamera;

	protected bool playingPlan;

	protected CameraContainer container
	{
		get
		{
			return MonoSingletonBreakable<CameraContainer>.GetInstance;
		}
	}

	public abstract void PlayPlan(CameraPlan plan, Transform pivot = null);

	public void InitializeScript(Camera _mainCamera)
	{
		mainCamera = _mainCamera;
	}

	public abstract void InitializeCamera();

	public virtual IEnumerator StopPlan(float duration)
	{
		StopAllCoroutines();
		float timeSincePlay = 0f;
		while (timeSincePlay < duration)
		{
			playingPlan = false;
			timeSincePlay += MonoSingletonBreakable<BattleTimeScaleManager>.GetInstance.deltaTime;
			yield return null;
		}
	}
}
