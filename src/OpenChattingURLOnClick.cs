using System;
using UnityEngine;

public class OpenChattingURLOnClick : MonoBehaviour
{
	public event Action<string> clickEvent;
	private UILabel lbl;

	void Awake()
	{
		// Needs a ChattingTextList on this object, and its textLabel is read only once here.
		lbl = this.GetComponent<ChattingTextList>().textLabel;
	}
	
	void OnClick ()
	{
		if (lbl != null)
		{
			// Find the URL closest to the clicked position
			string url = lbl.GetUrlAtPosition(UICamera.lastWorldPosition);
			
			// If a URL was found, notify the listeners
			if (!string.IsNullOrEmpty(url) && clickEvent != null)
			{
				clickEvent(url);
			}
		}
	}
}
