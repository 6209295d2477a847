using UnityEngine;
using System.Collections.Generic;

public delegate void OnChangeFxSpeed(float speed);

public delegate void OnChangeFxScale(Vector3 scale);

public delegate void OnChangeFxColor(Color color);

/// <summary>
/// What plays effects (a battle character or a UI spot): the effects follow its speed and scale
/// through the events, take their frame time from it, and it is told which effect items fire on
/// each animation frame.
/// </summary>
public interface CharacterFxController
{
	event OnChangeFxSpeed OnChangeFxSpeedEvent;
	event OnChangeFxScale OnChangeFxScaleEvent;
	event OnChangeFxColor OnChangeFxColorEvent;

	Vector3 Scale { get; }

	float Speed { get; }

	float GetLastDelta(bool ignoreDeltaModifier);

	void OnFrame(List<CharacterFxDataItem> items);

	void OnFrameReset();
}
