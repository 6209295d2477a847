/*
 * Animates an NGUI scroll view's position by tweening a float with iTween and writing it into the
 * scroll bar of the view's movement axis; the tween is stopped as soon as the user starts
 * dragging.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// verticalScrollBar나 horizontalScrollBar가 있는 UIScrollView에 적용시킨다.
/// </summary>
public class UIAnimScroll : MonoBehaviour 
{
	bool _init;

	public void Animation(float from, float to, float time, bool ignoreTimeScale = false, iTween.EaseType easeType = iTween.EaseType.linear)
	{		
		UIScrollView scroll = GetComponent<UIScrollView>();
		
		if (scroll == null) 
			return;
		
		// Subscribes the drag handler once, however many animations are started.
		if (!_init)
		{
			scroll.onDragStarted += OnDragStarted;
			_init = true;
		}
		
		Hashtable ht = new Hashtable();
		ht.Add("from", from); 
		ht.Add("to", to);
		ht.Add("time", time);
		ht.Add("ignoretimescale", ignoreTimeScale);
		ht.Add("onupdate", "OnValueUpdate" );
		ht.Add("onupdatetarget", gameObject); 
		ht.Add("easetype", easeType);
		iTween.ValueTo(gameObject, ht);
	}
	
	void OnValueUpdate (float value)
	{
		UIScrollView scroll = GetComponent<UIScrollView>();
		if (scroll == null) 
			return;
		
		// Views with other movement settings, or without a bar on their axis, ignore the update.
		if(scroll.movement == UIScrollView.Movement.Horizontal)
		{
			if(scroll.horizontalScrollBar != null)
				scroll.horizontalScrollBar.value = value;
		}
		else if(scroll.movement == UIScrollView.Movement.Vertical)
		{
			if(scroll.verticalScrollBar != null)
				scroll.verticalScrollBar.value = value;
		}
	}
	
	void OnDragStarted()
	{
		iTween.Stop(gameObject);
	}
}
