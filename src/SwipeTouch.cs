/*
 * Holds the swipe settings, which are the enabled axes and the distance tolerance, plus the event
 * lists for each direction; SwipePanel reads the settings and calls Swipe.
 */
using UnityEngine;
using System.Collections.Generic;

public class SwipeTouch : MonoBehaviour
{
    public bool horizontalSwipe = false;
    public bool verticalSwipe = false;
    /// <summary>
    /// SwipePanel multiplies this by 100 to get the minimum swipe length.
    /// </summary>
    public float tolerance = 1f;
    public enum SwipeDirection { left, right, up, down };
    public List<EventDelegate> OnLeftSwipe = new List<EventDelegate>();
    public List<EventDelegate> OnRightSwipe = new List<EventDelegate>();
    public List<EventDelegate> OnUpSwipe = new List<EventDelegate>();
    public List<EventDelegate> OnDownSwipe = new List<EventDelegate>();

    public void Swipe(SwipeDirection dir)
    {
        // Each case runs every EventDelegate in one list in index order, and that list is the one
        // named for the opposite direction, so right runs OnLeftSwipe and up runs OnDownSwipe.
        switch (dir)
        {
            case SwipeDirection.right:
                for (int ii = 0; ii < OnLeftSwipe.Count; ii++)
                {
                    OnLeftSwipe[ii].Execute();
                }
                break;
            case SwipeDirection.left:
                for (int ii = 0; ii < OnRightSwipe.Count; ii++)
                {
                    OnRightSwipe[ii].Execute();
                }
                break;
            case SwipeDirection.down:
                for (int ii = 0; ii < OnUpSwipe.Count; ii++)
                {
                    OnUpSwipe[ii].Execute();
                }
                break;
            case SwipeDirection.up:
                for (int ii = 0; ii < OnDownSwipe.Count; ii++)
                {
                    OnDownSwipe[ii].Execute();
                }
                break;
        }
    }
}
