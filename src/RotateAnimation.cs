using UnityEngine;

/// <summary>
/// Tweens this object's local rotation from the Euler angles minAngle to maxAngle along curve.
/// </summary>
public class RotateAnimation : CurveAnimation
{
    public Vector3 minAngle;
    public Vector3 maxAngle;

    protected override void Apply(float rate)
    {
        Vector3 angle = minAngle + (maxAngle - minAngle) * rate;
        transform.localRotation = Quaternion.Euler(angle.x, angle.y, angle.z);
    }
}
