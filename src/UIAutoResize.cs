using UnityEngine;
public class UIAutoResize : MonoBehaviour {
	public int _baseWidth = 1280;
	public int _baseHeight = 720;

	void OnEnable () {
		float defaultRatio = (float)_baseWidth / (float)_baseHeight;
		float currentRatio = (float)Screen.width / (float)Screen.height;
		// Scales by the ratio of the screen aspect to the base aspect. 1280x720 (1.78) on a 4:3
		// screen (1.33) gives 0.75. This runs only on enable.
		float ratio = currentRatio / defaultRatio;
		transform.localScale = new Vector3(ratio, ratio, 1);	
	}
}
