using UnityEngine;
using System.Collections;

/// <summary>
/// Tweens this object's local rotation from the Euler angles minAngle to maxAngle along curve.
/// The end event uses MoveAnimation's delegate type, so one handler can listen to both.
/// </summary>
public class RotateAnimation : MonoBehaviour
{
    // The default is what a newly added component gets; a prefab's own curve replaces it.
    public AnimationCurve curve = AnimationCurve.Linear(0f, 0f, 1f, 1f);
    public Vector3 minAngle;
    public Vector3 maxAngle;

    public bool playOnEnable;
    public bool loop;
    public bool aniFinished = false;

    public event MoveAnimation.EndAnimationDelegate OnEndAnimation;

    void OnEnable()
    {
        if (!this.playOnEnable)
            return;

        StartCoroutine("Animation");
    }

    public void StartAnimation()
    {
        StartCoroutine("Animation");
    }

    public void StopAnimation()
    {
        StopCoroutine("Animation");

        SetAngle(curve.keys[curve.keys.Length - 1].value);
    }

    public void SetStart()
    {
        SetAngle(0f);
    }

    void SetAngle(float rate)
    {
        Vector3 angle = minAngle + (maxAngle - minAngle) * rate;
        transform.localRotation = Quaternion.Euler(angle.x, angle.y, angle.z);
    }

    public IEnumerator Animation()
    {
        aniFinished = false;
        gameObject.SetActive(true);

        float maxTime = curve.keys[curve.keys.Length - 1].time;
        float time = 0;

        while (true)
        {
            time += Time.deltaTime;

            if (time >= maxTime)
            {
                SetAngle(curve.keys[curve.keys.Length - 1].value);

                if (loop)
                    time = 0;
                else
                    break;
            }
            else
            {
                SetAngle(curve.Evaluate(time));
            }

            yield return new WaitForEndOfFrame();
        }

        if (OnEndAnimation != null)
            OnEndAnimation();

        aniFinished = true;
    }
}
