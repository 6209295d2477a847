using UnityEngine;

/// <summary>
/// Tweens this object's local scale from minScale to maxScale along curve; curve values scale the
/// range.
/// </summary>
public class ScaleAnimation : CurveAnimation
{
    public Vector3 minScale = Vector3.one;
    public Vector3 maxScale = Vector3.one;

    protected override void Apply(float rate)
    {
        transform.localScale = minScale + (maxScale - minScale) * rate;
    }
}
