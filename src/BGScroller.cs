/*
 * Tiles a background horizontally. The original instance clones itself to cover a 1280-wide span.
 * Every copy then places itself each frame from the shared static movingValue times its own speed,
 * wrapping by whole strip widths to stay nearest the origin.
 */
using UnityEngine;

public class BGScroller : MonoBehaviour {
	public float speed;
	private Vector3 defaultPos;
	public float xScale = 1000f;
	
	public static float movingValue = 0;
	
	[System.NonSerialized]
	public bool original = true;
	private float myXAddition;
	
	private void Start()
	{
		if(original)
		{
			// For xScale 1000 this makes (int)1.28 + 1 = 2 clones, offset +1000 and -1000.
			for(int i = 0; i < (int)(1280f / xScale) + 1; i++)
			{
				GameObject obj = GameObject.Instantiate(gameObject) as GameObject;
				obj.transform.parent = transform.parent;
				obj.transform.localPosition = transform.localPosition;
				BGScroller other = obj.GetComponent<BGScroller>();
				// The field is non-serialized, so the clone starts as true; clearing it before the
				// clone's Start stops it from spawning copies.
				other.original = false;
				if(i % 2 == 0)
				{
					other.myXAddition = xScale * (i / 2 + 1);
				}
				else
				{
					other.myXAddition = -xScale * (i / 2 + 1);
				}
			}
		}
		defaultPos = transform.localPosition;
	}
	
	private void Update ()
	{
		float myXPos = -(speed * movingValue) + myXAddition + defaultPos.x;
		// The strip width is all tiles, the clones plus the original, times xScale.
		float c = xScale * ((int)(1280f / xScale) + 2);

		// Each shift is stored in myXAddition so that later frames keep it.
		while (Mathf.Abs(myXPos) > Mathf.Abs(myXPos + c))
		{
			myXAddition += c;
			myXPos += c;
		}
		
		while (Mathf.Abs(myXPos) > Mathf.Abs(myXPos - c))
		{
			myXAddition -= c;
			myXPos -= c;
		}

		transform.localPosition = new Vector3(myXPos, defaultPos.y, defaultPos.z);
	}
}
