using UnityEngine;
using System.Collections.Generic;

/// <summary>
/// Effect controller for effects shown on UI screens (results, market, tutorial). The effects run
/// on unscaled frame time, so they keep playing whatever the battle speed; speed and scale stay at
/// their inspector values unless set, and a set tells the listening effects.
/// </summary>
public class UIFxController : MonoBehaviour, CharacterFxController
{
	[SerializeField]
	private float speed = 1f;

	[SerializeField]
	private Vector3 scale = Vector3.one;

	private OnChangeFxSpeed SpeedEventHandler;
	private OnChangeFxScale ScaleEventHandler;
	private OnChangeFxColor ColorEventHandler;

	public event OnChangeFxSpeed OnChangeFxSpeedEvent {
		add { SpeedEventHandler += value; }
		remove { SpeedEventHandler -= value; }
	}

	public event OnChangeFxScale OnChangeFxScaleEvent {
		add { ScaleEventHandler += value; }
		remove { ScaleEventHandler -= value; }
	}

	public event OnChangeFxColor OnChangeFxColorEvent {
		add { ColorEventHandler += value; }
		remove { ColorEventHandler -= value; }
	}

	public Vector3 Scale {
		get { return scale; }
		set {
			scale = value;
			if (ScaleEventHandler != null) {
				ScaleEventHandler(scale);
			}
		}
	}

	public float Speed {
		get { return speed; }
		set {
			speed = value;
			if (SpeedEventHandler != null) {
				SpeedEventHandler(speed);
			}
		}
	}

	public float GetLastDelta(bool ignoreDeltaModifier) {
		if (ignoreDeltaModifier) {
			return Time.unscaledDeltaTime;
		}
		return Time.unscaledDeltaTime * speed;
	}

	/// <summary>
	/// UI effects are placed by their screens, not by animation frames, so frame items are ignored.
	/// </summary>
	public void OnFrame(List<CharacterFxDataItem> items) {
	}

	public void OnFrameReset() {
	}
}
