/*
 * Plays the named clip every frame and keeps it advancing while the game is paused.
 */
using UnityEngine;

public class AnimationWhenTimeStop : MonoBehaviour {
	public string animName;
	
	void Awake()
	{
	}
	
	void Update(){
		GetComponent<Renderer>().enabled = true;

		if(animName != null)
		{
			GetComponent<Animation>().Play(animName);
			if(Time.timeScale == 0f)
			{
				AnimationState animState = GetComponent<Animation>()[animName];
				// Scaled time stops at zero, so the clip is stepped by real frame time times its
				// speed.
				animState.time += Time.unscaledDeltaTime * animState.speed;
			}
		}
	}
}
