using UnityEngine;

/// <summary>
/// Tweens this object's local position from minPos to maxPos along curve; curve values scale the
/// range.
/// </summary>
public class MoveAnimation : CurveAnimation
{
    public Vector3 minPos;
    public Vector3 maxPos;

    public delegate void EndAnimationDelegate();

    protected override void Apply(float rate)
    {
        transform.localPosition = minPos + (maxPos - minPos) * rate;
    }
}
