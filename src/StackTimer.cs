using UnityEngine;

/// <summary>
/// A timeout for waiting loops: alarmed once the given number of real seconds have passed since
/// it was made.
/// </summary>
public class StackTimer
{
	private float StartTime;
	private float Limit;

	public StackTimer(float seconds)
	{
		StartTime = Time.realtimeSinceStartup;
		Limit = seconds;
	}

	public bool IsAlarmed
	{
		get { return Time.realtimeSinceStartup - StartTime >= Limit; }
	}
}
