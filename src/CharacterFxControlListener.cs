using UnityEngine;

/// <summary>
/// Follows the speed, scale and colour changes of a CharacterFxController.
/// </summary>
public interface CharacterFxControlListener
{
	void OnChangeScale(Vector3 scale);

	void OnChangeSpeed(float speed);

	void OnChangeColor(Color color);
}
