/*
 * Changes the main camera's orthographic size linearly to plan.Amount over plan.Duration in battle
 * time, after the plan's start delay; InitializeCamera restores the container's default size.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class CameraZoom : BaseCameraWork
{
    private float startSize;
    private float targetSize;
    private float sizePerSec;
    private float duration;
    private float timeSincePlay;


    public override void PlayPlan(CameraPlan plan, Transform pivot = null)
    {
        StartCoroutine(RegisterPlan(plan));
    }

    public override void InitializeCamera()
    {
        mainCamera.orthographicSize = container.mainCameraDefaultSize;
    }

    private IEnumerator RegisterPlan(CameraPlan plan)
    {
        yield return StartCoroutine(BattleTimeScaleManager.GetInstance.WaitForSeconds(plan.StartDelay));

        startSize = mainCamera.orthographicSize;
        duration = plan.Duration;

        if (plan.EffType == "zoomIn")
        {
            targetSize = plan.Amount;
            // zoomIn and zoomOut compute the same way, and the sign sets the direction: start 5,
            // amount 3, duration 2 gives 1 per second shrinking, while amount 7 gives -1 per
            // second growing.
            sizePerSec = (startSize - plan.Amount) / plan.Duration;
        }
        else if (plan.EffType == "zoomOut")
        {
            targetSize = plan.Amount;
            sizePerSec = (startSize - plan.Amount) / plan.Duration;
        }
        else
        {
            Debug.LogError(string.Format("{0} is not plan for zoom In/Out", plan.EffType));
            yield break;
        }

        timeSincePlay = 0;
        playingPlan = true;
    }

    private void LateUpdate()
    {
        if (playingPlan)
        {
            if (duration > 0)
            {
                // Size is recomputed from startSize each frame and snaps to targetSize once
                // duration runs out; a zero duration snaps on the first frame.
                mainCamera.orthographicSize = startSize - sizePerSec * timeSincePlay;
                duration -= BattleTimeScaleManager.GetInstance.deltaTime;
                timeSincePlay += BattleTimeScaleManager.GetInstance.deltaTime;
            }
            else
            {
                mainCamera.orthographicSize = targetSize;
                playingPlan = false;
            }
        }
    }
}
