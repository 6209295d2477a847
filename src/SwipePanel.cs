/*
 * Turns a press-and-release on this object into a swipe direction for the linked SwipeTouch.
 * Awake, or the first assignment through the swipeTouch property, reads which axes SwipeTouch
 * enables into directionToCare. OnPress stores the touch position on press and on release, and a
 * long enough gesture goes through CalcDirection to SwipeTouch.Swipe.
 */
using UnityEngine;

public class SwipePanel : MonoBehaviour
{
    private enum DirectionToCare { horizontal, vertical, both }

    [SerializeField]
    private SwipeTouch _swipeTouch;
    private bool isSetted = false;

    public SwipeTouch swipeTouch
    {
        get
        {
            return _swipeTouch;
        }
        set
        {
            _swipeTouch = value;
            // Only the first assignment reruns Awake, so later assignments keep the
            // directionToCare worked out the first time.
            if (!isSetted)
            {
                isSetted = true;
                Awake();
            }
        }
    }

    DirectionToCare directionToCare;

    void Awake()
    {
        if (_swipeTouch != null)
        {
            isSetted = true;
        }
        if (!isSetted)
        {
            return;
        }

        if (_swipeTouch.horizontalSwipe && _swipeTouch.verticalSwipe)
        {
            directionToCare = DirectionToCare.both;
        }
        else if (_swipeTouch.horizontalSwipe)
        {
            directionToCare = DirectionToCare.horizontal;
        }
        else if (_swipeTouch.verticalSwipe)
        {
            directionToCare = DirectionToCare.vertical;
        }
        else
        {
            // With neither axis enabled only this error is logged, and directionToCare keeps its
            // default value, horizontal.
            Debug.LogError("You Shold Select On Of horizontal or vertical swipe");
        }
    }

    Vector2 startPos;
    Vector2 endPos;
    void OnPress(bool isPressed)
    {
        if (!enabled)
            return;
        if (!isSetted)
        {
            return;
        }
        if (isPressed)
        {
            startPos = UICamera.lastTouchPosition;
        }
        else
        {
            endPos = UICamera.lastTouchPosition;
            var delta = endPos - startPos;
            float length = delta.magnitude;
            // The threshold is tolerance times 100: with tolerance 1, a delta of (60, 80) has
            // length exactly 100 and is ignored, while (90, 80) passes.
            if (length > _swipeTouch.tolerance * 100)
            {
                CalcDirection(delta);
            }
        }
    }


    void CalcDirection(Vector2 delta)
    {
        switch (directionToCare)
        {
            case DirectionToCare.horizontal:
                if (delta.x >= 0)
                {
                    _swipeTouch.Swipe(SwipeTouch.SwipeDirection.right);
                }
                else
                {
                    _swipeTouch.Swipe(SwipeTouch.SwipeDirection.left);
                }
                break;
            case DirectionToCare.vertical:
                if (delta.y >= 0)
                {
                    _swipeTouch.Swipe(SwipeTouch.SwipeDirection.up);
                }
                else
                {
                    _swipeTouch.Swipe(SwipeTouch.SwipeDirection.down);
                }
                break;
            case DirectionToCare.both:
                // Ties go horizontal; for example delta (-150, 90) takes the horizontal case and,
                // with x below zero, swipes left. A zero x or y counts as right or up.
                if (Mathf.Abs(delta.x) >= Mathf.Abs(delta.y))
                {
                    goto case DirectionToCare.horizontal;
                }
                else
                {
                    goto case DirectionToCare.vertical;
                }
        }
    }
}
