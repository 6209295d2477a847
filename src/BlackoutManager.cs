/*
 * Turns a blackout sprite on and off and tells the RenderOrderManager singleton when a blackout
 * starts for a given character and when it ends.
 */
using UnityEngine;

public class BlackoutManager : MonoSingletonBreakable<BlackoutManager>
{
	public SpriteRenderer blackoutImg;

	private void Awake()
	{
		this.InitializeSingleton(null);
	}

	/// <summary>
	/// The character is passed on to the render-order manager. No check ties starts to ends, so
	/// calls must be paired by the caller.
	/// </summary>
	public void BlackoutStart(BattleCharacter bc)
	{
		this.blackoutImg.gameObject.SetActive(true);
		MonoSingleton<RenderOrderManager>.GetInstance.OnStartBlackOut(bc);
	}

	public void BlackoutEnd()
	{
		this.blackoutImg.gameObject.SetActive(false);
		MonoSingleton<RenderOrderManager>.GetInstance.OnEndBlackOut();
	}
}
