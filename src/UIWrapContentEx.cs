/*
 * Arranges the children of a scroll view's content in one row or column at fixed spacing and keeps
 * only the children near the panel's visible area active. Start sorts and lays out the children
 * once, then hooks the panel's clip movement so WrapContent runs whenever the view scrolls.
 * Re-enabling the object afterwards re-caches the panel and refreshes which children are active.
 * CacheScrollView has to succeed before WrapContent runs, because WrapContent reads the cached
 * panel.
 */
using UnityEngine;
using System;

public class UIWrapContentEx : MonoBehaviour
{
    UIPanel _cachedPanel;
    UIScrollView _cachedScrollView;
	bool _horizontal = false;
	/// <summary>
	/// Spacing between child centres along the scroll axis, in local units.
	/// </summary>
	public int _itemSize = 100;

	/// <summary>
	/// OnEnable runs before Start on first activation, so this flag leaves that first layout to
	/// Start.
	/// </summary>
	bool _firstTime = true;

	BetterList<Transform> _children = new BetterList<Transform>();

    public int ItemSize
    {
        get
        {
            return _itemSize;
        }
        // Changing the size does not move anything; the new spacing applies at the next
        // SortBasedOnScrollMovement.
        set
        {
            _itemSize = value;
        }
    }


	void Start ()
	{
        SortBasedOnScrollMovement();
		WrapContent();

        if (_cachedPanel != null)
        {
            _cachedPanel.onClipMove = OnMove;
        }

		_firstTime = false;		
	}

	void OnEnable () 
	{
		if (_firstTime == false)
		{
            if (_cachedPanel == null)
            {
                if (CacheScrollView() == false)
                {
                    return;
                }
            }

            _cachedPanel.onClipMove = OnMove;
            WrapContent();
		}
	}

    public void SortBasedOnScrollMovement ()
    {
		if (CacheScrollView() == false)
        {
            return;
        }

		// Rebuilds the child list from the current hierarchy, so children added since the last
		// call are included.
		_children.Clear();

        for (int i = 0; i < transform.childCount; ++i) 
        {
			_children.Add(transform.GetChild(i));
        }

		if (_cachedScrollView.movement == UIScrollView.Movement.Horizontal)
		{
			_children.Sort(UIGrid.SortHorizontal);
		}
		else
		{
			_children.Sort(UIGrid.SortVertical);
		}

	   	ResetChildPositions();
    }

	protected void ResetChildPositions ()
	{
		// The first item's centre sits half an item in from the edge. With a size of 100, a
		// vertical list puts the children at y = -50, -150, -250, and so on.
		float offset = (float)_itemSize * 0.5f;

		for (int i = 0; i < _children.size; ++i)
		{
			Transform t = _children[i];
			t.localPosition = _horizontal ? new Vector3(offset + i * _itemSize, 0f, 0f) : new Vector3(0f, -(offset + (i * _itemSize)), 0f);
		}

		// Adds a widget whose bounds cover every item, sized below, if one is not already there.
		UIWidget widget = this.gameObject.GetComponent<UIWidget>();

		if (widget == null) 
		{
			widget = this.gameObject.AddComponent<UIWidget>();
		}

		// For example, 3 children of size 100 give a widget 300 long, pivoted at its top or left
		// edge so it starts where the first item starts.
		int length = _children.size * _itemSize;

	   	if (_horizontal == true)
		{
			widget.width = length;
			widget.pivot = UIWidget.Pivot.Left;
		}
		else
		{ 
			widget.height = length;
			widget.pivot = UIWidget.Pivot.Top;
		}

		// Resets the container so the layout starts at the panel's origin.
		transform.localPosition = Vector3.zero;
	}

	protected bool CacheScrollView () 
	{
		_cachedPanel = NGUITools.FindInParents<UIPanel>(gameObject);
		// Expects the scroll view on the same object as the nearest parent panel.
		_cachedScrollView = _cachedPanel.GetComponent<UIScrollView>();

		if (_cachedScrollView == null)
        {
            return false;
        }

		if (_cachedScrollView.movement == UIScrollView.Movement.Horizontal)
        {
			_horizontal = true;
        }
		else if (_cachedScrollView.movement == UIScrollView.Movement.Vertical)
        {
			_horizontal = false;
        }
		else 
		{
			// Movement types other than horizontal or vertical are rejected, and the caller then
			// skips layout.
			return false;
		}

        return true;
	}

	protected void OnMove (UIPanel panel)
	{
		WrapContent();
	}


	public void WrapContent ()
	{
		// Panel corners are converted into this object's local space; index 0 is bottom-left and
		// index 2 is top-right, and the centre is their midpoint.
		Vector3[] corners = _cachedPanel.worldCorners;
		
		for (int i = 0; i < 4; ++i)
		{
			Vector3 v = corners[i];
			v = transform.InverseTransformPoint(v);
			corners[i] = v;
		}
		
		Vector3 center = Vector3.Lerp(corners[0], corners[2], 0.5f);

		if (_horizontal)
		{
			// Widens the visible band by one item on each side. For example, corners at -200 and
			// 200 with a size of 100 keep children whose distance falls strictly between -300 and
			// 300 active.
			float extents = corners[0].x - _itemSize;
			float maxExtents = corners[2].x + _itemSize;

			for (int i = 0; i < _children.size; ++i)
			{
				Transform t = _children[i];
				float distance = t.localPosition.x - center.x;
				// Adds the panel's clip offset and subtracts this object's own position, so the
				// distance follows the scroll state.
				distance += _cachedPanel.clipOffset.x - transform.localPosition.x;
				// Children outside the band are deactivated rather than repositioned, so their
				// order and spacing never change during scrolling.
				NGUITools.SetActive(t.gameObject, (distance > extents && distance < maxExtents), false);
			}
		}
		else
		{ 
			float extents = corners[0].y - _itemSize;
			float maxExtents = corners[2].y + _itemSize;

			for (int i = 0; i < _children.size; ++i)
			{
				Transform t = _children[i];
				float distance = t.localPosition.y - center.y;
				distance += _cachedPanel.clipOffset.y - transform.localPosition.y;
				NGUITools.SetActive(t.gameObject, (distance > extents && distance < maxExtents), false);
			}
		}
	}
}
