/*
 * Moves the camera container for three tracking plans after the plan's start delay, timed by
 * BattleTimeScaleManager. Attach glides linearly to the pivot plus offset, follow pins the
 * container to a moving pivot for the duration, and detach glides back to the container's default
 * position. RegisterPlan sets the shared fields and raises playingPlan; LateUpdate advances them
 * by battle delta time and clears the flag at the end.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraTrack : BaseCameraWork
{
    private Transform targetPivot;
    private float duration;
    private Vector3 offset;
    private bool tracking;
    private float timeSincePlay;
    private Vector3 startPos;
    private Vector3 targetPos;
    private Vector3 movePerSec;

    public override void PlayPlan(CameraPlan plan, Transform pivot = null)
    {
        // The pivot is checked only after the start delay has passed.
        StartCoroutine(RegisterPlan(plan, pivot));
    }

    public override void InitializeCamera()
    {
    }

    private IEnumerator RegisterPlan(CameraPlan plan, Transform pivot)
    {
        yield return StartCoroutine(BattleTimeScaleManager.GetInstance.WaitForSeconds(plan.StartDelay));

        if (pivot == null)
        {
            Debug.LogError("No target to track(pivot == null)");
            yield break;
        }

        if (plan.EffType == "tracking_attach")
        {
            tracking = false;
            // Only the offset's x and y are used; z is 0.
            offset = new Vector3(plan.Offset.x, plan.Offset.y);
            startPos = mainCamera.transform.position;
            // The goal is fixed when the plan starts, so later pivot movement is not followed in
            // attach mode.
            targetPos = pivot.transform.position + offset;

            duration = plan.Duration;
            // Start (0,0,-10), target (4,2,-10) and duration 2 give (2,1,0) per second. With
            // duration 0 the rate is never used, because LateUpdate snaps straight to targetPos.
            movePerSec = (targetPos - startPos) / duration;
            timeSincePlay = 0;
        }
        else if (plan.EffType == "tracking_follow")
        {
            tracking = true;
            offset = new Vector3(plan.Offset.x, plan.Offset.y);
            duration = plan.Duration;
            targetPivot = pivot;
        }
        else if (plan.EffType == "tracking_dettach")
        {
            tracking = false;
            offset = Vector3.zero;
            startPos = mainCamera.transform.position;
            targetPos = container.mainCameraDefaultPos;
            duration = plan.Duration;
            movePerSec = (targetPos - startPos) / duration;
            timeSincePlay = 0;
        }
        else
        {
            Debug.LogError(string.Format("{0} is not plan for tracking", plan.EffType));
            yield break;
        }

        // Raised only after a recognised plan; a later plan overwrites the same fields, so it
        // takes over a running one.
        playingPlan = true;
    }

    private void LateUpdate()
    {
        if (playingPlan)
        {
            if (tracking)
            {
                if (duration > 0 && targetPivot != null)
                {
                    // A pivot destroyed during the follow ends the plan.
                    container.Position = targetPivot.position + offset;
                    duration -= BattleTimeScaleManager.GetInstance.deltaTime;
                }
                else
                {
                    playingPlan = false;
                }
            }
            else
            {
                if (duration > 0)
                {
                    // Position is recomputed from the start point instead of being accumulated,
                    // and it is set before time advances, so the first frame shows startPos and
                    // the final frame snaps to targetPos.
                    container.Position = startPos + movePerSec * timeSincePlay;
                    timeSincePlay += BattleTimeScaleManager.GetInstance.deltaTime;
                    duration -= BattleTimeScaleManager.GetInstance.deltaTime;
                }
                else
                {
                    container.Position = targetPos;
                    playingPlan = false;
                }
            }
        }
    }
}
