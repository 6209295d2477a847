using UnityEngine;
using TELRIVIO;

/// <summary>
/// The summon_hero popup: presents a newly summoned or evolved hero. The end event given with the
/// hero runs once when the popup closes, whichever way it is closed, so callers waiting on it go
/// on.
/// </summary>
public class SummonHero : MonoBehaviour
{
	[SerializeField]
	private HeroIllust heroIllust;

	private EventDelegate onEnd;

	void Awake()
	{
		UIView view = GetComponent<UIView>();
		view.onOpenUI += PlayOpenSound;
		view.onCloseUI += OnClose;
		// The popup is already opening when Awake runs, as in the other popups.
		PlayOpenSound();
	}

	void PlayOpenSound()
	{
		DarkTonic.MasterAudio.MasterAudio.PlaySound("Sound_Popup01");
	}

	/// <summary>
	/// onEnd may be null. A new call replaces an end event that has not run yet.
	/// </summary>
	public void SetSummonCharacter(CommonHeroInfo heroInfo, EventDelegate _onEnd)
	{
		onEnd = _onEnd;
		heroIllust.SetIllust(heroInfo);
	}

	public void CloseUI()
	{
		GetComponent<UIView>().CloseUI();
	}

	void OnClose()
	{
		// Cleared before it runs, so an end event that opens this popup again keeps its new one.
		EventDelegate ed = onEnd;
		onEnd = null;
		if (ed != null)
			ed.Execute();
	}
}
