/*
 * Singleton that shows a text notice with a background for three seconds and then hides both.
 */
using UnityEngine;
using System.Collections;

public class ShowNotice : MonoSingleton<ShowNotice> {
	
	[SerializeField] UILabel	 label;
	[SerializeField] UISprite	 backGround;
	private static ShowNotice _this;
    // Use this for initialization

    void Awake() {
        InitializeSingleton( () => OnFinished() );
    }
    /// <summary>
    /// Stopping the timer here means a notice shown when the object is disabled is not hidden by
    /// the timer.
    /// </summary>
    void OnDisable(){
		StopAllCoroutines();
	}
    public void SetNotice(string text){
		// A notice sent while the object is inactive in the hierarchy is dropped.
		if(gameObject.activeInHierarchy){
			label.text = text;	
			label.gameObject.SetActive(true);
			backGround.gameObject.SetActive(true);			
			// Cancels any running timer so that a new notice gets a full three seconds.
			StopAllCoroutines();
			StartCoroutine(DisableTimer(3f));
		}
	}
	
	private IEnumerator DisableTimer(float showTime){
		yield return new WaitForSeconds(showTime);
		OnFinished();
	}
	
	void OnFinished(){
		label.text = null;
		label.gameObject.SetActive(false);
		backGround.gameObject.SetActive(false);
	}
}
