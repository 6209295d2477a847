/*
 * Watches a bone animation each frame, turns its playback time into frame numbers and sends the
 * items recorded for each newly reached frame to a controller. Awake loads the data from the XML
 * asset. Play sets the controller, subscribes to speed changes and restarts the named clip. Frames
 * skipped between updates are all sent in order, and a looping clip wrapping to frame 0 restarts
 * the count and notifies the controller.
 */
using UnityEngine;
using System.Collections.Generic;

public class CharacterFx : MonoBehaviour, CharacterFxControlListener {

	public const string FX_PATH = "Assets/Assets_Guillotine/Anim_FX";
	public const string FX_PREFAB_PATH = "Assets/Assets_Guillotine/Anim_FX/Fx_Prefab";

	public const string MeshEffect_PATH = "Assets/Assets_Guillotine/MeshEffect/prefabs";
	
	public const float CHARACTER_FX_FPS = 24.0f;

	public SmoothMoves.BoneAnimation Anim;
	public TextAsset Asset;

	[HideInInspector]
	public CharacterFxData Data;

	AnimationClip LastClip;
	int _LastFrame = -1;
	int LastFrame
	{
		get { return _LastFrame; }
		set { _LastFrame = value; }
	}

	CharacterFxController Controller;
	
	void Awake()
	{
		this.Anim.mAnimation = this.GetComponent<Animation>();
		if (this.Asset != null) {
			this.Data = CharacterFxData.Load(this.Asset.bytes);
		}
	}
	
	void OnDisable() {
		if (Controller != null) {
			Controller.OnChangeFxSpeedEvent -= OnChangeSpeed;
			Controller = null;
		}
	}
	
	void Update()
	{
		if (LastClip != Anim.clip) {
			LastFrame = -1;
		}
		
		int clipIndex = Anim.GetAnimationClipIndex(Anim.clip.name);
		if (clipIndex < 0) {
			return;
		}
		
		var animState = Anim.mAnimation[Anim.clip.name];
		// The state time in seconds is turned into a frame at CHARACTER_FX_FPS and wrapped by the
		// clip's frame count. For example, frame 25 with 24 frames gives frame 1.
		int frame = Mathf.FloorToInt(animState.time * CHARACTER_FX_FPS);
		frame %= Anim.mAnimationStates[clipIndex].totalFrames;
		
		// Only looping clips restart. When a non-looping clip wraps to 0, nothing is sent, because
		// frame is below LastFrame and the catch-up loop doesn't run.
		if (Anim.mAnimationStates[clipIndex].wrapMode == WrapMode.Loop && LastFrame > 0 && frame == 0) {
			LastFrame = -1;
			if (Controller != null) {
				Controller.OnFrameReset();
			}
		}
		if (LastFrame != frame) {
			// Sends every frame passed since the last update: with LastFrame 3 and frame 6, frames
			// 4, 5 and 6 are sent.
			for (int i = LastFrame + 1; i <= frame; i++) {
				UpdateFrame(Anim.clip, i);
			}
		}
		LastClip = Anim.clip;
	}

	public void Play(CharacterFxController controller, string clipName) {
		SetController( controller );
		if (Controller != null) {
			Controller.OnChangeFxSpeedEvent += OnChangeSpeed;
		}
		int clipIndex = Anim.GetAnimationClipIndex(clipName);

		if (clipIndex < 0) {
			return;
		}
		Anim.clip = Anim.mAnimation.GetClip(clipName);
		Anim.Rewind();
		Anim.Play ();
		
		// With LastClip cleared, the next Update sets LastFrame to -1, so frame 0 of the new clip
		// is sent.
		LastClip = null;
	}
	
	public void UpdateFrame(AnimationClip clip, int frame) {
		CharacterFxState state = Data.GetState(clip.name);
		if (state == null) {
			return;
		}
		// An empty state, or a frame already handled, returns without moving LastFrame.
		if (state.Items.Count == 0 || LastFrame == frame) {
			return;
		}
		List<CharacterFxDataItem> items = state.Find(frame);
		if (items.Count > 0) {
			Controller.OnFrame(items);
		}
		LastFrame = frame;
	}
	
	/// <summary>
	/// Returns the index of the first bone whose name matches exactly, or -1.
	/// </summary>
	public int GetBoneIndexByName(string name) {
		int index = -1;
		for (int i = 0; i < Anim.mBoneSource.Length; i++ ){
			if (Anim.mBoneSource[i].boneName == name) {
				index = i;
				break;
			}
		}
		return index;
	}
	
	public void OnChangeScale(Vector3 scale) {}
	public void OnChangeSpeed(float speed) {}
	public void OnChangeColor(Color color) {}

	public void SetController(CharacterFxController controller) {
		this.Controller = controller;
	}
}

public class CharacterFxPool{
    public static CharacterFxPoolInterface GetInstance;
}
