/*
 * Fills a versus loading screen for invasion matches, showing the local player and the matched
 * opponent with their power values. It sets loadFinish after loadingElapse seconds of real time,
 * and each enable restarts the countdown.
 */
using UnityEngine;
using System.Collections;

public class InvasionLoading : MonoBehaviour {
	
	[SerializeField]
	private UITexture l_illust;
	[SerializeField]
	private UILabel l_aName;
	[SerializeField]
	private UILabel l_rating;
	[SerializeField]
	private UITexture r_illust;
	[SerializeField]
	private UILabel r_aName;
	[SerializeField]
	private UILabel r_rating;
	
	[SerializeField]
	private float loadingElapse;
	public bool loadFinish {get; private set;}
	
	void OnEnable() {
		loadFinish = false;
		StartCoroutine("WaitForLoading");
	}
	
	/// <summary>
	/// Only the power value comes from data, read from its "player" object. The illustration and
	/// name come from PlayerContext.
	/// </summary>
	public void SetPlayer(LitJson.JsonData data) {
		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon (IconLoader.ICON.ILLUST, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(MonoSingletonWithCreate<PlayerContext>.GetInstance.PresedentCharacter.ToString ()), l_illust);
		
		l_aName.text = MonoSingletonWithCreate<PlayerContext>.GetInstance.UserName;
		l_rating.text = data ["player"] ["power"].ToString ();
	}
	
	public void SetEnemy(LitJson.JsonData data) {
		MonoSingletonWithCreate<IconLoader>.GetInstance.LoadIcon (IconLoader.ICON.ILLUST, Singleton<IOCharacterBaseInfo>.GetInstance.GetIcon(data ["matcher"] ["cbase"].ToString ()), r_illust);
		
		r_aName.text = data ["matcher"] ["aname"].ToString ();
		r_rating.text = data ["matcher"] ["power"].ToString ();
	}
	
	/// <summary>
	/// Unscaled time keeps the countdown running while Time.timeScale is zero.
	/// </summary>
	IEnumerator WaitForLoading() {
		float elapse = loadingElapse;
		while (elapse > 0f) {
			elapse -= Time.unscaledDeltaTime;
			yield return null;
		}
		
		loadFinish = true;
	}
}
