/*
 * Toggles an illustration between two poses: each click starts one set of scale, move and rotate
 * animation coroutines together, alternating forward and backward and beginning with forward.
 */
using UnityEngine;

public class IllustClick : MonoBehaviour {
    public ScaleAnimation fowardScaleAni;
    public MoveAnimation fowradMoveAni;
    public RotateAnimation forwardRotateAni;

    public ScaleAnimation backwardScaleAni;
    public MoveAnimation backwardMoveAni;
    public RotateAnimation backwardRotateAni;

    /// <summary>
    /// Flipped as soon as a set starts, so a click mid-animation launches the other set while the
    /// first keeps running.
    /// </summary>
    private bool fowardAni = true;
	
    public void ButtonClicked() {
        if (fowardAni) {
            StartCoroutine(fowardScaleAni.Animation());
            StartCoroutine(fowradMoveAni.Animation());
            StartCoroutine(forwardRotateAni.Animation());

            fowardAni = false;
        }
        else {
            StartCoroutine(backwardScaleAni.Animation());
            StartCoroutine(backwardMoveAni.Animation());
            StartCoroutine(backwardRotateAni.Animation());
            fowardAni = true;
        }
    }
}
