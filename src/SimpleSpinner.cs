/*
 * Animates a "Loading" label by adding zero to three dots in a repeating cycle.
 */
using UnityEngine;

public class SimpleSpinner : MonoBehaviour 
{
	private const string DefaultLabel = "Loading";

	public UILabel label;

	/// <summary>
	/// Starts at 0, so the first frame counts as overdue and adds a dot at once.
	/// </summary>
	private long lastUpdatedTime;
	private int  dotCount;

	private string currentString;
	public float speedPerSecond = 1f; 
	
	void Update () 
	{
		long currentTime = System.DateTime.Now.Ticks;
		long passedTime  = currentTime - lastUpdatedTime;

		// DateTime ticks are 100 nanoseconds each, so with speedPerSecond 1 the threshold of
		// 1,000,000 ticks is reached after 0.1 seconds.
		if(passedTime > speedPerSecond * 1000 * 1000)
		{
			++dotCount;
			// Cycles the dot count through 0, 1, 2, 3.
			if(dotCount == 4)
			{
				dotCount = 0;
			}
			lastUpdatedTime = currentTime;
		}

		// set label
		currentString = DefaultLabel;
		for(int i = 0; i < dotCount; ++i)
		{
			currentString = string.Format("{0}{1}", currentString, ".");
		}
		
		label.text = currentString;
	}
}
