/*
 * Shows the outer, name and shield frames that match the player's VIP level, and refreshes them
 * whenever PlayerContext raises its VIP level change event.
 */
using UnityEngine;

public class HomeVIPFrame : MonoBehaviour {

	public GameObject[] OuterFrames;
	public GameObject[] NameFrames;
	public GameObject[] ShieldFrames;

	public void Awake() {
		MonoSingletonWithCreate<PlayerContext>.GetInstance.onVIPLevelChange += SetFrames;
		SetFrames ();
	}

	private void OnDestroy() {
		if (MonoSingletonWithCreate<PlayerContext>.HasInstance)
			MonoSingletonWithCreate<PlayerContext>.GetInstance.onVIPLevelChange -= SetFrames;
	}

	public void SetFrames() {
		var frames = Singleton<VIPFrameInfo>.GetInstance.GetFrameData (MonoSingletonWithCreate<PlayerContext>.GetInstance.VIPLevel);
		var outerFrameIdx = 0;
		var nameFrameIdx = 0;
		var shieldFrameIdx = 0;
		// Only a three-entry result is used, read as the outer, name and shield indices; anything
		// else sets all three to index 0. For example, {2, 0, 1} turns on OuterFrames[2],
		// NameFrames[0] and ShieldFrames[1].
		if (frames.Length == 3) {
			outerFrameIdx = frames [0];
			nameFrameIdx  = frames [1];
			shieldFrameIdx = frames [2];
		}

		// Every other element is turned off, so an index past an array's end leaves that group
		// with nothing shown.
		for(int i = 0;i < OuterFrames.Length;i++) {
			OuterFrames [i].SetActive(i == outerFrameIdx);
		}
		for(int i = 0;i < NameFrames.Length;i++) {
			NameFrames [i].SetActive(i == nameFrameIdx);
		}
		for(int i = 0;i < ShieldFrames.Length;i++) {
			ShieldFrames [i].SetActive(i == shieldFrameIdx);
		}
	}

	/// <summary>
	/// Applies the frames for any given level without reading or changing the player's VIP level.
	/// </summary>
	public void TestFrame(int level) {
		var frames = Singleton<VIPFrameInfo>.GetInstance.GetFrameData (level);
		var outerFrameIdx = 0;
		var nameFrameIdx = 0;
		var shieldFrameIdx = 0;
		if (frames.Length == 3) {
			outerFrameIdx = frames [0];
			nameFrameIdx  = frames [1];
			shieldFrameIdx = frames [2];
		}

		for(int i = 0;i < OuterFrames.Length;i++) {
			OuterFrames [i].SetActive(i == outerFrameIdx);
		}
		for(int i = 0;i < NameFrames.Length;i++) {
			NameFrames [i].SetActive(i == nameFrameIdx);
		}
		for(int i = 0;i < ShieldFrames.Length;i++) {
			ShieldFrames [i].SetActive(i == shieldFrameIdx);
		}
	}
}
